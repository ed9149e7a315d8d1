/*
 * Backs an item catalogue screen. The constructor loads all items and tags once, and the view
 * shows a filtered copy of the items plus the prices of whichever item is selected. Commands open
 * edit dialogs, flip the show and enable flags and save them, and move the catalogue to and from
 * Excel through NPOI. Export writes a fixed layout whose row-4 keys are the names import uses to
 * find each column, so the two must change together. Import handles rows in parallel, writes a
 * status message for each row into an extra column and offers to save that workbook.
 */
using medicine.DataContext;
using medicine.MVVM.Model;
using medicine.Resources;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Input;

namespace medicine.MVVM.View.Danhmuc
{
    /// <summary>
    /// Every property setter here calls SetProperty first and only then does its extra work, such
    /// as filtering or loading prices.
    /// </summary>
    public class DMItemVM : ModelBase
    {

        private string _findItem;

        public string findItem
        {
            get { return _findItem; }
            // Both branches build a new collection from Items, so Items itself is never narrowed
            // and clearing the text restores the full list.
            set
            {
                SetProperty(ref _findItem, value);
                // Null, empty or whitespace text shows every item again.
                if (string.IsNullOrWhiteSpace(value))
                {
                    ItemsShow = new ObservableCollection<tb_item>(Items);
                    return;
                }
                // Keeps, in their original order, only the items whose filter method returns true
                // for the typed text.
                ItemsShow = new ObservableCollection<tb_item>(Items.Where(x => x.filter(value)));
            }
        }
        private tb_item _SelectedItem;

        public tb_item SelectedItem
        {
            get { return _SelectedItem; }
            set { SetProperty(ref _SelectedItem, value);
                // Prices is reloaded through getPricesItem on each non-null selection. A null
                // selection leaves the previous item's prices in place.
                if (value != null)
                {
                    Prices = tb_itemprice.getPricesItem(value.itemid);
                }
            }
        }

        /// <summary>
        /// Holds the full item list loaded in the constructor, and the search setter copies from
        /// it. Nothing in this class reassigns it afterwards, so edit dialogs and imports do not
        /// refresh it here.
        /// </summary>
        private List<tb_item> _Items;

        public List<tb_item> Items
        {
            get { return _Items; }
            set { SetProperty(ref _Items, value); }
        }


        /// <summary>
        /// Holds the list bound for display. It is replaced as a whole rather than edited, so each
        /// search produces a fresh collection.
        /// </summary>
        private ObservableCollection<tb_item> _ItemsShow;

        public ObservableCollection<tb_item> ItemsShow
        {
            get { return _ItemsShow; }
            set { SetProperty(ref _ItemsShow, value); }
        }


        private List<tb_itemprice> _Prices;

        public List<tb_itemprice> Prices
        {
            get { return _Prices; }
            set { SetProperty(ref _Prices, value); }
        }

        /// <summary>
        /// Holds all tags, loaded once in the constructor. Export turns an item's tag ids into
        /// values with it and import turns values back into ids, so a tag absent here is dropped in
        /// both directions.
        /// </summary>
        private IEnumerable<tb_itemtag> _itemtags;

        public IEnumerable<tb_itemtag> itemtags
        {
            get { return _itemtags; }
            set { SetProperty(ref _itemtags, value); }
        }

        public ICommand CommandEditPriceItem
        {
            get
            {
                // Each read of this property builds a new RelayCommand. It can execute only while
                // an item is selected, and the dialog receives the selected item itself.
                return new RelayCommand((obj) => {
                    medicine.Dialog.WindowEditItemPrice v = new medicine.Dialog.WindowEditItemPrice(SelectedItem);
                    v.ShowDialog();
                    
                }, (arg) => SelectedItem!=null);
            }
        }


