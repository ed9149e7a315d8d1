/*
 * Builds a goods-receipt bill (a tb_bill with a list of tb_billdetal lines) and saves it through
 * tb_bill.insertBillNhaphang. Lines are either taken freely from all items or bound to a supplier
 * contract. The user edits one pending line, billdetal, through string properties whose setters
 * parse the input and recompute its totals. addItem validates that line and appends it to
 * billdetals, and loadNew then starts a fresh one. Each add, remove or clear on billdetals runs
 * Billdetals_CollectionChanged, which recomputes the bill's totals, payable flag, paid amount and
 * amounts in words. In contract mode the supplier, contract and item setters each reload the next
 * list, and checkgia holds prices to contract and tender limits; lines can also come from an Excel
 * template this class exports and imports.
 */
using medicine.DataContext;
using medicine.MVVM;
using medicine.MVVM.Model;
using medicine.MVVM.View.Danhmuc.ChiTietDanhMuc;
using medicine.Resources;
using Microsoft.Win32;
using NPOI.HSSF.Util;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using static System.Net.Mime.MediaTypeNames;

namespace medicine.Dialog
{
    public class WindowNhapHoaDonVm:ModelBase
    {
        /// <summary>
        /// When true (config GetItemPrice equals 1), choosing an item takes its sell price from the
        /// last remembered price instead of tb_itemprice. In application type 1 it may also switch
        /// the representative.
        /// </summary>
        private bool _EnableItemPrice;
        public bool EnableItemPrice
        {
            get => _EnableItemPrice;
            set
            {
                SetProperty(ref _EnableItemPrice, value);
            }
        }
        private bool _hopDong;
        /// <summary>
        /// Switches between contract mode and free mode. Every assignment, even of the same value,
        /// discards all entered lines and resets the pending line through loadNew before the
        /// mode-specific lists are set.
        /// </summary>
        public bool hopDong
        {
            get => _hopDong;
            set
            {
                SetProperty(ref _hopDong, value);
                billdetals.Clear();
                loadNew();
                // Contract mode lists the supplier's contracts at the bill date and offers items
                // only once a contract is chosen; free mode offers every item, with no contract.
                if (value)
                {
                    // Contracts are looked up by the bill date and the current supplier, so both
                    // must be set before contract mode is switched on; the constructor sets them
                    // first.
                    contracts = tb_contract.getContracts(bill.billusedate, supplier.supplierid);
                    items = Enumerable.Empty<tb_item>();
                }
                else
                {
                    contract = null;
                    bill.billcontractid = Guid.Empty;
                    items = itemsgoc;
                }
            }
        }
        /// <summary>
        /// Gates the contract picker; CommandChonHopDong turns it on once the bill date is valid.
        /// </summary>
        private bool _enableChonHoaDon;
        public bool enableChonHoaDon
        {
            get => _enableChonHoaDon;
            set
            {
                SetProperty(ref _enableChonHoaDon, value);
            }
        }
        /// <summary>
        /// Tender found for the chosen item at the bill date; when the GetRequestTender config is
        /// above zero, checkgia caps the VAT import price at its tenderprice.
        /// </summary>
        private tb_tender _tender;
        public tb_tender tender
        {
            get => _tender;
            set
            {
                SetProperty(ref _tender, value);
            }
        }

        private IEnumerable<tb_contract> _contracts;
        public IEnumerable<tb_contract> contracts
        {
            get => _contracts;
            set
            {
                SetProperty(ref _contracts, value);
            }
        }
		private tb_contract _contract;
        /// <summary>
        /// Picking a contract clears the entered lines, loads its contract data at the bill date,
        /// narrows items to those the contract covers and stamps the contract id on the bill.
        /// Setting null only stores null and leaves lines, items and the bill as they are.
        /// </summary>
        public tb_contract contract
        {
            get => _contract;
            set
            {
                SetProperty(ref _contract, value);
                if (value != null)
                {
                    billdetals.Clear();
                    contractdatas = tb_contract.getContractdataWithMaster(value.contractid,bill.billusedate);
                    // An item stays in the list only if its itemid matches some contract data row;
                    // for example, a contract with rows for two items leaves just those two.
                    items = itemsgoc.Where(x => contractdatas.Select(y => y.itemid).Contains(x.itemid));
                    bill.billcontractid = value.contractid;
                }
            }
        }
        private IEnumerable<tb_contractdata> _contractdatas;
        public IEnumerable<tb_contractdata> contractdatas
        {
            get => _contractdatas;
            set
            {
                SetProperty(ref _contractdatas, value);
            }
        }
        /// <summary>
        /// Contract row for the current item; the quantity cap in itemquantityString and the price
        /// windows in checkgia read it.
        /// </summary>
        private tb_contractdata _contractdata;
        public tb_contractdata contractdata
        {
            get => _contractdata;
            set
            {
                SetProperty(ref _contractdata, value);
            }
        }
        public bool isAdmin { get; set; }
        /// <summary>
        /// Dialog that owns this view model; addItemBanHang closes it after saving.
        /// </summary>
        private Window window { get; set; }
        private IEnumerable<tb_warehouse> _warehouses;
        public IEnumerable<tb_warehouse> warehouses
        {
            get => _warehouses;
            set
            {
                SetProperty(ref _warehouses, value);
            }
        }
        private tb_warehouse _warehouse;
        /// <summary>
        /// Selecting a warehouse copies its id to the bill; null leaves the bill's warehouse id
        /// unchanged.
        /// </summary>
        public tb_warehouse warehouse
        {
            get => _warehouse;
            set
            {
                SetProperty(ref _warehouse, value);
                if (value != null)
                {
                    bill.warehouseid = value.warehouseid;
                }
            }
        }

