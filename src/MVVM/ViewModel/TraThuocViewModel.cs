/*
 * Runs a counter screen where a customer hands back medicine and may buy more in the same visit,
 * keeping two bills side by side: the inherited sale bill with its lines, and a return bill with
 * its own lines. Picking a return item loads the lots it can go back to, the typed quantity is
 * checked against those lots, and adding spreads it across them as return lines. Collection-change
 * handlers keep each bill's totals and the net TotalAmout (sale minus return) current. Cash
 * payment stores the return bill, then the sale bill, and prints both. Transfer only shows a bank
 * QR and sets NotWaitCharge to false, after which payCharge or payChargeWithCustomAccount store
 * and print; loadNew resets everything after each payment or cancel.
 */
using System.Linq;
using System;
using medicine.DataContext;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using medicine.Dialog;
using medicine.Resources;
using medicine.Document;
using System.Windows;
using medicine.MVVM.View;
using medicine.MVVM.Model;
using System.IO;
using System.Windows.Input;
using System.Windows.Media;

namespace medicine.MVVM.ViewModel
{
    /// <summary>
    /// Builds on BanThuocModel for the sale half (bill, billdetals, item, soluong, customers,
    /// banks, NotWaitCharge) and adds a parallel set of members for the return half.
    /// </summary>
    class TraThuocViewModel : BanThuocModel
    {
        #region Field
        private tb_bill _BillReturn;
        private ObservableCollection<tb_billdetal> _BilldetalsReturn;
        private bool _IsSoLuongReturnFocused;
        private bool _IsItemReturnFocused;

        private List<tb_item> _ItemsReturn;
        private tb_item _ItemReturn;
        private RangeObservableCollection<tb_storedetal> _storedetalReturns;
        private string _SoluongStringReturn;
        private int _SoluongReturn;


        #endregion

        #region thuoc tinh phan ban
        #region thuoc tinh an thi hoan tra
        /// <summary>
        /// The bill that return lines are saved under; its totals are written by
        /// BilldetalsReturn_CollectionChanged, and its buyer and user fields are copied from the
        /// sale bill only at payment time.
        /// </summary>
        public tb_bill billReturn { get => _BillReturn; set { SetProperty(ref _BillReturn, value); } }

        /// <summary>
        /// Return lines, one per lot touched; the same item can appear several times with different
        /// lots and prices.
        /// </summary>
        public ObservableCollection<tb_billdetal> billdetalsReturn { get => _BilldetalsReturn; set { SetProperty(ref _BilldetalsReturn, value); } }

        /// <summary>
        /// Only toggled, never read here: flipping guarantees the value differs from the old one,
        /// so every request to focus the return quantity box is a real change.
        /// </summary>
        public bool IsSoLuongReturnFocused { get => _IsSoLuongReturnFocused; set => SetProperty(ref _IsSoLuongReturnFocused, value); }

        public bool IsItemReturnFocused { get => _IsItemReturnFocused; set => SetProperty(ref _IsItemReturnFocused, value); }
        /// <summary>
        /// Loaded once in the constructor from tb_item.getItems(0) and not refreshed afterwards.
        /// </summary>
        public List<tb_item> itemsReturn { get => _ItemsReturn; set { SetProperty(ref _ItemsReturn, value); } }
        #endregion
        #region thuoc tinh phan hoan tra


