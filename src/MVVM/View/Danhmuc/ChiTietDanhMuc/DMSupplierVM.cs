/*
 * View model for the supplier list, which loads all suppliers once at construction. Export writes
 * that list to an .xlsx sheet: a title in row 1, readable headers in row 3, field keys in row 4
 * and one supplier per row from row 5. Import reads a workbook in that layout, finding each column
 * through its key in row 4. A row whose supplierid parses as a Guid updates that supplier; other
 * rows with a code insert a new one. A result column is added and the annotated workbook can then
 * be saved. Add opens the supplier detail dialog.
 */
using Microsoft.Win32;
using medicine.DataContext;
using medicine.MVVM.Model;
using medicine.Resources;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace medicine.MVVM.View.Danhmuc.ChiTietDanhMuc
{
    public class DMSupplierVM : ModelBase
    {
        tb_supplier _SelectedItem;
        public tb_supplier SelectedItem { get => _SelectedItem; set { SetProperty(ref _SelectedItem, value, "SelectedItem"); } }
        IEnumerable<tb_supplier> _Items;
        /// <summary>
        /// Filled only by the constructor; export walks this list, so it writes the suppliers as
        /// they were when the view model was built.
        /// </summary>
        public IEnumerable<tb_supplier> Items { get => _Items; set { SetProperty(ref _Items, value, "Items"); } }

        #region command
        

        /// <summary>
        /// Each read of the property builds a new RelayCommand whose can-execute test always
        /// returns true.
        /// </summary>
        public ICommand CommandExportExcel
        {
            get => new RelayCommand((ob) =>
            {
                XSSFWorkbook wk = new XSSFWorkbook();
                ISheet sheet = wk.CreateSheet();
                // Rows 0 and 2 stay empty; the title goes in the first cell of row 1.
                IRow row = sheet.CreateRow(1);
                row.CreateCell(0).SetCellValue("Danh sách nhà cung cấp");
                row = sheet.CreateRow(3);
                ICell cell = null;
                string[] ls1 = new[] { "STT", "ID nhà cung ứng", "Mã nhà cung ứng", "Tên nhà cung ứng", "Địa chỉ", "Số điện thoại", "Người đại diện", "Vị trí", "Số tài khoản", "Mã số thuế", "Tên ngân hàng", "Giấy ủy quyền" };
                int i = 0;
                foreach (string item in ls1)
                {
                    cell = row.CreateCell(i);
                    cell.SetCellValue(item);
                    i++;
                }
                row = sheet.CreateRow(4);
                // These keys sit in the same column order as the headers in ls1, and they are the
                // names import looks up in row 4, so an exported file can be edited and imported
                // again.
                string[] ls2 = new[] { "stt", "supplierid", "suppliercode", "suppliername", "supplieraddress", "supplierphonenumber", "representative", "resentativeposition", "supplierbankaccount", "suppliertaxcode", "supplierbankname", "powerofattorney" };
                i = 0;
                foreach (string item in ls2)
                {
                    cell = row.CreateCell(i);
                    cell.SetCellValue(item);
                    i++;
                }
                // Data starts at row 5, and i - 4 gives the 1-based STT: the first supplier lands
                // in row 5 with STT 1, the second in row 6 with STT 2.
                i = 5;
                foreach (var item in Items)
                {
                    row = sheet.CreateRow(i);
                    // Value order must match ls1 and ls2 column for column, because cell j
                    // receives vs[j].
                    var vs = new object[] {
                        i - 4,item.supplierid,item.suppliercode,item.suppliername,item.supplieraddress,item.supplierphonenumber,item.representative,item.resentativeposition,item.supplierbankaccount,item.suppliertaxcode,item.supplierbankname,item.powerofattorney
                    };
                    for (int j = 0; j < vs.Length; j++)
                    {
                        Excel.setCellValue(row.CreateCell(j), vs[j]);
                    }
                    i++;
                }
                var dl = new SaveFileDialog();
                dl.Filter = "Excel file (*.xlsx)|*.xlsx";
                // If the dialog is cancelled nothing is written and the built workbook is dropped.
                if (dl.ShowDialog().Value)
                {
                    // FileMode.Create replaces any existing file of that name; after writing, the
                    // path is handed to Process.Start to open it.
                    FileStream file = new FileStream(dl.FileName, FileMode.Create, FileAccess.Write);
                    wk.Write(file, false);
                    file.Close();
                    Process.Start(dl.FileName);
                    MessageBox.Show("Đã hoàn thành");
                                    }
            }, (arg) => true);
        }
        public ICommand CommandImportExcel { get => new RelayCommand((obj) =>
        {
            var getfile = new OpenFileDialog();
            if (getfile.ShowDialog().Value)
            {
                // Only names ending in "xlsx" are read, and only the first sheet. The stream
                // closes when the using block ends, but the workbook stays in memory and is
                // written out again at the end. Row 4 is taken as the key row.
                ISheet sheet; XSSFWorkbook excelBook;using (var filestream = new FileStream(getfile.FileName, FileMode.Open, System.IO.FileAccess.Read, FileShare.ReadWrite))                {                    if (getfile.FileName.EndsWith("xlsx"))                    {                        excelBook = new XSSFWorkbook(filestream);                        sheet = excelBook.GetSheetAt(0);                    } else { MessageBox.Show("Sai định dạng file!!!"); return; }                }                var row = sheet.GetRow(4);
                // Each index comes from looking up the key text in row 4, so columns may sit in
                // any order as long as the keys match.
                var stt = Excel.getIndex(row, "stt");
                var SUPPLIERID = Excel.getIndex(row, "supplierid");
                var SUPPLIERCODE = Excel.getIndex(row, "suppliercode");
                var SUPPLIERNAME = Excel.getIndex(row, "suppliername");
                var SUPPLIERADDRESS = Excel.getIndex(row, "supplieraddress");
                var SUPPLIERPHONENUMBER = Excel.getIndex(row, "supplierphonenumber");
                var REPRESENTATIVE = Excel.getIndex(row, "representative");
                var RESENTATIVEPOSITION = Excel.getIndex(row, "resentativeposition");
                var SUPPLIERBANKACCOUNT = Excel.getIndex(row, "supplierbankaccount");
                var SUPPLIERTAXCODE = Excel.getIndex(row, "suppliertaxcode");
                var SUPPLIERBANKNAME = Excel.getIndex(row, "supplierbankname");
                var POWEROFATTORNEY = Excel.getIndex(row, "powerofattorney");
                // One past the highest column index in the key row. For an exported file, columns
                // 0 to 11 give colmax 12, so the result header goes into column 12.
                int colmax = row.Cells.Max(x => x.ColumnIndex)+1;
                row.CreateCell(colmax).SetCellValue("Kết quả thực hiện");
                // LastRowNum is the zero-based index of the last row. An exported file with three
                // suppliers (rows 5 to 7) shows 7 here. Cancel returns before any database call.
                if (MessageBox.Show($"Số lượng dòng excel: {sheet.LastRowNum}", "Cảnh báo", MessageBoxButton.OKCancel) == MessageBoxResult.Cancel) { return; }
                // Rows are handled in parallel, so their order of insert or update is not fixed
                // and rows share the one sheet, so cells are written under a lock on the workbook.
                Parallel.For(5, sheet.LastRowNum + 1, (rowindex) =>
                {
                    // GetRow returns null for a row with no cells; such a row is skipped.
                    var r = sheet.GetRow(rowindex);
                    if (r == null) return;
                    // A supplierid cell that parses as a Guid marks an existing supplier to
                    // update; any other content, blank included, sends the row down the insert
                    // path.
                    if (!Guid.TryParse(Excel.getCellString(r, SUPPLIERID), out Guid guid1))
                    {
                      string code= Excel.getCellString(r, SUPPLIERCODE);
                        // A row with no Guid and a blank code is passed over without any database
                        // call.
                        if (!string.IsNullOrWhiteSpace(code))
                        {
                            var sp = new tb_supplier()
                            {
                                suppliercode = code,
                                suppliername = Excel.getCellString(r, SUPPLIERNAME),
                                supplieraddress = Excel.getCellString(r, SUPPLIERADDRESS),
                                supplierphonenumber = Excel.getCellString(r, SUPPLIERPHONENUMBER),
                                representative = Excel.getCellString(r, REPRESENTATIVE),
                                resentativeposition = Excel.getCellString(r, RESENTATIVEPOSITION),
                                supplierbankaccount = Excel.getCellString(r, SUPPLIERBANKACCOUNT),
                                suppliertaxcode = Excel.getCellString(r, SUPPLIERTAXCODE),
                                supplierbankname = Excel.getCellString(r, SUPPLIERBANKNAME),
                                powerofattorney = Excel.getCellString(r, POWEROFATTORNEY),
                            };
                            // This path writes nothing to the row's result cell.
                            tb_supplier.insert(sp);
                        }
                        
                    }else
                    { 
                        // Every field is taken from the sheet, so the update sends whatever the
                        // row holds for each column.
                        var item = new tb_supplier()
                        {
                            supplierid = guid1,
                            suppliercode = Excel.getCellString(r, SUPPLIERCODE),
                            suppliername = Excel.getCellString(r, SUPPLIERNAME),
                            supplieraddress = Excel.getCellString(r, SUPPLIERADDRESS),
                            supplierphonenumber = Excel.getCellString(r, SUPPLIERPHONENUMBER),
                            representative = Excel.getCellString(r, REPRESENTATIVE),
                            resentativeposition = Excel.getCellString(r, RESENTATIVEPOSITION),
                            supplierbankaccount = Excel.getCellString(r, SUPPLIERBANKACCOUNT),
                            suppliertaxcode = Excel.getCellString(r, SUPPLIERTAXCODE),
                            supplierbankname = Excel.getCellString(r, SUPPLIERBANKNAME),
                            powerofattorney = Excel.getCellString(r, POWEROFATTORNEY),
                        };
                        // Only a true return from update writes "Cập nhật thành công" into the
                        // result column; a false return leaves that cell empty.
                        if (tb_supplier.update(item))
                        {
                            lock (excelBook) r.CreateCell(colmax).SetCellValue("Cập nhật thành công");
                        }
                    }
                });

                // Parallel.For returns only after every row is handled, so the workbook saved here
                // holds all the result cells written by the loop.
                var dl = new SaveFileDialog();
                dl.Filter = "Excel file (*.xlsx)|*.xlsx";
                dl.FileName = "Kết quả thực hiện";
                if (dl.ShowDialog().Value)
                {
                    FileStream file = new FileStream(dl.FileName, FileMode.Create, FileAccess.Write);
                    excelBook.Write(file, false);
                    file.Close();
                    Process.Start(dl.FileName);
                    MessageBox.Show("Đã hoàn thành");
                }
            }
        }, (arg) => true);
        }

        /// <summary>
        /// CTSupplier opens as a modal dialog; ShowDialog blocks until it is closed.
        /// </summary>
        public ICommand CommandAdd => new RelayCommand((ob) =>
        {
            var w = new CTSupplier(); w.ShowDialog();
        }, (arg) => true);
        #endregion

        public DMSupplierVM()
        {
            #region init
            // Runs once per view model, so Items holds the suppliers as they were when the control
            // was constructed.
            Items = tb_supplier.getall();
            #endregion
        }
    }
}