        public ICommand CommandExportExcel
        {
            get
            {
                return new RelayCommand((obj) => {
                    // Export fetches a fresh list through getItems(-1) instead of using Items, so
                    // the current search text does not limit it.
                    List<tb_item> items = tb_item.getItems(-1);
                    XSSFWorkbook hssfworkbook = new XSSFWorkbook();
                    ISheet sheet1 = hssfworkbook.CreateSheet();
                    // Zero-based sheet layout: title in row 1, readable headers in row 3, machine
                    // column keys in row 4, and data from row 5.
                    IRow row = sheet1.CreateRow(1);
                    row.CreateCell(0).SetCellValue("Báo cáo Hàng hóa");
                    row = sheet1.CreateRow(3);
                    ICell cell = null;
                    // Two headers embed the current allowed values, joined by commas: group codes
                    // and sell type names, which are what import matches against.
                    string[] TITLE = { "STT", "ID hàng hóa", $"Nhóm Code({string.Join(",", tb_itemtype.getitemtype().Select(x => x.itemtypecode))})", "Mã hàng hóa", "Barcode", $"Hình thức({string.Join(",", tb_itemselltype.getitemselltype().Select(x => x.itemselltypename))})", "Tên hàng hóa", "Số đăng ký", "Số quyết định (nếu có)", "Hoạt chất", "Hàm lượng", "Đường dùng", "Tags", "Hướng dẫn sử dụng", "Tên loại hàng hóa", "Đơn vị tính", "Nước sản xuất", "Hãng sản xuất", "Dạng bào chế", "Quy cách đóng gói", "Tuổi thọ", "Hoàn trả", "Ghi chú", "Mô tả", "Số TT 20","Hiển thị kê đơn", "Cảnh báo", "Kích hoạt" };
                    int indextitle = 0;
                    foreach (string t in TITLE)
                    {
                        cell = row.CreateCell(indextitle);
                        cell.SetCellValue(t);
                        indextitle++;
                    }
                    row = sheet1.CreateRow(4);
                    // Import looks up these keys by name in row 4. They must stay in the same
                    // order as the values array below, because each value is written to the column
                    // with its own array index.
                    string[] TITLE_COL = { "stt", "itemid", "itemtypename", "itemcode", "itembarcode", "itemselltypeid", "itemname", "itemnumber", "decisionnumber", "itemproperties", "itemlevel", "itemuse", "itemtag", "itemusermanual", "it_itemtypename", "itemunit", "itemcountry", "itemcompany", "itemform", "itemwrap", "itemlifespan", "itemcanreturn", "itemnote", "itemcontent", "itemstt20","itemshow", "warning", "itemenable" };
                    indextitle = 0;
                    foreach (string t in TITLE_COL)
                    {
                        cell = row.CreateCell(indextitle);
                        cell.SetCellValue(t);
                        indextitle++;
                    }
                    // Data starts at row 5 and STT is i - 4, so row 5 is numbered 1 and row 6 is
                    // numbered 2.
                    int i = 5;
                    foreach (tb_item t in items)
                    {
                        row = sheet1.CreateRow(i);
                        // The itemselltypeid column carries the sell type name, and the
                        // itemtypename column carries the text that import matches against group
                        // codes. Tags become their values joined by ';', taken from itemtags
                        // wherever the item's tag array contains the id. A null tag array gives an
                        // empty string, because comparing null with true yields false. Flags are
                        // written as 1 or 0.
                        object[] values = { i - 4, t.itemid, t.itemtypename, t.itemcode, t.itembarcode, t.itemselltypename, t.itemname, t.itemnumber, t.decisionnumber, t.itemproperties, t.itemlevel, t.itemuse, string.Join(";", itemtags.Where(x =>t.itemtag?.Contains(x.itemtagid)==true).Select(x=>x.itemtagvalue)), t.itemusermanual, t.it_itemtypename, t.itemunit, t.itemcountry, t.itemcompany, t.itemform, t.itemwrap, t.itemlifespan, t.itemcanreturn ? 1 : 0, t.itemnote, t.itemcontent, t.itemstt20,t.itemshow? 1:0, t.warning, t.itemenable ? 1 : 0 };
                        for (int v = 0; v < values.Length; v++)
                        {
                            Excel.setCellValue(row.CreateCell(v), values[v]);
                        }
                        i++;
                    }
                    // A second sheet lists every tag's id and value, showing which entries the
                    // Tags column can contain.
                    sheet1 = hssfworkbook.CreateSheet("Danh mục tag");
                    row = sheet1.CreateRow(1);
                    row.CreateCell(0).SetCellValue("Danh mục Tags");
                    row = sheet1.CreateRow(3);
                    TITLE = new string[] { "STT", "ID Tags", "Value" };
                     indextitle = 0;
                    foreach (string t in TITLE)
                    {
                        cell = row.CreateCell(indextitle);
                        cell.SetCellValue(t);
                        indextitle++;
                    }
                    // Tag rows start at 4, so STT i - 4 numbers them from 0.
                    i = 4;
                    foreach (tb_itemtag t in itemtags)
                    {
                        row = sheet1.CreateRow(i);
                        object[] values = { i - 4, t.itemtagid, t.itemtagvalue };
                        for (int v = 0; v < values.Length; v++)
                        {
                            Excel.setCellValue(row.CreateCell(v), values[v]);
                        }
                        i++;
                    }
                    // Nothing is written to disk until a path is chosen. Cancelling discards the
                    // built workbook.
                    Microsoft.Win32.SaveFileDialog ofd = new Microsoft.Win32.SaveFileDialog();
                    ofd.Filter = "Excel file (*.xlsx)|*.xlsx";
                    if (ofd.ShowDialog() == true)
                    {
                        using (FileStream fileout = new FileStream(ofd.FileName, FileMode.Create, FileAccess.Write))
                        {
                            hssfworkbook.Write(fileout, false);
                            fileout.Close();
                        }
                        // The saved path is then passed to Process.Start, and a completion message
                        // follows.
                        Process.Start(ofd.FileName);
                        System.Windows.MessageBox.Show("Đã hoàn thành");
                    }
                }, (arg) => true);
            }
        }

