/*
 * Backs an admin tender screen. The view model exposes grid column definitions, the tender rows
 * loaded from tb_tender.DynamicTenders, and commands to add, export and import tenders. Export
 * writes every tender into a new .xlsx sheet: a title row, display headings on row index 3,
 * machine keys on row index 4, then data from index 5. Import reads a sheet in that same layout
 * and finds its columns by the keys on row 4. It checks each data row against the stored item,
 * inserts rows that pass, and writes a status per row into a new column before saving a copy.
 */
namespace medicine.MVVM.View
{
    using medicine.Controls;
    using medicine.DataContext;
    using medicine.Dialog;
    using medicine.MVVM.Model;
    using medicine.Resources;
    using Microsoft.Win32;
    using NPOI.SS.UserModel;
    using NPOI.XSSF.UserModel;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    /// <summary>
    /// The DisplayMember strings set in the constructor name members of the dynamic rows in
    /// tenders, such as tenderid and itemname, which the export also reads.
    /// </summary>
    public class UCAdminTenderVM : ModelBase
    {
        ObservableCollection<ColumnDescriptor> _columns;
        public ObservableCollection<ColumnDescriptor> columns
        {
            get => _columns;
            set
            {
                SetProperty(ref _columns, value);
            }
        }
        IEnumerable<dynamic> _tenders;
        public IEnumerable<dynamic> tenders
        {
            get => _tenders;
            set
            {
                SetProperty(ref _tenders, value);
            }
        }

        /// <summary>
        /// Each read of an expression-bodied command property builds a new RelayCommand, and
        /// CanExecute always returns true. The dialog is modal and its outcome is not read here.
        /// </summary>
        public ICommand CommandAddTender => new RelayCommand(new Action<object>((obj) =>
        {
            WindowTenderVM window = new WindowTenderVM();
            window.ShowDialog();
        }), arg => true);
        public ICommand CommandExportExcel => new RelayCommand(new Action<object>((obj) =>
        {
            IEnumerable<dynamic> exps = tb_tender.DynamicTenders();
            XSSFWorkbook workbook = new XSSFWorkbook();
            ISheet sheet = workbook.CreateSheet();
            // Row index 1 holds the title; row index 2 stays empty.
            IRow row = sheet.CreateRow(1);
            row.CreateCell(0).SetCellValue("Báo cáo Hàng hóa");
            row = sheet.CreateRow(3);
            ICell cell = null;
            // Display headings go on row index 3. Their order must match headers and the cells
            // array below, column for column.
            string[] covers = new string[] { "STT", "ID thầu", "Mã thầu", "Ngày hiệu lực", "Ngày hết hạn", "Loại thầu", "Ghi chú", "Công bố", "ID hàng hóa", "Mã hàng hóa", "Tên hàng hóa", "Đơn vị tính", "Giá trúng thầu", "Mã mời thầu" };
            int index = 0;
            foreach (var item in covers)
            {
                cell = row.CreateCell(index);
                cell.SetCellValue(item);
                index++;
            }
            row = sheet.CreateRow(4);
            // Machine keys go on row index 4. The import finds its columns by these exact strings,
            // so renaming one stops exported files from importing.
            string[] headers = new string[] { "stt", "tenderid", "tendercontract", "tendercontracteffectivedate", "tendercontractexpirydate", "tendertype", "tendernote", "tendercongbo", "itemid", "itemcode", "itemname", "itemunit", "tenderprice", "tendermaib" };
            index = 0;
            foreach (var item in headers)
            {
                cell = row.CreateCell(index);
                cell.SetCellValue(item);
                index++;
            }
            // Data starts at row index 5, so the STT value index-4 numbers the first tender 1, the
            // second 2, and so on.
            index = 5;
            foreach (var item in exps)
            {
                row = sheet.CreateRow(index);
                // A null date stays null through ?. and is not formatted; other dates become
                // dd/MM/yyyy text. Because item is dynamic, a missing member fails only at run
                // time.
                object[] cells = { index-4, item.tenderid, item.tendercontract, item.tendercontracteffectivedate?.ToString("dd/MM/yyyy"), item.tendercontractexpirydate?.ToString("dd/MM/yyyy"), item.tendertype, item.tendernote, item.tendercongbo, item.itemid,
                                                        item.itemcode, item.itemname, item.itemunit, item.tenderprice, item.tendermaib};
                for (int col = 0; col < cells.Length; col++)
                {
                    Excel.setCellValue(row.CreateCell(col), cells[col]);
                }
                index++;
            }
            // If the dialog is cancelled nothing is written and the built workbook is dropped.
            SaveFileDialog sfD = new SaveFileDialog();
            sfD.Filter = "Excel file (*.xlsx)|*.xlsx";
            if(sfD.ShowDialog() == true)
            {
                using (var fileStream = new FileStream(sfD.FileName, FileMode.Create, System.IO.FileAccess.Write))
                {
                    workbook.Write(fileStream);
                    fileStream.Close();
                }
                // Opens the saved file with the shell's default handler for .xlsx.
                Process.Start(sfD.FileName);
                MessageBox.Show("Đã hoàn thành");
            }
        }), arg => true);

