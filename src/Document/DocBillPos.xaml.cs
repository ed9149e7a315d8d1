/*
 * Renders a point-of-sale bill as a control whose view model loads the bill and its grouped lines
 * by id. With a second id, the two bills appear as one combined return and sale document. Any bill
 * of type 2 has its total and line amounts negated, the totals are added, and the amount in words
 * is rebuilt with a negative prefix when the sum is below zero. The assembly attribute exposes the
 * internal view model to the test project.
 */
using medicine.MVVM.Model;
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Resources;
using medicine.DataContext;
using medicine.Resources;
using QRCoder;
[assembly: InternalsVisibleTo("medicine.Tests")]

namespace medicine.Document
{
    /// <summary>
    /// Interaction logic for DocBIllPos.xaml
    /// </summary>
    public partial class DocBillPos : UserControl
    {
        private DocBillPosViewModel VM;

        /// <summary>
        /// billid2 defaults to Guid.Empty, which selects the single-bill layout.
        /// </summary>
        public DocBillPos(Guid billid, Guid billid2 = default(Guid))
        {
            InitializeComponent();
            this.VM = new DocBillPosViewModel(billid, billid2);
            this.DataContext = VM;
        }
    }

    internal class DocBillPosViewModel : ModelBase
    {
        private tb_bill _Bill;

        public tb_bill bill
        {
            get
            {
                return _Bill;
            }
            set
            {
                SetProperty(ref _Bill, value, "bill");
            }
        }

        private IEnumerable<tb_billdetal> _Billdetals;

        public IEnumerable<tb_billdetal> billdetals
        {
            get
            {
                return _Billdetals;
            }
            set
            {
                SetProperty(ref _Billdetals, value, "billdetals");
            }
        }

        private string _Tenhoadon;

        public string tenhoadon
        {
            get
            {
                return _Tenhoadon;
            }
            set
            {
                SetProperty(ref _Tenhoadon, value, "tenhoadon");
            }
        }

        private string _Tentien;

        public string tentien
        {
            get
            {
                return _Tentien;
            }
            set
            {
                SetProperty(ref _Tentien, value, "tentien");
            }
        }

        public DocBillPosViewModel(Guid billid, Guid billid2)
        {
            this.bill = tb_bill.getBillByID(billid);
            this.billdetals = tb_billdetal.getBilldetalByBillidGroup(billid);
            if (billid2 == Guid.Empty)
            {
                // A single bill keeps its stored totals and words; only the titles differ, with
                // type 2 getting the return titles and any other type the sale titles.
                if (this.bill.billtypeid == 2)
                {
                    this.tenhoadon = "HÓA ĐƠN TRẢ HÀNG";
                    this.tentien = "Tổng hoàn tiền:";
                }
                else
                {
                    this.tenhoadon = "HÓA ĐƠN BÁN HÀNG";
                    this.tentien = "Tổng thanh toán:";
                }
            }
            else
            {
                tb_bill bill = tb_bill.getBillByID(billid2);
                IEnumerable<tb_billdetal> billdetalByBillidGroup = tb_billdetal.getBilldetalByBillidGroup(billid2);
                // The negation changes the loaded objects in place, so each bill must be negated
                // at most once and before the totals are added together. The total's setter
                // recomputes the change, so the change saved with the bill is put back after.
                decimal billchange = this.bill.billchange;
                if (this.bill.billtypeid == 2)
                {
                    this.bill.billtotalamount = 0 - this.bill.billtotalamount;
                    foreach (tb_billdetal item in this.billdetals)
                    {
                        item.billdetalitemquantity = 0d - item.billdetalitemquantity;
                        item.billdetalitemtotalamount = 0 - item.billdetalitemtotalamount;
                    }
                }
                if (bill.billtypeid == 2)
                {
                    bill.billtotalamount = 0 - bill.billtotalamount;
                    foreach (tb_billdetal item2 in billdetalByBillidGroup)
                    {
                        item2.billdetalitemquantity = 0d - item2.billdetalitemquantity;
                        item2.billdetalitemtotalamount = 0 - item2.billdetalitemtotalamount;
                    }
                }
                // Example: a type 2 bill of 50000 becomes -50000, and added to a sale of 80000 it
                // gives 30000; the first bill object now holds the combined total.
                this.bill.billtotalamount += bill.billtotalamount;
                this.bill.billchange = billchange;
                // A negative sum is written from its absolute value with a negative prefix, so
                // -20000 reads as that prefix followed by the words for 20000. The cast to int
                // drops any fraction and throws for totals outside the int range.
                if (this.bill.billtotalamount < 0m)
                {
                    this.bill.billtotalamountinwords = Money.AmountInWords((int)Math.Abs(this.bill.billtotalamount));
                    this.bill.billtotalamountinwords = "Âm " + this.bill.billtotalamountinwords;
                }
                else
                {
                    this.bill.billtotalamountinwords = Money.AmountInWords((int)this.bill.billtotalamount);
                }
                this.tenhoadon = "HÓA ĐƠN TRẢ HÀNG/BÁN HÀNG";
                this.tentien = "Tổng thanh toán:";
                // The first bill's lines come before the second's in the combined list.
                this.billdetals = this.billdetals.Concat(billdetalByBillidGroup);
            }
        }
    }
}
