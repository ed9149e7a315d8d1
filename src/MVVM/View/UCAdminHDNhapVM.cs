/*
 * Loads the import bills returned by tb_bill.getBillNhapByTime into bills and narrows them into
 * billsShow using two id arrays (representatives and suppliers) plus a free-text search. It also
 * exposes commands that open dialogs for the selected bill, and several of those commands reload
 * the list when the dialog returns. The filter setters and refresh all go through setBillShow,
 * which does nothing until both id arrays are non-null. Two Excel paths use NPOI. The debt export
 * writes a row of field keys that the repayment import later reads back by name. A separate import
 * groups consecutive sheet rows into new bills and inserts them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using medicine.DataContext;
using medicine.MVVM.Model;
using medicine.MVVM.View;
using medicine.Resources;
using @medicine.MVVM.ViewModel;

namespace medicine.MVVM.View
{
    /// <summary>
    /// Screen state lives in properties written through SetProperty. bills is the full loaded list,
    /// billsShow is the filtered view of it, and bill is the selected row that several commands
    /// check before they can run.
    /// </summary>
    public class UCAdminHDNhapVM : ModelBase
    {
        private ObservableCollection<ColumnDescriptor> _columns;
        /// <summary>
        /// Grid column descriptors, chosen once in the constructor from Account.applicationType and
        /// not changed anywhere else here.
        /// </summary>
        public ObservableCollection<ColumnDescriptor> columns
        {
            get
            {
                return _columns;
            }
            set
            {
                SetProperty(ref _columns, value);
            }
        }

        private Visibility _visibilityChietKhau;
        /// <summary>
        /// Set to Visible in the constructor only when Account.applicationType is 1, and to
        /// Collapsed otherwise.
        /// </summary>
        public Visibility visibilityChietKhau
        {
            get
            {
                return _visibilityChietKhau;
            }
            set
            {
                SetProperty(ref _visibilityChietKhau, value);
            }
        }

        private string _findItem;
        /// <summary>
        /// Free-text search over the filtered bills. Blank or whitespace-only text turns the text
        /// match off, so only the id filters apply.
        /// </summary>
        public string findItem
        {
            get { return _findItem; }
            set
            {
                SetProperty(ref _findItem, value);
                // Each assignment re-filters at once, so typing updates billsShow on every change.
                setBillShow();
            }
        }

        private Guid[] _filterrepresent;
        /// <summary>
        /// Representative ids whose bills stay visible. An empty array hides every bill, and null
        /// makes setBillShow return without touching billsShow.
        /// </summary>
        public Guid[] filterrepresent
        {
            get
            {
                return _filterrepresent;
            }
            set
            {
                SetProperty(ref _filterrepresent, value);
                // Re-filters immediately, so picking new ids in the filter dialog takes effect
                // when the dialog writes this property.
                setBillShow();
            }
        }

        private Guid[] _filtersupplier;
        /// <summary>
        /// Supplier ids whose bills stay visible, with the same empty and null rules as
        /// filterrepresent.
        /// </summary>
        public Guid[] filtersupplier
        {
            get
            {
                return _filtersupplier;
            }
            set
            {
                SetProperty(ref _filtersupplier, value);
                setBillShow();
            }
        }

        /// <summary>
        /// Rebuilds billsShow from _bills. A bill must have its representid in filterrepresent and
        /// its supplierid in filtersupplier, and then, if findItem is not blank, it must also pass
        /// tb_bill.filter. For example, filters {A} and {S}: a bill with representid A and
        /// supplierid T is dropped.
        /// </summary>
        private void setBillShow()
        {
            // Returns early while either array is unset. In the constructor this happens while
            // filterrepresent is assigned before filtersupplier exists.
            if (filterrepresent == null || filtersupplier == null) return;
            // The query is deferred. It reads the filter properties and _bills each time billsShow
            // is enumerated, not when it is built here. Array Contains is a linear scan per bill.
            var countBillShow = _bills.Where(x => (filterrepresent.Contains(x.representid) && filtersupplier.Contains(x.supplierid)));

            // Only the text match is optional: the id filters from the line above apply in both
            // branches.
            if (String.IsNullOrWhiteSpace(findItem) == true)
            {
                billsShow = countBillShow;
            }
            else
            {
                // The per-bill text match is left to tb_bill.filter and is given the raw search
                // text.
                billsShow = countBillShow.Where(x => x.filter(findItem));
            }
        }

        private IEnumerable<tb_bill> _bills;
        /// <summary>
        /// Only the constructor and refresh assign this. Its setter does not re-filter, so whoever
        /// sets it must call setBillShow or set billsShow too.
        /// </summary>
        public IEnumerable<tb_bill> bills
        {
            get { return _bills; }
            set
            {
                SetProperty(ref _bills, value);
            }
        }


        private IEnumerable<tb_bill> _billsShow;

        /// <summary>
        /// This is what the grid shows. It holds either bills itself or a deferred query over it
        /// built by setBillShow.
        /// </summary>
        public IEnumerable<tb_bill> billsShow
        {
            get { return _billsShow; }
            set
            {
                SetProperty(ref _billsShow, value);
            }
        }

        private tb_bill _bill;

        /// <summary>
        /// The selected bill. The CanExecute checks of the commands that open bill dialogs require
        /// it to be non-null.
        /// </summary>
        public tb_bill bill
        {
            get { return _bill; }
            set
            {
                SetProperty(ref _bill, value);
            }
        }


        private Visibility _canShow;
        /// <summary>
        /// Set to Collapsed in the constructor, and nothing else in this class changes it.
        /// </summary>
        public Visibility canShow
        {
            get { return _canShow; }
            set
            {
                SetProperty(ref _canShow, value);
            }
        }

        /// <summary>
        /// Each read of the property builds a new RelayCommand. The command parameter's text picks
        /// which id filter to edit, and any other value does nothing.
        /// </summary>
        public ICommand CommandFilter
        {
            get
            {
                return new RelayCommand((obj) =>
                {
                    switch (obj.ToString())
                    {
                        case "represent":
                            {
                                // Groups by id, code and name together and keeps the first bill of
                                // each group, so the dialog gets one row per distinct combination.
                                // If one id appears with two different names, it gets two rows.
                                // The choices come from bills, so bills already filtered out can
                                // still be picked.
                                var dataRepresent = bills.GroupBy(x => new { x.representid, x.rp_representcode, x.rp_representname }).Select(x => x.First());
                                // The last argument names the key member. The dialog's selections
                                // are expected to be those representid values, which is why the
                                // callback below casts them to Guid.
                                var Vmrepresent = new Dialog.PersonsViewModel(
                                    new ColumnDescriptor[] {
                                        new ColumnDescriptor() { HeaderText = "ID",  DisplayMember = "representid"},
                                        new ColumnDescriptor() { HeaderText = "Code",  DisplayMember = "rp_representcode"},
                                        new ColumnDescriptor() { HeaderText = "Name",  DisplayMember = "rp_representname"},
                                    },
                                    dataRepresent,
                                    "representid");
                                // Runs when the dialog confirms. Cast<Guid> throws
                                // InvalidCastException if a selected key is not a boxed Guid.
                                Vmrepresent.CommandExecute = new RelayCommand((o) =>
                                {
                                    var selecteds = Vmrepresent.getSelecteds().Cast<Guid>().ToArray();
                                    // Assigning the property, rather than the field, triggers
                                    // setBillShow, so the grid updates before the dialog closes.
                                    filterrepresent = selecteds;
                                    Vmrepresent.Close();
                                }, arg => true);
                                // The callback above is wired before init, so it is in place when
                                // the dialog starts.
                                Vmrepresent.init();
                            }
                            break;
                        case "supplier":
                            {
                                // Same one-row-per-distinct-id/code/name grouping as the
                                // representative branch, keyed on supplierid.
                                var dataSupplier = bills.GroupBy(x => new { x.supplierid, x.sp_suppliercode, x.sp_suppliername }).Select(x => x.First());
                                var Vmsupplier = new Dialog.PersonsViewModel(
                                    new ColumnDescriptor[] {
                                        new ColumnDescriptor() { HeaderText = "ID",  DisplayMember = "supplierid"},
                                        new ColumnDescriptor() { HeaderText = "Code",  DisplayMember = "sp_suppliercode"},
                                        new ColumnDescriptor() { HeaderText = "Name",  DisplayMember = "sp_suppliername"},
                                    },
                                    dataSupplier,
                                    "supplierid");
                                // Replaces filtersupplier with the confirmed selection,
                                // re-filters, and closes the dialog.
                                Vmsupplier.CommandExecute = new RelayCommand((o) =>
                                {
                                    var selecteds = Vmsupplier.getSelecteds().Cast<Guid>().ToArray();
                                    filtersupplier = selecteds;
                                    Vmsupplier.Close();
                                }, arg => true);
                                Vmsupplier.init();
                            }
                            break;
                        default:
                            break;
                    }
                    
                }, arg => true);
            }
        }

        /// <summary>
        /// Opens the representative editor for the selected bill. Unlike the payment and return
        /// commands, it does not call refresh afterwards.
        /// </summary>
        public ICommand CommandUpdateRepresent
        {
            get
            {
                return new RelayCommand((obj) =>
                {
                    var windows = new Dialog.WindowEditRepresentVM(bill);
                    windows.init();

                }, arg => bill != null);
            }
        }

        public ICommand CommandShowBill
        {
            get
            {
                return new RelayCommand((obj) =>
                {
                    // Opens the bill dialog in its priceChange mode. The refresh that follows
                    // reloads bills and reapplies the current filters.
                    var windows = new Dialog.WindowThanhtoanBillVM(bill, Dialog.ViewBilldetalNhap.priceChange);
                    windows.showDiaglog();
                    refresh();

                }, arg => bill != null);
            }
        }


        /// <summary>
        /// Builds a debt workbook in memory. NPOI row indices are zero-based: row 1 holds the
        /// title, row 3 the readable headings, row 4 the field keys, and data starts at row 5. The
        /// user then saves the file.
        /// </summary>
        public ICommand CommandExportExcel
        {
            get
            {
                return new RelayCommand((obj) =>
                {
                    // MinValue to MaxValue passes the widest possible date range. Each item is
                    // accessed through dynamic, so member names are resolved at run time and a
                    // missing member throws.
                    var data = tb_billdetal.DynamicCongNo(DateTime.MinValue, DateTime.MaxValue);
                    var workbook = new NPOI.XSSF.UserModel.XSSFWorkbook();
                    var sheet = workbook.CreateSheet();
                    
                    var row = sheet.CreateRow(1);
                    row.CreateCell(0).SetCellValue("Báo cáo Công nợ");
                    
                    row = sheet.CreateRow(3);

                    NPOI.SS.UserModel.ICell cell = null;

                    string[] titles = new[] {
                        "STT",
                        "ID bill",
                        "ID billdetal",
                        "Billdate",
                        "Nhà cung cấp",
                        "Đại diện",
                        "Mã hóa đơn",
                        "Ngày hóa đơn",
                        "ID hàng hóa",
                        "Mã hàng hóa",
                        "Tên hàng hóa",
                        "Đơn vị tính",
                        "Số lượng",
                        "Giá thành",
                        "Tổng tiền",
                        "Giá thành vat",
                        "Số lượng trả",
                        "Đã ứng",
                        "Đã thanh toán",
                        "Còn nợ ứng",
                        "Còn nợ",
                        "Trả ứng",
                        "Trả tiền",
                        "Ngày trả ứng",
                        "Ngày trả tiền"
                    };
                    
                    int cellindex = 0;
                    foreach (var item in titles)
                    {
                        cell = row.CreateCell(cellindex);
                        cell.SetCellValue(item);
                        cellindex++;
                    }

                        // These keys sit in the same columns as the headings above them.
                        // CommandImportExcelTraHD finds billid, billdetalid, traung, tratien,
                        // ngaytraung and ngaytratien by looking up these texts in row 4, so
                        // renaming a key here breaks that import.
                        row = sheet.CreateRow(4);

                    var names = new string[]{
                        "stt",
                        "billid",
                        "billdetalid",
                        "billdate",
                        "sp_suppliername",
                        "rp_representname",
                        "billusecode",
                        "billusedate",
                        "billdetalitemid",
                        "billdetalitemcode",
                        "billdetalitemname",
                        "billdetalitemunit",
                        "billdetalitemquantity",
                        "billdetalitemprice",
                        "billdetalitemtotalamount",
                        "billdetalitempricevat",
                        "billdetalreturnitemquantity",
                        "tientrack",
                        "tientra",
                        "connock",
                        "conno",
                        "traung",
                        "tratien",
                        "ngaytraung",
                        "ngaytratien"
                        };
                    
                    cellindex = 0;
                    foreach (var item in names)
                    {
                        cell = row.CreateCell(cellindex);
                        cell.SetCellValue(item);
                        cellindex++;
                    }
                    
                    // cellindex now means the sheet row index. The running number is cellindex -
                    // 4, so the first data row (index 5) is numbered 1 and the next one 2.
                    cellindex = 5;
                    
                    foreach (dynamic item in data)
                    {
                            row = sheet.CreateRow(cellindex);
                            // Values are written by position, so element n lands under heading n.
                            // Their order must follow the names array.
                            var arr = new object[]
                            {
                                (cellindex - 4),
                                item.billid,
                                item.billdetalid,
                                item.billdate,
                                item.sp_suppliername,
                                item.rp_representname,
                                item.billusecode,
                                item.billusedate,
                                item.billdetalitemid,
                                item.billdetalitemcode,
                                item.billdetalitemname,
                                item.billdetalitemunit,
                                item.billdetalitemquantity,
                                item.billdetalitemprice,
                                item.billdetalitemtotalamount,
                                item.billdetalitempricevat,
                                item.billdetalreturnitemquantity,
                                item.tientrack,
                                item.tientra,
                                item.connock,
                                item.conno
                            };

                        int j = 0;
                        foreach (var i in arr)
                        {
                            Excel.setCellValue(row.CreateCell(j), i);
                            j++;
                        }
                        cellindex++;
                    }

                    
                    // If the user cancels, the built workbook is simply discarded and nothing is
                    // written.
                    var dlg = new Microsoft.Win32.SaveFileDialog();
                    dlg.Filter = "Excel file (*.xlsx)|*.xlsx";
                    // ShowDialog returns a nullable bool, and .Value reads it directly.
                    if (dlg.ShowDialog().Value == true)
                    {
                        var file_name = dlg.FileName;
                        // FileMode.Create overwrites an existing file with the same name.
                        FileStream fileStream = new FileStream(file_name, FileMode.Create, FileAccess.Write); // tạo mới tệp

                        workbook.Write(fileStream, false);
                        fileStream.Close();

                        // Hands the saved path to Process.Start so the file is opened after
                        // writing. The confirmation box appears after that call returns.
                        System.Diagnostics.Process.Start(file_name);
                        MessageBox.Show("Đã hoàn thành");
                    }

                }, arg => true);
            }
        }

        /// <summary>
        /// Opens the warehouse transfer dialog. It does not depend on the selected bill and does
        /// not reload bills.
        /// </summary>
        public ICommand CommandChuyenkho
        {
            get
            {
                return new RelayCommand((obj) =>
                {
                    var windowCheckStore = new Dialog.WindowChuyenKhoVm();
                    windowCheckStore.init();

                }, arg => true);
            }
        }

        /// <summary>
        /// Builds the detail report view model for report type 13 with the selected bill, and
        /// enabled only when a bill is selected. The instance is not kept.
        /// </summary>
        public ICommand CommandKiemNhap
        {
            get
            {
                return new RelayCommand((obj) =>
                {
                    var WindowBaoCaoChiTietVM = new Dialog.WindowBaoCaoChiTietVM(tb_report.getReportByTypeID(13), bill);
                }, arg => bill != null);
            }
        }

        /// <summary>
        /// Shows the debt confirmation window and does not reload bills afterwards.
        /// </summary>
        public ICommand CommandChotCongNo
        {
            get
            {
                return new RelayCommand((obj) =>
                {
                    var WindowDebtConfirmation = new Dialog.WindowDebtConfirmation();
                    WindowDebtConfirmation.ShowDialog();
                }, arg => true);
            }
        }

        /// <summary>
        /// Opens the return window for the selected bill, then reloads so the returned quantities
        /// are reflected in the list.
        /// </summary>
        public ICommand CommandReturn
        {
            get
            {
                return new RelayCommand((obj) =>
                {
                    var wd = new Dialog.WindowTraHoaDon(bill);
                    wd.ShowDialog();
                    refresh();

                }, arg => bill != null);
            }
        }
        /// <summary>
        /// Reads the first sheet. Row 0 holds column names, and each following row is one bill
        /// line. Consecutive rows with the same invoice number are gathered into one new bill,
        /// which is inserted when the number changes. Rows with the same number that are not
        /// adjacent become separate bills.
        /// </summary>
        public ICommand CommandImportExcel
        {
            get
            {
                return new RelayCommand((obj) =>
                {
                    var dlg = new Microsoft.Win32.OpenFileDialog();
                    if (dlg.ShowDialog().Value == true)
                    {
                        var FILE_NAME = File.Open(dlg.FileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                        try
                        {
                            var workbook = new NPOI.XSSF.UserModel.XSSFWorkbook(FILE_NAME);
                            var sheets = workbook.GetSheetAt(0);
                            var row = sheets.GetRow(0);
                            // Columns are located by header text, so column order in the file does
                            // not matter, but these header names must be present.
                            int billindex = Excel.getIndex(row, "hoadonid");
                            int hoadondetaltenhanghoaIndex = Excel.getIndex(row, "hoadondetaltenhanghoa");
                            int hoadondetaldonvitinhIndex = Excel.getIndex(row, "hoadondetaldonvitinh");
                            int hoadondetalsoluongIndex = Excel.getIndex(row, "hoadondetalsoluong");
                            int hoadondetaldongiaIndex = Excel.getIndex(row, "hoadondetaldongia");
                            int hoadondetalthanhtienIndex = Excel.getIndex(row, "hoadondetalthanhtien");
                            int thuociduuid = Excel.getIndex(row, "thuociduuid");
                            int storedetalid = Excel.getIndex(row, "storedetalid");
                            int ngay = Excel.getIndex(row, "ngay");
                            int thang = Excel.getIndex(row, "thang");
                            int itemcode = Excel.getIndex(row, "itemcode");
                            int billusername = Excel.getIndex(row, "billusername");
                            int billuserid = Excel.getIndex(row, "billuserid");
                            tb_bill itemBill = new tb_bill();

                            // Invoice number of the bill being gathered. 0 means none is pending
                            // yet, so the first data row starts a bill without inserting anything.
                            int billIndex = 0;
                            // LastRowNum is the zero-based index of the last row, hence the + 1. A
                            // sheet whose last row is index 10 has data rows 1 to 10.
                            for (int i = 1; i < sheets.LastRowNum + 1; i++)
                            {
                                row = sheets.GetRow(i);
                                // The numeric cell is cast to int, which drops any fraction: 3.7
                                // becomes 3.
                                int hoadonid = (int)Excel.getCellNumber(row, billindex);

                                // Builds the date from the ngay and thang cells. The result flag
                                // is ignored, and only the row that starts a bill puts its date on
                                // the bill.
                                Date.tryConvertDatetimeSecon(Excel.getCellString(row, ngay), out DateTime billdate, Excel.getCellString(row, thang));

                                // Example with numbers 7, 7, 8. Row 1 starts bill 7. Row 2 adds a
                                // second line to it. Row 3 inserts bill 7 and starts bill 8, which
                                // is inserted after the loop.
                                if (hoadonid != billIndex)
                                {
                                    if (billIndex != 0)
                                    {
                                        //insert item
                                        itemBill.billtotalamount = itemBill.billdetals.Sum(x=>x.billdetalitemtotalamount);
                                        // The bill total is the sum of its line totals, for
                                        // example 36000 + 5000 = 41000.
                                        tb_bill.insertBill(itemBill, itemBill.billdetals);

                                    }
                                    itemBill = new tb_bill()
                                    {
                                        billdate = billdate,
                                        billbuyer = "Vãng lai",
                                        billphonenumber  = "-",
                                        billaddress  = "-",
                                        invoicepaymethod  = "Tiền mặt",

                                        billuserid = Guid.Parse(Excel.getCellString(row, billuserid)),
                                        billusername = Excel.getCellString(row, billusername),

                                        billimportagentgroupid  = Guid.Parse("019a6a17-8692-7638-b363-be8b9639dfa1"),
                                        billimportagentid = Guid.Parse("019a6a17-995d-732c-b643-34d94b5be88b"),
                                        billimportagentname = "Không xác định",
                                        billimportagentgroupname = "Không",

                                        billbuyercode = "kxd",
                                        billbuyerage = "-",

                                        billtypeid = 1,
                                        supplierid = Guid.Empty,

                                        bill_masterid = Guid.Empty,
                                        warehouseid  = Guid.Parse("019a6a17-cac1-7fc5-9205-3262df914332"),

                                        invoicetotal = 0,

                                        billprescriptionid = 0,

                                        billdetals = new List<tb_billdetal>() {
                                            new tb_billdetal
                                            {
                                                // Line totals are computed as quantity × price, for
                                                // example 3 × 12000 = 36000, rather than read from a
                                                // total column.
                                                billdetalordernumber  = 1,

                                                //Tên hàng hoá
                                                billdetalitemname = Excel.getCellString(row, hoadondetaltenhanghoaIndex),

                                                //Đơn vị tính
                                                billdetalitemunit = Excel.getCellString(row, hoadondetaldonvitinhIndex),

                                                //Số lượng
                                                billdetalitemquantity = Excel.getCellNumber(row, hoadondetalsoluongIndex),

                                                //Đơn giá
                                                billdetalitemprice = (decimal)Excel.getCellNumber(row, hoadondetaldongiaIndex),

                                                //Thành tiền
                                                billdetalitemtotalamount = (decimal) Excel.getCellNumber(row, hoadondetalsoluongIndex)  * (decimal)Excel.getCellNumber(row, hoadondetaldongiaIndex),

                                                billdetalstoredetalid = Guid.Parse(Excel.getCellString(row, storedetalid)),

                                                billdetalnote = "",


                                                billdetalitemid  = Guid.Parse(Excel.getCellString(row, thuociduuid)),

                                                billdetalitemcode  = Excel.getCellString(row, itemcode),

                                                billdetal_masterid  = Guid.Empty,

                                                contractdataid  = Guid.Parse("00000000-0000-0000-0000-000000000001"),

                                                tenderid  = Guid.Empty,

                                                invoice  = "NTC25T0501",
                                            }
                                        }
                                    };
                                    // Remember the number so the following rows with the same
                                    // value are appended to this bill.
                                    billIndex = hoadonid;
                                }
                                else
                                {
                                    // Order numbers continue from the current line count, so the
                                    // second line gets 2 and the third gets 3.
                                    itemBill.billdetals.Add(
                                        new tb_billdetal
                                        {
                                            billdetalordernumber = itemBill.billdetals.Count + 1,

                                            //Tên hàng hoá
                                            billdetalitemname = Excel.getCellString(row, hoadondetaltenhanghoaIndex),

                                            //Đơn vị tính
                                            billdetalitemunit = Excel.getCellString(row, hoadondetaldonvitinhIndex),

                                            //Số lượng
                                            billdetalitemquantity = Excel.getCellNumber(row, hoadondetalsoluongIndex),

                                            //Đơn giá
                                            billdetalitemprice = (decimal)Excel.getCellNumber(row, hoadondetaldongiaIndex),

                                            //Thành tiền
                                            billdetalitemtotalamount = (decimal) Excel.getCellNumber(row, hoadondetalsoluongIndex) * (decimal)Excel.getCellNumber(row, hoadondetaldongiaIndex),

                                            billdetalstoredetalid = Guid.Parse(Excel.getCellString(row, storedetalid)),

                                            billdetalnote = "",

                                            billdetalitemid = Guid.Parse(Excel.getCellString(row, thuociduuid)),

                                            billdetalitemcode = Excel.getCellString(row, itemcode),

                                            billdetal_masterid = Guid.Empty,

                                            contractdataid = Guid.Parse("00000000-0000-0000-0000-000000000001"),

                                            tenderid = Guid.Empty,

                                            invoice = "NTC25T0501",
                                        });
                                    
                                }
                            }

                            // The last bill has no following id to trigger its insert, so it is
                            // inserted here after the loop; a sheet with no data rows inserts none.
                            if (itemBill.billdetals != null)
                            {
                                itemBill.billtotalamount = itemBill.billdetals.Sum(x => x.billdetalitemtotalamount);
                                tb_bill.insertBill(itemBill, itemBill.billdetals);
                            }
                        }
                        finally
                        {
                            // The file stream is released even if parsing throws. Bills already
                            // inserted for earlier groups are not undone here.
                            FILE_NAME?.Dispose();
                        }
                    }
                }, arg => true);
            }
        }

        /// <summary>
        /// Reads back a sheet laid out like the debt export. For each data row it inserts up to two
        /// bills, one from traung and one from tratien, each tied to the original bill and bill
        /// line by id. Rows with 0 in a column insert nothing for that column.
        /// </summary>
        public ICommand CommandImportExcelTraHD
        {
            get
            {
                return new RelayCommand((obj) =>
                {
                    var dlg = new Microsoft.Win32.OpenFileDialog();
                    if (dlg.ShowDialog().Value == true)
                    {
                        NPOI.XSSF.UserModel.XSSFWorkbook workbook;
                        NPOI.SS.UserModel.ISheet sheets;

                        // The workbook is loaded inside the using block, and the sheet is used
                        // after the stream has been released.
                        using (var FILE_NAME = File.Open(dlg.FileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                        {
                            // The check is case-sensitive and has no dot, so a name ending in
                            // .XLSX is rejected.
                            if (dlg.FileName.EndsWith("xlsx"))
                            {
                                workbook = new NPOI.XSSF.UserModel.XSSFWorkbook(FILE_NAME);
                                sheets = workbook.GetSheetAt(0);
                            }
                            else
                            {
                                MessageBox.Show("Sai định dạng file!!!");
                                // Returning inside the using block still disposes the stream.
                                return;
                            }
                        }

                        // Row 4 is where the export wrote its field keys, so the columns are
                        // matched by those key texts.
                        var row = sheets.GetRow(4);
                        int billindex = Excel.getIndex(row, "billid");
                        int billdetalid = Excel.getIndex(row, "billdetalid");
                        int traung = Excel.getIndex(row, "traung");
                        int tratien = Excel.getIndex(row, "tratien");
                        int ngaytraung = Excel.getIndex(row, "ngaytraung");
                        int ngaytratien = Excel.getIndex(row, "ngaytratien");

 
                        //Tạo cột kết quả
                        var resultIndex = row.Cells.Max(x => x.ColumnIndex) + 1;
                        // Max ColumnIndex + 1 puts the new heading just after the last used header
                        // cell. If the last one is at 24, it goes to 25.
                        row.CreateCell(resultIndex).SetCellValue("Kết quả thực hiện");


                        // LastRowNum is the index of the last row, not the number of data rows.
                        // With data in rows 5 to 9 the box shows 9 while 5 rows are processed.
                        // Cancel stops before anything is inserted.
                        if (MessageBox.Show(String.Format("Số lượng dòng excel: {0}", sheets.LastRowNum), "Cảnh báo", MessageBoxButton.OKCancel) == MessageBoxResult.Cancel)
                        {
                            return;
                        }

                        // Starts at row 5, the first data row in the export layout.
                        for (int i = 5; i < sheets.LastRowNum + 1; i++)
                        {
                            row = sheets.GetRow(i);

                            // One bill object is shared by both blocks below. The payment block
                            // overwrites the type, date and total set by the repayment block before it
                            // makes its own insert.
                            var itembill = new tb_bill();
                            // Every bill created for this row points back to the exported bill
                            // through bill_masterid. Text that is not a GUID throws and ends the
                            // whole loop, and earlier rows' inserts remain.
                            itembill.bill_masterid = Guid.Parse(Excel.getCellString(row, billindex));

                            //Bill tra ung
                            {
                                // 0 means there is nothing to insert for this column. The date is
                                // parsed with the time part "00:00".
                                var value = Excel.getCellNumber(row, traung);
                                var billdate = DateTime.Now;
                                Date.tryConvertDatetime(Excel.getCellString(row, ngaytraung), out billdate, "00:00");
                                if (value != 0)
                                {
                                    // Type 6 is used for the traung amount. The whole amount goes
                                    // to both the bill total and its single line.
                                    itembill.billtypeid = 6;
                                    itembill.billdate = billdate;
                                    itembill.billtotalamount = (decimal)value;

                                    // The new bill is recorded under the signed-in account.
                                    itembill.billuserid = Account.accountid;
                                    itembill.billusername = Account.accountName;
                                    itembill.billusecode = Account.accountCode;

                                    // The single line references the exported bill line through
                                    // billdetal_masterid and has quantity 0, so only an amount is
                                    // recorded.
                                    var item = new tb_billdetal
                                    {
                                        billdetal_masterid = Guid.Parse(Excel.getCellString(row, billdetalid)),
                                        billdetalitemtotalamount = (decimal)value,
                                        billdetalitemquantity = 0
                                    };

                                    // This call takes the bill date from the sheet rather than the
                                    // current time.
                                    tb_bill.insertBillWithBilldate(itembill, new List<tb_billdetal>() { item });
                                }
                            }


                            // Bill Trả tiền
                            {
                                // Same handling for the tratien column, with the date from
                                // ngaytratien.
                                var value = Excel.getCellNumber(row, tratien);
                                var billdate = DateTime.Now;
                                Date.tryConvertDatetime(Excel.getCellString(row, ngaytratien), out billdate, "00:00");
                                if (value != 0)
                                {
                                    // Type 5 is used for the tratien amount. When both columns are
                                    // non-zero, the row produces two inserts from the same object.
                                    itembill.billtypeid = 5;
                                    itembill.billdate = billdate;
                                    itembill.billtotalamount = (decimal)value;


                                    itembill.billuserid = Account.accountid;
                                    itembill.billusername = Account.accountName;
                                    itembill.billusecode = Account.accountCode;

                                    var item = new tb_billdetal
                                    {
                                        billdetal_masterid = Guid.Parse(Excel.getCellString(row, billdetalid)),
                                        billdetalitemtotalamount = (decimal)value,
                                        billdetalitemquantity = 0
                                    };

                                    // Inserts the second bill with its own single line, pointing
                                    // to the same bill line as the first.
                                    tb_bill.insertBillWithBilldate(itembill, new List<tb_billdetal>() { item });
                                }
                            }
                        }
                        // Reached only when every row was processed without an exception.
                        MessageBox.Show("Đã hoàn thành");
                    }
                }, arg => true);
            }
        }

        /// <summary>
        /// Opens the payment dialog for the selected bill and reloads afterwards.
        /// </summary>
        public ICommand CommandPayBill
        {
            get
            {
                return new RelayCommand((obj) =>
                {
                    var windows = new Dialog.WindowThanhtoanBillVM(bill, Dialog.ViewBilldetalNhap.payBill);
                    windows.showDiaglog();
                    refresh();

                }, arg => {
                    if (bill == null)
                        return false;
                    // With applicationType 1, a bill whose billcontractid is Guid.Empty can be
                    // paid only by the one account code named here. For example, applicationType
                    // 1, an empty contract id and any other code returns false.
                    if (Account.applicationType == 1 && bill.billcontractid == Guid.Empty && Account.accountCode != "specialuser")
                        return false;
                    return true;
                });
            }
        }

        /// <summary>
        /// Same payment dialog in its discount mode. It only needs a selected bill, and its button
        /// follows visibilityChietKhau.
        /// </summary>
        public ICommand CommandPayBillChietKhau
        {
            get
            {
                return new RelayCommand((obj) =>
                {
                    var windows = new Dialog.WindowThanhtoanBillVM(bill, Dialog.ViewBilldetalNhap.payBillChietKhau);
                    windows.showDiaglog();
                    refresh();

                }, arg => bill != null);
            }
        }

        /// <summary>
        /// Column sets and visibility depend on Account.applicationType. Type 1 adds the
        /// representative and VAT total columns and shows the discount controls.
        /// </summary>
        public UCAdminHDNhapVM()
        {
            if (Account.applicationType == 1)
            {
                visibilityChietKhau = Visibility.Visible;
                columns = new ObservableCollection<ColumnDescriptor>(){
                        new ColumnDescriptor() { DisplayMember = "billtypeid", HeaderText = "Loại"},
                        new ColumnDescriptor() { DisplayMember = "billdate", HeaderText = "Ngày nhập", ColumnType = ColumnType.datetime},
                        new ColumnDescriptor() { DisplayMember = "billusedate", HeaderText = "Ngày hóa đơn", ColumnType = ColumnType.date},
                        new ColumnDescriptor() { DisplayMember = "billusecode", HeaderText = "Mã hóa đơn"},
                        new ColumnDescriptor() { DisplayMember = "sp_suppliercode", HeaderText = "Mã NCC"},
                        new ColumnDescriptor() { DisplayMember = "sp_suppliername", HeaderText = "Tên NCC"},
                        new ColumnDescriptor() { DisplayMember = "rp_representname", HeaderText = "Đại diện"},
                        new ColumnDescriptor() { DisplayMember = "billtotalamount", HeaderText = "Tổng tiền", ColumnType = ColumnType.money},
                        new ColumnDescriptor() { DisplayMember = "billtotalamountvat", HeaderText = "Tổng tiền VAT", ColumnType = ColumnType.money},
                        new ColumnDescriptor() { DisplayMember = "billcongno", HeaderText = "Công nợ", ColumnType = ColumnType.money},
                };

            }
            else
            {
                visibilityChietKhau = Visibility.Collapsed;
                columns = new ObservableCollection<ColumnDescriptor>(){
                        new ColumnDescriptor() { DisplayMember = "billtypeid", HeaderText = "Loại"},
                        new ColumnDescriptor() { DisplayMember = "billdate", HeaderText = "Ngày nhập", ColumnType = ColumnType.datetime},
                        new ColumnDescriptor() { DisplayMember = "billusedate", HeaderText = "Ngày hóa đơn", ColumnType = ColumnType.date},
                        new ColumnDescriptor() { DisplayMember = "billusecode", HeaderText = "Mã hóa đơn"},
                        new ColumnDescriptor() { DisplayMember = "sp_suppliercode", HeaderText = "Mã NCC"},
                        new ColumnDescriptor() { DisplayMember = "sp_suppliername", HeaderText = "Tên NCC"},
                        new ColumnDescriptor() { DisplayMember = "billtotalamount", HeaderText = "Tổng tiền", ColumnType = ColumnType.money},
                        new ColumnDescriptor() { DisplayMember = "billcongno", HeaderText = "Công nợ", ColumnType = ColumnType.money},
                };

            }

            // MinValue up to tomorrow at midnight loads every bill dated through the end of today.
            bills = tb_bill.getBillNhapByTime(DateTime.MinValue, DateTime.Today.AddDays(1));
            // Grouping by id and taking each group's key yields the distinct ids, so every loaded
            // bill passes both filters at first. This line hits the early return because
            // filtersupplier is still null.
            filterrepresent = bills.GroupBy(x=>x.representid).Select(x=> x.First().representid).ToArray();
            // This assignment is the first one that lets setBillShow build a query.
            filtersupplier = bills.GroupBy(x=>x.supplierid).Select(x=> x.First().supplierid).ToArray();
            // Replaces that query with the plain list. The content is the same, because every id
            // is allowed.
            billsShow = bills;
            canShow = Visibility.Collapsed;

        }

        /// <summary>
        /// Reloads with the same time window and reapplies the current filters and search text.
        /// Representative or supplier ids that first appear in the reload are not in the id arrays,
        /// so their bills stay hidden until the filter is set again.
        /// </summary>
        public void refresh()
        {
            bills = tb_bill.getBillNhapByTime(DateTime.MinValue, DateTime.Today.AddDays(1));
            setBillShow();
        }

    }
}