        /// <summary>
        /// Import has four steps: pick and open the file for reading, locate the key columns, check
        /// and insert each data row, then save the annotated workbook under a new name.
        /// FileShare.ReadWrite lets the file be read while another program has it open. The source
        /// file is not rewritten.
        /// </summary>
        public ICommand CommandImportExcel => new RelayCommand(new Action<object>((obj) =>
        {
            XSSFWorkbook wb;
            ISheet sheet = null;
            OpenFileDialog sfD = new OpenFileDialog();
            if (sfD.ShowDialog() == true)
            {
                using (var fileStream = new FileStream(sfD.FileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    // The extension check runs after the stream is opened. Any other extension
                    // shows a message and ends the command; that return is the only path that
                    // leaves wb unassigned.
                    if (sfD.FileName.EndsWith("xlsx"))
                    {
                        wb = new XSSFWorkbook(fileStream);
                        sheet = wb.GetSheetAt(0);
                    }
                    else
                    {
                        MessageBox.Show("Sai định dạng file!!!");
                        return;
                    }
                }
                // Keys are looked up on row index 4, where the export writes them. A missing key
                // makes First throw, which stops the whole import before any data row is read.
                int itemid = sheet.GetRow(4).Cells.First(x => Excel.getCellString(x) == "itemid").ColumnIndex;
                // colmax is one past the rightmost cell of the key row, so status text lands in a
                // fresh column. In an exported file the keys fill columns 0 to 13, giving colmax
                // 14.
                int colmax = 1 + sheet.GetRow(4).Cells.Max(x => x.ColumnIndex);
                int itemcode = sheet.GetRow(4).Cells.First(x => Excel.getCellString(x) == "itemcode").ColumnIndex;
                int itemname = sheet.GetRow(4).Cells.First(x => Excel.getCellString(x) == "itemname").ColumnIndex;
                int itemunit = sheet.GetRow(4).Cells.First(x => Excel.getCellString(x) == "itemunit").ColumnIndex;
                int tendercontracteffectivedate = sheet.GetRow(4).Cells.First(x => Excel.getCellString(x) == "tendercontracteffectivedate").ColumnIndex;
                int tendercontractexpirydate = sheet.GetRow(4).Cells.First(x => Excel.getCellString(x) == "tendercontractexpirydate").ColumnIndex;
                int tenderprice = sheet.GetRow(4).Cells.First(x => Excel.getCellString(x) == "tenderprice").ColumnIndex;
                int tendercontract = sheet.GetRow(4).Cells.First(x => Excel.getCellString(x) == "tendercontract").ColumnIndex;
                int tendertype = sheet.GetRow(4).Cells.First(x => Excel.getCellString(x) == "tendertype").ColumnIndex;
                int tendernote = sheet.GetRow(4).Cells.First(x => Excel.getCellString(x) == "tendernote").ColumnIndex;
                int tendercongbo = sheet.GetRow(4).Cells.First(x => Excel.getCellString(x) == "tendercongbo").ColumnIndex;
                int tendermaib = sheet.GetRow(4).Cells.First(x => Excel.getCellString(x) == "tendermaib").ColumnIndex;
                // Checks one row in order and writes either the first failure or the success text
                // into the status column. A row is inserted only when every check passes. A row
                // never created (GetRow gives null) is skipped.
                Action<int> insertTendersExel = new Action<int>((rowindex) =>
                {
                    IRow row = sheet.GetRow(rowindex);
                    if (row == null) return;
                    // The cell text must parse as a Guid before the database is queried.
                    if (!Guid.TryParse(Excel.getCellString(row, itemid), out Guid iditem))
                    {
                        row.CreateCell(colmax).SetCellValue("ID Item không đúng"); return;
                    }
                    var t = tb_item.getItemWithPrice(iditem);
                    if (t == null)
                    {
                        row.CreateCell(colmax).SetCellValue("ID Item không đúng"); return;
                    }
                    // Stored values are trimmed, with null treated as empty, before the
                    // comparison. The cell text is compared exactly as getCellString returns it.
                    if((t.itemcode ?? "").Trim() != Excel.getCellString(row, itemcode))
                    {
                        row.CreateCell(colmax).SetCellValue("Item Code không khớp"); return;
                    }
                    if ((t.itemname ?? "").Trim() != Excel.getCellString(row, itemname))
                    {
                        row.CreateCell(colmax).SetCellValue("Item Name không khớp"); return;
                    }
                    if ((t.itemunit ?? "").Trim() != Excel.getCellString(row, itemunit))
                    {
                        row.CreateCell(colmax).SetCellValue("Item Unit không khớp"); return;
                    }
                    // Both dates must parse through Date.tryConvertDatetime with the "00:00"
                    // argument. The parsed values go straight into the insert.
                    if (!Date.tryConvertDatetime(Excel.getCellString(row, tendercontracteffectivedate),out DateTime dt, "00:00"))
                    {
                        row.CreateCell(colmax).SetCellValue("Ngày hiệu lực không đúng định dạng"); return;
                    }
                    if (!Date.tryConvertDatetime(Excel.getCellString(row, tendercontractexpirydate), out DateTime dt1, "00:00"))
                    {
                        row.CreateCell(colmax).SetCellValue("Ngày hết hạn không đúng định dạng"); return;
                    }
                    // The price is read as a number, so 0 or -5 fails here. An accepted double is
                    // cast to decimal for the insert.
                    double pc = Excel.getCellNumber(row, tenderprice);
                    if (pc <= 0)
                    {
                        row.CreateCell(colmax).SetCellValue("Giá trúng thầu cần > 0");
                        return;
                    }
                    // The item id comes from the looked-up item t, not from the cell. The tenderid
                    // and stt columns are never read, so each passing row is added as a new
                    // tender.
                    tb_tender.insertTender(new tb_tender()
                    {
                        tendercontract = Excel.getCellString(row, tendercontract),
                        tendercontracteffectivedate = dt,
                        tendercontractexpirydate = dt1,
                        tendertype = Excel.getCellString(row, tendertype),
                        tendernote = Excel.getCellString(row, tendernote),
                        tendercongbo = Excel.getCellString(row, tendercongbo),
                        itemid = t.itemid,
                        tenderprice = (decimal)pc,
                        tendermaib = Excel.getCellString(row, tendermaib),
                    }, true);
                    // Written only after insertTender has returned.
                    row.CreateCell(colmax).SetCellValue("Thêm mới thành công");
                });
                // Data rows start right below row index 4. LastRowNum is the zero-based index of
                // the last row, so the bound is inclusive.
                for (int rowindex = 5; rowindex <= sheet.LastRowNum; rowindex++)
                {
                    insertTendersExel(rowindex);
                }
                // The inserts have already happened by now. Cancelling here only skips saving the
                // status column.
                SaveFileDialog saveDialog = new SaveFileDialog();
                saveDialog.Filter = "Excel file (*.xlsx)|*.xlsx";
                if (saveDialog.ShowDialog() == true)
                {
                    using (var fileStream = new FileStream(saveDialog.FileName, FileMode.Create, System.IO.FileAccess.Write))
                    {
                        wb.Write(fileStream);
                        fileStream.Close();
                    }
                    MessageBox.Show("Đã hoàn thành");
                }
            }
        }), arg => true);
        /// <summary>
        /// ColumnType marks the price column as money and the two date columns as dates; the other
        /// columns use the default.
        /// </summary>
        public UCAdminTenderVM()
        {
            columns = new ObservableCollection<ColumnDescriptor>
            {
                new ColumnDescriptor{ DisplayMember="tenderid",HeaderText="#" },
                new ColumnDescriptor{DisplayMember="tendercontract", HeaderText="Mã hợp đồng" },
                new ColumnDescriptor{DisplayMember="tendercongbo", HeaderText="Bệnh viện công bố" },
                new ColumnDescriptor{DisplayMember="tendermaib", HeaderText="Mã ib" },
                new ColumnDescriptor{DisplayMember="itemid", HeaderText="ID Hàng hóa" },
                new ColumnDescriptor{DisplayMember="itemcode", HeaderText="Mã hàng hóa" },
                new ColumnDescriptor{DisplayMember="itemname", HeaderText="Tên hàng hóa" },
                new ColumnDescriptor{DisplayMember="tenderprice", HeaderText="Giá trúng thầu", ColumnType=ColumnType.money },
                new ColumnDescriptor{DisplayMember="tendercontracteffectivedate", HeaderText="Ngày hiệu lực",ColumnType= ColumnType.date },
                new ColumnDescriptor{DisplayMember="tendercontractexpirydate", HeaderText="Ngày hết hạn", ColumnType= ColumnType.date},
                new ColumnDescriptor{DisplayMember="tendernote", HeaderText="Ghi chú" },
            };
            // The rows are fetched here, once, when the view model is built.
            tenders = tb_tender.DynamicTenders();
        }
    }
}
