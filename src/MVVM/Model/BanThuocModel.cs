/*
 * Holds the state of one medicine-sale tab: the warehouse, item, stock lot, customer, doctor, bill
 * and its detail rows, plus the quantity the user types. Calling init with warehouseid already set
 * loads the lookup lists and starts an empty bill; on the first call in the process it also picks
 * the device for showing payment QR codes. Picking an item recomputes the stock still free after
 * the rows already on the bill, chooses one lot, and sets the item price. That lot's quantity then
 * caps what soluongString accepts, while the customer and doctor setters copy their fields into
 * the current bill.
 */
using medicine.DataContext;
using medicine.Dialog;
using medicine.Resources;
using SimHub.BitmapDisplay.Core;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace medicine.MVVM.Model
{
    public class BanThuocModel : ModelBase
    {
        /// <summary>
        /// Static, so every tab shares one QR device choice; init runs device detection only while
        /// this is still init.
        /// </summary>
        public static SelectShowQr selectShowQr = SelectShowQr.init;
        public static WindowShowQrBank QrBank = null;
        public static AX206Service aX206Service;

        private BitmapImage _ImgQrCode;
        public BitmapImage ImgQrCode
        {
            get => _ImgQrCode;
            set => SetProperty(ref _ImgQrCode, value);
        }
        private int _key;
        public int key
        {
            get => _key;
            set => SetProperty(ref _key, value);
        }
        private string _TabName;
        public string TabName
        {
            get => _TabName;
            set => SetProperty(ref _TabName, value);
        }
        private Guid _warehouseid;
        public Guid warehouseid
        {
            get => _warehouseid;
            set => SetProperty(ref _warehouseid, value);
        }
        private tb_storedetal _storedetal;
        public tb_storedetal storedetal
        {
            get => _storedetal;
            set => SetProperty(ref _storedetal, value);
        }
        private List<tb_storedetal> _storedetals;
        public List<tb_storedetal> storedetals
        {
            get => _storedetals;
            set => SetProperty(ref _storedetals, value);
        }
        private List<tb_item> _Items;
        public List<tb_item> items
        {
            get => _Items;
            set => SetProperty(ref _Items, value);
        }
        private tb_item _Item;
        public tb_item item
        {
            get => _Item;
            set
            {
                SetProperty(ref _Item, value);
                if (value != null)
                {
                    // Starts from a fresh lot list for the item in this warehouse, or an empty
                    // list when the lookup returns null.
                    storedetals = tb_storedetal.getStore(value.itemid, warehouseid)?.ToList() ?? new List<tb_storedetal>();
                    // Sums the quantities of bill rows per lot, so that stock already placed on
                    // this bill is not offered again.
                    var GroupBy = this.billdetals?.GroupBy(x => x.billdetalstoredetalid).Select(y => new tb_storedetal()
                    {
                        storedetalid = y.First().billdetalstoredetalid,
                        sd_itemquantity = y.Sum(z => z.billdetalitemquantity)
                    });
                    foreach (var item in this.storedetals)
                    {
                        foreach (var item1 in GroupBy)
                        {
                            if (item.storedetalid == item1.storedetalid)
                            {
                                // Example: a lot with 10 remaining and two bill rows of 3 and 4 on
                                // that lot is left with 3.
                                item.sd_itemremainingquantity -= item1.sd_itemquantity;
                            }
                        }
                    }
                    // Lots with nothing left are dropped; if none remain, the user is told and the
                    // item selection is cleared.
                    storedetals=storedetals.Where(x=>x.sd_itemremainingquantity>0).ToList();
                    if(storedetals==null || storedetals.Count == 0)
                    {
                        System.Windows.MessageBox.Show($"Hết số lượng trong kho!!!");
                        // This sets the item property itself, whose null branch clears storedetal.
                        item = null;
                        return;
                    }
                    if (value.tylenho >= 0)
                    {
                        var thudanh = tb_storedetal.getSLDaBan(value.itemid);

                        if (thudanh != null)
                        {
                            // The cast to double keeps the integer counts from truncating, and a
                            // zero ton gives 0 instead of dividing by zero. Example: hd 30 and ton
                            // 200 give 15, so with tylenho 20 the first branch runs.
                            var ratio = thudanh.ton == 0 ? 0 : (double)thudanh.hd / thudanh.ton * 100;
                            if (ratio < value.tylenho)
                            {
                                // Below the threshold, a lot with a contract id is preferred;
                                // otherwise the first remaining lot is used.
                                var storedetalhd = storedetals.Where(x => x.sd_contractdataid != Guid.Empty);
                                if (storedetalhd.Any())
                                {
                                    storedetal = storedetalhd.First();

                                }
                                else
                                {
                                    storedetal = storedetals.First();
                                }

                            }
                            else
                            {
                                // At or above the threshold, a lot without a contract id is
                                // preferred instead.
                                var storedetalhd = storedetals.Where(x => x.sd_contractdataid == Guid.Empty);
                                if (storedetalhd.Any())
                                {
                                    storedetal = storedetalhd.First();
                                }
                                else
                                {
                                    storedetal = storedetals.First();
                                }
                            }
                        }
                        else
                        {
                            storedetal = storedetals.First();
                        }
                    }
                    else
                    {
                        storedetal = storedetals.First();
                    }
                    // Overwrites the chosen lot's quantity with the total still free over all
                    // lots, and this total is the cap soluongString checks. Example: lots with 3
                    // and 5 left give 8.
                    storedetal.sd_itemquantity = storedetals.Sum(x => x.sd_itemremainingquantity);
                    // A config value of 1 takes the price from the chosen lot; any other value
                    // looks it up by item id.
                    if (Config.getconfignumber(ConfigItem.GetItemPrice) == 1)
                    {
                        item.itemprice = storedetal.sd_itemsellprice;
                    }
                    else
                    {
                        item.itemprice = tb_itemprice.getPriceItem(value.itemid);
                    }
                    // Flipping the flag changes its value every time, so PropertyChanged fires on
                    // each item pick even if the flag was already true.
                    IsSoLuongFocused = !IsSoLuongFocused;
                }
                else
                {
                    this.storedetal = null;
                }
            }
        }
        private bool _IsSoLuongFocused;
        public bool IsSoLuongFocused
        {
            get => _IsSoLuongFocused;
            set => SetProperty(ref _IsSoLuongFocused, value);
        }
        private bool _IsItemFocused;
        public bool IsItemFocused
        {
            get => _IsItemFocused;
            set => SetProperty(ref _IsItemFocused, value);
        }
        private bool _IsKhachDuaFocused;
        public bool IsKhachDuaFocused
        {
            get => _IsKhachDuaFocused;
            set => SetProperty(ref _IsKhachDuaFocused, value);
        }
        private bool _IsBacSyFocused;
        public bool IsBacSyFocused
        {
            get => _IsBacSyFocused;
            set => SetProperty(ref _IsBacSyFocused, value);
        }
        private bool _IsCustomerFocused;
        public bool IsCustomerFocused
        {
            get => _IsCustomerFocused;
            set => SetProperty(ref _IsCustomerFocused, value);
        }
        private List<tb_customer> _Customers;
        public List<tb_customer> customers
        {
            get => _Customers;
            set => SetProperty(ref _Customers, value);
        }
        private tb_customer _Customer;
        public tb_customer customer
        {
            get => _Customer;
            set
            {
                // The setters below write into bill, so bill must exist first; init creates it.
                SetProperty(ref _Customer, value);
                if (value != null)
                {
                    this.bill.billbuyer = value.customername;
                    this.bill.billphonenumber = value.customerphonenumber;
                    this.bill.billaddress = value.customeraddress;
                    this.bill.billbuyercode = value.customercode;
                    this.bill.billbuyerage = value.customerage;
                }
                else
                {
                    // Clearing the customer blanks the buyer fields instead of leaving the
                    // previous customer's data on the bill.
                    this.bill.billbuyer = "";
                    this.bill.billphonenumber = "";
                    this.bill.billaddress = "";
                    this.bill.billbuyercode = "";
                    this.bill.billbuyerage = "";
                }
            }
        }

        private List<tb_user> _Docters;
        public List<tb_user> docters
        {
            get => _Docters;
            set => SetProperty(ref _Docters, value);
        }
        private tb_user _Docter;
        public tb_user docter
        {
            get => _Docter;
            set
            {
                SetProperty(ref _Docter, value);
                if (value != null)
                {
                    this.bill.billimportagentgroupid = value.usergroupid;
                    this.bill.billimportagentgroupname = value.usergroup;
                    this.bill.billimportagentid = value.userid;
                    this.bill.billimportagentname = value.username;
                }
                else
                {
                    // Clearing the doctor resets the ids to Guid.Empty and the names to empty
                    // strings.
                    this.bill.billimportagentgroupid = Guid.Empty;
                    this.bill.billimportagentgroupname = "";
                    this.bill.billimportagentid = Guid.Empty;
                    this.bill.billimportagentname = "";
                }
            }
        }
        private tb_bill _Bill;
        public tb_bill bill
        {
            get => _Bill;
            set => SetProperty(ref _Bill, value);
        }
        private ObservableCollection<tb_billdetal> _Billdetals;
        public ObservableCollection<tb_billdetal> billdetals
        {
            get => _Billdetals;
            set => SetProperty(ref _Billdetals, value);
        }
        private List<tb_billdetal> _BilldetalsFull;
        public List<tb_billdetal> billdetalsfull
        {
            get => _BilldetalsFull;
            set => SetProperty(ref _BilldetalsFull, value);
        }
        private RangeObservableCollection<tb_itemtag> _itemtags;
        public RangeObservableCollection<tb_itemtag> itemtags
        {
            get => _itemtags;
            set => SetProperty(ref _itemtags, value);
        }
        public IEnumerable<tb_itemtag> allitemtags;
        private tb_billdetal _Billdetal;
        public tb_billdetal billdetal
        {
            get => _Billdetal;
            set => SetProperty(ref _Billdetal, value);
        }
        private IEnumerable<tb_bank> _Banks;
        public IEnumerable<tb_bank> banks
        {
            get => _Banks;
            set => SetProperty(ref _Banks, value);
        }



        public ICommand choseBank
        {
            // Each read builds a new RelayCommand, and it can always run.
            get => new RelayCommand(ChoseBankExec, CanChoseBank);
        }
        private void ChoseBankExec(object obj)
        {
            // The parameter must be an object array holding the bank at index 0 and, optionally, a
            // window at index 1.
            object[] os = (object[])obj;
            var bank = (tb_bank)os[0];
            System.Windows.Window w = os[1] as System.Windows.Window;
            if (bank != null)
            {
                // The window is closed only when a bank was passed.
                w?.Close();
            }
        }

        private bool CanChoseBank(object arg) => true;

        private Brush _TabItemColor;
        public Brush TabItemColor
        {
            get => _TabItemColor;
            set => SetProperty(ref _TabItemColor, value);
        }
        private Brush _TabItemColorBG;
        public Brush TabItemColorBG
        {
            get => _TabItemColorBG;
            set => SetProperty(ref _TabItemColorBG, value);
        }
        private string _SoluongString;
        public string soluongString
        {
            get => _SoluongString;
            set
            {
                SetProperty(ref _SoluongString, value);
                // Text that does not parse as an integer sets soluong to 0.
                if (int.TryParse(value, out int sl))
                {
                    if (this.storedetal != null)
                    {
                        // Example: with 12 free, typing 15 clears the text; that assignment
                        // re-enters this setter, fails to parse and sets soluong to 0.
                        if (sl > this.storedetal.sd_itemquantity)
                        {
                            this.soluongString = "";
                            return;
                        }
                    }
                    this.soluong = sl;
                }
                else
                {
                    this.soluong = 0;
                }
            }
        }
        private int _Soluong;
        public int soluong
        {
            get => _Soluong;
            set => SetProperty(ref _Soluong, value);
        }



        private bool _NotWaitCharge;
        public bool NotWaitCharge
        {
            get => _NotWaitCharge;
            set => SetProperty(ref _NotWaitCharge, value);
        }
        private decimal _TotalAmout;
        public decimal TotalAmout
        {
            get => _TotalAmout;
            set => SetProperty(ref _TotalAmout, value);
        }


        public BanThuocModel()
        {

        }
        public void init()
        {
            this.allitemtags = tb_itemtag.getAllTags();
            this.itemtags = new RangeObservableCollection<tb_itemtag>();
            // The lists and the bill use warehouseid, so it must be set before init is called.
            this.items = tb_item.getItemsFromWareHouse(warehouseid);
            this.customers = tb_customer.getAll();
            this.docters = tb_user.getDocters();
            this.banks = tb_bank.getBanks(Account.accountid,warehouseid);
            this.bill = new tb_bill();
            this.bill.warehouseid = warehouseid;
            this.billdetals = new ObservableCollection<tb_billdetal>();
            // Detection runs once per process: after a device is chosen, later tabs reuse the
            // static choice.
            if (selectShowQr != SelectShowQr.init)
            {
                return;
            }
            ConnectRequest connectRequest = new ConnectRequest();
            aX206Service = new AX206Service();
            var aa = aX206Service.ConnectToScreen(connectRequest);
            // A non-blank model name means a screen answered, so it is chosen and blanked.
            if (!string.IsNullOrWhiteSpace(aa.ModelName))
            {
                selectShowQr = SelectShowQr.typec35;
                aX206Service.WhiteScreen();
                return;
            }
            // A non-blank result from the COM check is passed to the COM monitor setup before its
            // default screen is shown.
            var a = ExternalMonitorByCOM.CheckMonitorCom();
            if (!string.IsNullOrWhiteSpace(a))
            {
                selectShowQr = SelectShowQr.comipsv2;
                ExternalMonitorByCOM.init(a);
                ExternalMonitorByCOM.ShowDefault();
                return;

            }
            // With neither one found, QR codes go to the 7-inch monitor: a window on the second
            // screen when there is one.
            selectShowQr = SelectShowQr.monitor7inch;
            QrBank = new WindowShowQrBank();
            // The window moves to the first non-primary screen; with a single screen it keeps its
            // default position.
            var screen = WpfScreen.AllScreens().FirstOrDefault(x => !x.IsPrimary);
            if (screen != null)
            {
                QrBank.Left = screen.WorkingArea.Left;
                QrBank.Top = screen.WorkingArea.Top;
            }
            QrBank.Show();
        }
    }
}
