/*
 * View model for an item administration screen that loads the item list when it is built and
 * reloads prices whenever an item is selected. It also offers two commands that move item data
 * through .xlsx workbooks with NPOI. Export writes a title, a display header row, a key header row
 * and one data row per item, then saves the workbook through a dialog. Import finds columns by the
 * key header row of the first sheet, inserts or updates one item per row, marks each success in an
 * added result column, and saves the marked workbook as a new file. Both commands use the same row
 * layout, so an exported sheet can be edited and imported back.
 */
using medicine.DataContext;
using medicine.Resources;
using Microsoft.Win32;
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

namespace medicine.MVVM.View
{
    public class UCAdminItemsViewModel:Model.ModelBase
    {
        private tb_item _SelectedItem;
        public tb_item SelectedItem
        {
            get { return _SelectedItem; }
            set
            {
                SetProperty(ref _SelectedItem, value);
                // Setting null leaves the previous Prices in place; only a non-null item triggers
                // a price query.
                if (value != null)
                {
                    // The query runs on every set, even when the same item is selected again,
                    // because it does not depend on what SetProperty decides.
                    Prices = tb_itemprice.getPricesItem(value.itemid);
                }
            }
        }
        /// <summary>
        /// Filled once by the constructor; nothing else in this class assigns it.
        /// </summary>
        private List<tb_item> _Items;
        public List<tb_item> Items
        {
            get { return _Items; }
            set { SetProperty(ref _Items, value); }
        }
        private List<tb_itemprice> _Prices;
        public List<tb_itemprice> Prices
        {
            get { return _Prices; }
            set { SetProperty(ref _Prices, value); }
        }
        /// <summary>
        /// Each read of this property creates a new RelayCommand; it is always enabled and ignores
        /// its parameter.
        /// </summary>
        public ICommand CommandExportExcel
        {
            get
            {
                return new RelayCommand(p =>
                {
                    var items = tb_item.getItemsWithPrice();
                    XSSFWorkbook workbook = new XSSFWorkbook();
                    ISheet sheet = workbook.CreateSheet();
                    // NPOI rows are zero-based: title in row 1, display captions in row 3, keys in
                    // row 4, data from row 5.
                    var row = sheet.CreateRow(1);
                    row.CreateCell(0).SetCellValue("Báo cáo Hàng hóa");
                    row = sheet.CreateRow(3);
                    // Captions for people; their order must match listheader1 and the objs array
                    // below column by column.
                    string[] listheader = new string[] {
                        "STT","ID hàng hóa","Mã hàng hóa","Barcode", "Tên hàng hóa", "Thông tin chung", "Hàm lượng", "Đường dùng",
                        "Hướng dẫn sử dụng", "Mã loại hàng hóa", "Đơn vị tính", "Nước sản xuất", "Hãng sản xuất", "Quy cách đóng gói",
                        "Hoàn trả", "Enable", "Ghi chú", "Hiển thị", "Giá bán"
                    };
                    int indx = 0;
                    foreach (var item in listheader)
                    {
                        row.CreateCell(indx).SetCellValue(item);
                        indx++;
                    }
                    row = sheet.CreateRow(4);
                    // CommandImportExcel finds each column by these keys in row 4, so renaming a
                    // key breaks import of that column.
                    string[] listheader1 = new string[] {
"stt","itemid","itemcode","itembarcode", "itemname", "itemproperties", "itemcontent", "itemuse","itemusermanual", "itemtypeid",
"itemunit", "itemcountry", "itemcompany", "itemwrap","itemcanreturn", "itemenable", "itemnote", "itemshow","itemprice"
};
                    indx = 0;
                    foreach (var item in listheader1)
                    {
                        row.CreateCell(indx).SetCellValue(item);
                        indx++;
                    }
                    // Data starts at row 5, the same row where the import loop begins.
                    indx = 5;
                    foreach (var item in items)
                    {
                        row = sheet.CreateRow(indx);
                        // The row index gives the STT value: the first item, on row 5, gets 5 - 4
                        // = 1. Flags are written as 1 for true and 0 otherwise, which import reads
                        // back with != 0. The price is cast to double for the cell.
                        object[] objs = new object[]
                        {
                            indx-4,
                            item.itemid,
                            item.itemcode,
            item.itembarcode,
          item.itemname,
          item.itemproperties,
          item.itemcontent,
          item.itemuse,
          item.itemusermanual,
          item.itemtypeid,
item.itemunit,
          item.itemcountry,
          item.itemcompany,
          item.itemwrap,
          item.itemcanreturn == true?1:0,
          item.itemenable == true?1:0,
          item.itemnote,
          item.itemshow == true?1:0,
          (double)item.itemprice
                        };
                        // Each value goes to column i, so the order of objs is the column order.
                        for (int i = 0; i < objs.Length; i++)
                        {
                            Excel.setCellValue(row.CreateCell(i), objs[i]);
                        }
                        indx++;
                    }
                    // If the dialog is cancelled, the built workbook is dropped and nothing is
                    // written.
                    SaveFileDialog saveFileDialog = new SaveFileDialog();
                    saveFileDialog.Filter = "Excel file (*.xlsx)|*.xlsx";
                    if (saveFileDialog.ShowDialog().Value)
                    {
                        string filePath = saveFileDialog.FileName;
                        // FileMode.Create replaces an existing file of the chosen name.
                        FileStream fs = new FileStream(filePath, FileMode.Create, FileAccess.Write);
                        workbook.Write(fs, false);
                        fs.Close();
                        // The saved file is opened by passing its path to Process.Start.
                        Process.Start(filePath);
                        MessageBox.Show("Đã hoàn thành");

                    }
                }, p => true);
            }
        }
        public ICommand CommandImportExcel
        {
            get
            {
                return new RelayCommand(p =>
                {
                    // No filter is set, so any file can be picked; the check below is
                    // case-sensitive, so a name ending in XLSX is rejected.
                    OpenFileDialog open = new OpenFileDialog();
                    if (open.ShowDialog().Value)
                    {
                        //Open the Excel file in using block so they are destroyed after finish operation
                        ISheet sheet; XSSFWorkbook workbook; using (var stream = new FileStream(open.FileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                        {
                            if (open.FileName.EndsWith("xlsx"))
                            {
                                // The workbook is read fully into memory, so it stays usable after
                                // the stream is disposed; the result column and the save below
                                // change only this copy, never the opened file.
                                workbook = new XSSFWorkbook(stream);
                                sheet = workbook.GetSheetAt(0);
                            }
                            else
                            {
                                MessageBox.Show("Sai định dạng file!!!");
                                // The using block still disposes the stream on this early return.
                                return;
                            }
                        }
                        // Row 4 must hold the keys written by export; since columns are found by
                        // key, they may be reordered in the sheet. A missing row 4 makes the
                        // lookups below fail with an exception.
                        var colItem = sheet.GetRow(4);
                        var STT = Excel.getIndex(colItem, "stt");
                        var ITEMID = Excel.getIndex(colItem, "itemid");
                        var ITEMCODE = Excel.getIndex(colItem, "itemcode");
                        var ITEMBARCODE = Excel.getIndex(colItem, "itembarcode");
                        var ITEMNAME = Excel.getIndex(colItem, "itemname");
                        var ITEMPROPERTIES = Excel.getIndex(colItem, "itemproperties");
                        var ITEMCONTENT = Excel.getIndex(colItem, "itemcontent");
                        var ITEMUSE = Excel.getIndex(colItem, "itemuse");
                        var ITEMUSERMANUAL = Excel.getIndex(colItem, "itemusermanual");
                        var ITEMTYPEID = Excel.getIndex(colItem, "itemtypeid");
                        var ITEMUNIT = Excel.getIndex(colItem, "itemunit");
                        var ITEMCOUNTRY = Excel.getIndex(colItem, "itemcountry");
                        var ITEMCOMPANY = Excel.getIndex(colItem, "itemcompany");
                        var ITEMWRAP = Excel.getIndex(colItem, "itemwrap");
                        var ITEMCANRETURN = Excel.getIndex(colItem, "itemcanreturn");
                        var ITEMENABLE = Excel.getIndex(colItem, "itemenable");
                        var ITEMNOTE = Excel.getIndex(colItem, "itemnote");
                        var ITEMSHOW = Excel.getIndex(colItem, "itemshow");
                        var ITEMPRICE = Excel.getIndex(colItem, "itemprice");
                        // The result column goes right after the last header cell: with the 19
                        // exported columns (0 to 18), colmax is 19. An empty header row makes Max
                        // throw.
                        var colmax = colItem.Cells.Max(x => x.ColumnIndex) + 1;
                        colItem.CreateCell(colmax).SetCellValue("Kết quả thực hiện");
                        #region ImportData
                        // LastRowNum is the zero-based index of the last row. Cancel stops before
                        // any database change.
                        if (MessageBox.Show($"Số lượng dòng excel: {sheet.LastRowNum}", "Cảnh báo", MessageBoxButton.OKCancel) == MessageBoxResult.Cancel)
                        {
                            return;
                        }
                        // Rows run in parallel, so their order in the database is not fixed, and
                        // the result cells are written under a lock on the one workbook. A row
                        // never created (GetRow gives null) is skipped.
                        Parallel.For(5, sheet.LastRowNum + 1, rowindex =>
                        {
                            var rowCurren = sheet.GetRow(rowindex);
                            if (rowCurren == null) return;
                            // The ID cell chooses the action: 0 inserts a new item with its price,
                            // a positive value updates that item, and a negative value does
                            // nothing and leaves the result cell empty.
                            var tmp_ITEMID = Excel.getCellNumber(rowCurren, ITEMID);

                            if (tmp_ITEMID == 0)
                            {
                                // Only a result above zero writes a note, so an empty result cell
                                // marks a row that failed or was skipped.
                                if (tb_item.insertwithprice(new tb_item
                                {
                                    itemcode = Excel.getCellString(rowCurren, (int)ITEMCODE),
                                    itembarcode = Excel.getCellString(rowCurren, (int)ITEMBARCODE),
                                    itemname = Excel.getCellString(rowCurren, (int)ITEMNAME),
                                    itemproperties = Excel.getCellString(rowCurren, (int)ITEMPROPERTIES),
                                    itemcontent = Excel.getCellString(rowCurren, (int)ITEMCONTENT),
                                    itemuse = Excel.getCellString(rowCurren, (int)ITEMUSE),
                                    itemusermanual = Excel.getCellString(rowCurren, (int)ITEMUSERMANUAL),
                                    itemtypeid = (int)Excel.getCellNumber(rowCurren, (int)ITEMTYPEID),
                                    itemunit = Excel.getCellString(rowCurren, (int)ITEMUNIT),
                                    itemcountry = Excel.getCellString(rowCurren, (int)ITEMCOUNTRY),
                                    itemcompany = Excel.getCellString(rowCurren, (int)ITEMCOMPANY),
                                    itemwrap = Excel.getCellString(rowCurren, (int)ITEMWRAP),
                                    itemcanreturn = Excel.getCellNumber(rowCurren, (int)ITEMCANRETURN) != 0,
                                    itemenable = Excel.getCellNumber(rowCurren, (int)ITEMENABLE) != 0,
                                    itemnote = Excel.getCellString(rowCurren, (int)ITEMNOTE),
                                    itemshow = Excel.getCellNumber(rowCurren, (int)ITEMSHOW) != 0,
                                    itemprice = (decimal)Excel.getCellNumber(rowCurren, (int)ITEMPRICE)
                                })>0)
                                    lock (workbook) rowCurren.CreateCell(colmax).SetCellValue("Thêm mới thành công");

                            }
                            if (tmp_ITEMID > 0)
                            {
                                // The update item is keyed by the row's ID cell and is built from
                                // the same columns as the insert.
                                if (tb_item.updateitem(new tb_item
                                {
                                    itemid = (int)tmp_ITEMID,
                                    itemcode = Excel.getCellString(rowCurren, (int)ITEMCODE),
                                    itembarcode = Excel.getCellString(rowCurren, (int)ITEMBARCODE),
                                    itemname = Excel.getCellString(rowCurren, (int)ITEMNAME),
                                    itemproperties = Excel.getCellString(rowCurren, (int)ITEMPROPERTIES),
                                    itemcontent = Excel.getCellString(rowCurren, (int)ITEMCONTENT),
                                    itemuse = Excel.getCellString(rowCurren, (int)ITEMUSE),
                                    itemusermanual = Excel.getCellString(rowCurren, (int)ITEMUSERMANUAL),
                                    itemtypeid = (int)Excel.getCellNumber(rowCurren, (int)ITEMTYPEID),
                                    itemunit = Excel.getCellString(rowCurren, (int)ITEMUNIT),
                                    itemcountry = Excel.getCellString(rowCurren, (int)ITEMCOUNTRY),
                                    itemcompany = Excel.getCellString(rowCurren, (int)ITEMCOMPANY),
                                    itemwrap = Excel.getCellString(rowCurren, (int)ITEMWRAP),
                                    itemcanreturn = Excel.getCellNumber(rowCurren, (int)ITEMCANRETURN) != 0,
                                    itemenable = Excel.getCellNumber(rowCurren, (int)ITEMENABLE) != 0,
                                    itemnote = Excel.getCellString(rowCurren, (int)ITEMNOTE),
                                    itemshow = Excel.getCellNumber(rowCurren, (int)ITEMSHOW) != 0,
                                })>0)
                                    lock (workbook) rowCurren.CreateCell(colmax).SetCellValue("Cập nhật thành công");
                            }
                        }
                        );
                        #endregion
                        // Cancelling here discards the result notes, but the database changes made
                        // above remain.
                        SaveFileDialog saveFileDialog = new SaveFileDialog();
                        saveFileDialog.Filter = "Excel file (*.xlsx)|*.xlsx";
                        saveFileDialog.FileName = "Kết quả thực hiện";
                        if (saveFileDialog.ShowDialog().Value)
                        {
                            string filePath = saveFileDialog.FileName;
                            // FileMode.Create replaces an existing file, including the imported
                            // one if the user picks it.
                            FileStream fs = new FileStream(filePath, FileMode.Create, FileAccess.Write);
                            workbook.Write(fs, false);
                            fs.Close();
                            Process.Start(filePath);
                            MessageBox.Show("Đã hoàn thành");

                        }
                    }
                }, p => true);
            }
        }
        /// <summary>
        /// The view builds this on each Loaded, so the item query and the count message repeat
        /// every time the control is loaded.
        /// </summary>
        public UCAdminItemsViewModel()
        {
            Items = tb_item.getItems(-1);
            MessageBox.Show(Items.Count.ToString());
        }

    }
}