        public ICommand CommandImportExcel
        {
            get
            {
                // Import flow: pick a file, load its first sheet, map columns by the row-4 keys,
                // confirm the row count, process rows 5 onward in parallel, then offer to save the
                // workbook with an added status column.
                return new RelayCommand((obj) => {
                    ISheet sheet = null;
                    // Sell types and groups are fetched once before the row loop, and every worker
                    // reads the same two sequences.
                    IEnumerable<tb_itemselltype> selltypes = tb_itemselltype.getitemselltype();
                    IEnumerable<tb_itemtype> types = tb_itemtype.getitemtype();
                    XSSFWorkbook hssfworkbook = null;
                    Microsoft.Win32.OpenFileDialog ofd = new Microsoft.Win32.OpenFileDialog();
                    if (ofd.ShowDialog() == true)
                    {
                        // The input stream is closed when this block ends. The workbook stays in
                        // memory and is later written to whatever file the user picks.
                        using (FileStream file = new FileStream(ofd.FileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                        {
                            if (ofd.FileName.EndsWith("xlsx")) // Nếu tệp tin kiểu 2007
                            {
                                hssfworkbook = new XSSFWorkbook(file);
                                sheet = hssfworkbook.GetSheetAt(0);
                            }
                            else
                            {
                                // Any other extension shows an error and returns before any row is
                                // read.
                                System.Windows.MessageBox.Show("Sai định dạng file!!!");
                                return;
                            }
                        }
                        // Columns are located by their keys in row 4 rather than by fixed
                        // positions.
                        IRow rowtitle = sheet.GetRow(4);
                        int STT = Excel.getIndex(rowtitle, "stt");
                        int ITEMID = Excel.getIndex(rowtitle, "itemid");
                        int ITEMTYPENAME = Excel.getIndex(rowtitle, "itemtypename");
                        int ITEMCODE = Excel.getIndex(rowtitle, "itemcode");
                        int ITEMBARCODE = Excel.getIndex(rowtitle, "itembarcode");
                        int ITEMSELLTYPEID = Excel.getIndex(rowtitle, "itemselltypeid");
                        int ITEMNAME = Excel.getIndex(rowtitle, "itemname");
                        int ITEMNUMBER = Excel.getIndex(rowtitle, "itemnumber");
                        int DECISIONNUMBER = Excel.getIndex(rowtitle, "decisionnumber");
                        int ITEMPROPERTIES = Excel.getIndex(rowtitle, "itemproperties");
                        int ITEMLEVEL = Excel.getIndex(rowtitle, "itemlevel");
                        int ITEMUSE = Excel.getIndex(rowtitle, "itemuse");
                        int ITEMTAG = Excel.getIndex(rowtitle, "itemtag");
                        int ITEMUSERMANUAL = Excel.getIndex(rowtitle, "itemusermanual");
                        int ITEMTYPEID = Excel.getIndex(rowtitle, "itemtypeid");
                        int ITEMUNIT = Excel.getIndex(rowtitle, "itemunit");
                        int ITEMCOUNTRY = Excel.getIndex(rowtitle, "itemcountry");
                        int ITEMCOMPANY = Excel.getIndex(rowtitle, "itemcompany");
                        int ITEMFORM = Excel.getIndex(rowtitle, "itemform");
                        int ITEMWRAP = Excel.getIndex(rowtitle, "itemwrap");
                        int ITEMLIFESPAN = Excel.getIndex(rowtitle, "itemlifespan");
                        int ITEMCANRETURN = Excel.getIndex(rowtitle, "itemcanreturn");
                        int ITEMENABLE = Excel.getIndex(rowtitle, "itemenable");
                        int ITEMNOTE = Excel.getIndex(rowtitle, "itemnote");
                        int ITEMCONTENT = Excel.getIndex(rowtitle, "itemcontent");
                        int ITEMSTT20 = Excel.getIndex(rowtitle, "itemstt20");
                        int ITEMSHOW = Excel.getIndex(rowtitle, "itemshow");
                        int WARNING = Excel.getIndex(rowtitle, "warning");
                        int ITEMPRICE = Excel.getIndex(rowtitle, "itemprice");
                        // The status column is placed one past the highest cell index in the
                        // header row. For the 28 exported columns (0 to 27) it is 28, and every
                        // data row writes its message at that same index.
                        int colmax = rowtitle.Cells.Max(x => x.ColumnIndex) + 1;
                        rowtitle.CreateCell(colmax).SetCellValue("Kết quả thực hiện");
                        // LastRowNum is the zero-based index of the last row and is shown as the
                        // row count. Cancel returns with nothing processed or saved.
                        if (System.Windows.MessageBox.Show($"Số lượng dòng excel: {sheet.LastRowNum}", "Cảnh báo", System.Windows.MessageBoxButton.OKCancel) == System.Windows.MessageBoxResult.Cancel)
                        {
                            return;
                        }
                        // Rows are processed in parallel starting at row 5; each worker writes
                        // only to its own row, under a lock on the workbook, whose shared strings
                        // all rows use. A row never created (GetRow gives null) is skipped.
                        System.Threading.Tasks.Parallel.For(5, sheet.LastRowNum + 1, rowindex=>
                        {
                            // The loop's upper bound is exclusive, so LastRowNum + 1 includes the
                            // last row. With LastRowNum 9, rows 5 to 9 are handled.
                            IRow row = sheet.GetRow(rowindex);
                            if (row == null) return;
                            // The cell text is trimmed and uppercased, then compared with each
                            // itemselltypename exactly as stored. The first match wins.
                            var i0 = selltypes.Where(x => x.itemselltypename == (Excel.getCellString(row, ITEMSELLTYPEID)).Trim().ToUpper());
                            tb_itemselltype iselltypes = null;
                            if (i0.Any())
                            {
                                iselltypes = i0.First();
                            }
                            // A row with no matching sell type gets a status message and stops
                            // here, so the group check is not reached.
                            if (iselltypes == null)
                            {
                                lock (hssfworkbook) row.CreateCell(colmax).SetCellValue("Không đúng danh mục: Hình thức");
                                return;
                            }
                            // Both the stored itemtypecode and the trimmed cell text are
                            // uppercased, so case does not matter for the group code.
                            var i1 = types.Where(x => x.itemtypecode.ToUpper() == (Excel.getCellString(row, ITEMTYPENAME)).Trim().ToUpper());
                            tb_itemtype itemtype = null;
                            if (i1.Any())
                            {
                                itemtype = i1.First();
                            }

                            // An unmatched group code also ends the row with a status message.
                            if (itemtype == null)
                            {
                                lock (hssfworkbook) row.CreateCell(colmax).SetCellValue("Không đúng danh mục: Nhóm Code");
                                return;
                            }
                            // A blank tag cell gives an empty id array. Otherwise the text is
                            // split on ';' and each part must equal a tag value exactly, without
                            // trimming, and unknown parts are dropped. For example, 'A;B' with
                            // only A defined gives one id.
                            Guid[] ts = new Guid[0];
                            string itemTags = Excel.getCellString(row, ITEMTAG);
                            if (!string.IsNullOrWhiteSpace(itemTags))
                            {
                                string[] _ts = itemTags.Split(';');
                                ts = itemtags.Where(x => _ts.Contains(x.itemtagvalue)).Select(x => x.itemtagid).ToArray();
                            }
                            // An id cell that parses as a Guid selects an update of that item. A
                            // blank or unparsable id goes to the insert branch.
                            if (Guid.TryParse(Excel.getCellString(row, ITEMID), out Guid itemid))
                            {
                                //Đã tồn tại item
                                tb_item newtbitem = new tb_item()
                                {
                                    itemid = itemid,
                                    itemcode = Excel.getCellString(row, ITEMCODE),
                                    itemlevel = Excel.getCellString(row, ITEMLEVEL),
                                    itemnumber = Excel.getCellString(row, ITEMNUMBER),
                                    decisionnumber = Excel.getCellString(row, DECISIONNUMBER),
                                    itemselltypeid = iselltypes.itemselltypeid,
                                    itemtypename = itemtype.itemtypecode,
                                    itembarcode = Excel.getCellString(row, ITEMBARCODE),
                                    itemname = Excel.getCellString(row, ITEMNAME),
                                    itemproperties = Excel.getCellString(row, ITEMPROPERTIES),
                                    itemcontent = Excel.getCellString(row, ITEMCONTENT),
                                    itemuse = Excel.getCellString(row, ITEMUSE),
                                    itemusermanual = Excel.getCellString(row, ITEMUSERMANUAL),
                                    itemtag = ts,
                                    itemtypeid = itemtype.itemtypeid,
                                    itemunit = Excel.getCellString(row, ITEMUNIT),
                                    itemcountry = Excel.getCellString(row, ITEMCOUNTRY),
                                    itemcompany = Excel.getCellString(row, ITEMCOMPANY),
                                    itemform = Excel.getCellString(row, ITEMFORM),
                                    itemwrap = Excel.getCellString(row, ITEMWRAP),
                                    itemlifespan = Excel.getCellString(row, ITEMLIFESPAN),
                                    itemcanreturn = Excel.getCellNumber(row, ITEMCANRETURN) == 0 ? false : true,
                                    itemenable = Excel.getCellNumber(row, ITEMENABLE) == 0 ? false : true,
                                    itemnote = Excel.getCellString(row, ITEMNOTE),
                                    itemstt20 = (int)Excel.getCellNumber(row, ITEMSTT20),
                                    itemshow = Excel.getCellNumber(row, ITEMSHOW) == 0 ? false : true,
                                    itemprice = (decimal)Excel.getCellNumber(row,ITEMPRICE),
                                    warning = Excel.getCellString(row, WARNING),
                                };
                                // A status is written only when updateitem returns a positive
                                // count. Otherwise no status cell is created for the row.
                                if (tb_item.updateitem(newtbitem) > 0)
                                {
                                    string txt = $"Cập nhật thành công";
                                    lock (hssfworkbook) row.CreateCell(colmax).SetCellValue(txt);
                                }
                            }
                            else
                            {
                                //Thêm mới
                                string newitemname = Excel.getCellString(row, ITEMNAME);
                                // Insert requires a non-blank name. Rows without one receive no
                                // status message.
                                if (!string.IsNullOrWhiteSpace(newitemname))
                                {
                                    // Uses the same mapping as the update branch but sets no
                                    // itemid. Flag columns read any nonzero number as true, and
                                    // the int cast truncates itemstt20, so 3.7 becomes 3.
                                    tb_item newtbitem = new tb_item()
                                    {
                                        itemcode = Excel.getCellString(row, ITEMCODE),
                                        itemlevel = Excel.getCellString(row, ITEMLEVEL),
                                        itemnumber = Excel.getCellString(row, ITEMNUMBER),
                                        decisionnumber = Excel.getCellString(row, DECISIONNUMBER),
                                        itemselltypeid = iselltypes.itemselltypeid,
                                        itemtypename = itemtype.itemtypecode,
                                        itembarcode = Excel.getCellString(row, ITEMBARCODE),
                                        itemname = Excel.getCellString(row, ITEMNAME),
                                        itemproperties = Excel.getCellString(row, ITEMPROPERTIES),
                                        itemcontent = Excel.getCellString(row, ITEMCONTENT),
                                        itemuse = Excel.getCellString(row, ITEMUSE),
                                        itemusermanual = Excel.getCellString(row, ITEMUSERMANUAL),
                                        itemtypeid=itemtype.itemtypeid,
                                        itemtag = ts,
                                        itemunit = Excel.getCellString(row, ITEMUNIT),
                                        itemcountry = Excel.getCellString(row, ITEMCOUNTRY),
                                        itemcompany = Excel.getCellString(row, ITEMCOMPANY),
                                        itemform = Excel.getCellString(row, ITEMFORM),
                                        itemwrap = Excel.getCellString(row, ITEMWRAP),
                                        itemlifespan = Excel.getCellString(row, ITEMLIFESPAN),
                                        itemcanreturn = Excel.getCellNumber(row, ITEMCANRETURN) == 0 ? false : true,
                                        itemenable = Excel.getCellNumber(row, ITEMENABLE) == 0 ? false : true,
                                        itemnote = Excel.getCellString(row, ITEMNOTE),
                                        itemstt20 = (int)Excel.getCellNumber(row, ITEMSTT20),
                                        itemshow = Excel.getCellNumber(row, ITEMSHOW) == 0 ? false : true,
                                        itemprice = (decimal)Excel.getCellNumber(row, ITEMPRICE),
                                        warning = Excel.getCellString(row, WARNING),

                                    };
                                    // insertwithprice receives the item together with the price
                                    // read from the itemprice column. The status is written only
                                    // on a positive result.
                                    if (tb_item.insertwithprice(newtbitem) > 0)
                                    {
                                        lock (hssfworkbook) row.CreateCell(colmax).SetCellValue($"Thêm mới thành công");
                                    }
                                }
                            }
                        });
                        // Once every worker has finished, the same workbook, now holding the
                        // status messages, can be saved under a default name. Items and ItemsShow
                        // are not reloaded here.
                        Microsoft.Win32.SaveFileDialog svfd = new Microsoft.Win32.SaveFileDialog();
                        svfd.Filter = "Excel file (*.xlsx)|*.xlsx";
                        svfd.FileName = "Kết quả thực hiện";
                        if (svfd.ShowDialog() == true)
                        {
                            using (FileStream fileout = new FileStream(svfd.FileName, FileMode.Create, FileAccess.Write))
                            {
                                hssfworkbook.Write(fileout, false);
                                fileout.Close();
                            }
                            Process.Start(svfd.FileName);
                            System.Windows.MessageBox.Show("Đã hoàn thành");
                        }
                    }
                }, (arg) => true);
            }
        }

        public ICommand CommandAddItem
        {
            get
            {
                return new RelayCommand((obj) => {
                    // A new item starts enabled and returnable, with a non-null empty tag array.
                    // Only the dialog receives it; nothing is added to Items here.
                    ChiTietDanhMuc.CTItem w = new ChiTietDanhMuc.CTItem(new tb_item() { itemenable=true,itemcanreturn = true, itemtag = new Guid[] {  } });
                    w.ShowDialog();
                
                }, (arg) => true);
            }
        }
        public ICommand CommandEditItemShow
        {
            get
            {
                return new RelayCommand((obj) => {
                    // The flag is toggled on the selected object in memory before editItemShow is
                    // called with that object, so the call sees the new value.
                    SelectedItem.itemshow = !SelectedItem.itemshow;
                    tb_item.editItemShow( SelectedItem);
                }, (arg) => SelectedItem!=null);
            }
        }

        public ICommand CommandEditItem
        {
            get
            {
                return new RelayCommand((obj) => {
                    // The dialog receives the selected instance itself, not a copy made here.
                    ChiTietDanhMuc.CTItem w = new ChiTietDanhMuc.CTItem(SelectedItem);
                    w.ShowDialog();

                }, (arg) => SelectedItem != null);
            }
        }

        public ICommand CommandEditItemEnable
        {
            get
            {
                return new RelayCommand((obj) => {
                    // Same toggle-then-save order as the show flag, applied to itemenable.
                    SelectedItem.itemenable = !SelectedItem.itemenable;
                    tb_item.editItemEnable(SelectedItem);
                }, (arg) => SelectedItem != null);
            }
        }
        public DMItemVM()
        {
            // Items must be set before ItemsShow copies it and before any search text arrives.
            // Export and import both need itemtags.
            Items = tb_item.getItems(-1);
            itemtags = tb_itemtag.getAllTags();
            ItemsShow = new ObservableCollection<tb_item>(Items);
        }
    }
}
