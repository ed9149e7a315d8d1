/*
 * Builds the view model for an invoice screen whose commands export bill lines to an Excel file,
 * flip a shared config value, delete stored detail rows and push an electronic invoice to a remote
 * service. The constructor sets visiSA once, by comparing the current account id with a configured
 * id. Each command reads data through tb_bill or a Dapper connection and reports back through
 * message boxes. The e-invoice command keeps a token in the tken field between runs, so only the
 * first send on an instance asks einvoice for one.
 */
using medicine.DataContext;
using medicine.Resources;
using Dapper;
using Microsoft.Win32;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using Npgsql;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace medicine.MVVM.View
{
    public class UCE_InvoiceVM : medicine.MVVM.Model.ModelBase
    {
        /// <summary>
        /// Backing field for visiSA; it is assigned only in the constructor.
        /// </summary>
        private Visibility _visiSA;
        public Visibility visiSA
        {
            get => _visiSA;
            set
            {
                SetProperty(ref _visiSA, value);
            }
        }
        /// <summary>
        /// Cached e-invoice token; it starts empty and is filled on the first send, then reused by
        /// later sends from this instance.
        /// </summary>
        string tken = "";
        public UCE_InvoiceVM()
        {
            // visiSA becomes Visible only when the logged-in account id equals the configured id,
            // and Collapsed otherwise.
            if (Account.accountid == Config.getConfigUUID(medicine.Resources.ConfigItem.SupperAdminAccount))
            {
                visiSA = Visibility.Visible;
            }
            else
            {
                visiSA = Visibility.Collapsed;
            }
        }

        //  Commands
        //--------------------------------------------------------------------
        public ICommand UCE_Invoice_CommandExportExcel
        {
            // Each read of the property builds a new RelayCommand, and its can-execute check
            // always returns true.
            get => new RelayCommand((obj) =>
            {
                // The query window is fixed in code, so every export covers the same period
                // whatever is on screen.
                var _items = tb_bill.getBillBuySellByTime(new DateTime(2026, 4, 1), new DateTime(2026, 4, 30, 22, 30, 0));

                #region //  Export excel
                XSSFWorkbook workbook = new XSSFWorkbook();
                ISheet sheet = workbook.CreateSheet();
                IRow r;
                ICell cell;

                // Layout: a title in row 1, the header in row 3, a repeated header in row 4 and
                // data from row 5, with rows 0 and 2 left empty.
                r = sheet.CreateRow(1);
                r.CreateCell(0).SetCellValue("Báo cáo hóa đơn bán trả");

                //  header
                r = sheet.CreateRow(3);
                int index = 0;
                foreach (var h in new string[] { "stt", "billid", "billdate", "billbuyer", "billusername", "billtypeid", "warehouseid", "billdetalid", "billdetalitemid", "billdetalitemname", "billdetalitemunit", "billdetalitemquantity", "billdetalitemprice", "billdetalitemtotalamount", "contractdataid", "invoice" })
                {
                    cell = r.CreateCell(index); cell.SetCellValue(h);
                    index++;
                }

                //  rename - stt
                r = sheet.CreateRow(4);
                index = 0;
                foreach (var h in new string[] { "stt", "billid", "billdate", "billbuyer", "billusername", "billtypeid", "warehouseid", "billdetalid", "billdetalitemid", "billdetalitemname", "billdetalitemunit", "billdetalitemquantity", "billdetalitemprice", "billdetalitemtotalamount", "contractdataid", "invoice" })
                {
                    cell = r.CreateCell(index); cell.SetCellValue(h);
                    index++;

                }
                index = 5;
                // The items are read as dynamic, so each property is looked up at run time, and a
                // missing one throws while the value array is built.
                foreach (dynamic ds_item in _items)
                {
                    r = sheet.CreateRow(index);

                    int col = 0;
                    // The order of values must match the 16 header labels; stt is index - 4, so
                    // the row at index 5 gets 1 and the row at index 6 gets 2.
                    foreach (var ccc in new object[] { index - 4 , ds_item.billid, ds_item.billdate,
                        ds_item.billbuyer, ds_item.billusername, ds_item.billtypeid, ds_item.warehouseid,
                        ds_item.billdetalid, ds_item.billdetalitemid, ds_item.billdetalitemname,
                        ds_item.billdetalitemunit, ds_item.billdetalitemquantity, ds_item.billdetalitemprice,
                        ds_item.billdetalitemtotalamount, ds_item.contractdataid, ds_item.invoice
                    })
                    {
                        Excel.setCellValue(r.CreateCell(col), ccc);
                        col++;
                    }
                    index++;
                }

                SaveFileDialog file = new SaveFileDialog();
                file.Filter = "Excel file (*.xlsx)|*.xlsx";
                // When the dialog is cancelled, nothing is written and the built workbook is
                // simply dropped.
                if (file.ShowDialog().Value)
                {
                    // FileMode.Create truncates a file that already exists at the chosen path.
                    FileStream fs = new FileStream(file.FileName, FileMode.Create, FileAccess.Write);
                    workbook.Write(fs, false); fs.Close();
                    // The saved path is handed to Process.Start before the completion message
                    // appears.
                    Process.Start(file.FileName);
                    MessageBox.Show("Đã hoàn thành");
                }

                #endregion
            }, (arg) => true);
        }

        public ICommand CommandChinhSuaHK
        {
            get => new RelayCommand((obj) =>
            {
                // ShowDialog is modal, so the command returns only after the window closes.
                medicine.Dialog.WindowChuyenHK _window = new Dialog.WindowChuyenHK();
                _window.ShowDialog();
            }, (arg) => true);
        }
        public ICommand CommandDisableShowSoLuong
        {
            get => new RelayCommand(async (obj) =>
            {
                // When applicationType is 1, the command works on the dcbanhang connection; any
                // other value uses dcCore.
                if (Account.applicationType == 1)
                {
                    using (var connect = medicine.DataContext.dcbanhang.Connect())
                    {
                        // Both answers write: OK sets the value to 1, and Cancel or closing the
                        // box sets it to 0.
                        if (MessageBox.Show("Chỉ hiện thị có ct trên bán???", "Cảnh báo", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                        {
                            connect.Execute("UPDATE public.tb_config set configvaluenumber = 1 where configindex = 9;");
                        }
                        else
                        {
                            connect.Execute("UPDATE public.tb_config set configvaluenumber = 0 where configindex = 9;");
                        }
                        MessageBox.Show("OK");
                    }
                }
                else
                {
                    using (var connect = medicine.DataContext.dcCore.Connect())
                    {
                        // This branch matches the one above but runs against the dcCore database.
                        if (MessageBox.Show("Chỉ hiện thị có trên db này ct???", "Cảnh báo", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                        {
                            connect.Execute("UPDATE public.tb_config set configvaluenumber = 1 where configindex = 9;");
                        }
                        else
                        {
                            connect.Execute("UPDATE public.tb_config set configvaluenumber = 0 where configindex = 9;");
                        }
                        MessageBox.Show("OK");
                    }
                }
            }, (arg) => true);
        }
        public ICommand CommandClearStoredetal0Contract
        {
            get => new RelayCommand(async (obj) =>
            {
                if (Account.applicationType == 1)
                {
                    using (var connect = medicine.DataContext.dcbanhang.Connect())
                    {
                        // Only OK deletes; Cancel leaves the table untouched, and no confirmation
                        // message is shown.
                        if (MessageBox.Show("Xóa toàn bộ storedetal không contract trên db bán hàng???", "Cảnh báo", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                        {
                            // The delete is limited to rows with storedetaltypeid 1 whose
                            // sd_contractdataid equals the fixed id in the statement.
                            connect.Execute("DELETE FROM tb_storedetal where sd_contractdataid = '00000000-0000-0000-0000-000000000000' and storedetaltypeid = 1;");
                            MessageBox.Show("OK");
                        }
                    }
                }
                else
                {
                    using (var connect = medicine.DataContext.dcCore.Connect())
                    {
                        if (MessageBox.Show("Xóa toàn bộ storedetal không contract trên db này???", "Cảnh báo", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                        {
                            connect.Execute("DELETE FROM tb_storedetal where sd_contractdataid = '00000000-0000-0000-0000-000000000000' and storedetaltypeid = 1;");
                            MessageBox.Show("OK");
                        }
                    }
                }
            }, (arg) => true);
        }
        public ICommand UCE_Invoice_CommandXuatHoaDon
        {
            get => new RelayCommand(async (obj) =>
            {
                // Bill lines come from the same fixed window used by the Excel export.
                IEnumerable<tb_billdetal> _items = tb_bill.getthang(new DateTime(2026, 4, 1), new DateTime(2026, 4, 30, 22, 30, 0));
                List<invoicedetal> idts = new List<invoicedetal>();
                foreach (tb_billdetal item in _items)
                {
                    // Each bill line becomes one invoice line with no VAT, so Total equals Amount;
                    // for example, quantity 3 at price 12.5 gives 37.5 for both.
                    idts.Add(new invoicedetal()
                    {
                        GroupID = "",
                        GroupName = "",
                        Code = "",
                        Name = item.billdetalitemname,
                        Unit = item.billdetalitemunit,
                        Quantity = (decimal)item.billdetalitemquantity,
                        Price = item.billdetalitemprice,
                        VATRate = 0,
                        VATAmount = 0,
                        Total = (decimal)item.billdetalitemquantity * item.billdetalitemprice,
                        Amount = (decimal)item.billdetalitemquantity * item.billdetalitemprice,
                    });
                }
                // The header totals are sums over the lines, and the identifiers, customer and
                // payment fields are fixed literals rather than values taken from the bills.
                invoiceHDDT iv = new invoiceHDDT()
                {
                    ERPID = "NTC26T0401",
                    Serial = "K26TNT",
                    Pattern = "2K--TNT",
                    CusCode = "TT041",
                    CusName = "Khách lẻ",
                    CusCompanyName = "",
                    CusEmail = "",
                    CusAddress = "",
                    CusFax = "",
                    CusPhone = "",
                    CusTaxCode = "",
                    PaymentMethod = "Tiền mặt/Chuyển khoản",
                    SoPT = "SO_TT_2026",
                    MaBA = "",
                    CreateBy = "0 - Example Clinic",

                    Products = idts,
                    VATRate = -1,
                    Total = idts.Sum(x => x.Total),
                    VatAmount = 0,
                    DiscountPercent = 0,
                    DiscountAmount = 0,
                    Amount = idts.Sum(x => x.Amount),
                    Note = "",
                };

                // This summary shows the line count and how many lines lack a name or unit or have
                // a quantity, price or amount at or below zero; Cancel stops before any network
                // call.
                if (MessageBox.Show(
    $" Tổng tiền: {iv.Total}  - {iv.Amount}  \n" +
    $"số lượng hh = {iv.Products.Count()} \n" +
    $"số lượng không tên = {iv.Products.Where(x => string.IsNullOrWhiteSpace(x.Name)).Count()} - \n" +
    $"số lượng không unit = {iv.Products.Where(x => string.IsNullOrWhiteSpace(x.Unit)).Count()} -  \n" +
    $"số lượng <= 0 = {iv.Products.Where(x => x.Quantity <= 0).Count()}" +
    $"\n  số lượng không giá = {iv.Products.Where(x => x.Price <= 0).Count()} \n  số lượng không Amount = {iv.Products.Where(x => x.Amount <= 0).Count()}",
       "Chú ý", MessageBoxButton.OKCancel) == MessageBoxResult.Cancel)
                    return;

                MessageBox.Show($"{idts.Sum(x => x.Amount)}");


                // A token is requested only while tken is blank, so a second send on the same
                // instance reuses the earlier token.
                if (string.IsNullOrWhiteSpace(tken))
                {
                    tken = await einvoice.getToken();
                }
                // The raw response from sendHDDT is shown as it is, and the code goes on to fetch
                // the PDF whatever that response says.
                MessageBox.Show(await einvoice.sendHDDT(tken, iv));
                // The PDF is requested with the same id literal that was set as ERPID in the
                // header above.
                var bytes = await einvoice.viewHDDT(tken, "NTC26T0401");

                SaveFileDialog sv = new SaveFileDialog();
                sv.Filter = "PDF file (*.pdf)|*.pdf";
                // The PDF bytes are saved only if a path is chosen, then opened through
                // Process.Start.
                if (sv.ShowDialog().Value)
                {
                    System.IO.File.WriteAllBytes(sv.FileName, bytes);
                    Process.Start(sv.FileName);
                }
            }, (arg) => true);
        }
    }
}