        private tb_bill _bill;
        /// <summary>
        /// Bill being built. The constructor creates it with billtypeid 3 and the current account
        /// as user, and the selection setters then copy warehouse, supplier, representative and
        /// contract data into it.
        /// </summary>
        public tb_bill bill
        {
            get => _bill;
            set
            {
                SetProperty(ref _bill, value);
            }
        }

        private tb_billdetal _billdetal;
        /// <summary>
        /// Pending line the entry fields write into. loadNew replaces it with a new object after
        /// each add, so an instance already in billdetals is no longer changed by the entry fields.
        /// </summary>
        public tb_billdetal billdetal
        {
            get => _billdetal;
            set
            {
                SetProperty(ref _billdetal, value);
            }
        }
        private tb_billdetal _selectedItem;
        /// <summary>
        /// Line selected in the list of entered lines; CommandChangePayItem and CommandDeleteItem
        /// act on it.
        /// </summary>
        public tb_billdetal selectedItem
        {
            get => _selectedItem;
            set
            {
                SetProperty(ref _selectedItem, value);
            }
        }
        private ObservableCollection<tb_billdetal> _Billdetals;
        /// <summary>
        /// Entered lines. The constructor attaches Billdetals_CollectionChanged to this instance,
        /// so a collection assigned later through the setter would not recompute the bill totals.
        /// </summary>
        public ObservableCollection<tb_billdetal> billdetals
        {
            get => _Billdetals;
            set
            {
                SetProperty(ref _Billdetals, value);
            }
        }

        private IEnumerable<tb_item> _Items;
        /// <summary>
        /// Items offered for selection: all of itemsgoc in free mode, the contract's items in
        /// contract mode, or an empty list while no contract is chosen.
        /// </summary>
        public IEnumerable<tb_item> items
        {
            get => _Items;
            set
            {
                SetProperty(ref _Items, value);
            }
        }
        private List<tb_represent> _represents;
        public List<tb_represent> represents
        {
            get => _represents;
            set
            {
                SetProperty(ref _represents, value);
            }
        }
        private tb_represent _represent;
        /// <summary>
        /// Copies the representative's id, code and name onto the bill. Outside application type 1
        /// the only choice is a placeholder created in the constructor.
        /// </summary>
        public tb_represent represent
        {
            get => _represent;
            set
            {
                SetProperty(ref _represent, value);
                if (value != null)
                {
                    bill.representid = value.representid;
                    bill.rp_representcode = value.representcode;
                    bill.rp_representname = value.representname;
                }
            }
        }

        private List<tb_supplier> _suppliers;
        public List<tb_supplier> suppliers
        {
            get => _suppliers;
            set
            {
                SetProperty(ref _suppliers, value);
            }
        }

        private tb_supplier _supplier;
        public tb_supplier supplier
        {
            get => _supplier;
            set
            {
                SetProperty(ref _supplier, value);
                if (value != null)
                {
                    // In contract mode a new supplier reloads that supplier's contracts at the
                    // bill date and empties items until a contract is picked. The current contract
                    // and the entered lines are left as they are.
                    if (hopDong)
                    {
                        contracts = tb_contract.getContracts(bill.billusedate, value.supplierid);
                        items = Enumerable.Empty<tb_item>();
                    }
                    bill.supplierid = value.supplierid;
                    bill.sp_suppliercode = value.suppliercode;
                    bill.sp_suppliername = value.suppliername;
                }
            }
        }
        private tb_item _Item;
        /// <summary>
        /// Selecting an item fills the pending line. In contract mode it sets the contract and
        /// tender links. The last remembered price supplies the sell price, supplier,
        /// representative and price strings. The item's id, name, code, unit and payable flag are
        /// copied last. Setting null, as loadNew does, leaves the line unchanged.
        /// </summary>
        public tb_item item
        {
            get => _Item;
            set
            {
                SetProperty(ref _Item, value);
                if (value != null)
                {
                    // Links the line to the item's contract row and to the tender at the bill
                    // date. It also sets the row's maximum sell price from getSellPrice, so
                    // checkgia can test the sell price against it.
                    if (hopDong && contractdatas != null)
                    {
                        var ctd_find = contractdatas.Where(x => x.itemid == value.itemid);
                        if (ctd_find.Any())
                        {
                            contractdata = ctd_find.First();
                            contractdata.ctd_itempricemax = contractdata.getSellPrice();
                            billdetal.contractdataid = contractdata.contractdataid;
                            tender = tb_tender.getTender(bill.billusedate, value.itemid);
                            billdetal.tenderid = tender.tenderid;
                        }
                    }
                    // Last recorded prices for this item. In application type 1 an entry is picked
                    // by its contractdataid; otherwise the first entry is taken.
                    var last_i = rememberPrice.GetLastPrice(value.itemid);

                        rememberPrice last = new rememberPrice();
                        if (Account.applicationType == 1)
                        {
                            last = last_i.FirstOrDefault(x => x.contractdataid == hopDong);
                        }
                        else
                        {
                            last = last_i.FirstOrDefault();
                        }

                        // Without remembered pricing, the sell price comes from the item's price
                        // entry whether or not a last price exists.
                        if (!EnableItemPrice)
                            billdetal.itemsellprice = tb_itemprice.getPriceItem(value.itemid);
                        if (last != null)
                    {
                        // The supplier is replaced by the last price's supplier only while the
                        // first supplier in the list is selected. Switching runs the supplier
                        // setter, which in contract mode reloads contracts and empties items.
                        if (supplier.supplierid == suppliers.First().supplierid)
                            supplier = suppliers.First(x => x.supplierid == last.supplierid);
                        if (EnableItemPrice)
                        {
                            // The representative is likewise switched only while the first one is
                            // selected, and only in application type 1.
                            if (represent.representid == represents.First().representid)
                            {
                                if (Account.applicationType ==1)
                                    represent = represents.First(x => x.representid == last.representid);
                            }
                            billdetal.itemsellprice = last.itemsellprice;
                        }
                        // Assigning the price strings runs their setters, which write the VAT and
                        // pre-VAT prices into the line and recompute its totals. Application type
                        // 1 uses itempriceshow for the VAT price; other types use itemprice for
                        // both.
                        if(Account.applicationType==1)
                        {
                            itempricestring = last.itempriceshow.ToString();
                            itemmainpricestring = last.itemprice.ToString();
                        }
                        else
                        {
                            itempricestring = last.itemprice.ToString();
                            itemmainpricestring = last.itemprice.ToString();
                        }
                        
                    }
                    billdetal.billdetalitemid = value.itemid;
                    billdetal.billdetalitemname = value.itemname;
                    billdetal.billdetalitemcode = value.itemcode;
                    billdetal.billdetalitemunit = value.itemunit;
                    // Only items with itemselltypeid 1 give a payable line, and bill_canpay needs
                    // every line to be payable.
                    billdetal.bd_canpay = value.itemselltypeid == 1;
                }
            }
        }


