/*
 * Backs the bill list dialog: it loads bills at start, lets the user narrow the list to one bill
 * by its id, and keeps a print preview of the selected bill. Selecting a bill enables printing and
 * e-invoice export. Export reads the bill's lines and refuses bills that cannot or must not be
 * issued. It then sends an invoice built from those lines to the e-invoice service, using a token
 * cached in the view model, saves the returned PDF and stamps the lines with the invoice key.
 */
using medicine.DataContext;
using medicine.Document;
using medicine.MVVM;
using medicine.MVVM.Model;
using medicine.MVVM.View;
using medicine.Resources;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace medicine.Dialog
{
    public class BillsViewModel : ModelBase
    {
        private string _txtSearch;
        public string txtSearch
        {
            get => _txtSearch;
            set
            {
                SetProperty(ref _txtSearch, value, "txtSearch");
            }
        }

        private Visibility _IsAdmin;

        /// <summary>
        /// Visible only when the logged-in account type is 1, set once in the constructor; Hidden
        /// hides the bound element but keeps its layout space.
        /// </summary>
        public Visibility IsAdmin
        {
            get
            {
                return _IsAdmin;
            }
            set
            {
                SetProperty(ref _IsAdmin, value, "IsAdmin");
            }
        }

        private IEnumerable<tb_bill> _Bills;
        public IEnumerable<tb_bill> Bills
        {
            get
            {
                return _Bills;
            }
            set
            {
                SetProperty(ref _Bills, value, "Bills");
            }
        }

        private tb_bill _Bill;

        /// <summary>
        /// Setting a non-null bill also builds a fresh preview control for it in DocBill, which
        /// loads the bill from the data layer again; setting null leaves the previous preview in
        /// place.
        /// </summary>
        public tb_bill Bill
        {
            get
            {
                return _Bill;
            }
            set
            {
                SetProperty(ref _Bill, value, "Bill");
                if (value != null)
                {
                    DocBill = new DocBillPos(value.billid);
                }
            }
        }

        private DocBillPos _DocBill;

        public DocBillPos DocBill
        {
            get
            {
                return _DocBill;
            }
            set
            {
                SetProperty(ref _DocBill, value, "DocBill");
            }
        }

        public BillsViewModel()
        {


            if (Account.accounttype == 1)
                IsAdmin = Visibility.Visible;
            else
                IsAdmin = Visibility.Hidden;

            // The list starts from tb_bill.getBillByTime(24); a successful id search replaces it.
            Bills = tb_bill.getBillByTime(24);

        }

        /// <summary>
        /// Service token shared by every export from this view model: fetched on first use, reused
        /// afterwards, and cleared when the service does not issue an invoice.
        /// </summary>
        string tken = "";
        public ICommand CommandPrint
        {
            get => new RelayCommand(
                obj =>
                {
                    // Printing builds its own DocBillPos from Bill rather than reusing the DocBill
                    // preview, and the preview window is modal, so the command returns only once
                    // it closes.
                    DocBillPos doc = new DocBillPos(Bill.billid);
                    WindowPrinterpriview wpv = new WindowPrinterpriview(doc, false, 1);
                    wpv.ShowDialog();
                },
            arg => Bill != null);
        }

        public ICommand CommandFindBill
        {
            get => new RelayCommand(
                obj =>{
                    // Text that is not a GUID leaves the list unchanged; a valid GUID replaces the
                    // list with a one-element array holding whatever getBillByID returns for it.
                    if (!Guid.TryParse(txtSearch, out Guid searchId))
                        return;
                    Bills = new tb_bill[] { tb_bill.getBillByID(searchId) };
                },
                arg => !String.IsNullOrWhiteSpace(txtSearch));
        }
        public ICommand CommandExporteInvoice
        {
            get => new RelayCommand(
                async obj =>
                {
                    IEnumerable<tb_billdetal> billdetals = tb_billdetal.getBilldetalByBillid(Bill.billid);
                    // Checks run in this order, and each one stops the export with a message: any
                    // line without a contract data id, any line that already carries an invoice
                    // key, then a bill whose type is not 1.
                    if (billdetals.Where(x => x.contractdataid == Guid.Empty).Any())
                    {
                        MessageBox.Show("Có lỗi khi xuất hóa đơn!!!");
                        return;
                    }
                    if (billdetals.Where(x => !String.IsNullOrEmpty(x.invoice)).Any())
                    {
                        MessageBox.Show("Hóa đơn này đã xuất hóa đơn điện tử!!!");
                        return;
                    }
                    if (Bill.billtypeid != 1)
                    {
                        MessageBox.Show("Hóa đơn hoàn trả!!!");
                        return;
                    }
                    List<invoicedetal> idts = new List<invoicedetal>();
                    foreach (var i in billdetals)
                    {
                        // Each line is sent without VAT, so Total and Amount are both quantity
                        // times price; a line of 2 at 15000 gives 30000, and the header sums these
                        // per line.
                        idts.Add(new invoicedetal
                        {
                            GroupID = "",
                            GroupName = "",
                            Code = "",
                            Name = i.billdetalitemname,
                            Unit = i.billdetalitemunit,
                            Quantity = (decimal)i.billdetalitemquantity,
                            Price = i.billdetalitemprice,
                            VATRate = 0,
                            VATAmount = 0,
                            Total = (decimal)i.billdetalitemquantity * i.billdetalitemprice,
                            Amount = (decimal)i.billdetalitemquantity * i.billdetalitemprice
                        });
                    }
                    // ERPID is the base-36 form of the bill id; the same value later fetches the
                    // PDF and marks the lines. Missing buyer fields are sent as empty strings.
                    invoiceHDDT iv = new invoiceHDDT
                    {
                        ERPID = hotro.GuidToBase36(Bill.billid),
                        Serial = "K26TNT",
                        Pattern = "2K--TNT",
                        CusCode = Bill.billbuyercode ?? "",
                        CusName = Bill.billbuyer ?? "",
                        CusCompanyName = Bill.billcompanyname ?? "",
                        CusEmail = "",
                        CusAddress = Bill.billaddress ?? "",
                        CusFax = "",
                        CusPhone = Bill.billphonenumber ?? "",
                        CusTaxCode = Bill.billtaxcode ?? "",
                        SoCCCDan = Bill.billbuyercccd ?? "",
                        PaymentMethod = "Tiền mặt/Chuyển khoản",
                        SoPT = "SO_TT_2026",
                        MaBA = "",
                        CreateBy = $"{Bill.billuserid} - {Bill.billusername}",
                        Products = idts,
                        VATRate = -1,
                        Total = idts.Sum(x => x.Total),
                        VatAmount = 0,
                        DiscountPercent = 0,
                        DiscountAmount = 0,
                        Amount = idts.Sum(x => x.Amount),
                        Note = ""
                    };
                    // Cancel here returns before any token request or service call, so nothing is
                    // sent.
                    if (MessageBox.Show($"Họ tên: {iv.CusName}\r\nĐịa chỉ: {iv.CusAddress}\r\nCông ty: {iv.CusCompanyName}\r\nMST:{iv.CusTaxCode}\r\nCCCD: {iv.SoCCCDan}\r\nSố lượng hàng hóa: {iv.Products.Count}\r\nTổng tiền: {iv.Total}", "Chú ý", MessageBoxButton.OKCancel) == MessageBoxResult.Cancel)
                        return;
                    if (String.IsNullOrWhiteSpace(tken))
                    {
                        tken = await einvoice.getToken();
                    }
                    // The service response is shown; the PDF download and the line update below run
                    // only when it issued the invoice (one result, no errors). On a refusal the token
                    // is dropped, so the next try asks for a new one.
                    string ketqua = await einvoice.sendHDDT(tken, iv);
                    MessageBox.Show(ketqua);
                    // A null reply, or any text that does not start with a JSON array after
                    // leading whitespace, counts as a refusal without being parsed.
                    if (ketqua?.TrimStart().StartsWith("[") != true || JsonConvert.DeserializeObject<returnHDDT[]>(ketqua).Any(x => !String.IsNullOrEmpty(x.Errors)))
                    {
                        tken = "";
                        return;
                    }
                    byte[] bytes = null;
                    bytes = await einvoice.viewHDDT(tken, hotro.GuidToBase36(Bill.billid));
                    SaveFileDialog sv = new SaveFileDialog();
                    sv.Filter = "PDF file (*.pdf)|*.pdf";
                    // ShowDialog returns a nullable bool; a cancelled dialog gives false, so
                    // nothing is written or opened.
                    if ((bool)sv.ShowDialog())
                    {
                        File.WriteAllBytes(sv.FileName, bytes);
                        Process.Start(sv.FileName);
                    }

                    // Lines of an issued invoice are marked with its key even if the user declines
                    // to save the PDF. This is what makes the duplicate check above reject a second
                    // export.
                    MessageBox.Show($"Đã update {tb_billdetal.updateBilldetalInvoice(Bill.billid, hotro.GuidToBase36(Bill.billid))}");
                },
            arg => Bill != null);
        }
    }
}
