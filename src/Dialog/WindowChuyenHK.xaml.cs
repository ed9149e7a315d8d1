/*
 * Window and view model for moving a bill line from one stock batch to another of the same item
 * and warehouse. After the user picks an item and a warehouse, CommandSelectItem loads the
 * qualifying bill lines and the batches with stock left. CommandChuyenDoi then finds a target
 * batch for the selected line and, after confirmation, updates the line and both batches in the
 * database and reloads the lists. The remaining-quantity totals and the batch count are
 * recalculated from storedetals and refreshed through its CollectionChanged event.
 */
using Dapper;
using medicine.DataContext;
using medicine.MVVM;
using medicine.Resources;
using Npgsql;
using SimHub.BitmapDisplay.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace medicine.Dialog
{
    /// <summary>
    /// Interaction logic for WindowChuyenHK.xaml
    /// </summary>
    public partial class WindowChuyenHK : Window
    {
        /// <summary>
        /// Built in the constructor but made the data context only on the first Loaded event, after
        /// which the handler detaches itself.
        /// </summary>
        public WindowChuyenHKVM VM;

        public WindowChuyenHK()
        {
            InitializeComponent();

            VM = new WindowChuyenHKVM();
            this.Loaded += WindowChuyenHK_Loaded;
        }

        private void WindowChuyenHK_Loaded(object sender, RoutedEventArgs e)
        {
            this.DataContext = VM;
            this.Loaded -= WindowChuyenHK_Loaded;
        }
    }
    public class WindowChuyenHKVM : MVVM.Model.ModelBase
    {
        private List<tb_item> _items;
        private tb_item _item;
        private IEnumerable<tb_warehouse> _warehouses;
        private tb_warehouse _warehouse;
        private RangeObservableCollection<tb_storedetal> _storedetals;
        private RangeObservableCollection<billbilldetal> _billdetals;
        private billbilldetal _billdetal;
        public List<tb_item> items
        {
            get => _items;
            set
            {
                SetProperty(ref _items, value, "items");
            }
        }
        public tb_item item
        {
            get => _item;
            set
            {
                SetProperty(ref _item, value, "item");
            }
        }
        public IEnumerable<tb_warehouse> warehouses
        {
            get => _warehouses;
            set
            {
                SetProperty(ref _warehouses, value, nameof(warehouses));
            }
        }
        public tb_warehouse warehouse
        {
            get => _warehouse;
            set
            {
                SetProperty(ref _warehouse, value, "warehouse");
            }
        }
        public RangeObservableCollection<tb_storedetal> storedetals
        {
            get => _storedetals;
            set
            {
                SetProperty(ref _storedetals, value, "storedetals");
            }
        }


        /// <summary>
        /// Recomputed on each read as the remaining quantity over batches without a contract id,
        /// while tongcohoadon sums those with one. Neither has a backing field, so the
        /// constructor's handler raises their change notices.
        /// </summary>
        public double tongkhonghoadon
        {
            get => storedetals.Where(x => x.sd_contractdataid == Guid.Empty).Sum(x => x.sd_itemremainingquantity);
        }
        public double tongcohoadon
        {
            get => storedetals.Where(x => x.sd_contractdataid != Guid.Empty).Sum(x => x.sd_itemremainingquantity);
        }
        public double soluongstoredetal
        {
            get => storedetals.Count;
        }
        public RangeObservableCollection<billbilldetal> billdetals
        {
            get => _billdetals;
            set
            {
                SetProperty(ref _billdetals, value, "billdetals");
            }
        }
        public billbilldetal billdetal
        {
            get => _billdetal;
            set
            {
                SetProperty(ref _billdetal, value, "billdetal");
            }
        }

        public ICommand CommandCopyBilldetalid
        {
            get => new RelayCommand(obj =>
            {
                Clipboard.SetDataObject(billdetal.billdetalid.ToString());
                MessageBox.Show("Ok");
            }
                , arg => billdetal != null);
        }
        public ICommand CommandSelectItem
        {
            get => new RelayCommand(obj =>
            {
                // Selects bill lines of type 1 bills for the item and warehouse from a fixed start
                // date. A line is kept only when invoice is empty or null, since (invoice = '') IS
                // NOT false is true for both and false otherwise. slbd counts the lines of each
                // bill and returns the count as billdetalordernumber, e.g. 3 for a bill with three
                // lines.
                string sql = @"with dlcan as(SELECT * from tb_bill join tb_billdetal using (billid) where billtypeid = 1 and billdetalitemid =  @itemid and warehouseid = @warehouseid  and billdate >= '2025-09-01 00:00:00' and (invoice = '') IS NOT false )
,slbd as (select billid, count(billdetalid) sl from tb_billdetal where billid in (select billid from dlcan) group by billid)
select dlcan.*, sl::integer billdetalordernumber from dlcan left join slbd using (billid) order by billdetalid desc;";
                using (var conn = dcCore.Connect())
                {
                    // Both lists are cleared before refilling, so results from an earlier item or
                    // warehouse never remain.
                    billdetals.Clear();
                    billdetals.AddRange(conn.Query<billbilldetal>(sql, new { itemid = item.itemid, warehouseid = warehouse.warehouseid }));
                    storedetals.Clear();
                    // Selects batches of type 1 with stock left. master sums the quantities of
                    // type 2 and 3 rows that point back to a batch through storedetal_masterid.
                    // The returned sd_itemquantity is the original less that sum, e.g. 100 - (30 +
                    // 20) = 50, or 100 when no such rows exist.
                    string sqlst = @"with sd as (select * from tb_storedetal where sd_itemremainingquantity > 0 AND storedetaltypeid = 1 AND sd_itemid = @itemid AND warehouseid = @warehouseid)
,master as (select storedetal_masterid storedetalid,  sum (sd_itemquantity) soluongtru from tb_storedetal where storedetaltypeid in (2,3) and storedetal_masterid in (select storedetalid from sd)  group by storedetal_masterid)
select storedetalid, warehouseid, sd_itemid, sd_itemregistrationnumber, sd_itemexpiry, sd_itemremainingquantity, sd_itemquantity - COALESCE(soluongtru, 0) sd_itemquantity, storedetadate, storedetanote, ";
                    // The optional columns end in a comma so the following fragment still forms a
                    // valid column list.
                    if (Account.applicationType == 1) sqlst += @"sd_itemseries, sd_representid, ";
                    sqlst += @"sd_itemsellprice, sd_supplierid, sd_itempricevat,
storedetal_masterid, sd_contractdataid, storedetal_ownerid, sd_itemlockquantity, storedetaltypeid from sd left join master
using (storedetalid) ORDER BY storedetalid desc;";
                    storedetals.AddRange(conn.Query<tb_storedetal>(sqlst, new { itemid = item.itemid, warehouseid = warehouse.warehouseid }));
                }
            },
            arg => item != null && warehouse != null);
        }
        public ICommand CommandChuyenDoi
        {
            get => new RelayCommand(obj =>
            {
                string sql = @"UPDATE tb_billdetal set billdetalstoredetalid = @storedetalidden, contractdataid = @contractdataidden where billdetalid = @billdetalid;" +
                "UPDATE tb_storedetal SET sd_itemremainingquantity = sd_itemremainingquantity + @soluong where storedetalid = @storedetalidtu;" +
                "UPDATE tb_storedetal SET sd_itemremainingquantity = sd_itemremainingquantity - @soluong where storedetalid = @storedetalidden;";
                // The target must sit on the other side of the contract split: a line with no
                // contractdataid needs a batch that has one, and the reverse. It must also match
                // item, warehouse and exact price, hold at least the line's quantity and be dated
                // before the line. FirstOrDefault takes the first in list order, the highest
                // storedetalid as the query sorts them.
                var zz = storedetals.FirstOrDefault(x => x.sd_itemid == billdetal.billdetalitemid && (billdetal.contractdataid == Guid.Empty ? x.sd_contractdataid != Guid.Empty :
                    x.sd_contractdataid == Guid.Empty) && x.warehouseid == billdetal.warehouseid && x.sd_itemsellprice == billdetal.billdetalitemprice
                && x.sd_itemremainingquantity >= billdetal.billdetalitemquantity && x.storedetadate < billdetal.billdetaldate);
                if (zz == null)
                {
                    MessageBox.Show("Không có kho phù hợp");
                    return;
                }
                MessageBox.Show(string.Format("{0}", billdetal.billdetaldate > zz.storedetadate));
                MessageBox.Show(string.Format("{0}({1}) [{2}] {3} - {4}:{5}", billdetal.billdetalstoredetalid, billdetal.contractdataid, billdetal.billdetalitemquantity,
                    billdetal.billdetalstoredetalid, zz.storedetalid, zz.sd_contractdataid));
                // Nothing is written unless the user confirms with OK.
                if (MessageBox.Show("Đổi", "Cảnh báo", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                {
                    using (var conn = dcCore.Connect())
                    {
                        // One command repoints the line to the target batch and its contract id,
                        // adds the quantity back to the old batch and takes it from the target.
                        // For quantity 5, the old batch goes from 10 to 15 remaining and the
                        // target from 8 to 3.
                        int s = conn.Execute(sql, new
                        {
                            storedetalidden = zz.storedetalid,
                            contractdataidden = zz.sd_contractdataid,
                            billdetalid = billdetal.billdetalid,
                            soluong = billdetal.billdetalitemquantity,
                            storedetalidtu = billdetal.billdetalstoredetalid
                        });
                        MessageBox.Show(string.Format("{0}", s));
                    }
                    // Reloads both lists for the still-selected item and warehouse so the grids
                    // and totals show the new quantities.
                    CommandSelectItem.Execute("");
                }
            },
            arg => billdetal != null);
        }
        /// <summary>
        /// The two collections are created once here. CommandSelectItem only clears and refills
        /// them, so the CollectionChanged handler attached below stays in effect.
        /// </summary>
        public WindowChuyenHKVM()
        {
            billdetals = new RangeObservableCollection<billbilldetal>();
            items = tb_item.getItems(-1);
            warehouses = tb_warehouse.getwarehouse();
            storedetals = new RangeObservableCollection<tb_storedetal>();
            storedetals.CollectionChanged += (s, e) =>
            {
                OnPropertyChanged("tongkhonghoadon");
                OnPropertyChanged("tongcohoadon");
                OnPropertyChanged("soluongstoredetal");
            };
        }
    }
}