        private string _canhBao;
        /// <summary>
        /// Warning text for the user; in this class only the quantity cap sets it.
        /// </summary>
        public string canhBao
        {
            get => _canhBao;
            set
            {
                SetProperty(ref _canhBao, value);
            }
        }
        private string _itemquantityString;
        /// <summary>
        /// Parses the quantity and sets quantity, remaining quantity and both totals on the pending
        /// line. With no item selected the text is forced empty without change notification, and
        /// the line is not touched.
        /// </summary>
        public string itemquantityString
        {
            get => _itemquantityString;
            set
            {
                if (item == null) _itemquantityString = "";
                else
                {
                    SetProperty(ref _itemquantityString, value);
                    if (double.TryParse(value, out double r))
                    {
                        // Contract mode caps the quantity at the contract quantity minus what is
                        // already imported. With 100 and 60 imported, entering 50 shows a warning
                        // naming 40 and clears the field. The empty text then zeroes quantity and
                        // totals through the else branch.
                        if (hopDong && r > contractdata.ctd_itemquantity - contractdata.ctd_itemquantityimported)
                        {
                            canhBao = $"Số lượng nhập tối đa: {contractdata.ctd_itemquantity - contractdata.ctd_itemquantityimported};";
                            itemquantityString = "";
                        }
                        else
                        {
                            billdetal.billdetalitemquantity = r;
                            billdetal.sd_itemremainingquantity = r;
                            billdetal.billdetalitemtotalamountvat = billdetal.billdetalitempricevat * (decimal)r;
                            billdetal.billdetalitemtotalamount = billdetal.billdetalitemprice * (decimal)r;
                            // While the line is marked paid, its paid display amount follows the
                            // new pre-VAT total.
                            if(payItem)
                            {
                                billdetalpay = billdetal.billdetalitemtotalamount;
                            }
                        }
                        
                    }
                    else
                    {
                        billdetal.billdetalitemquantity = 0;
                        billdetal.billdetalitemtotalamountvat = 0;
                        billdetal.billdetalitemtotalamount = 0;
                    }
                }
            }
        }
        private System.Windows.Visibility _canshow;
        /// <summary>
        /// Set once in the constructor: visible only for application type 1.
        /// </summary>
        public System.Windows.Visibility canshow
        {
            get => _canshow;
            set
            {
                SetProperty(ref _canshow, value);
            }
        }
        private string _itemmainpricestring;
        /// <summary>
        /// Pre-VAT import price, parsed into billdetalitemprice and multiplied by the current
        /// quantity; 12000 with quantity 3 gives a total of 36000. Text that doesn't parse zeroes
        /// both the price and the total.
        /// </summary>
        public string itemmainpricestring
        {
            get => _itemmainpricestring;
            set
            {
                if (item == null) _itemmainpricestring = "";
                else
                {
                    SetProperty(ref _itemmainpricestring, value);
                    if (decimal.TryParse(value, out decimal r))
                    {
                        billdetal.billdetalitemprice = r;
                        billdetal.billdetalitemtotalamount = r * (decimal)billdetal.billdetalitemquantity;
                        if (payItem)
                        {
                            billdetalpay = billdetal.billdetalitemtotalamount;
                        }
                    }
                    else
                    {
                        billdetal.billdetalitemprice = 0;
                        billdetal.billdetalitemtotalamount = 0;
                    }
                }
            }
        }
        /// <summary>
        /// Checks the pending line's prices before addItem adds it, showing a message and returning
        /// false at the first failure. The tender cap runs only when the GetRequestTender config is
        /// above zero, because only that if sits under the config test. The contract windows apply
        /// in any contract mode, and the last two checks apply in both modes.
        /// </summary>
        public bool checkgia()
        {
            if(Config.getconfignumber(ConfigItem.GetRequestTender)>0)
            if (hopDong && billdetal.billdetalitempricevat > tender.tenderprice)
            {
                MessageBox.Show("Giá nhập lớn hơn giá trúng thầu " + tender.tendercontract+" ("+Money.Amount( tender.tenderprice)+")");
                return false;
            }
            // The VAT import price must lie within 5 below the contract's after-tax price. With
            // 10000, values 9995 to 10000 pass, while 9994 and 10001 fail.
            if ( hopDong &&( billdetal.billdetalitempricevat < contractdata.ctd_itempriceaftertax - 5 || billdetal.billdetalitempricevat > contractdata.ctd_itempriceaftertax))
            {
                MessageBox.Show($"Giá nhập cần trong khoảng ({contractdata.ctd_itempriceaftertax - 5} - {contractdata.ctd_itempriceaftertax})");
                return false;
            } 
            // The sell price gets the same 5-unit window below ctd_itempricemax, which the item
            // setter filled from getSellPrice.
            if (hopDong && (billdetal.itemsellprice < contractdata.ctd_itempricemax - 5 || billdetal.itemsellprice > contractdata.ctd_itempricemax))
            {
                MessageBox.Show($"Giá bán cần trong khoảng ({contractdata.ctd_itempricemax - 5} - {contractdata.ctd_itempricemax})");
                return false;
            }
            // Neither the pre-VAT nor the VAT import price may exceed the sell price.
            if(billdetal.billdetalitemprice > billdetal.itemsellprice)
            {
                MessageBox.Show($"Giá nhập lớn hơn giá bán");
                return false;
            }
            if (billdetal.billdetalitempricevat > billdetal.itemsellprice)
            {
                MessageBox.Show($"Giá nhập lớn hơn giá bán");
                return false;
            }
            return true;
        }
        private string _itempricestring;
        /// <summary>
        /// VAT import price, parsed into billdetalitempricevat and its total. When the line is
        /// payable, the same text is copied into itemmainpricestring, so the pre-VAT price and
        /// total match the VAT ones.
        /// </summary>
        public string itempricestring
        {
            get => _itempricestring;
            set
            {
                if (item == null) _itempricestring = "";
                else
                {
                    SetProperty(ref _itempricestring, value);
                    if (decimal.TryParse(value, out decimal r))
                    {
                        billdetal.billdetalitempricevat = r;
                        billdetal.billdetalitemtotalamountvat = r * (decimal)billdetal.billdetalitemquantity;
                        if (payItem)
                        {
                            billdetalpay = billdetal.billdetalitemtotalamount;
                        }
                    }
                    else
                    {
                        billdetal.billdetalitempricevat = 0;
                        billdetal.billdetalitemtotalamountvat = 0;
                    }
                    if (billdetal.bd_canpay)
                    {
                        itemmainpricestring = itempricestring;
                    }
                }
            }
        }

