/*
 * Backs the dialog for returning items from an existing bill. The constructor reloads the bill and
 * its returnable lines by id, hooks updateBill into each line and keeps the original total in
 * sotien before zeroing the bill's total. CommandPayBill marks the bill as type 4, keeps only
 * lines with a return quantity, saves them through tb_bill.insertBillTrahang and closes the window
 * passed to the constructor. billreturn refers to the same tb_bill instance as bill, so every
 * change to one shows in the other.
 */
using medicine.DataContext;
using medicine.MVVM;
using medicine.MVVM.Model;
using System.Collections.Generic;
using System.Linq;
using System.Resources;
using System.Windows;
using System.Windows.Input;

namespace medicine.Dialog
{
    public class WindowTraHoaDonVM : ModelBase
    {
        /// <summary>
        /// True for account types below 3; the constructor uses it once to set visiAD and widthAD.
        /// </summary>
        private bool canShowAD { get; set; }
        private Visibility _visiAD;

        public Visibility visiAD
        {
            get { return _visiAD; }
            set
            {
                SetProperty(ref _visiAD, value);
            }
        }

        private decimal _moneyleft;

        public decimal moneyleft
        {
            get { return _moneyleft; }
            set
            {
                SetProperty(ref _moneyleft, value);
            }
        }

        private int _widthAD;

        public int widthAD
        {
            get { return _widthAD; }
            set
            {
                SetProperty(ref _widthAD, value);
            }
        }

        private decimal _sotien;

        public decimal sotien
        {
            get { return _sotien; }
            set
            {
                SetProperty(ref _sotien, value);
            }
        }

        private bool _payall;

        public bool payall
        {
            get { return _payall; }
            set
            {
                SetProperty(ref _payall, value);
                // Setting true copies moneyleft into sotien and checks every line, so billdetals
                // must already be loaded. Setting false leaves both unchanged.
                if (value)
                {
                    sotien = moneyleft;
                    foreach (var d in billdetals)
                    {
                        d.ischecked = true;
                    }
                }
            }
        }

        private tb_bill _bill;

        public tb_bill bill
        {
            get { return _bill; }
            set
            {
                SetProperty(ref _bill, value);
            }
        }

        private tb_bill _billreturn;

        public tb_bill billreturn
        {
            get { return _billreturn; }
            set
            {
                SetProperty(ref _billreturn, value);
            }
        }

        private IEnumerable<tb_billdetal> _billdetals;

        public IEnumerable<tb_billdetal> billdetals
        {
            get { return _billdetals; }
            set
            {
                SetProperty(ref _billdetals, value);
            }
        }

        private tb_billdetal _billdetal;

        public tb_billdetal billdetal
        {
            get { return _billdetal; }
            set
            {
                SetProperty(ref _billdetal, value);
            }
        }

        private Window WD;

        /// <summary>
        /// Each read creates a new RelayCommand that can always run. The type, user id and name set
        /// here replace the values set on billreturn in the constructor, since both properties
        /// point to one object.
        /// </summary>
        public ICommand CommandPayBill
        {
            get => new RelayCommand(
                (obj) =>
                {
                    bill.billtypeid = 4;
                    bill.billuserid = Resources.Account.accountid;
                    bill.billusername = Resources.Account.accountName;

                    // Only rows with a return quantity above 0 are sent, and each row is changed
                    // in place. itemremainingquantity is the paid amount over the unit price, e.g.
                    // 30000 / 10000 = 3. A line at price 0 keeps its remaining quantity.
                    bill.billdetals = billdetals.Where(x => x.billdetalreturnitemquantity > 0).Select(x =>
                    {
                        if (x.billdetalitemprice != 0) x.itemremainingquantity = (double)(x.billdetal_paid / x.billdetalitemprice);
                        return x;
                    }).ToList();
                    // The window closes right after the insert call returns.
                    tb_bill.insertBillTrahang(bill);

                    WD.Close();
                }, (arg) => true);
        }

        public WindowTraHoaDonVM(tb_bill _b, Window _wd)
        {
            WD = _wd;
            canShowAD = Resources.Account.accounttype < 3;
            visiAD = canShowAD ? Visibility.Visible : Visibility.Hidden;
            widthAD = canShowAD ? 100 : 0;
            // The bill is read again by id instead of using _b, so edits held only in _b are not
            // carried over.
            bill = tb_bill.getBillByID(_b.billid);
            billdetals = tb_billdetal.getBilldetalReturnByBillid(bill.billid);
            foreach (var b in billdetals)
            {
                // updateBill is stored as each line's _execute delegate.
                b._execute = updateBill;
            }
            // sotien keeps the original total. The bill's total then stays 0 until updateBill sums
            // the chosen lines.
            sotien = bill.billtotalamount;
            bill.billtotalamount = 0;
            // This assigns the same reference, not a copy, so the type 6 set next also applies to
            // bill.
            billreturn = bill;
            billreturn.billtypeid = 6;
            billreturn.billuserid = Resources.Account.accountid;
            billreturn.billusername = Resources.Account.accountName;
        }

        /// <summary>
        /// Sums line totals and VAT totals over lines with a return quantity above 0, so with none
        /// chosen both totals become 0. Because bill and billreturn are the same instance, the last
        /// two assignments store the same sums again.
        /// </summary>
        public void updateBill()
        {
            bill.billtotalamount = billdetals.Where(x => x.billdetalreturnitemquantity > 0).Sum(x => x.billdetalitemtotalamount);
            bill.billtotalamountvat = billdetals.Where(x => x.billdetalreturnitemquantity > 0).Sum(x => x.billdetalitemtotalamountvat);
            billreturn.billtotalamount = billdetals.Where(x => x.billdetalreturnitemquantity > 0).Sum(x => x.billdetalitemtotalamount);
            billreturn.billtotalamountvat = billdetals.Where(x => x.billdetalreturnitemquantity > 0).Sum(x => x.billdetalitemtotalamountvat);
        }
    }
}