        /// <summary>
        /// Selecting an item is gated twice: by account type and returnability, then by whether any
        /// lot still has quantity to take back; a rejected item leaves this property null.
        /// </summary>
        public tb_item itemReturn
        {
            get => _ItemReturn;
            set
            {
                if (value != null)
                {
                    // Accounts with type 1 or 2 pass this check for any item; higher types can
                    // only pick items marked returnable.
                    if (Account.accounttype > 2 && value.itemcanreturn == false)
                    {
                        MessageBox.Show("Thuốc không được hoàn  trả!!!", "Cảnh báo");
                        SetProperty(ref _ItemReturn, null);
                    }
                    else
                    {
                        // Reloads the returnable lots for this item and warehouse, less what the
                        // return lines already take from each lot. An item with no lots left is
                        // rejected, so itemReturn is set only when stock can come back.
                        storedetalRenturns.Clear();
                        var lots = tb_storedetal.getStoreReturn(value.itemid, warehouseid).ToList();
                        // Example: a lot with 10 remaining, of which return lines already hold 4
                        // at that lot's sell price, is offered with 6. Lines are matched on both
                        // lot id and price, so a line at another price does not reduce the lot.
                        foreach (var lot in lots)
                            lot.sd_itemremainingquantity -= billdetalsReturn.Where(x => x.billdetalstoredetalid == lot.storedetalid && x.billdetalitemprice == lot.sd_itemsellprice).Sum(x => x.billdetalitemquantity);
                        storedetalRenturns.AddRange(lots.Where(x => x.sd_itemremainingquantity > 0));
                        if (storedetalRenturns.Count() > 0)
                        {
                            SetProperty(ref _ItemReturn, value);
                            // Moves focus to the quantity box once a usable item is set.
                            IsSoLuongReturnFocused = !IsSoLuongReturnFocused;
                        }
                        else
                        {
                            MessageBox.Show("Không có số lượng hoàn trả!!!");
                            SetProperty(ref _ItemReturn, null);
                        }
                    }
                }
                else
                {
                    // Clearing the item does not clear storedetalRenturns; AddItemReturnExec
                    // clears that list itself after nulling the item.
                    SetProperty(ref _ItemReturn, null);
                }
            }
        }

        /// <summary>
        /// Lots the current return item can go back to, already reduced by existing return lines;
        /// AddItemReturnExec walks them in this order.
        /// </summary>
        public RangeObservableCollection<tb_storedetal> storedetalRenturns { get => _storedetalReturns; set { SetProperty(ref _storedetalReturns, value); } }
        /// <summary>
        /// Computed property: StoredetalRenturns_CollectionChanged raises its change notice,
        /// because nothing else would tell the view the sum moved.
        /// </summary>
        public double TotalQuantityReturn => storedetalRenturns.Sum(x => x.sd_itemremainingquantity);
        /// <summary>
        /// Text bound to the return quantity box; each edit resets soluongReturn, which is what
        /// CanAddItemReturn actually checks.
        /// </summary>
        public string soluongStringReturn
        {
            get => _SoluongStringReturn; set
            {
                SetProperty(ref _SoluongStringReturn, value);
                // Example with 6 returnable in total: "5" gives 5; "8" exceeds the lots and "abc"
                // fails to parse, so both give 0. "-3" parses and passes the sum test, giving -3,
                // which CanAddItemReturn still rejects because it needs more than 0.
                if (int.TryParse(value, out int result))
                {
                    if (storedetalRenturns.Sum(x => x.sd_itemremainingquantity) >= result)
                    {
                        soluongReturn = result;
                        return;
                    }
                }
                soluongReturn = 0;
            }
        }
        public int soluongReturn { get => _SoluongReturn; set { SetProperty(ref _SoluongReturn, value); } }

        #endregion
        #region Thuoc tinh giao dien
        /// <summary>
        /// The screen this view model drives; its DataContext is set only on its first Loaded
        /// event.
        /// </summary>
        public View.UCTraThuoc wd { get; private set; }
        #endregion
        #endregion

        #region khởi tạo
        /// <summary>
        /// Setup order matters: init() runs before billdetals.CollectionChanged is subscribed, and
        /// the += would throw if billdetals were still null. billReturn exists before its handler
        /// is attached, because that handler writes into it.
        /// </summary>
        public TraThuocViewModel(int _keystt, Guid _warehouse)
        {

            warehouseid = _warehouse;
            init();
            this.key = _keystt;
            TabName = "Trả thuốc";
            wd = new View.UCTraThuoc();
            wd.Loaded += Wd_Loaded;

            // Item list for the return picker, separate from the sale item list kept by the base
            // class.
            itemsReturn = tb_item.getItems(0);

            TabItemColorBG = (Brush)FindResource.Find("SecundaryBlue");
            TabItemColor = (Brush)FindResource.Find("PrimaryBlue");

            // Created before its handler is attached, so adding lines later always recalculates
            // billReturn.
            billdetalsReturn = new ObservableCollection<tb_billdetal>();

            billReturn = new tb_bill();
            billReturn.warehouseid = warehouseid;
            billdetals.CollectionChanged += Billdetals_CollectionChanged;

            billdetalsReturn.CollectionChanged += BilldetalsReturn_CollectionChanged;

            // Created here rather than in init() or loadNew, so one instance lives for the whole
            // screen and is only cleared.
            storedetalRenturns = new RangeObservableCollection<tb_storedetal>();
            storedetalRenturns.CollectionChanged += StoredetalRenturns_CollectionChanged;

        }



