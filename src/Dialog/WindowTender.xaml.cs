/*
 * Builds a list of tender records in a modal window, then inserts them all together. Text fields
 * for dates and price parse straight into the tender being edited. Picking an item writes its id
 * into that tender. Adding is allowed only when both dates parsed, the start is before the end and
 * the price is above zero. After each add, loadnewdata starts a fresh tender and removes
 * already-used items from the pick list. The view model creates the window and binds itself to it,
 * and ShowDialog shows it.
 */
using medicine.DataContext;
using medicine.MVVM;
using medicine.MVVM.Model;
using medicine.Resources;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace medicine.Dialog
{
    /// <summary>
    /// Interaction logic for WindowTender.xaml
    /// </summary>
    public partial class WindowTender : Window
    {
        public WindowTender()
        {
            InitializeComponent();
        }
    }
    public class WindowTenderVM : ModelBase
    {
        private Window WD;

        private tb_tender _tender;
        private ObservableCollection<tb_tender> _tenders;

        /// <summary>
        /// The full item list, fetched once. The pick list is always filtered from it.
        /// </summary>
        private IEnumerable<tb_item> itemsgoc;

        private IEnumerable<tb_item> _items;
        private tb_item _item;
        private string _effectivedate;
        private string _expirydate;
        private string _itemprice;

        public tb_tender tender
        {
            get => _tender;
            set
            {
                SetProperty(ref _tender, value);
            }
        }
        public ObservableCollection<tb_tender> tenders
        {
            get => _tenders;
            set => SetProperty(ref _tenders, value);
        }

        public IEnumerable<tb_item> items
        {
            get => _items;
            set => SetProperty(ref _items, value);
        }

        public tb_item item
        {
            get => _item;
            set
            {
                SetProperty(ref _item, value);
                if (value != null)
                {
                    // Writes into the current tender, so tender must be set before a non-null item
                    // is picked.
                    tender.itemid = value.itemid;
                }
            }
        }

        public string effectivedate
        {
            get => _effectivedate;
            set
            {
                SetProperty(ref _effectivedate, value);
                // Dates are parsed with a time of "00:00". Failure stores DateTime.MinValue, which
                // the add command treats as no date.
                if (Date.tryConvertDatetime(value, out var v, "00:00"))
                    tender.tendercontracteffectivedate = v;
                else
                    tender.tendercontracteffectivedate = DateTime.MinValue;
            }
        }
        public string expirydate
        {
            get => _expirydate;
            set
            {
                SetProperty(ref _expirydate, value);
                if (Date.tryConvertDatetime(value, out var v, "00:00"))
                    tender.tendercontractexpirydate = v;
                else
                    tender.tendercontractexpirydate = DateTime.MinValue;
            }
        }
        public string itemprice
        {
            get => _itemprice;
            set
            {
                SetProperty(ref _itemprice, value);
                if (!string.IsNullOrWhiteSpace(value))
                {
                    // Text that does not parse blanks the backing field without a change
                    // notification and leaves tenderprice at its last value.
                    if (decimal.TryParse(value, out decimal gia))
                        tender.tenderprice = gia;
                    else
                        _itemprice = "";
                }
                else tender.tenderprice = 0;
            }
        }

        private void loadnewdata()
        {
            // A deferred query, evaluated whenever items is enumerated, that leaves out every item
            // whose id is already in tenders. For example, once a tender for item id 5 is added,
            // item 5 no longer appears.
            items = itemsgoc.Where(x => !tenders.Select(y => y.itemid).Contains(x.itemid));
            item = null;
            // The fresh tender must exist before the three setters below run, because each one
            // writes into it. Blank text gives both dates MinValue and a price of 0.
            tender = new tb_tender();
            expirydate = "";
            effectivedate = "";
            itemprice = "";
        }
        public ICommand CommanderAddTender
        {
            get => new RelayCommand(
                (obj) =>
                {
                    // The tender is added as it is. loadnewdata then puts a new object in its
                    // place, so later edits do not touch the listed one.
                    tenders.Add(tender);
                    loadnewdata();
                }, p =>
                {
                    if (tender == null)
                        return false;
                    if (tender.tendercontracteffectivedate == DateTime.MinValue ||
                    tender.tendercontractexpirydate == DateTime.MinValue)
                        return false;
                    if (tender.tendercontracteffectivedate >= tender.tendercontractexpirydate)
                        return false;
                    if (tender.tenderprice <= 0)
                        return false;
                    return true;
                });
        }
        public ICommand CommanderAddAll
        {
            get => new RelayCommand(
                (obj) =>
                {
                    // Inserts run in parallel with no fixed order. Parallel.ForEach returns only
                    // when all have finished, so the window closes after them. If an insert
                    // throws, an AggregateException escapes and the window stays open.
                    Parallel.ForEach(tenders, (item) =>
                    {
                        tb_tender.insertTender(item, true);
                    });
                    WD.Close();
                }, p => tenders.Count > 0);
        }


        public WindowTenderVM()
        {
            // Must be set before loadnewdata, whose filter reads tenders.
            tenders = new ObservableCollection<tb_tender>();
            itemsgoc = tb_item.getItems(-1);
            loadnewdata();
            WD = new WindowTender();
            WD.DataContext = this;
        }

        public void ShowDialog()
        {
            WD.ShowDialog();
        }
    }
}
