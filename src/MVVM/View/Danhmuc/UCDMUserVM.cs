/*
 * View model for the doctor list: it loads the doctors on construction and offers commands to open
 * the add dialog, export to Excel and import from Excel. Export writes a two-sheet workbook,
 * doctors on the first and groups on the second, with a title in row 1, display headers in row 3,
 * field keys in row 4 and data from row 5. Import reads the first sheet of such a file, finds
 * columns by the row-4 keys, inserts or updates each doctor, writes a result text per row into a
 * new column, then offers to save the annotated workbook.
 */
using medicine.DataContext;
using medicine.MVVM.View.Danhmuc.ChiTietDanhMuc;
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

namespace medicine.MVVM.View.Danhmuc
{
    public class UCDMUserVM : MVVM.Model.ModelBase
    {
        #region UCDMUserVM

        private tb_user _user;
        public tb_user user { get => _user; set => SetProperty(ref _user, value); }

        private IEnumerable<tb_user> _users;
        public IEnumerable<tb_user> users { get => _users; set => SetProperty(ref _users, value); }

        #endregion

        #region commandDMClickChangeColor

        /// <summary>
        /// Opens CTUser modally; the users list is not reloaded afterwards.
        /// </summary>
        public ICommand CommandAddUser => new RelayCommand(obj =>
        {
            var s = new CTUser();
            s.ShowDialog();
        }, arg => true);

        public ICommand CommandExportExcel => new RelayCommand(obj =>
        {
            // Both lists are loaded before the workbook is built; groups go to the second sheet so
            // the group names typed in the first sheet can be looked up there.
            List<tb_user> list = tb_user.getDocters(); 
            IEnumerable<tb_group> lsGroup = tb_group.GetGroups();
            var workbook = new XSSFWorkbook();
            var sheet = workbook.CreateSheet();
            // Row indexes are zero-based, so the title lands in the second spreadsheet row, and
            // rows 0 and 2 stay empty.
            var row1 = sheet.CreateRow(1);
            row1.CreateCell(0).SetCellValue("Báo cáo Bác sỹ");
            var row = sheet.CreateRow(3);
            ICell cell = null;
            string[] headers = { "STT", "ID Bác sỹ", "Mã Bác sỹ", "Tên Bác sỹ", "Số điện thoại", "Tên khoa(DS Sheet 2)" };
            int index = 0;
            foreach (var item in headers)
            {
                cell = row.CreateCell(index);
                cell.SetCellValue(item);
                index++;
            }
            // Row 4 holds the keys that CommandImportExcel looks up with Excel.getIndex, so these
            // strings must match the ones it searches for.
            row = sheet.CreateRow(4);
            string[] fields = { "stt", "userid", "usercode", "username", "userphonenumber", "usergroup" };
            index = 0;
            foreach (var item in fields)
            {
                cell = row.CreateCell(index);
                cell.SetCellValue(item);
                index++;
            }
            // Data starts at row 5 and the serial number is index - 4, so the first doctor gets 1
            // and the second 2.
            index = 5;
            foreach (var item in list)
            {
                row = sheet.CreateRow(index);
                // The order here must match headers and fields above: serial, id, code, name,
                // phone, group name.
                object[] values = {
                   index-4,item.userid,item.usercode,item.username
                   ,item.userphonenumber,item.usergroup
                };
                for (int i = 0; i < values.Length; i++)
                {
                    Excel.setCellValue(row.CreateCell(i), values[i]);
                }
                index++;
            }
            // The second sheet repeats the same layout for groups: title in row 1, headers in row
            // 3, keys in row 4, data from row 5.
            sheet = workbook.CreateSheet();
            row1 = sheet.CreateRow(1);
            row1.CreateCell(0).SetCellValue("Danh sách khoa");
            headers = new string[] { "STT", "ID Khoa", "Mã khoa", "Tên khoa" };
            row = sheet.CreateRow(3);
            index = 0;
            foreach (var item in headers)
            {
                cell = row.CreateCell(index);
                cell.SetCellValue(item);
                index++;
            }
            row = sheet.CreateRow(4);
            fields = new string[] { "stt", "groupid", "groupcode", "groupname" };
            index = 0;
            foreach (var item in fields)
            {
                cell = row.CreateCell(index);
                cell.SetCellValue(item);
                index++;
            }
            index = 5;
            foreach (var item in lsGroup)
            {
                row = sheet.CreateRow(index);
                object[] values = {
                   index-4,item.groupid,item.groupcode,item.groupname
                };
                for (int i = 0; i < values.Length; i++)
                {
                    Excel.setCellValue(row.CreateCell(i), values[i]);
                }
                index++;
            }
            SaveFileDialog saveFileDialog1 = new SaveFileDialog();
            saveFileDialog1.Filter = "Excel file (*.xlsx)|*.xlsx";
            // Nothing is written if the dialog is cancelled; the stream is closed before the saved
            // path is handed to Process.Start.
            if (saveFileDialog1.ShowDialog().Value)
            {
                FileStream sfile = new FileStream(saveFileDialog1.FileName, FileMode.Create, FileAccess.Write);
                workbook.Write(sfile, false);
                sfile.Close();
                Process.Start(saveFileDialog1.FileName);
                MessageBox.Show("Đã hoàn thành");
            }

        }, arg => true);