        private void StoredetalRenturns_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged(nameof(TotalQuantityReturn));
        }
        #endregion

        #region phan su kien


        /// <summary>
        /// Unsubscribing at the end makes this run once, even though WPF raises Loaded again
        /// whenever the control is re-shown, for example on tab switches. The DataContext is
        /// therefore bound once and the screen is not reset by a later Loaded.
        /// </summary>
        private void Wd_Loaded(object sender, RoutedEventArgs e)
        {
            wd.DataContext = this;
            IsItemReturnFocused = !IsItemReturnFocused;
            loadNew();
            wd.Loaded -= Wd_Loaded;
        }

        /// <summary>
        /// Recomputes the return bill from its lines on every add, remove or clear. The return bill
        /// keeps no separate VAT or change: VAT total and cash both equal the line sum.
        /// </summary>
        private void BilldetalsReturn_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (billdetalsReturn != null)
            {
                if (billdetalsReturn.Count > 0)
                {
                    // Colours the tab once lines exist; an emptied list does not restore the
                    // colour here, only loadNew does.
                    TabItemColor = (Brush)FindResource.Find("SecundaryCyan");
                }
                billReturn.billtotalamount = billdetalsReturn.Sum(x => x.billdetalitemtotalamount);
                // The (int) cast drops any fractional part before the amount is written in words.
                billReturn.billtotalamountinwords = Money.AmountInWords((int)billReturn.billtotalamount);
            }
            else
            {
                billReturn.billtotalamount = 0m;
                billReturn.billtotalamountinwords = string.Empty;
            }
            billReturn.billtotalamountinwordsshow = billReturn.billtotalamountinwords;
            billReturn.billtotalamountvat = billReturn.billtotalamount;
            billReturn.billcash = billReturn.billtotalamountvat;

