/*
 * Lists representatives and moves them to and from Excel. The view binds to a UCDMRepresentVM,
 * which loads all rows from tb_represent once when it is constructed. Export writes a sheet whose
 * row 4 holds field keys above the data rows. Import finds its columns by reading those same keys
 * from row 4 of the first sheet, so a file exported here can be edited and imported back. Import
 * inserts rows that lack a valid GUID id, updates rows that have one, adds a result column, and
 * offers to save the marked-up workbook.
 */
using medicine.DataContext;
using medicine.MVVM.Model;
using medicine.MVVM.View.Danhmuc.ChiTietDanhMuc;
using NPOI.XSSF.UserModel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace medicine.MVVM.View.Danhmuc
{
    /// <summary>
    /// Interaction logic for UCDMRepresent.xaml
    /// </summary>
    public partial class UCDMRepresent : UserControl
    {
        public UCDMRepresentVM VM;

        public UCDMRepresent()
        {
            this.InitializeComponent();
            VM = new UCDMRepresentVM();
            this.DataContext = VM;
        }
    }


    #region VM
    /// <summary>
    /// Each command getter builds a new RelayCommand on every read, and each of the three commands
    /// can always execute.
    /// </summary>
    public class UCDMRepresentVM : ModelBase
    {
        // Backing fields
        private tb_represent _SelectedItem;
        private IEnumerable<tb_represent> _Items;

        // Constructor
        public UCDMRepresentVM()
        {
            // Filled once here; export iterates this list, and nothing in this class reloads it
            // after an import or the add dialog.
            Items = tb_represent.getall();
        }

        // Properties
        public tb_represent SelectedItem
        {
            get => _SelectedItem;
            set => SetProperty(ref _SelectedItem, value, "SelectedItem");
        }

        public IEnumerable<tb_represent> Items
        {
            get => _Items;
            set => SetProperty(ref _Items, value, "Items");
        }

        #region Commands

        /// <summary>
        /// Builds the workbook in memory from Items and writes to disk only if the user confirms a
        /// save path.
        /// </summary>
        public ICommand CommandExportExcel
        {
            get
            {
                return new RelayCommand(
                    (obj) =>
                    {
                        // Sheet rows are zero-based: the title goes in row 1, display headers in
                        // row 3, field keys in row 4 and data from row 5, leaving rows 0 and 2
                        // empty.
                        var workbook = new XSSFWorkbook();
                        var sheet = workbook.CreateSheet();

                        var row = sheet.CreateRow(1);
                        row.CreateCell(0).SetCellValue("Danh sách nhà cung cấp");

                        row = sheet.CreateRow(3);
                        NPOI.SS.UserModel.ICell cell = null;

                        // Headers for people to read; import reads only the key row below.
                        string[] headers = { "STT", "ID trình dược", "Mã trình dược", "Tên trình dược", "Số điện thoại" };
                        int iquery = 0;
                        foreach (string header in headers)
                        {
                            cell = row.CreateCell(iquery);
                            cell.SetCellValue(header);
                            iquery++;
                        }

                        row = sheet.CreateRow(4);
                        // These keys must match the names import passes to getIndex, because
                        // import looks each column up by these keys in row 4.
                        string[] headerfields = { "stt", "representid", "representcode", "representname", "representphonenumber" };

                        iquery = 0;
                        foreach (string headerfield in headerfields)
                        {
                            cell = row.CreateCell(iquery);
                            cell.SetCellValue(headerfield);
                            iquery++;
                        }

                        // Data starts at row 5, so the sequence number iquery - 4 is 1 for the
                        // first item, 2 for the second, and so on.
                        iquery = 5;
                        foreach (tb_represent item in Items)
                        {
                            row = sheet.CreateRow(iquery);
                            // Element order must follow headerfields, since element i is written
                            // into column i.
                            object[] data = { iquery - 4, item.representid, item.representcode, item.representname, item.representphonenumber };

                            for (int i = 0; i < data.Length; i++)
                            {
                                // Values are passed as object so Resources.Excel.setCellValue
                                // decides how each one is written into its cell.
                                Resources.Excel.setCellValue(row.CreateCell(i), data[i]);
                            }

                            iquery++;
                        }


                        var save = new Microsoft.Win32.SaveFileDialog();
                        save.Filter = "Excel file (*.xlsx)|*.xlsx";
                        // ShowDialog returns a nullable bool whose Value is true only when the
                        // user confirms a file name, so cancelling skips saving.
                        if (save.ShowDialog().Value)
                        {
                            // FileMode.Create overwrites an existing file of the same name.
                            using var fileStream = new FileStream(save.FileName, FileMode.Create, System.IO.FileAccess.Write);
                            workbook.Write(fileStream, false); //leaveOpen  false to close stream auto
                            fileStream.Close();

                            System.Diagnostics.Process.Start(save.FileName);
                            System.Windows.MessageBox.Show("Đã hoàn thành");
                        }
                    },
                    (arg) => true
                );

            }
        }

        /// <summary>
        /// Import flow: pick a file, read its first sheet, find columns from the key row, ask the
        /// user to confirm, process the data rows in parallel, then optionally save the workbook
        /// with the results added.
        /// </summary>
        public ICommand CommandImportExcel
        {
            get
            {
                return new RelayCommand(
                    (obj) =>
                    {

                        var open = new Microsoft.Win32.OpenFileDialog();

                        if (open.ShowDialog().Value)
                        {

                            NPOI.SS.UserModel.ISheet sheet;
                            XSSFWorkbook hssfwb;
                            // FileShare.ReadWrite lets the file be read while another program
                            // still has it open; XSSFWorkbook loads it into memory, so the stream
                            // can close before the rows are read.
                            using (FileStream file = new FileStream(open.FileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                            {
                                // Only names ending in xlsx are accepted; anything else shows a
                                // message and returns, which is why sheet and hssfwb are always
                                // assigned once this block ends.
                                if (open.FileName.EndsWith("xlsx"))
                                {
                                    hssfwb = new XSSFWorkbook(file);
                                    sheet = hssfwb.GetSheetAt(0);

                                }
                                else
                                {
                                    System.Windows.MessageBox.Show("Sai định dạng file!!!");
                                    return;
                                }

                            }
                            // Row 4 must be the field-key row written by export, because every
                            // column index below is taken from it.
                            var flagrow = sheet.GetRow(4);

                            int STT = Resources.Excel.getIndex(flagrow, "stt");
                            int REPRESENTID = Resources.Excel.getIndex(flagrow, "representid");
                            int REPRESENTCODE = Resources.Excel.getIndex(flagrow, "representcode");
                            int REPRESENTNAME = Resources.Excel.getIndex(flagrow, "representname");
                            int REPRESENTPHONENUMBER = Resources.Excel.getIndex(flagrow, "representphonenumber");

                            // colmax is one past the highest used column in the key row: with keys
                            // in columns 0 to 4 it is 5, so results go into a new column to the
                            // right.
                            int colmax = flagrow.Cells.Max(x => x.ColumnIndex) + 1;

                            // The result column's header is written into the key row itself.
                            flagrow.CreateCell(colmax).SetCellValue("Kết quả thực hiện");

                            // LastRowNum is the zero-based index of the last row; choosing Cancel
                            // ends the import before any row reaches the database.
                            if (System.Windows.MessageBox.Show($"Số lượng dòng excel: {sheet.LastRowNum}", "Cảnh báo", System.Windows.MessageBoxButton.OKCancel) == System.Windows.MessageBoxResult.Cancel)
                            {
                                return;
                            }

                            // The upper bound of Parallel.For is exclusive, so the +1 includes the
                            // last row. Rows run concurrently, so the order of inserts and updates
                            // is not fixed, and result cells are written under a lock on the
                            // workbook. A row never created (GetRow gives null) is skipped.
                            System.Threading.Tasks.Parallel.For(5, sheet.LastRowNum + 1, rowindex =>
                            {
                                var row = sheet.GetRow(rowindex);
                                if (row == null) return;
                                // A row whose id cell does not parse as a GUID, including an empty
                                // cell, is handled as a new representative.
                                bool esIdCorrect = Guid.TryParse(Resources.Excel.getCellString(row, REPRESENTID), out Guid id);

                                //nếu id không hợp lệ
                                if (esIdCorrect == false)
                                {
                                    string representcode = Resources.Excel.getCellString(row, REPRESENTCODE);
                                    // Rows with no valid id and a blank or whitespace code are
                                    // skipped, so empty trailing rows are not inserted.
                                    if (string.IsNullOrWhiteSpace(representcode) == false)
                                    {
                                        var newrepresent = new tb_represent()
                                        {
                                            representcode = representcode,
                                            representname = Resources.Excel.getCellString(row, REPRESENTNAME),
                                            representphonenumber = Resources.Excel.getCellString(row, REPRESENTPHONENUMBER),

                                        };
                                        // Inserted rows get no result text; only successful
                                        // updates are marked in the result column.
                                        tb_represent.insert(newrepresent, true);
                                    }
                                }
                                else //nếu id tồn tại -> cập nhật
                                {
                                    // The update takes its id from the sheet and the code, name
                                    // and phone from the same row's cells.
                                    var represent = new tb_represent()
                                    {
                                        representid = id,
                                        representcode = Resources.Excel.getCellString(row, REPRESENTCODE),
                                        representname = Resources.Excel.getCellString(row, REPRESENTNAME),
                                        representphonenumber = Resources.Excel.getCellString(row, REPRESENTPHONENUMBER),
                                    };
                                    // Only a true return marks the row, so a false return leaves
                                    // its result cell empty.
                                    if (tb_represent.update(represent, true))
                                    {
                                        lock (hssfwb) row.CreateCell(colmax).SetCellValue("Cập nhật thành công");
                                    }
                                }
                            });

                            //lưu lại file xl sau khi thực hiện
                            var save = new Microsoft.Win32.SaveFileDialog();
                            save.Filter = "Excel file (*.xlsx)|*.xlsx";
                            // Default name proposed in the dialog; the filter supplies the xlsx
                            // extension.
                            save.FileName = $"Kết quả thực hiện";
                            if (save.ShowDialog().Value)
                            {
                                // Writes the marked-up workbook, result cells included, to the
                                // path the user chose, which can differ from the imported file.
                                var fileStream = new FileStream(save.FileName, FileMode.Create, FileAccess.Write);
                                hssfwb.Write(fileStream, false);
                                fileStream.Close();

                                System.Diagnostics.Process.Start(save.FileName);
                                System.Windows.MessageBox.Show("Đã hoàn thành");
                            }
                        }

                    }
                    , (arg) => true);
            }
        }

        public ICommand CommandAdd
        {
            get
            {
                return new RelayCommand(
                    (ob) =>
                    {
                        // ShowDialog blocks until the CTRepresent window closes.
                        CTRepresent ctrepresent = new CTRepresent();
                        ctrepresent.ShowDialog();
                    }
                    , (arg) => true);
            }
        }
        #endregion

    }
    #endregion
}