        public ICommand CommandImportExcel => new RelayCommand(obj =>
        {
            ISheet hssfsheet;
            // Groups are loaded once and then only read by all the parallel rows below.
            IEnumerable<tb_group> groups = tb_group.GetGroups();
            XSSFWorkbook xssfwb;
            OpenFileDialog openFile = new OpenFileDialog();
            if (openFile.ShowDialog().Value)
            {
                using (FileStream file = new FileStream(openFile.FileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    // Only names ending in lower-case xlsx are accepted; anything else shows a
                    // message and returns before any row is read.
                    if (openFile.FileName.EndsWith("xlsx"))
                    {
                        xssfwb=new XSSFWorkbook(file);
                        hssfsheet = xssfwb.GetSheetAt(0);
                    }
                    else
                    {
                        MessageBox.Show("Sai định dạng file!!!");
                        return;
                    }
                }
                // Columns are found by the keys in row 4, as written by the export, so columns may
                // be reordered as long as those keys stay; the display headers in row 3 are not
                // read.
                var headerRow = hssfsheet.GetRow(4);
                int STT = Excel.getIndex(headerRow, "stt");
                int USERID = Excel.getIndex(headerRow, "userid");
                int USERCODE = Excel.getIndex(headerRow, "usercode");
                int USERNAME = Excel.getIndex(headerRow, "username");
                int USERPHONENUMBER = Excel.getIndex(headerRow, "userphonenumber");
                int USERGROUP = Excel.getIndex(headerRow, "usergroup");
                // The result column goes one past the rightmost header cell; for the six exported
                // keys in columns 0 to 5, results land in column 6.
                int colmax = headerRow.Cells.Max(x => x.ColumnIndex)+1;
                headerRow.CreateCell(colmax).SetCellValue("Kết quả thực hiện");
                // LastRowNum is the zero-based index of the last row, so it counts the header rows
                // too: an export of 3 doctors (rows 5 to 7) shows 7. Cancel returns before
                // anything is changed or saved.
                if (MessageBox.Show($"Số lượng dòng excel: {hssfsheet.LastRowNum}", "Cảnh báo", MessageBoxButton.OKCancel) == MessageBoxResult.Cancel)
                {
                    return;
                }

                // Rows are processed in parallel, so the order in which rows are inserted or
                // updated is not fixed, and result cells are written under a lock on the workbook.
                // The upper bound is exclusive, hence LastRowNum + 1. Null (never created) rows
                // are skipped.
                Parallel.For(5, hssfsheet.LastRowNum + 1, rowindex =>
                {
                    var row = hssfsheet.GetRow(rowindex);
                    if (row == null) return;
                    // Group names match by exact, case-sensitive equality after trimming the cell
                    // text, and the first matching group wins.
                    var temp = groups.Where(x => x.groupname == Excel.getCellString(row, USERGROUP).Trim());
                    Guid groupid = Guid.Empty;
                    if (temp.Any())
                    {
                        groupid = temp.First().groupid;
                    }
                    // A row whose group is not found, or whose group has an empty id, is neither
                    // inserted nor updated and only gets the error text.
                    if (groupid == Guid.Empty)
                    {
                        lock (xssfwb) row.CreateCell(colmax).SetCellValue("Không tìm thấy tên khoa (Kiểm tra tại sheet 2)");
                    }
                    else
                    {
                        bool hasid = Guid.TryParse(Excel.getCellString(row, USERID), out Guid id_nvt);
                        // A row without a valid ID means a new doctor. Rows with a blank name get
                        // no result text and are left as they are.
                        if (!hasid)
                        {
                            var user_name = Excel.getCellString(row, USERNAME);
                            if (!string.IsNullOrWhiteSpace(user_name))
                            {
                                // Every imported row is stored as a doctor with the same fixed
                                // type id, and keeps both the untrimmed group name text and the
                                // resolved group id.
                                var u = new tb_user()
                                {
                                    usercode = Excel.getCellString(row, USERCODE),
                                    username = user_name,
                                    userisdocter=true,
                                    usertypeid=4,
                                    usergroup= Excel.getCellString(row, USERGROUP),
                                    userphonenumber=Excel.getCellString(row, USERPHONENUMBER),
                                    usergroupid=groupid
                                };
                                // A return of 0 or less leaves the result cell empty, so a failed
                                // insert shows no text.
                                if (tb_user.insertwithmuti(u) > 0)
                                {
                                    lock (xssfwb) row.CreateCell(colmax).SetCellValue("Thêm mới thành công");
                                }
                            }
                        }
                        // A valid ID means an update of that doctor.
                        if (hasid)
                        {
                            var user_name = Excel.getCellString(row, USERNAME);
                            if (!string.IsNullOrWhiteSpace(user_name))
                            {
                                var u = new tb_user()
                                {
                                    userid = id_nvt,
                                    usercode = Excel.getCellString(row, USERCODE),
                                    username = user_name,
                                    userisdocter = true,
                                    usertypeid = 4,
                                    usergroup = Excel.getCellString(row, USERGROUP),
                                    userphonenumber = Excel.getCellString(row, USERPHONENUMBER),
                                    usergroupid = groupid
                                };
                                // Same rule for updates: only a positive return writes a result
                                // text.
                                if (tb_user.updatewithmuti(u) > 0)
                                {
                                    lock (xssfwb) row.CreateCell(colmax).SetCellValue("Cập nhật thành công");
                                }
                            }
                        }
                    }
                    
                });
                // Offers to save the whole workbook, result column included, under a default name;
                // cancelling discards the results.
                SaveFileDialog saveFileDialog1 = new SaveFileDialog();
                saveFileDialog1.Filter = "Excel file (*.xlsx)|*.xlsx";
                saveFileDialog1.FileName = "Kết quả thực hiện";
                if (saveFileDialog1.ShowDialog().Value)
                {
                    FileStream sfile = new FileStream(saveFileDialog1.FileName, FileMode.Create, FileAccess.Write);
                    xssfwb.Write(sfile, false);
                    sfile.Close();
                    Process.Start(saveFileDialog1.FileName);
                    MessageBox.Show("Đã hoàn thành");
                }
            }
        }, arg => true);
		#endregion
		public UCDMUserVM()
		{
			// The list is loaded once here; adding or importing doctors does not refresh it.
			users = tb_user.getDocters();
		}
	}
}