            // Example: sale lines of 150,000 and return lines of 40,000 give TotalAmout 110,000; a
            // larger return makes it negative.
            TotalAmout = bill.billtotalamount - billReturn.billtotalamount;
        }

        /// <summary>
        /// Sale-side counterpart of the return handler. AddItemExec also calls it with null
        /// arguments, which it ignores, after changing a line in place, because editing a line's
        /// fields raises no CollectionChanged on the collection.
        /// </summary>
        private void Billdetals_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (billdetals != null)
            {
                if (billdetals.Count > 0)
                {
                    TabItemColor = (Brush)FindResource.Find("SecundaryCyan");
                }
                bill.billtotalamount = billdetals.Sum(x => x.billdetalitemtotalamount);
                bill.billtotalamountinwords = Money.AmountInWords((int)bill.billtotalamount);
            }
            else
            {
                bill.billtotalamount = 0m;
                bill.billtotalamountinwords = string.Empty;
            }
            bill.billtotalamountvat = bill.billtotalamount;
            bill.billtotalamountinwordsshow = bill.billtotalamountinwords;
            // Both handlers write the same net figure, so TotalAmout stays right whichever list
            // changed last.
            TotalAmout = bill.billtotalamount - billReturn.billtotalamount;
        }

        /// <summary>
        /// Resets the screen for a new customer. The new bills are created before the collections
        /// are cleared, so the Clear events run the handlers against the fresh bills and leave them
        /// with zero totals and amounts in words for 0. NotWaitCharge returns to true, ending any
        /// pending transfer state.
        /// </summary>
        private void loadNew()
        {
            NotWaitCharge = true;
            TabItemColor = (Brush)FindResource.Find("PrimaryBlue");
            // Goes through the itemReturn setter's null branch, so no lot lookup or message runs.
            itemReturn = null;
            item = null;
            bill = new tb_bill();
            bill.warehouseid = warehouseid;
            // Type 1 marks the sale bill; the return bill gets type 2 only at payment.
            bill.billtypeid = 1;
            billReturn = new tb_bill();
            billReturn.warehouseid = warehouseid;
            billdetals.Clear();
            billdetalsReturn.Clear();
            soluongString = "";
            soluongStringReturn = "";
            // Customer and doctor default to the first entry of each list; an empty list leaves
            // the previous selection untouched.
            if (customers.Any())
            {
                customer = customers.First();
            }
            if (docters.Any())
            {
                docter = docters.First();
            }
            bill.invoicepaymethod = "Tiền mặt";
            IsItemReturnFocused = !IsItemReturnFocused;
        }
        #region Kich hoạt các nút lệnh
        #region add items
        /// <summary>
        /// A new RelayCommand is built on every read of the property; the command holds no state of
        /// its own, so this only affects identity.
        /// </summary>
        public ICommand AddItem
        {
            get => new RelayCommand(AddItemExec, CanAddItem);
        }


        /// <summary>
        /// When the item is already on the bill, only its quantity and amount grow, at that line's
        /// original price and lot. Example: 2 units at 5,000 (10,000) plus 3 more become 5 units
        /// and 25,000. Otherwise a new line is appended, numbered by its position (i equals the
        /// count when no match was found).
        /// </summary>
        private void AddItemExec(object state)
        {
            var i = 0;
            for (; i < billdetals.Count(); i++)
            {
                if (billdetals[i].billdetalitemid == item.itemid)
                {
                    billdetals[i].billdetalitemquantity += soluong;
                    billdetals[i].billdetalitemtotalamount += (decimal)soluong * billdetals[i].billdetalitemprice;
                    Billdetals_CollectionChanged(null, null);
                    break;
                }
            }
            if (i == billdetals.Count())
            {
                billdetals.Add(new tb_billdetal
                {
                    billdetalordernumber = i + 1,
                    billdetalitemid = item.itemid,
                    billdetalitemcode = item.itemcode,
                    billdetalitemname = item.itemcanreturn ? item.itemname : item.itemname + " (*)",
                    billdetalitemunit = item.itemunit,
                    billdetalitemquantity = soluong,
                    billdetalitemprice = item.itemprice,
                    billdetalstoredetalid = storedetal.storedetalid,
                    billdetalitemtotalamount = (decimal)soluong * item.itemprice,
                    contractdataid = storedetal.sd_contractdataid

                });
            }
            soluongString = "";
            item = null;
            IsItemFocused = !IsItemFocused;
        }

        private bool CanAddItem(object state)
        {
            // Blocked while a transfer payment is pending (NotWaitCharge false), so the sale lines
            // cannot change after the QR is shown.
            return soluong > 0 && item != null && NotWaitCharge;
        }
        #endregion
        #region add items return
        public ICommand AddItemReturn
        {
            get => new RelayCommand(AddItemReturnExec, CanAddItemReturn);
        }


        /// <summary>
        /// Splits the entered quantity over the lots in list order, one return line per lot, each
        /// priced at that lot's sell price. Example: 7 requested from lots holding 5 and 4 gives
        /// lines of 5 and 2, and the loop stops once the remainder reaches 0. The whole quantity
        /// fits, because soluongStringReturn only accepted totals within the lots' sum.
        /// </summary>
        private void AddItemReturnExec(object state)
        {
            double y = soluongReturn;
            foreach (var store in storedetalRenturns)
            {
                if (y <= 0)
                {
                    break;
                }
                double x = Math.Min(y, store.sd_itemremainingquantity);
                billdetalsReturn.Add(new tb_billdetal
                {
                    billdetalordernumber = 0,
                    billdetalitemid = itemReturn.itemid,
                    billdetalitemcode = itemReturn.itemcode,
                    billdetalitemname = itemReturn.itemname,
                    billdetalitemunit = itemReturn.itemunit,
                    billdetalitemquantity = x,
                    billdetalitemprice = store.sd_itemsellprice,
                    billdetalstoredetalid = store.storedetalid,
                    billdetalitemtotalamount = (decimal)x * store.sd_itemsellprice,
                    contractdataid = store.sd_contractdataid
                });
                y -= x;
            }
            // Clearing the text drives soluongReturn to 0 through its setter, so the command
            // disables before the item and lots are cleared.
            soluongStringReturn = "";
            // itemReturn must stay set until after the loop, since each new line reads its fields.
            itemReturn = null;
            storedetalRenturns.Clear();
            IsItemReturnFocused = !IsItemReturnFocused;
        }

        private bool CanAddItemReturn(object state)
        {
            return soluongReturn > 0 && itemReturn != null && NotWaitCharge;
        }
        #endregion

        #region cancel
        public ICommand CancelItems
        {
            get => new RelayCommand(CancelItemsExec, CanCancelItems);
        }

        private bool CanCancelItems(object arg) => true;

        /// <summary>
        /// While a transfer is pending, the QR on whichever customer display is configured is
        /// cleared before the reset; loadNew then sets NotWaitCharge back to true.
        /// </summary>
        private void CancelItemsExec(object obj)
        {
            if (!NotWaitCharge)
            {
                switch (BanThuocModel.selectShowQr)
                {
                    case SelectShowQr.monitor7inch:
                        BanThuocModel.QrBank.clearQR();
                        break;
                    case SelectShowQr.typec35:
                        BanThuocModel.aX206Service.WhiteScreen();
                        break;
                }
            }
            loadNew();
        }
        #endregion

        #region payReturn
        public ICommand payItemsReturn
        {
            get => new RelayCommand(PayItemsReturnExec, CanPayReturnItems);
        }

        /// <summary>
        /// Main pay button. Cash saves both bills and prints straight away. Transfer saves nothing
        /// here: it shows a bank QR and moves the screen into the waiting state that payCharge
        /// finishes.
        /// </summary>
        private void PayItemsReturnExec(object obj)
        {
            if (itemReturn != null || item != null)
            {
                // Cancel keeps the screen as it is and returns focus to the quantity box of
                // whichever selection is still pending, with the return side checked first.
                if (MessageBox.Show("Có Item đang được chọn \r\nBạn muốn tiếp tục thanh toán", "Cảnh báo", MessageBoxButton.OKCancel) == MessageBoxResult.Cancel)
                {
                    if (itemReturn != null)
                        IsSoLuongReturnFocused = !IsSoLuongReturnFocused;
                    else
                        IsSoLuongFocused = !IsSoLuongFocused;
                    return;
                }
            }

            // Net cash check for cash payments. Example: sale 200,000, return 50,000, cash 120,000
            // gives -30,000, so payment is refused; cash of 150,000 gives exactly 0 and passes.
            if (billReturn.billtotalamount + bill.billcash - bill.billtotalamount < 0 && bill.invoicepaymethod == "Tiền mặt")
            {
                MessageBox.Show("Số tiền khách trả chưa đủ", "Cảnh báo");
                IsKhachDuaFocused = !IsKhachDuaFocused;
                return;
            }
            // The return bill takes the buyer and agent details from the sale bill, because they
            // are entered only on the sale side.
            billReturn.billbuyercode = bill.billbuyercode;
            billReturn.billbuyerage = bill.billbuyerage;
            billReturn.billbuyer = bill.billbuyer;
            billReturn.billaddress = bill.billaddress;
            billReturn.billphonenumber = bill.billphonenumber;
            billReturn.billimportagentid = bill.billimportagentid;
            billReturn.billimportagentname = bill.billimportagentname;
            billReturn.billimportagentgroupid = bill.billimportagentgroupid;
            billReturn.billimportagentgroupname = bill.billimportagentgroupname;
            billReturn.billuserid = Account.accountid;
            billReturn.billusername = Account.accountName;
            // Type 2 marks the return bill, against type 1 set on the sale bill in loadNew.
            billReturn.billtypeid = 2;
            billReturn.invoicepaymethod = "Tiền mặt";
            // Setting the method cleared the cash, which is the return total (see
            // BilldetalsReturn_CollectionChanged).
            billReturn.billcash = billReturn.billtotalamountvat;

            IEnumerable<tb_billdetal> ck;
            if (bill.invoicepaymethod == "Chuyển khoản")
            {
                // A positive net means change is due, which the transfer flow cannot hand back.
                // Both choices end the click; OK only switches the sale to cash and focuses the
                // cash box, so the user must pay again.
                if (billReturn.billtotalamount + bill.billcash - bill.billtotalamount > 0)
                {
                    if (MessageBox.Show("Khách thừa tiền, không được chọn phương thức chuyển khoản \r\n Bạn muốn chuyển về trả tiền mặt???", "Cảnh báo", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                    {
                        bill.invoicepaymethod = "Tiền mặt";
                        IsKhachDuaFocused = !IsKhachDuaFocused;
                        return;
                    }
                    else
                    {
                        return;
                    }
                }
                Random random = new Random();
                IEnumerable<tb_bank> banknoms = banks.Where(x => x.ismain == false);
                if (banknoms.Any())
                {
                    // Chọn ngân hàng ngẫu nhiên từ những ngân hàng không phải là ngân hàng chính
                    tb_bank randombank = banknoms.ToArray()[random.Next(0, banknoms.ToArray().Length)];
                    bill.invoicebanknumber = randombank.banknumber;
                    bill.invoicebankcode = randombank.bankcode;
                    // A display that is already showing a QR blocks a second one. For any other
                    // selectShowQr value no QR is shown, but the bill still enters the waiting
                    // state below.
                    switch (BanThuocModel.selectShowQr)
                    {
                        case SelectShowQr.monitor7inch:
                            if (BanThuocModel.QrBank != null)
                            {
                                if (BanThuocModel.QrBank.waitPay())
                                {
                                    MessageBox.Show("Đang có đơn đang đợi thanh toán QR!!!");
                                    return;
                                }
                                else
                                {
                                    BanThuocModel.QrBank.setIMG(randombank.bankqr);
                                }
                            }
                            else
                            {
                                MessageBox.Show("Lỗi hiển thị QR!!!");
                                return;
                            }
                            break;
                        case SelectShowQr.typec35:
                            if (BanThuocModel.aX206Service.showimage)
                            {
                                MessageBox.Show("Đang có đơn đang đợi thanh toán QR!!!");
                                return;
                            }
                            else
                            {
                                using (MemoryStream memoryStream = new MemoryStream(randombank.bankqr))
                                {
                                    // The stored QR bytes are decoded to a bitmap and converted to
                                    // the display's pixel size before being sent.
                                    BanThuocModel.aX206Service.SetScreen(CusImg.imageToBytea(new System.Drawing.Bitmap(memoryStream), BanThuocModel.aX206Service.DisplayWidth, BanThuocModel.aX206Service.DisplayHeight));
                                }
                            }
                            break;
                    }
                }
                else
                {
                    MessageBox.Show("Chưa cài đặt bank cho tài khoản!!!");
                    // Resets the flag so the add and pay commands remain available after the
                    // failed transfer attempt.
                    NotWaitCharge = true;
                    return;
                }

                // Transfer covers the net amount: sale total minus return total.
                bill.invoicepaymethod = "Tiền mặt/ Chuyển khoản";
                bill.billtransfer = bill.billtotalamount - billReturn.billtotalamount;
                // From here only payCharge (and the custom-account variant) and CancelItems are
                // enabled, until loadNew runs.
                NotWaitCharge = false;
            }
            else
            {
                // The return bill is saved first; an empty result is treated as failure, and the
                // screen then keeps all its data.
                ck = tb_bill.insertBillBanHang(billReturn, billdetalsReturn.ToList());
                if (!ck.Any())
                {
                    MessageBox.Show("Lỗi thêm hóa đơn trả");
                    return;
                }
                else
                {
                    #region print
                    if (billdetals.Count > 0)
                    {
                        bill.billuserid = Account.accountid;
                        bill.billusername = Account.accountName;
                        // The cash stored with the sale bill includes the return value, because
                        // the returned goods count as payment. Example: 150,000 cash plus a 50,000
                        // return is saved as 200,000, then restored to 150,000 in memory.
                        bill.billcash += billReturn.billtotalamount;
                        var hh = tb_bill.insertBillBanHang(bill, billdetals.ToList());
                        bill.billcash -= billReturn.billtotalamount;
                        if (hh.Any())
                        {
                            // When both bills save, one preview prints the sale and return
                            // together; otherwise only the return bill is printed, with Guid.Empty
                            // as the second id.
                            DocBillPos docBill = new DocBillPos(hh.First().billid, ck.First().billid);
                            WindowPrinterpriview window = new WindowPrinterpriview(docBill, true, 1);
                            window.ShowDialog();

                        }
                        else
                        {
                            // At this point the return bill is already stored, so the message
                            // tells staff not to redo the return, only to re-enter the sale.
                            MessageBox.Show("Hóa đơn trả đã xong, lỗi hóa đơn bán!! \r\n(Chú ý không trả lại nữa chỉ thêm bán)");
                            DocBillPos docBill = new DocBillPos(ck.First().billid, Guid.Empty);
                            WindowPrinterpriview window = new WindowPrinterpriview(docBill, true, 1);
                            window.ShowDialog();
                        }
                    }
                    else
                    {
                        DocBillPos docBill = new DocBillPos(ck.First().billid, Guid.Empty);
                        WindowPrinterpriview window = new WindowPrinterpriview(docBill, true, 1);
                        window.ShowDialog();
                    }
                    loadNew();
                    #endregion
                }
            }

        }
        #region payCharge
        /// <summary>
        /// Finishes a pending transfer: enabled only while NotWaitCharge is false, that is, after
        /// PayItemsReturnExec has shown a QR. It saves the return bill and then the sale bill with
        /// the same cash adjustment and printing as the cash path.
        /// </summary>
        public ICommand payCharge
        {
            get => new RelayCommand((obj =>
            {
                string nh = obj.ToString();
                #region insert tb_bill tb_billdetals payMethod
                //thao tac them hoa don 
                IEnumerable<tb_billdetal> ck = tb_bill.insertBillBanHang(billReturn, billdetalsReturn.ToList());
                if (!ck.Any())
                {
                    MessageBox.Show("Lỗi thêm hóa đơn trả");
                    return;
                }
                else
                {
                    #region print
                    if (billdetals.Count > 0)
                    {
                        bill.billuserid = Account.accountid;
                        bill.billusername = Account.accountName;
                        bill.billcash += billReturn.billtotalamount;
                        IEnumerable<tb_billdetal> hh = tb_bill.insertBillBanHang(bill, billdetals.ToList());
                        bill.billcash -= billReturn.billtotalamount;
                        if (hh.Any())
                        {
                            DocBillPos docBill = new DocBillPos(hh.First().billid, ck.First().billid);
                            WindowPrinterpriview window = new WindowPrinterpriview(docBill, true, 1);
                            window.ShowDialog();
                        }
                        else
                        {
                            MessageBox.Show("Hóa đơn trả đã xong, lỗi hóa đơn bán!! \r\n(Chú ý không trả lại nữa chỉ thêm bán)");
                            DocBillPos docBill = new DocBillPos(ck.First().billid, Guid.Empty);
                            WindowPrinterpriview window = new WindowPrinterpriview(docBill, true, 1);
                            window.ShowDialog();
                        }
                    }
                    else
                    {
                        DocBillPos docBill = new DocBillPos(ck.First().billid, Guid.Empty);
                        WindowPrinterpriview window = new WindowPrinterpriview(docBill, true, 1);
                        window.ShowDialog();
                    }
                    // The QR is taken off the customer display, as CancelItems does, before loadNew.
                    CancelItemsExec(null);
                    #endregion
                }
                #endregion
            }),
            (arg => !NotWaitCharge));
        }
        #endregion



        #region payCharge
        /// <summary>
        /// Like payCharge, but first asks for a bank in WindowChoseBank and writes that bank onto
        /// the sale bill, replacing the one picked at random.
        /// </summary>
        public ICommand payChargeWithCustomAccount
        {

            get => new RelayCommand((obj) =>
            {
                WindowChoseBank window = new WindowChoseBank();
                // The chooser's command receives the picked bank and its own window as an object
                // array, copies the bank number and code onto the sale bill, and closes the dialog
                // with a true result.
                WindowChoseBankVm dataContext = new WindowChoseBankVm(window, warehouseid, new RelayCommand((obj2) =>
                {
                    object[] values = (object[])obj2;
                    tb_bank tb = (tb_bank)values[0];
                    Window windowBank = values[1] as Window;
                    bill.invoicebanknumber = tb.banknumber;
                    bill.invoicebankcode = tb.bankcode;
                    windowBank.DialogResult = true;
                }, arg => true));
                window.DataContext = dataContext;
                // Closing the chooser without a pick gives a false result, so nothing is saved and
                // the screen stays in the waiting state.
                if (window.ShowDialog().Value)
                {
                    string nh = obj.ToString();
                    #region insert tb_bill tb_billdetals payMethod
                    //thao tac them hoa don 
                    IEnumerable<tb_billdetal> ck = tb_bill.insertBillBanHang(billReturn, billdetalsReturn.ToList());
                    if (!ck.Any())
                    {
                        MessageBox.Show("Lỗi thêm hóa đơn trả");
                        return;
                    }
                    else
                    {
                        #region print
                        if (billdetals.Count > 0)
                        {
                            bill.billuserid = Account.accountid;
                            bill.billusername = Account.accountName;
                            bill.billcash += billReturn.billtotalamount;
                            IEnumerable<tb_billdetal> hh = tb_bill.insertBillBanHang(bill, billdetals.ToList());
                            bill.billcash -= billReturn.billtotalamount;
                            if (hh.Any())
                            {
                                DocBillPos docBill = new DocBillPos(hh.First().billid, ck.First().billid);
                                WindowPrinterpriview window2 = new WindowPrinterpriview(docBill, true, 1);
                                window2.ShowDialog();

                            }
                            else
                            {
                                MessageBox.Show("Hóa đơn trả đã xong, lỗi hóa đơn bán!! \r\n(Chú ý không trả lại nữa chỉ thêm bán)");
                                DocBillPos docBill = new DocBillPos(ck.First().billid, Guid.Empty);
                                WindowPrinterpriview window2 = new WindowPrinterpriview(docBill, true, 1);
                                window2.ShowDialog();
                            }
                        }
                        else
                        {
                            DocBillPos docBill = new DocBillPos(ck.First().billid, Guid.Empty);
                            WindowPrinterpriview window2 = new WindowPrinterpriview(docBill, true, 1);
                            window2.ShowDialog();
                        }
                        // Goes through CancelItemsExec rather than loadNew, so the QR is cleared
                        // while NotWaitCharge is still false.
                        CancelItemsExec(null);
                        #endregion
                    }
                    #endregion
                }
            },
                (arg => bill.billimportagentid != Guid.Empty && !string.IsNullOrEmpty(bill.billbuyer) && billdetalsReturn.Count > 0 && NotWaitCharge == false));
        }
        #endregion



        /// <summary>
        /// Gate for the main pay button: a buyer agent and name must be set and at least one return
        /// line must exist, so a sale with nothing returned cannot be paid from this screen. It is
        /// also blocked while a transfer is pending.
        /// </summary>
        private bool CanPayReturnItems(object arg)
        {
            return bill.billimportagentid != Guid.Empty && !string.IsNullOrEmpty(bill.billbuyer) && billdetalsReturn.Count > 0 && NotWaitCharge;
        }
        #endregion

        #endregion
        #endregion

    }
}