        private bool _payItem;
        /// <summary>
        /// Marks the pending line paid with its current pre-VAT total, or unpaid with zero. The
        /// quantity and price setters keep billdetalpay in step while this stays true.
        /// </summary>
        public bool payItem
        {
            get => _payItem;
            set
            {
                SetProperty(ref _payItem, value);
                if (value)
                {
                    billdetal.billdetalpayed = true;
                    billdetal.billdetal_paid = billdetal.billdetalitemtotalamount;
                    billdetalpay = billdetal.billdetalitemtotalamount;
                }
                else
                {
                    billdetal.billdetalpayed = false;
                    billdetal.billdetal_paid = 0;
                    billdetalpay = 0;
                }
            }
        }
        private bool _payall;
        /// <summary>
        /// Setting true pays the whole bill at its pre-VAT total and marks every line paid. Setting
        /// false changes nothing at once. The next run of Billdetals_CollectionChanged then sums
        /// only the lines marked paid.
        /// </summary>
        public bool payall
        {
            get => _payall;
            set
            {
                SetProperty(ref _payall, value);
                if (value)
                {
                    bill.bill_paid = bill.billtotalamount;
                    foreach (var billdetal in billdetals)
                    {
                        billdetal.billdetalpayed = true;
                        billdetal.billdetal_paid = billdetal.billdetalitemtotalamount;
                    }
                }
            }
        }
        private bool _canpayall;
        public bool canpayall
        {
            get => _canpayall;
            set
            {
                SetProperty(ref _canpayall, value);
            }
        }
        private string _sd_itemexpiryString;
        /// <summary>
        /// Any non-blank text marks the expiry as entered by the user, which clears
        /// useExpiryDefault. Text that isn't a valid date sets DateTime.MinValue, and addItem then
        /// stays disabled because the expiry must be after today.
        /// </summary>
        public string sd_itemexpiryString
        {
            get => _sd_itemexpiryString;
            set
            {
                SetProperty(ref _sd_itemexpiryString, value);
                if (!string.IsNullOrWhiteSpace(value))
                {
                    useExpiryDefault = false;
                    if (Date.tryConvertDatetime(value, out DateTime dt, "00:00"))
                    {
                        billdetal.sd_itemexpiry = dt;
                    }
                    else
                    {
                        billdetal.sd_itemexpiry = DateTime.MinValue;
                    }
                }    
            }
        }
        private string _billusedatestring;
        /// <summary>
        /// Bill date as text. Text that doesn't parse sets DateTime.MinValue, which disables
        /// CommandChonHopDong. The setter does not reload contracts, contract data or tenders that
        /// were already loaded.
        /// </summary>
        public string billusedatestring
        {
            get => _billusedatestring;
            set
            {
                SetProperty(ref _billusedatestring, value);
                if (!string.IsNullOrWhiteSpace(value))
                {
                    if (Date.tryConvertDatetime(value, out DateTime dt, "00:00"))
                    {
                        bill.billusedate = dt;
                    }
                    else
                    {
                        bill.billusedate = DateTime.MinValue;
                    }
                }
            }
        }
        /// <summary>
        /// True while the expiry is still the default from loadNew; addItem then asks for
        /// confirmation before adding.
        /// </summary>
        public bool useExpiryDefault { get; set; }
        private decimal _billdetalpay;
        /// <summary>
        /// Paid amount shown for the pending line. It equals the line's pre-VAT total while payItem
        /// is true and zero after payItem is set false.
        /// </summary>
        public decimal billdetalpay
        {
            get => _billdetalpay;
            set
            {
                SetProperty(ref _billdetalpay, value);
            }
        }
        /// <summary>
        /// Full item list, loaded in the constructor or by CommandAddItem; items is set from it
        /// directly or as a filtered subset.
        /// </summary>
        IEnumerable<tb_item> itemsgoc;
        /// <summary>
        /// Validates and appends the pending line. It is enabled only when an item is chosen, the
        /// expiry is after today, and quantity and VAT price are positive. It rejects a blank batch
        /// number, and also the same item with the same batch number when that pair is already
        /// listed.
        /// </summary>
        public ICommand addItem
        {
            get => new RelayCommand(obj =>
            {
                if (string.IsNullOrWhiteSpace(billdetal.sd_itemregistrationnumber))
                {
                    MessageBox.Show($"Cần nhập số lô!!!");
                }
                else if (billdetals.Where(x => x.billdetalitemid == billdetal.billdetalitemid && x.sd_itemregistrationnumber == billdetal.sd_itemregistrationnumber).Any())
                {
                    MessageBox.Show(billdetal.billdetalitemname + " với Số lô [" + billdetal.sd_itemregistrationnumber + "] đã được nhập, kiểm tra số lượng hoặc thay đổi số lô hàng");
                }
                else
                {
                    // A default expiry needs confirmation; Cancel leaves the pending line
                    // untouched.
                    if (useExpiryDefault)
                    {
                        if (MessageBox.Show($"Dùng hạn sử dụng mặc định!!!", "Cảnh báo", MessageBoxButton.OKCancel) != MessageBoxResult.OK)
                        {
                            return;
                        }
                    }
                    // An expiry under 91 days after the bill date only shows a warning and does
                    // not stop the add. An expiry 61 days after the bill date warns; one 120 days
                    // after does not.
                    if((billdetal.sd_itemexpiry - bill.billusedate)< TimeSpan.FromDays(91))
                    {
                        MessageBox.Show($"Hạn dùng {billdetal.sd_itemexpiry.ToString("dd/MM/yyyy")} dưới 90 ngày so với ngày hóa đơn {bill.billusedate.ToString("dd/MM/yyyy")}");
                    }
                    // An expiry before the bill date rejects the line. Otherwise the prices are
                    // checked and the order number becomes the next position (3 when two lines
                    // exist). The add raises CollectionChanged to update the bill, and loadNew
                    // starts a fresh pending line.
                    if (billdetal.sd_itemexpiry < bill.billusedate)
                    {
                        MessageBox.Show($"Hạn dùng {billdetal.sd_itemexpiry.ToString("dd/MM/yyyy")} dưới ngày hóa đơn {bill.billusedate.ToString("dd/MM/yyyy")}");
                    }
                    else
                    {
                        if (!checkgia())
                        {
                            return;
                        }
                        billdetal.billdetalordernumber = billdetals.Count + 1;
                        billdetals.Add(billdetal);
                        loadNew();
                    }
                }
            }, arg =>
            {
                if (item == null) return false;
                return billdetal.sd_itemexpiry > DateTime.Today && billdetal.billdetalitemquantity > 0 && billdetal.billdetalitempricevat > 0;
            });
        }
        /// <summary>
        /// Opens the contract choice, allowed only once the bill date text has parsed.
        /// </summary>
        public ICommand CommandChonHopDong
        {
            get => new RelayCommand(obj =>
            {
                enableChonHoaDon = true;
            }, arg =>
            {
                return bill.billusedate != DateTime.MinValue;
            });
        }
        /// <summary>
        /// Saves the bill. In contract mode the VAT total must be at least the invoice total and at
        /// most 1000 above it. With invoicetotal 500000, totals from 500000 to 501000 pass, while
        /// 499999 and 501001 fail. Free mode skips both checks.
        /// </summary>
        public ICommand addItemBanHang
        {
            get => new RelayCommand(obj =>
            {
                if(bill.billtotalamountvat < bill.invoicetotal && hopDong)
                {
                    MessageBox.Show($"Tiền hóa đơn không được lớn hơn tổng tiền {bill.invoicetotal} - {bill.billtotalamountvat}!!!");
                }
                else if(bill.billtotalamountvat - bill.invoicetotal >1000 && hopDong)
                {
                    MessageBox.Show($"Lệch tiền hóa đơn quá {bill.invoicetotal} - {bill.billtotalamountvat} 1000đ!!!");
                }
                else
                {
                    // The lines are copied into the bill only here, just before insertion; the
                    // dialog closes after the success message.
                    bill.billdetals = billdetals.ToList();
                    DataContext.tb_bill.insertBillNhaphang(bill);
                    MessageBox.Show("Thêm thành công!!!");
                    window.Close();
                }
            }, arg =>
            {
                return billdetals.Count>0;
            });
        }
        /// <summary>
        /// When the supplier dialog closes, suppliers are reloaded and the last one in the list is
        /// selected, whatever the dialog's result was.
        /// </summary>
        public ICommand CommandAddSupplier
        {
            get => new RelayCommand(obj =>
            {
                CTSupplier ctSupplier = new CTSupplier();
                ctSupplier.ShowDialog();
                suppliers = tb_supplier.getall().ToList();
                supplier = suppliers.Last();
            }, arg =>
            {
                return true;
            });
        }
        /// <summary>
        /// Only application type 1 opens the representative dialog. Afterwards the last
        /// representative in the reloaded list is selected.
        /// </summary>
        public ICommand CommandAddRepresent
        {
            get => new RelayCommand(obj =>
            {
                if (Account.applicationType == 1)
                {
                    CTRepresent ctRepresent = new CTRepresent();
                    ctRepresent.ShowDialog();
                    represents = tb_represent.getall().ToList();
                    represent = represents.Last();
                }
            }, arg =>
            {
                return true;
            });
        }
        /// <summary>
        /// Opens a dialog for a new enabled item, then reloads items with getItems(-1) instead of
        /// the constructor's getItems(1). It shows that whole list in items in either mode and
        /// selects its last entry, which runs the item setter.
        /// </summary>
        public ICommand CommandAddItem
        {
            get => new RelayCommand(obj =>
            {
                new CTItem(new tb_item() { itemenable=true,itemcanreturn=true,itemtag=new Guid[0]}).ShowDialog();
                itemsgoc = tb_item.getItems(-1);
                items = itemsgoc;
                item = itemsgoc.Last();
            }, arg =>
            {
                return true;
            });
        }
        private Visibility _Showrepresents;
        /// <summary>
        /// Visible only in application type 1 when the GetShowRepresents config is above zero.
        /// </summary>
        public Visibility Showrepresents
        {
            get => _Showrepresents;
            set
            {
                SetProperty(ref _Showrepresents, value);
            }
        }
        /// <summary>
        /// Order matters here. The bill must exist before warehouse, represent and supplier copy
        /// into it. billdetals needs its handler before hopDong clears it. The bill date and
        /// supplier must be set before hopDong = true loads contracts. The earlier supplier
        /// assignment runs while hopDong is still false, so it loads no contracts.
        /// </summary>
        public WindowNhapHoaDonVm(Window wd)
        {
            if (Account.applicationType == 1)
            {
                if (Config.getconfignumber(ConfigItem.GetShowRepresents) > 0)
                {
                    Showrepresents = Visibility.Visible;
                }
                else
                {
                    Showrepresents = Visibility.Hidden;
                }
                canshow = Visibility.Visible;
            }
            else
            {
                canshow = Visibility.Hidden;
                Showrepresents = Visibility.Hidden;
            }
            enableChonHoaDon = false;
            EnableItemPrice = Config.getconfignumber(ConfigItem.GetItemPrice) == 1;
            window = wd;
            bill = new tb_bill() {
                billtypeid = 3,
                billuserid = Account.accountid,
                billusername = Account.accountName
            };
            warehouses = tb_warehouse.getwarehouse();
            if (warehouses.Any()) warehouse = warehouses.First();
            billdetals = new ObservableCollection<tb_billdetal>();
            itemsgoc = tb_item.getItems(1);
            items = itemsgoc;
            if (Account.applicationType == 1) represents = tb_represent.getall().ToList();
            else
            {
                // Outside application type 1 the only representative is a placeholder with a new
                // random id, so represents.First() finds an entry.
                represents = new List<tb_represent>() { new tb_represent() { representid = Guid.NewGuid(), representname = "Không xác định" } };
            }
            suppliers = tb_supplier.getall().ToList();
            represent = represents.First();
            supplier = suppliers.First();
            billdetals.CollectionChanged += Billdetals_CollectionChanged;
            billusedatestring = DateTime.Today.ToString("dd/MM/yyyy");
            // Turning on contract mode starts the dialog with an empty item list until a contract
            // is picked. The loadNew that follows resets a pending line the setter has already
            // made fresh.
            hopDong = true;
            loadNew();
        }
        /// <summary>
        /// Resets the pending line: a new billdetal, a default expiry one year from today, empty
        /// price and quantity text, no item, unpaid. The text fields are cleared while the previous
        /// item is still selected, so their setters write zeros into the new line before item
        /// becomes null.
        /// </summary>
        private void loadNew()
        {
            billdetal = new tb_billdetal();
            sd_itemexpiryString = DateTime.Today.AddYears(1).ToString("dd/MM/yyyy");
            // Must follow the expiry text, whose setter clears this flag.
            useExpiryDefault = true;
            itemmainpricestring = "";
            itemquantityString = "";
            itempricestring = "";
            item = null;
            payItem = false;
        }
        /// <summary>
        /// Recomputes both totals of the pending line from its current prices and quantity.
        /// </summary>
        private void PriceChange()
        {
            billdetal.billdetalitemtotalamountvat = billdetal.billdetalitempricevat * (decimal)billdetal.billdetalitemquantity;
            billdetal.billdetalitemtotalamount = billdetal.billdetalitemprice * (decimal)billdetal.billdetalitemquantity;
        }
        /// <summary>
        /// Recomputes the bill from all lines: VAT and pre-VAT totals, whether the bill can be
        /// paid, the paid amount and both amounts in words. It reads only billdetals, so the event
        /// arguments may be null, as CommandChangePayItem passes them.
        /// </summary>
        private void Billdetals_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if(billdetals!=null)
            {
                bill.billtotalamountvat = billdetals.Sum(x => x.billdetalitemtotalamountvat);
                bill.billtotalamount = billdetals.Sum(x => x.billdetalitemtotalamount);
                // bill_canpay is true only when no line has bd_canpay false, so an empty list
                // gives true. When it is false, payall and every recorded payment are cleared.
                bill.bill_canpay = !billdetals.Where(x => !x.bd_canpay).Any();
                if (!bill.bill_canpay)
                {
                    payall = false;
                    bill.bill_paid = 0;
                    foreach (var x in billdetals)
                    {
                        x.billdetalpayed = false;
                        x.billdetal_paid = 0;
                    }    
                }    
                // With payall, every line counts as fully paid. Otherwise the paid amount is the
                // sum of the totals of the lines marked paid (payItem, CommandChangePayItem).
                if (payall)
                {
                    bill.bill_paid = bill.billtotalamount;
                    foreach (var x in billdetals)
                    {
                        x.billdetalpayed = true;
                        x.billdetal_paid = x.billdetalitemtotalamount;
                    }
                }
                else
                {
                    bill.bill_paid = billdetals.Where(x => x.billdetalpayed).Sum(x => x.billdetalitemtotalamount);
                }
                // The amounts in words take an int. A total above int.MaxValue gets a fixed text,
                // and the cast drops the fraction, so 1500000.75 is spelled as 1500000.
                if (bill.billtotalamountvat > int.MaxValue) bill.billtotalamountinwordsshow = "can't convert";
                else bill.billtotalamountinwordsshow = Money.AmountInWords((int)bill.billtotalamountvat);
                if (bill.billtotalamount > int.MaxValue) bill.billtotalamountinwords = "can't convert";
                else bill.billtotalamountinwords = Money.AmountInWords((int)bill.billtotalamount);
            }
            else
            {
                // Reached only when billdetals is null: totals and words are reset and the bill is
                // marked payable.
                bill.billtotalamountvat = 0;
                bill.billtotalamountinwordsshow = "";
                bill.billtotalamount = 0;
                bill.billtotalamountinwords = "";
                bill.bill_canpay = true;
            }
        }
        public ICommand CommandChangePayItem
        {
            get => new RelayCommand(obj =>
            {
                // Toggles the line's paid flag and paid amount, then reruns the total calculation,
                // because the collection itself does not change.
                selectedItem.billdetalpayed = !selectedItem.billdetalpayed;
                selectedItem.billdetal_paid = selectedItem.billdetalpayed ? selectedItem.billdetalitemtotalamount : 0;
                Billdetals_CollectionChanged(null, null);
            }, arg =>
            {
                return selectedItem != null;
            });
        }
        /// <summary>
        /// Removing the selected line raises CollectionChanged, so the totals are recomputed. The
        /// remaining lines keep their old order numbers.
        /// </summary>
        public ICommand CommandDeleteItem
        {
            get => new RelayCommand(obj =>
            {
                billdetals.Remove(selectedItem);
            }, arg =>
            {
                return selectedItem != null;
            });
        }
        /// <summary>
        /// Writes a template workbook. The first sheet has a title at row index 1, headers at row
        /// index 3 and, at row index 4, the column keys the import looks up. The second sheet lists
        /// the current items, starting at row index 4 with a running number from 0.
        /// </summary>
        public ICommand CommandExportExcelTemplate
        {
            get => new RelayCommand(obj =>
            {
                XSSFWorkbook wbh = new XSSFWorkbook();
                ISheet shth = wbh.CreateSheet();
                IRow rowh = shth.CreateRow(1);
                rowh.CreateCell(0).SetCellValue("Danh sách hàng hóa nhập");
                rowh = shth.CreateRow(3);
                ICell cellh = null;
                string[] headerh = new string[] { "STT", "ID hàng hóa", "Mã hàng hóa", "Số lô", "Hạn dùng", "Mã liên kết", "Giá nhập","Giá bán","Số lượng" };
                int ih = 0;
                foreach (string item in headerh)
                {
                    cellh = rowh.CreateCell(ih, CellType.String);
                    cellh.SetCellValue(item);
                    ih++;
                }
                rowh = shth.CreateRow(4);
                string[] colh = new string[] { "stt", "itemid" ,"itemcode","sd_itemregistrationnumber","sd_itemexpiry","linkcode","itemprice","itemsellprice", "itemquantity" };
                ih = 0;
                foreach (string item in colh)
                {
                    cellh = rowh.CreateCell(ih, CellType.String);
                    cellh.SetCellValue(item);
                    ih++;
                }
                shth = wbh.CreateSheet("Hàng hóa");
                rowh = shth.CreateRow(1);
                rowh.CreateCell(0).SetCellValue("Danh sách hàng hóa");
                string[] headerh1 = new string[] { "STT", "ID hàng hóa", "Mã hàng hóa", "Barcode", "Tên hàng hóa", "Hoạt chất", "Loại", "Đơn vị tính", "Nước sản xuất", "Hãng sản xuất", "Quy cách đóng gói", "Số đăng ký", "Hàm lượng", "Đường dùng" };
                ih = 0;
                rowh = shth.CreateRow(3);
                foreach (string item in headerh1)
                {
                    cellh = rowh.CreateCell(ih);
                    cellh.SetCellValue(item);
                    ih++;
                }
                ih = 4;
                foreach (tb_item itemh in items)
                {
                    rowh = shth.CreateRow(ih);
                    object[] datah = new object[] {
                    ih-4,
                    itemh.itemid,
                    itemh.itemcode,
                    itemh.itembarcode,
                    itemh.itemname,
                    itemh.itemproperties,
                    itemh.itemtypename,
                    itemh.itemunit,
                    itemh.itemcountry,
                    itemh.itemcompany,
                    itemh.itemwrap,
                    itemh.itemnumber,
                    itemh.itemlevel,
                    itemh.itemuse,
                    };
                    for (int index = 0; index < datah.Length; index++)
                    {
                        Excel.setCellValue(rowh.CreateCell(index), datah[index]);
                    }
                    ih++;
                }

                // Nothing is written unless the save dialog returns true; the saved file is then
                // opened with its associated program.
                SaveFileDialog dialog = new SaveFileDialog();
                dialog.Filter = "Excel file (*.xlsx)|*.xlsx";
                if (dialog.ShowDialog().Value)
                {
                    FileStream sw = new FileStream(dialog.FileName, FileMode.Create, FileAccess.Write);
                    wbh.Write(sw, false);
                    sw.Close();
                    Process.Start(dialog.FileName);
                    MessageBox.Show("Đã xuất file!!!");
                }

            }, arg =>
            {

                // Export and import are enabled only in free mode with no lines entered.
                return billdetals.Count == 0 && !hopDong;
            });
        }
        /// <summary>
        /// Reads lines from the first sheet of an .xlsx file. Row index 4 holds the column keys,
        /// resolved through Excel.getIndex, and data starts at row index 5. The first bad row shows
        /// a message and ends the import with nothing added, because lines go to billdetals only
        /// after every row passes.
        /// </summary>
        public ICommand CommandImportExcelTemplate
        {
            get => new RelayCommand(obj =>
            {
                if(items==null)
                {
                    MessageBox.Show("Không có danh sách hàng hóa\r\nHủy import excel!!!","Cảnh báo");
                    return;
                }
                var ibs = new List<tb_billdetal>();
                OpenFileDialog dialog = new OpenFileDialog();
                if (dialog.ShowDialog().Value)
                {
                    XSSFWorkbook workbook;
                    ISheet sheet;
                    using (FileStream file = new FileStream(dialog.FileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        if (dialog.FileName.EndsWith("xlsx"))
                        {
                            workbook = new XSSFWorkbook(file);
                            sheet = workbook.GetSheetAt(0);
                        }
                        else
                        {
                            MessageBox.Show("Sai định dạng file!!!");
                            return;
                        }    
                    }
                    IRow rowh =sheet.GetRow(4);
                    int stt = Excel.getIndex(rowh,"stt");
					int itemid = Excel.getIndex(rowh, "itemid");
					int itemcode = Excel.getIndex(rowh, "itemcode");
					int sd_itemregistrationnumber = Excel.getIndex(rowh, "sd_itemregistrationnumber");
					int sd_itemexpiry = Excel.getIndex(rowh, "sd_itemexpiry");
					int linkcode = Excel.getIndex(rowh, "linkcode");
					int itemprice = Excel.getIndex(rowh, "itemprice");
					int itemsellprice = Excel.getIndex(rowh, "itemsellprice");
					int itemquantity = Excel.getIndex(rowh, "itemquantity");
                    // LastRowNum is the last row index, so five data rows at indexes 5 to 9 show
                    // 9.
                    if (MessageBox.Show($"Số lượng dòng excel: {sheet.LastRowNum}", "Cảnh báo", MessageBoxButton.OKCancel) == MessageBoxResult.Cancel)
                    {
                        return;
                    }
                    for (int i = 5; i < sheet.LastRowNum+1; i++)
                    {
                        var rowd = sheet.GetRow(i);
                        // A cell that doesn't parse as a Guid leaves Guid.Empty and stops the
                        // import.
                        Guid.TryParse(Excel.getCellString(rowd, itemid), out Guid itemid_);
                        if (itemid_ == Guid.Empty)
                        {
                            MessageBox.Show($"ItemID = Empty Tại dòng {i+1}\r\nHủy import excel!!!", "Cảnh báo");
                            return;
                        }
                        // The item must be in items as currently listed.
                        var itemsf = items.Where(x => x.itemid == itemid_);
                        if (!itemsf.Any())
                        {
                            MessageBox.Show($"Không tim thấy ItemID = {itemid_} Tại dòng {i+1}\r\nHủy import excel!!!", "Cảnh báo");
                            return;
                        }
                        var itemFind = itemsf.First();
                        var billdetail = new tb_billdetal();
                        billdetail.billdetalordernumber = i - 4;
                        billdetail.billdetalitemid = itemFind.itemid;
                        billdetail.billdetalitemcode = itemFind.itemcode;
                        billdetail.billdetalitemname = itemFind.itemname;
                        billdetail.billdetalitemunit = itemFind.itemunit;
                        billdetail.bd_canpay = itemFind.itemselltypeid == 1;
                        billdetail.sd_itemregistrationnumber =Excel.getCellString(rowd, sd_itemregistrationnumber);
                        if(string.IsNullOrWhiteSpace(billdetail.sd_itemregistrationnumber))
                        {
                            MessageBox.Show($"Số đăng ký không được để trống Tại dòng {i + 1}\r\nHủy import excel!!!", "Cảnh báo");
                            return;
                        }
                        if(!Date.tryConvertDatetime(Excel.getCellString(rowd, sd_itemexpiry),out DateTime dt,"00:00"))
                        {
                            MessageBox.Show($"Hạn dùng không đúng định dạng dd/MM/yyyy tại dòng {i + 1}\r\nHủy import excel!!!", "Cảnh báo");
                            return;
                        }
                        billdetail.sd_itemexpiry = dt;
                        // The single import price column fills both the pre-VAT and VAT prices, so
                        // both totals come out equal.
                        billdetail.billdetalitemprice = (decimal)Excel.getCellNumber(rowd, itemprice);
                        billdetail.billdetalitempricevat = (decimal)Excel.getCellNumber(rowd, itemprice);
                        if (billdetail.billdetalitempricevat<=0)
                        {
                            MessageBox.Show($"Giá nhập <= 0 tại dòng {i + 1}\r\nHủy import excel!!!", "Cảnh báo");
                            return;
                        }
                        billdetail.itemsellprice = (decimal)Excel.getCellNumber(rowd, itemsellprice);
                        // The sell price must be strictly higher than the import price; 12000
                        // against 12000 fails.
                        if (billdetail.itemsellprice <= billdetail.billdetalitempricevat)
                        {
                            MessageBox.Show($"Giá bán <= Giá nhập tại dòng {i + 1}\r\nHủy import excel!!!", "Cảnh báo");
                            return;
                        }
                        billdetail.billdetalitemquantity = Excel.getCellNumber(rowd, itemquantity);
                        if (billdetail.billdetalitemquantity <=0)
                        {
                            MessageBox.Show($"Số lượng <= 0 tại dòng {i + 1}\r\nHủy import excel!!!", "Cảnh báo");
                            return;
                        }
                        billdetail.sd_itemremainingquantity = billdetail.billdetalitemquantity;
                        billdetail.billdetalitemtotalamount = (decimal)billdetail.billdetalitemquantity * billdetail.billdetalitemprice;
                        billdetail.billdetalitemtotalamountvat = (decimal)billdetail.billdetalitemquantity * billdetail.billdetalitempricevat;

                        ibs.Add(billdetail);
                    }
                    workbook.Close();
                    // Each Add raises CollectionChanged, so the bill totals are recomputed once
                    // per imported line.
                    foreach (var billdetail in ibs)
                    {
                        billdetals.Add(billdetail);
                    }    
                }
            }, arg =>
            {
                return billdetals.Count == 0 && !hopDong;
            });
        }
    }
}
