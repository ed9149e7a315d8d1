/*
 * Builds report files from a report record. It runs the record's SQL through Dapper and then fills
 * an Excel template (NPOI), a Word template (Spire.Doc) or a fresh workbook, and lets the user
 * save the result. The constructor loads the template for the report type; for types 11–13 and 16
 * it also produces and saves the output at once, before any window shows. Otherwise init shows the
 * dialog, the user sets a range through the two time strings or CommandShortcutDays, and
 * CommandExport runs xulydoc, xulyxls, or xuly/xulykKhongFileMau with that range as DATE_FROM and
 * DATE_TO. Shared fields carry the query rows, the template document, the marker list and the
 * parallel output and name lists between these steps.
 */
using Dapper;
using medicine.DataContext;
using medicine.MVVM.Model;
using medicine.Resources;
using Microsoft.Win32;
using NPOI.SS.UserModel;
using NPOI.Util;
using NPOI.XSSF.UserModel;
using Spire.Doc;
using Spire.Doc.Documents;
using Spire.Doc.Fields;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;
using MessageBox = System.Windows.MessageBox;
using SaveFileDialog = Microsoft.Win32.SaveFileDialog;
using Table = Spire.Doc.Table;

namespace medicine.Dialog
{
    /// <summary>
    /// View model whose window is created in the constructor and later bound and shown by init.
    /// </summary>
    public class WindowBaoCaoChiTietVM : ModelBase
    {
        Window _WD;
        XSSFWorkbook _Workbook;
        string _TimeTuString;
        DateTime _TimeTu;
        string _TimeDenString;
        DateTime _TimeDen;
        tb_report _Report;

        public Window WD { get => _WD; set => SetProperty(ref _WD, value); }
        public XSSFWorkbook Workbook { get => _Workbook; set => SetProperty(ref _Workbook, value); }
        /// <summary>
        /// Setting the text also parses it into TimeTu. The text is expected as "HH:mm dd/MM/yyyy",
        /// the same pattern CommandShortcutDays and the constructor produce. A null value is stored
        /// but leaves TimeTu as it was.
        /// </summary>
        public string TimeTuString
        {
            get => _TimeTuString;
            set
            {
                SetProperty(ref _TimeTuString, value);
                if (value != null)
                {
                    // Characters 0–4 give the "HH:mm" part, and everything from index 6 gives the
                    // "dd/MM/yyyy" part, skipping the space at index 5. A string shorter than 6
                    // characters makes Substring throw ArgumentOutOfRangeException.
                    if (Date.tryConvertDatetime(value.Substring(6), out DateTime time, value.Substring(0, 5)))
                    {
                        TimeTu = time;
                    }
                    else
                    {
                        // A value that Date.tryConvertDatetime rejects sets TimeTu to
                        // DateTime.MinValue, which is then what CommandExport passes as DATE_FROM.
                        TimeTu = DateTime.MinValue;
                    }
                }
            }
        }
        public DateTime TimeTu { get => _TimeTu; set => SetProperty(ref _TimeTu, value); }
        /// <summary>
        /// Mirrors TimeTuString for the end of the range: the same "HH:mm dd/MM/yyyy" split feeds
        /// TimeDen. A failed parse gives DateTime.MinValue and null leaves it unchanged.
        /// </summary>
        public string TimeDenString
        {
            get => _TimeDenString;
            set
            {
                SetProperty(ref _TimeDenString, value);
                if (value != null)
                {
                    if (Date.tryConvertDatetime(value.Substring(6), out DateTime time, value.Substring(0, 5)))
                    {
                        TimeDen = time;
                    }
                    else
                    {
                        TimeDen = DateTime.MinValue;
                    }
                }
            }
        }
        public DateTime TimeDen { get => _TimeDen; set => SetProperty(ref _TimeDen, value); }
        public tb_report Report { get => _Report; set => SetProperty(ref _Report, value); }
        /// <summary>
        /// Rows of the main report query, each a Dapper dynamic row read as IDictionary&lt;string,
        /// object&gt;. Set by the constructor (types 11–13) or by the default branch of
        /// CommandExport, and consumed by xuly and xulykKhongFileMau.
        /// </summary>
        IEnumerable<object> datafromdatabase;
        /// <summary>
        /// Word template loaded in the constructor for types 14 and 16. It is never written itself,
        /// only cloned per query row, so each output starts from the untouched template.
        /// </summary>
        Spire.Doc.Document document;
        /// <summary>
        /// Finished Word documents, one per query row. Always appended together with names, so
        /// docs[i] is saved under names[i].
        /// </summary>
        List<Spire.Doc.Document> docs = new List<Spire.Doc.Document>();
        /// <summary>
        /// Output file names without extension, taken from a row's "filename" column or else
        /// "Unknow (n)". Shared by the Word path (paired with docs) and the Excel path of xulyxls
        /// (paired with xlss).
        /// </summary>
        List<String> names = new List<string>();
        /// <summary>
        /// Workbooks built by xulyxls, one per query row, index-aligned with names.
        /// </summary>
        List<XSSFWorkbook> xlss = new List<XSSFWorkbook>();
        /// <summary>
        /// Marker-to-replacement pairs. For each pair, xuly and xulyxls replace the marker in the
        /// first string cell of sheet 0 that contains it.
        /// </summary>
        List<KeyValuePair<string, string>> staticKeys = new List<KeyValuePair<string, string>>();
        /// <summary>
        /// Exports according to Report.reporttype and closes the window on success. The command can
        /// run only while Report is set, and the getter builds a new RelayCommand on every read.
        /// Types 14 and 15 use the TimeTu/TimeDen range as query parameters and write one file per
        /// result row; every other type fills Workbook (template or fresh) and saves a single
        /// .xlsx. Any exception is caught and its message shown, and the window then stays open.
        /// </summary>
        public ICommand CommandExport
        {
            get
            {
                return new MVVM.RelayCommand((obj) =>
                {
                    try
                    {
                        switch (Report.reporttype)
                        {
                            case 14:// docx
                                // xulydoc relies on document and Report.reportdetals having been
                                // loaded by the constructor's case 14. It appends one entry to
                                // docs and names per row returned for the chosen range.
                                xulydoc(obj);


                                // A single document gets a save dialog and is opened afterwards.
                                // Zero or several documents go to a chosen folder instead, so with
                                // zero rows the folder dialog still appears but nothing is
                                // written.
                                if (docs.Count == 1)
                                {
                                    var fileselect = new SaveFileDialog();
                                    fileselect.Filter = "Docx file (*.docx)|*.docx";
                                    var rs = fileselect.ShowDialog();
                                    if (rs.Value)
                                    {
                                        docs[0].SaveToFile(fileselect.FileName);
                                        // The saved path is handed to Process.Start so the file
                                        // opens right after saving.
                                        Process.Start(fileselect.FileName);
                                    }

                                }
                                else
                                {
                                    var fbd = new FolderBrowserDialog();
                                    if (fbd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                                    {
                                        // The index pairs docs[i] with names[i], which xulydoc
                                        // appended in the same order.
                                        for (int i = 0; i < docs.Count; i++)
                                        {
                                            docs[i].SaveToFile(Path.Combine(fbd.SelectedPath, $"{names[i]}.docx"));
                                        }
                                    }
                                }
                                break;
                            case 15://Excel
                                // xulyxls builds all workbooks before the folder is chosen.
                                // Cancelling the dialog therefore writes nothing, yet the window
                                // still closes after the switch.
                                xulyxls();
                                var fbd2 = new FolderBrowserDialog();
                                if (fbd2.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                                {
                                    for (int i = 0; i < xlss.Count; i++)
                                    {
                                        // Removes invalid file-name characters one at a time:
                                        // IndexOfAny finds the first, Remove deletes it, and the
                                        // search repeats until it returns -1. For example, "A/B:C"
                                        // becomes "AB:C" and then "ABC"; the cleaned name is
                                        // stored back into names.
                                        var namecheck = names[i].IndexOfAny(Path.GetInvalidFileNameChars());//Bỏ ký tự không hợp lệ trong tên file
                                        while (namecheck >= 0)
                                        {
                                            names[i] = names[i].Remove(namecheck, 1);
                                            namecheck = names[i].IndexOfAny(Path.GetInvalidFileNameChars());
                                        }
                                        // FileMode.Create replaces any existing file of the same
                                        // name, so two rows with the same cleaned name leave only
                                        // the later workbook in the folder.
                                        FileStream NWfile1 = new FileStream(Path.Combine(fbd2.SelectedPath, $"{names[i]}.xlsx"), FileMode.Create, FileAccess.Write);
                                        xlss[i].Write(NWfile1, false);
                                        NWfile1.Close();
                                    }
                                }
                                break;
                            default:
                                // Any other type reads the main query with the selected range
                                // bound to the DATE_FROM and DATE_TO parameters. The rows stay in
                                // datafromdatabase for xuly or xulykKhongFileMau.
                                datafromdatabase = dcCore.connectDB.Query(Report.reportsql, new { DATE_FROM = TimeTu, DATE_TO = TimeDen });//từ sql
                                // The two range markers are added to staticKeys here, so xuly
                                // replaces [$tungay] and [$denngay] in the template with the range
                                // in dd/MM/yyyy HH:mm form. Each run of this branch appends them
                                // again.
                                staticKeys.Add(new KeyValuePair<string, string>("[$tungay]", $"{TimeTu.ToString("dd/MM/yyyy HH:mm")}"));
                                staticKeys.Add(new KeyValuePair<string, string>("[$denngay]", $"{TimeDen.ToString("dd/MM/yyyy HH:mm")}"));


                                // A non-null reportvalue means the constructor's default case
                                // already loaded Workbook from it. Without it, Workbook stays null
                                // until xulykKhongFileMau creates a new one.
                                if (Report.reportvalue != null)
                                    xuly();//Dữu liệu ngay vào file mẫu
                                else
                                {
                                    xulykKhongFileMau();//Dữ liệu vào file mới, không file mẫu
                                }
                                var fbddwf = new SaveFileDialog();
                                fbddwf.Filter = "Excel file (*.xlsx)|*.xlsx";
                                var rsddwf = fbddwf.ShowDialog();
                                if (rsddwf.Value)
                                {
                                    FileStream NWfile = new FileStream(fbddwf.FileName, FileMode.Create, FileAccess.Write);
                                    // Evaluating every formula before writing stores computed
                                    // results in the saved file, including the COPY_TEMPVAL
                                    // formulas xuly just set.
                                    XSSFFormulaEvaluator.EvaluateAllFormulaCells(Workbook);
                                    Workbook.Write(NWfile, false);
                                    NWfile.Close();
                                    Process.Start(fbddwf.FileName);
                                }
                                break;

                        }
                        // Reached only when no exception was thrown; a cancelled save or folder
                        // dialog still closes the window.
                        WD.Close();
                    }
                    catch (Exception ex)
                    {

                        // The error message is the only feedback. Output already added to docs,
                        // names or xlss before the failure stays in those lists.
                        MessageBox.Show(ex.Message);
                    }
                }, (arg) => Report != null);
            }
        }
        /// <summary>
        /// Sets both range strings from a shortcut label passed as the command parameter, and each
        /// assignment goes through the string setters, which refill TimeTu and TimeDen. All bounds
        /// derive from DateTime.Today, so they fall at 00:00. A label that matches no case leaves
        /// both strings unchanged, and obj must be non-null because ToString is called on it.
        /// </summary>
        public ICommand CommandShortcutDays
        {
            get => new MVVM.RelayCommand((obj) =>
            {
                var Type = obj.ToString();
                switch (Type)
                {
                    case "Hôm nay":
                        // Today 00:00 to tomorrow 00:00, covering the whole current day.
                        TimeTuString = DateTime.Today.ToString("HH:mm dd/MM/yyyy");
                        TimeDenString = DateTime.Today.AddDays(1).ToString("HH:mm dd/MM/yyyy");
                        break;
                    case "Hôm qua":
                        // Yesterday 00:00 to today 00:00.
                        TimeTuString = DateTime.Today.AddDays(-1).ToString("HH:mm dd/MM/yyyy");
                        TimeDenString = DateTime.Today.ToString("HH:mm dd/MM/yyyy");
                        break;
                    case "Trong tuần":
                        // Walks back from today, at most six days, to the most recent Monday,
                        // today included: on a Wednesday i reaches 2, on a Sunday 6, on a Monday
                        // 0. Since seven consecutive days always contain a Monday, the range is
                        // always set, running from that Monday 00:00 to the next Monday 00:00.
                        DateTime theMonday = DateTime.Today;
                        for (int i = 0; i < 7; i++)
                        {
                            if (theMonday.AddDays(-i).DayOfWeek == DayOfWeek.Monday)
                            {
                                theMonday = theMonday.AddDays(-i);
                                TimeTuString = theMonday.ToString("HH:mm dd/MM/yyyy");
                                TimeDenString = theMonday.AddDays(7).ToString("HH:mm dd/MM/yyyy");
                                break;
                            }
                        }
                        break;
                    case "Tháng này":
                        var month = DateTime.Today.Month;
                        var year = DateTime.Today.Year;
                        // First day of the current month at 00:00 to the first day of the next
                        // month. AddMonths also moves December to January of the next year.
                        var the1 = new DateTime(year, month, 1);
                        TimeTuString = the1.ToString("HH:mm dd/MM/yyyy");
                        TimeDenString = the1.AddMonths(1).ToString("HH:mm dd/MM/yyyy");
                        break;
                    case "7 ngày gần đây":
                        // Both rolling ranges end at today 00:00 and start 7 or 30 days earlier.
                        TimeTuString = DateTime.Today.AddDays(-7).ToString("HH:mm dd/MM/yyyy");
                        TimeDenString = DateTime.Today.ToString("HH:mm dd/MM/yyyy");
                        break;
                    case "30 ngày gần đây":
                        TimeTuString = DateTime.Today.AddDays(-30).ToString("HH:mm dd/MM/yyyy");
                        TimeDenString = DateTime.Today.ToString("HH:mm dd/MM/yyyy");
                        break;
                }
            }, (arg) => true);
        }
        /// <summary>
        /// Loads the template for Report.reporttype and, for some types, produces the output
        /// immediately. vl is passed unchanged as the Dapper parameter object for types 11–13 and
        /// 16. Types 11–13 and 16 open save dialogs from inside the constructor, before init shows
        /// the window. Types 14 and 15 only load what CommandExport needs later, and the default
        /// case prepares Workbook. A null _rp makes the switch throw NullReferenceException.
        /// </summary>
        public WindowBaoCaoChiTietVM(tb_report _rp, object vl = null)
        {
            // The default range is today 00:00 to tomorrow 00:00. It is set through the string
            // setters so TimeTu and TimeDen are filled too.
            TimeTuString = DateTime.Today.ToString("HH:mm dd/MM/yyyy");
            TimeDenString = DateTime.Today.AddDays(1).ToString("HH:mm dd/MM/yyyy");
            WD = new WindowBaoCaoChiTiet();
            Report = _rp;
            switch (Report.reporttype)
            {
                // Template-filled Excel report bound to the caller's parameters rather than a date
                // range. staticKeys is still empty here, so xuly replaces no markers and only
                // writes data rows.
                case 11://Excel
                case 12:
                case 13:

                    InputStream stream = new ByteArrayInputStream(Report.reportvalue);
                    Workbook = new XSSFWorkbook(stream);

                    datafromdatabase = dcCore.connectDB.Query(Report.reportsql, vl);//từ sql
                    xuly();//Dữu liệu ngay vào file mẫu
                    var fbd = new SaveFileDialog();
                    fbd.Filter = "Excel file (*.xlsx)|*.xlsx";
                    var rs = fbd.ShowDialog();
                    if (rs.Value)
                    {
                        FileStream NWfile = new FileStream(fbd.FileName, FileMode.Create, FileAccess.Write);
                        // Formulas are evaluated before writing so the saved file holds their
                        // results.
                        XSSFFormulaEvaluator.EvaluateAllFormulaCells(Workbook);
                        Workbook.Write(NWfile, false);
                        NWfile.Close();
                        Process.Start(fbd.FileName);
                    }
                    break;
                // Word report: only the template and its detail rows are loaded here. The per-row
                // documents are built later by xulydoc with the selected range.
                case 14://Doc
                    document = new Spire.Doc.Document();
                    Report.reportdetals = tb_reportdetal.select(Report.reportid);
                    using (Stream valuefile = new MemoryStream(Report.reportvalue))
                    {
                        document.LoadFromStream(valuefile, FileFormat.Docx);
                    }
                    break;
                // Per-row Excel report: only the detail rows are loaded. xulyxls reloads the
                // template bytes from reportvalue for every row.
                case 15://Excel
                    Report.reportdetals = tb_reportdetal.select(Report.reportid);
                    break;
                // Runs the same per-row Word fill as xulydoc at once, with vl as the query
                // parameters instead of the date range. It then saves the results the way
                // CommandExport does for type 14.
                case 16://doc files
                    document = new Spire.Doc.Document();
                    Report.reportdetals = tb_reportdetal.select(Report.reportid);
                    using (Stream valuefile = new MemoryStream(Report.reportvalue))
                    {
                        document.LoadFromStream(valuefile, FileFormat.Docx);
                    }
                    var datas = dcCore.connectDB.Query(Report.reportsql, vl);//từ sql
                    // counter is the 1-based position of the row and only shows up in the fallback
                    // name.
                    var counter = 1;
                    foreach (var data in datas)
                    {
                        var doc = document.Clone();
                        IDictionary<string, object> dynamicdata = data as IDictionary<string, object>;
                        foreach (var reportdetal in Report.reportdetals.Where(x => x.reportdetaltype == 1))
                        {
                            foreach (var item in dynamicdata)
                            {
                                if (reportdetal.textreplace == item.Key)
                                {
                                    if (item.Value != null)
                                    {
                                        if (reportdetal.textreplace.StartsWith("bangchu_"))
                                        {
                                            doc.Replace(reportdetal.textfind, Resources.Money.AmountInWords(Convert.ToInt64(item.Value)), false, true);
                                        }
                                        else
                                        {
                                            doc.Replace(reportdetal.textfind, item.Value.ToString(), false, true);
                                        }
                                    }
                                    else
                                        doc.Replace(reportdetal.textfind, "", false, true);
                                    ((ICollection<KeyValuePair<string, object>>)dynamicdata).Remove(item);
                                    // The break must follow the Remove, because the foreach
                                    // enumerator over dynamicdata cannot continue after the
                                    // collection changes. Removing the used column also keeps it
                                    // out of the parameters of the type 3 sub-queries and out of
                                    // the later "filename" lookup.
                                    break;
                                }
                            }
                        }
                        foreach (var reportdetal in Report.reportdetals.Where(x => x.reportdetaltype == 3))
                        {
                            // The sub-query gets the row's remaining columns as parameters. If it
                            // returns no rows, the marker text is left in the document.
                            var insidedatas = dcCore.connectDB.Query(reportdetal.reportdetasql, dynamicdata);//từ sql
                            if (insidedatas.Count() == 0) continue;
                            Section section = doc.Sections[0];
                            //Tìm chuỗi文本
                            TextSelection textSelection = doc.FindString(reportdetal.textfind, true, true);
                            //轉換為一個TextRange 文本
                            TextRange textRange = textSelection.GetAsOneRange();
                            //臨時紀錄1个個要移除的段落
                            Paragraph paragraph = textRange.OwnerParagraph;
                            Body body = paragraph.OwnerTextBody;
                            int index = body.ChildObjects.IndexOf(paragraph);
                            Table table = section.AddTable(true);
                            IDictionary<string, object> datas2 = insidedatas.First() as IDictionary<string, object>;
                            table.ResetCells(insidedatas.Count() + 1, datas2.Count());
                            //Đặt格式header
                            TableRow headerrow = table.Rows[0];
                            for (int i = 0; i < datas2.Count(); i++)
                            {
                                Paragraph headerparagraph = headerrow.Cells[i].AddParagraph();
                                headerparagraph.Format.BeforeSpacing = 0;
                                headerparagraph.Format.AfterSpacing = 0;
                                TextRange headertext = headerparagraph.AppendText(datas2.ElementAt(i).Key);
                                headertext.CharacterFormat.FontName = "Times New Roman";
                                headertext.CharacterFormat.Bold = true;
                                headertext.CharacterFormat.FontSize = 11;
                            }
                            //đặt dữ liệu từ sql vào bảng
                            for (int i = 0; i < insidedatas.Count(); i++)
                            {
                                datas2 = insidedatas.ElementAt(i) as IDictionary<string, object>;
                                TableRow headerrow2 = table.Rows[i + 1];
                                headerrow2.Height = 20;
                                for (int j = 0; j < datas2.Count(); j++)
                                {
                                    Paragraph headerparagraph = headerrow2.Cells[j].AddParagraph();
                                    headerparagraph.Format.BeforeSpacing = 0;
                                    headerparagraph.Format.AfterSpacing = 0;
                                    TextRange headertext;
                                    if (datas2.ElementAt(j).Value?.GetType() == typeof(decimal))
                                    {
                                        headertext = headerparagraph.AppendText(Resources.Money.Amount(Convert.ToDecimal(datas2.ElementAt(j).Value)));
                                        headertext.CharacterFormat.FontName = "Times New Roman";
                                        headertext.CharacterFormat.Bold = false;
                                        headertext.CharacterFormat.FontSize = 11;
                                    }
                                    else
                                    {
                                        headertext = headerparagraph.AppendText($"{datas2.ElementAt(j).Value}");
                                        headertext.CharacterFormat.FontName = "Times New Roman";
                                        headertext.CharacterFormat.Bold = false;
                                        headertext.CharacterFormat.FontSize = 11;
                                    }
                                }
                            }
                            // Same swap of the marker paragraph for the table as in xulydoc.
                            body.ChildObjects.Remove(paragraph);
                            body.ChildObjects.Insert(index, table);
                        }
                        docs.Add(doc);
                        var a = 0;
                        for (a = 0; a < dynamicdata.Count; a++)
                        {
                            if ("filename" == dynamicdata.ElementAt(a).Key)
                            {
                                names.Add($"{dynamicdata.ElementAt(a).Value}");
                                break;
                            }
                        }
                        if (a == dynamicdata.Count)
                        {
                            // Reached only when the loop ran to the end without finding a
                            // "filename" column; for example, the third row yields "Unknow (3)".
                            names.Add($"Unknow ({counter})");
                        }
                        counter++;
                    }
                    if (docs.Count == 1)
                    {
                        var fileselect = new SaveFileDialog();
                        fileselect.Filter = "Docx file (*.docx)|*.docx";
                        var rs2 = fileselect.ShowDialog();
                        if (rs2.Value)
                        {
                            docs[0].SaveToFile(fileselect.FileName);
                            Process.Start(fileselect.FileName);
                        }

                    }
                    else
                    {
                        var fbd2 = new FolderBrowserDialog();
                        if (fbd2.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                        {
                            for (int i = 0; i < docs.Count; i++)
                            {
                                docs[i].SaveToFile(Path.Combine(fbd2.SelectedPath, $"{names[i]}.docx"));
                            }
                        }
                    }
                    break;
                default:
                    // Other types load the template into Workbook when one exists. Otherwise a
                    // warning is shown, and CommandExport later builds a plain workbook through
                    // xulykKhongFileMau.
                    if (Report.reportvalue != null)
                    {
                        InputStream streamforall = new ByteArrayInputStream(Report.reportvalue);
                        Workbook = new XSSFWorkbook(streamforall);
                    }
                    else MessageBox.Show("Không có file mẫu, Xử lý không file mẫu", "Cảnh báo");
                    break;

            }
        }


        /// <summary>
        /// Binds this view model to the window and shows it modally. The call returns only after
        /// the window closes, for example through CommandExport.
        /// </summary>
        public void init()
        {
            WD.DataContext = this;

            WD.ShowDialog();
        }
        /// <summary>
        /// Fills sheet 0 of Workbook from datafromdatabase using three template rows. The
        /// reportrowname row holds a query column name per sheet column, the reportrowformat row
        /// holds the cell styles and, for COPY_TEMPVAL columns, the formula text, and reportrowdata
        /// is where the first data row is written. Rows below reportrowdata are captured first and
        /// rewritten after the data, so they move down. Expects Workbook and datafromdatabase to be
        /// set; with no rows, only the marker replacement happens.
        /// </summary>
        private void xuly()
        {

            ISheet sheet1 = Workbook.GetSheetAt(0);
            foreach (var item in staticKeys)
            {
                // dou stops the row scan after the first replacement, so each marker is replaced
                // only in the first string cell that contains it, scanning rows top to bottom and
                // cells left to right. String.Replace still replaces every occurrence within that
                // one cell.
                bool dou = false;
                for (int j = 0; j <= sheet1.LastRowNum; j++)
                {
                    if (dou) break;
                    var row = sheet1.GetRow(j);
                    if (row != null)
                        foreach (var cell in row.Cells)
                        {
                            if (cell != null)
                                if (cell.CellType == CellType.String)
                                    if (cell.StringCellValue.Contains(item.Key))
                                    {
                                        cell.SetCellValue(cell.StringCellValue.Replace(item.Key, item.Value));
                                        dou = true;
                                        break;
                                    }
                        }
                }

            }
            var rowname = sheet1.GetRow(Report.reportrowname);
            var rowFormat = sheet1.GetRow(Report.reportrowformat);

            // Both arrays are indexed by column. LastCellNum is one past the last cell index of
            // the format row, and missing cells leave null entries, so a mapped column at or
            // beyond that width raises IndexOutOfRangeException below.
            ICellStyle[] cellStyles = new ICellStyle[rowFormat.LastCellNum];
            ICell[] cellTitles = new ICell[rowFormat.LastCellNum];
            for (int i = 0; i < rowFormat.LastCellNum; i++)
            {
                cellTitles[i] = rowFormat.GetCell(i);
                if (rowFormat.GetCell(i) != null)
                    cellStyles[i] = rowFormat.GetCell(i).CellStyle;
            }
            // Maps each non-blank name in the reportrowname row to its column index; duplicate
            // names produce duplicate entries.
            List<KeyValuePair<string, int>> ColumnAssign = new List<KeyValuePair<string, int>>();

            foreach (var cell in rowname.Cells)
            {
                if (!string.IsNullOrWhiteSpace(cell?.StringCellValue))
                {
                    ColumnAssign.Add(new KeyValuePair<string, int>(cell.StringCellValue, cell.ColumnIndex));
                }

            }
            // Snapshot of every row after reportrowdata up to the sheet's last row, kept as cell
            // references, because the data rows written below take over those row indices.
            List<ICell[]> celllist = new List<ICell[]>();
            for (int i = Report.reportrowdata + 1; i < sheet1.LastRowNum + 1; i++)
            {
                rowname = sheet1.GetRow(i);//kiểu dữ liệu không thống nhất
                if (rowname == null)
                {
                    // An empty array stands for a missing row, so the rewritten rows keep the same
                    // gaps.
                    celllist.Add(new ICell[] { });
                    continue;
                }
                ICell[] cellarr = new ICell[rowname.Cells.Count];//kiểu dữ liệu không thống nhất
                int j = 0;
                foreach (var cell in rowname.Cells)
                {
                    cellarr[j] = rowname.GetCell(cell.ColumnIndex);
                    j++;
                }
                celllist.Add(cellarr);
            }
            List<int[]> DataAssign = new List<int[]>();


            if (datafromdatabase.Count() > 0)
            {

                // The first row fixes the column order. Dapper rows from one query share their
                // columns, so a position found here is valid for every row.
                IDictionary<string, object> datafromdb = datafromdatabase.First() as IDictionary<string, object>;

                foreach (var item in ColumnAssign)
                {
                    // Each entry is {sheet column, source}: -1 writes a running number, -2 copies
                    // the format-row formula, and any other value is the position of the matching
                    // query column. A header "ten" in column C with query columns (id, ten) gives
                    // {2, 1}; names that match no query column add nothing.
                    switch (item.Key)
                    {
                        case "STT_IDENTITY":
                            DataAssign.Add(new int[] { item.Value, -1 });
                            break;
                        case "COPY_TEMPVAL":
                            DataAssign.Add(new int[] { item.Value, -2 });// Tất cả sẽ copy giá trị (chỉ dùng giá trị, không dùng giá trị kiểu tham chiếu ô)
                            break;
                        default:
                            for (int i = 0; i < datafromdb.Count; i++)
                            {
                                if (item.Key == datafromdb.ElementAt(i).Key)
                                {
                                    DataAssign.Add(new int[] { item.Value, i });
                                }
                            }
                            break;
                    }
                }
                ////////////////////////////////
                ///STT_IDENTITY : lấy số thứ tự dòng của dòng dữ liệu trả từ sql
                /// Ví dụ : để cột A dòng 11 là STT_IDENTITY, hệ thống sẽ copy từ babg dữ liệu trả về từ sql, khi gồm các trường是: a(chữ) ,b ,c (chữ) ,STT_IDENTITY 


                var row = Report.reportrowdata;
                foreach (var data in datafromdatabase)
                {
                    IDictionary<string, object> datafromdb1 = data as IDictionary<string, object>;
                    // CreateRow at the data index replaces whatever row was there, starting with
                    // the template row at reportrowdata itself.
                    rowname = sheet1.CreateRow(row);
                    for (int i = 0; i < DataAssign.Count; i++)
                    {
                        if (DataAssign[i][1] == -2)
                        {
                            var cell1 = cellTitles[DataAssign[i][0]];
                            var cell = rowname.CreateCell(DataAssign[i][0]);
                            cell.CellStyle = cellStyles[DataAssign[i][0]];
                            // {rownum} becomes the 1-based Excel row number. With reportrowdata
                            // 10, the first row is index 10, so a format cell
                            // "D{rownum}*E{rownum}" yields "D11*E11".
                            cell.SetCellFormula(cell1.StringCellValue.Replace("{rownum}", (row + 1).ToString()));
                        }
                        else if (DataAssign[i][1] == -1)
                        {
                            var cell = rowname.CreateCell(DataAssign[i][0]);
                            cell.CellStyle = cellStyles[DataAssign[i][0]];
                            // Running number from the row offset: index reportrowdata gives 1, the
                            // next row 2, and so on.
                            Resources.Excel.setCellValue(cell, row - Report.reportrowdata + 1);
                        }
                        else
                        {
                            var value = datafromdb1.ElementAt(DataAssign[i][1]).Value;
                            var cell = rowname.CreateCell(DataAssign[i][0]);
                            cell.CellStyle = cellStyles[DataAssign[i][0]];
                            // A null value leaves the cell blank but styled.
                            if (value != null)
                            {
                                Resources.Excel.setCellValue(cell, value);
                            }
                        }
                    }
                    row++;
                }
                // Rewrites the captured rows right after the last data row, copying style and
                // value by cell type. With 3 data rows written from index 10, the first captured
                // row, formerly index 11, lands at 13.
                foreach (var rowdata in celllist)//Copy dòng trống ngoài rowdata
                {
                    rowname = sheet1.CreateRow(row);
                    foreach (var cell in rowdata)
                    {
                        if (cell != null)
                        {
                            var cell2 = rowname.CreateCell(cell.ColumnIndex);
                            cell2.CellStyle = cell.CellStyle;
                            switch (cell.CellType)
                            {
                                case CellType.Unknown:
                                    break;
                                case CellType.Numeric:
                                    cell2.SetCellValue(cell.NumericCellValue);
                                    break;
                                case CellType.String:
                                    cell2.SetCellValue(cell.StringCellValue);
                                    break;
                                case CellType.Formula:
                                    cell2.SetCellFormula(cell.CellFormula);
                                    break;
                                case CellType.Blank:
                                    cell2.SetBlank();
                                    break;
                                case CellType.Boolean:
                                    cell2.SetCellValue(cell.BooleanCellValue);
                                    break;
                                case CellType.Error:
                                    cell2.SetCellErrorValue(cell.ErrorCellValue);
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                    row++;
                }
            }

        }
        /// <summary>
        /// Builds a new single-sheet workbook when the report has no template. It writes a title
        /// and the range text in column index 1 of rows 1 and 2 (0-based). Then, if the query
        /// returned rows, it writes a header row of column names at reportrowname and the values
        /// from reportrowdata on. Sheet column i holds the i-th query column in the first row's
        /// order.
        /// </summary>
        private void xulykKhongFileMau()
        {
            Workbook = new XSSFWorkbook();
            var sheet = Workbook.CreateSheet();
            var newrow = sheet.CreateRow(1);
            var newcell = newrow.CreateCell(1);
            newcell.SetCellValue(Report.reportname);
            newrow = sheet.CreateRow(2);
            newcell = newrow.CreateCell(1);
            newcell.SetCellValue($"Từ {TimeTu.ToString("dd/MM/yyyy HH:mm")} đến {TimeDen.ToString("dd/MM/yyyy HH:mm")}");
            // With no rows, only the title and range lines are written.
            if (datafromdatabase.Count() > 0)
            {
                newrow = sheet.CreateRow(Report.reportrowname);
                IDictionary<string, object> dynamicdata1 = datafromdatabase.First() as IDictionary<string, object>;

                for (int i = 0; i < dynamicdata1.Count; i++)
                {
                    Resources.Excel.setCellValue(newrow.CreateCell(i), dynamicdata1.ElementAt(i).Key);
                }

                var row = Report.reportrowdata;
                foreach (var data in datafromdatabase)
                {
                    IDictionary<string, object> dynamicdata2 = data as IDictionary<string, object>;
                    newrow = sheet.CreateRow(row);
                    for (int i = 0; i < dynamicdata2.Count; i++)
                    {
                        newcell = newrow.CreateCell(i);
                        Resources.Excel.setCellValue(newcell, dynamicdata2.ElementAt(i).Value);
                    }
                    row++;
                }
            }
        }
        /// <summary>
        /// Builds one Word document per row of the main query, run with the selected range as
        /// DATE_FROM and DATE_TO, and appends it to docs with its name in names. Type 1 details
        /// replace marker text with a column value, and type 3 details swap the paragraph holding a
        /// marker for a table filled from a sub-query. Needs document and Report.reportdetals from
        /// the constructor's type 14 case.
        /// </summary>
        private void xulydoc(object val)
        {
            var dynamicParameters = new DynamicParameters();
            dynamicParameters.Add("DATE_FROM", TimeTu);
            dynamicParameters.Add("DATE_TO", TimeDen);
            var datas = dcCore.connectDB.Query(Report.reportsql, dynamicParameters);//từ sql
            var counter = 1;
            foreach (var data in datas)
            {
                // Cloning keeps the template untouched, so each row starts from the same text.
                var doc = document.Clone();
                IDictionary<string, object> dynamicdata = data as IDictionary<string, object>;
                foreach (var reportdetal in Report.reportdetals.Where(x => x.reportdetaltype == 1))
                {
                    foreach (var item in dynamicdata)
                    {
                        // A detail matches the column whose name equals textreplace. Replace then
                        // changes every occurrence of textfind, ignoring case and matching whole
                        // words only.
                        if (reportdetal.textreplace == item.Key)
                        {
                            if (item.Value != null)
                            {
                                // Columns with the bangchu_ prefix are written through
                                // Money.AmountInWords after Convert.ToInt64, which rounds a
                                // decimal to the nearest integer with ties to even, so 2.5 becomes
                                // 2.
                                if (reportdetal.textreplace.StartsWith("bangchu_"))
                                {
                                    doc.Replace(reportdetal.textfind, Resources.Money.AmountInWords(Convert.ToInt64(item.Value)), false, true);
                                }
                                else
                                {
                                    doc.Replace(reportdetal.textfind, item.Value.ToString(), false, true);
                                }
                            }
                            else
                                doc.Replace(reportdetal.textfind, "", false, true);
                            ((ICollection<KeyValuePair<string, object>>)dynamicdata).Remove(item);
                            break;
                        }
                    }
                }
                // Type 3 details run after all type 1 replacements, so their sub-queries see only
                // the columns that no type 1 detail consumed.
                foreach (var reportdetal in Report.reportdetals.Where(x => x.reportdetaltype == 3))
                {
                    var insidedatas = dcCore.connectDB.Query(reportdetal.reportdetasql, dynamicdata);//từ sql
                    if (insidedatas.Count() == 0) continue;
                    Section section = doc.Sections[0];
                    //Tìm chuỗi文本
                    TextSelection textSelection = doc.FindString(reportdetal.textfind, true, true);
                    //轉換為一個TextRange 文本
                    TextRange textRange = textSelection.GetAsOneRange();
                    //臨時紀錄1个個要移除的段落
                    Paragraph paragraph = textRange.OwnerParagraph;
                    Body body = paragraph.OwnerTextBody;
                    // The paragraph's position is recorded before the table is created, so the
                    // table can take exactly that slot.
                    int index = body.ChildObjects.IndexOf(paragraph);
                    // AddTable(true) creates a bordered table in the first section; it is then
                    // inserted at the recorded index in the marker's body.
                    Table table = section.AddTable(true);
                    IDictionary<string, object> datas2 = insidedatas.First() as IDictionary<string, object>;
                    // The table has one header row plus one row per sub-query result, with as many
                    // columns as the first result has; for example, 4 results of 3 columns make a
                    // 5×3 table.
                    table.ResetCells(insidedatas.Count() + 1, datas2.Count());
                    //Đặt格式header
                    TableRow headerrow = table.Rows[0];
                    // Header cells show the column names of the first result in bold 11 pt Times
                    // New Roman, with no paragraph spacing.
                    for (int i = 0; i < datas2.Count(); i++)
                    {
                        Paragraph headerparagraph = headerrow.Cells[i].AddParagraph();
                        headerparagraph.Format.BeforeSpacing = 0;
                        headerparagraph.Format.AfterSpacing = 0;
                        TextRange headertext = headerparagraph.AppendText(datas2.ElementAt(i).Key);
                        headertext.CharacterFormat.FontName = "Times New Roman";
                        headertext.CharacterFormat.Bold = true;
                        headertext.CharacterFormat.FontSize = 11;
                    }
                    //đặt dữ liệu từ sql vào bảng
                    for (int i = 0; i < insidedatas.Count(); i++)
                    {
                        datas2 = insidedatas.ElementAt(i) as IDictionary<string, object>;
                        TableRow headerrow2 = table.Rows[i + 1];
                        headerrow2.Height = 20;
                        for (int j = 0; j < datas2.Count(); j++)
                        {
                            Paragraph headerparagraph = headerrow2.Cells[j].AddParagraph();
                            headerparagraph.Format.BeforeSpacing = 0;
                            headerparagraph.Format.AfterSpacing = 0;
                            TextRange headertext;
                            // Decimal values go through Money.Amount. Anything else is formatted
                            // by interpolation, where null becomes an empty string.
                            if (datas2.ElementAt(j).Value?.GetType() == typeof(decimal))
                            {
                                headertext = headerparagraph.AppendText(Resources.Money.Amount(Convert.ToDecimal(datas2.ElementAt(j).Value)));
                                headertext.CharacterFormat.FontName = "Times New Roman";
                                headertext.CharacterFormat.Bold = false;
                                headertext.CharacterFormat.FontSize = 11;
                            }
                            else
                            {
                                headertext = headerparagraph.AppendText($"{datas2.ElementAt(j).Value}");
                                headertext.CharacterFormat.FontName = "Times New Roman";
                                headertext.CharacterFormat.Bold = false;
                                headertext.CharacterFormat.FontSize = 11;
                            }
                        }
                    }
                    // Removing the marker paragraph and inserting the table at its old index puts
                    // the table where the marker stood.
                    body.ChildObjects.Remove(paragraph);
                    body.ChildObjects.Insert(index, table);
                }
                docs.Add(doc);
                // a is declared outside the loop so the check below can tell whether a "filename"
                // column was found. If a type 1 detail already consumed that column, the fallback
                // name is used.
                var a = 0;
                for (a = 0; a < dynamicdata.Count; a++)
                {
                    if ("filename" == dynamicdata.ElementAt(a).Key)
                    {
                        names.Add($"{dynamicdata.ElementAt(a).Value}");
                        break;
                    }
                }
                if (a == dynamicdata.Count)
                {
                    names.Add($"Unknow ({counter})");
                }
                counter++;
            }


        }
        /// <summary>
        /// Builds one workbook per row of the main query, run with the selected range, each from a
        /// fresh load of the template bytes, and appends it to xlss with its name in names. Per
        /// row, it rebuilds staticKeys from the range markers plus the type 1 details and replaces
        /// those markers in sheet 0. Then, for each type 3 detail, it fills data rows from a
        /// sub-query the way xuly does. Formulas are evaluated before the workbook is stored.
        /// </summary>
        private void xulyxls()
        {
            var dynamicParameters = new DynamicParameters();
            dynamicParameters.Add("DATE_FROM", TimeTu);
            dynamicParameters.Add("DATE_TO", TimeDen);
            var datas = dcCore.connectDB.Query(Report.reportsql, dynamicParameters);//từ sql
            int counter = 1;
            foreach (var data in datas)
            {
                //data chọn ra từng column
                IDictionary<string, object> dynamicdata = data as IDictionary<string, object>;
                // staticKeys is replaced for every row, so after this method it holds the last
                // row's pairs.
                staticKeys = new List<KeyValuePair<string, string>>();
                staticKeys.Add(new KeyValuePair<string, string>("[$tungay]", $"{TimeTu.ToString("dd/MM/yyyy HH:mm")}"));
                staticKeys.Add(new KeyValuePair<string, string>("[$denngay]", $"{TimeDen.ToString("dd/MM/yyyy HH:mm")}"));

                IDictionary<string, object> newdata1 = data as IDictionary<string, object>;
                foreach (var reportdetal in Report.reportdetals.Where(x => x.reportdetaltype == 1))
                {
                    for (int i = 0; i < newdata1.Count; i++)
                    {
                        if (reportdetal.textreplace == newdata1.ElementAt(i).Key)
                        {
                            // Unlike xulydoc, the used column stays in the row. A null bangchu_
                            // value reaches Convert.ToInt64 as null, which returns 0.
                            if (reportdetal.textreplace.StartsWith("bangchu_"))
                            {
                                staticKeys.Add(new KeyValuePair<string, string>(reportdetal.textfind, Resources.Money.AmountInWords(Convert.ToInt64(newdata1.ElementAt(i).Value))));
                            }
                            else
                            {
                                // A null value outside the bangchu_ case becomes an empty
                                // replacement.
                                staticKeys.Add(new KeyValuePair<string, string>(reportdetal.textfind, newdata1.ElementAt(i).Value?.ToString() ?? ""));
                            }
                            break;
                        }
                    }
                }
                InputStream stream = new ByteArrayInputStream(Report.reportvalue);
                // This local Workbook hides the property, so every row works on its own workbook
                // and the Workbook property is left alone.
                XSSFWorkbook Workbook = new XSSFWorkbook(stream);
                ISheet sheet1 = Workbook.GetSheetAt(0);
                foreach (var item in staticKeys)
                {
                    bool dou = false;
                    for (int j = 0; j <= sheet1.LastRowNum; j++)
                    {
                        if (dou) break;
                        var row = sheet1.GetRow(j);
                        if (row != null)
                            foreach (var cell in row.Cells)
                            {
                                if (cell != null)
                                    if (cell.CellType == CellType.String)
                                        if (cell.StringCellValue.Contains(item.Key))
                                        {
                                            cell.SetCellValue(cell.StringCellValue.Replace(item.Key, item.Value));
                                            dou = true;
                                            break;
                                        }
                            }
                    }

                }
                foreach (var reportdetal in Report.reportdetals.Where(x => x.reportdetaltype == 3))
                {
                    IEnumerable<object> datas2;
                    // The sub-query runs on its own connection from dcCore.Connect, disposed right
                    // after. Dapper's Query buffers its results by default, so datas2 stays usable
                    // after disposal.
                    using (var conn = dcCore.Connect())
                    {
                        datas2 = conn.Query(reportdetal.reportdetasql, dynamicdata);//từ sql
                    }
                    if (datas2.Count() == 0) continue;
                    // Styles and formula texts are re-read from the current sheet for each type 3
                    // detail, and each detail writes again from reportrowdata.
                    IRow rowname = sheet1.GetRow(Report.reportrowformat);
                    var cellStyles = new ICellStyle[rowname.LastCellNum];
                    var cellTitles = new ICell[rowname.LastCellNum];
                    for (int i = 0; i < rowname.LastCellNum; i++)
                    {
                        cellTitles[i] = rowname.GetCell(i);
                        if (rowname.GetCell(i) != null) cellStyles[i] = rowname.GetCell(i).CellStyle;
                    }
                    List<KeyValuePair<string, int>> ColumnAssign = new List<KeyValuePair<string, int>>();

                    rowname = sheet1.GetRow(Report.reportrowname);
                    foreach (var cell in rowname.Cells)
                    {
                        if (!string.IsNullOrWhiteSpace(cell?.StringCellValue))
                        {
                            ColumnAssign.Add(new KeyValuePair<string, int>(cell.StringCellValue, cell.ColumnIndex));
                        }

                    }
                    List<ICell[]> celllist = new List<ICell[]>();
                    for (int i = Report.reportrowdata + 1; i < sheet1.LastRowNum + 1; i++)
                    {
                        rowname = sheet1.GetRow(i);//kiểu dữ liệu không thống nhất
                        if (rowname == null)
                        {
                            celllist.Add(new ICell[] { });
                            continue;
                        }
                        ICell[] cellarr = new ICell[rowname.Cells.Count];//kiểu dữ liệu không thống nhất
                        int j = 0;
                        foreach (var cell in rowname.Cells)
                        {
                            cellarr[j] = rowname.GetCell(cell.ColumnIndex);
                            j++;
                        }
                        celllist.Add(cellarr);
                    }
                    List<int[]> DataAssign = new List<int[]>();
                    // Column positions come from the first sub-query row, as in xuly. Rows are
                    // then written from reportrowdata with the same {rownum}, running-number and
                    // value rules.
                    IDictionary<string, object> datadbrow = datas2.First() as IDictionary<string, object>;

                    foreach (var item in ColumnAssign)
                    {
                        switch (item.Key)
                        {
                            case "STT_IDENTITY":
                                DataAssign.Add(new int[] { item.Value, -1 });
                                break;
                            case "COPY_TEMPVAL":
                                DataAssign.Add(new int[] { item.Value, -2 });// Tất cả sẽ copy giá trị (chỉ dùng giá trị, không dùng giá trị kiểu tham chiếu ô)
                                break;
                            default:
                                for (int i = 0; i < datadbrow.Count; i++)
                                {
                                    if (item.Key == datadbrow.ElementAt(i).Key)
                                    {
                                        DataAssign.Add(new int[] { item.Value, i });
                                    }
                                }
                                break;
                        }
                    }

                    var row4 = Report.reportrowdata;
                    foreach (var data2 in datas2)
                    {
                        var datadbrow2 = data2 as IDictionary<string, object>;

                        rowname = sheet1.CreateRow(row4);
                        for (int i = 0; i < DataAssign.Count; i++)
                        {
                            if (DataAssign[i][1] == -2)
                            {
                                var cell = cellTitles[DataAssign[i][0]];
                                var cell2 = rowname.CreateCell(DataAssign[i][0]);
                                cell2.CellStyle = cellStyles[DataAssign[i][0]];
                                cell2.SetCellFormula(cell.StringCellValue.Replace("{rownum}", (row4 + 1).ToString()));
                            }
                            else if (DataAssign[i][1] == -1)
                            {
                                var cell2 = rowname.CreateCell(DataAssign[i][0]);
                                cell2.CellStyle = cellStyles[DataAssign[i][0]];
                                Resources.Excel.setCellValue(cell2, (row4 - Report.reportrowdata + 1));
                            }
                            else
                            {
                                var value = datadbrow2.ElementAt(DataAssign[i][1]).Value;
                                var cell2 = rowname.CreateCell(DataAssign[i][0]);
                                cell2.CellStyle = cellStyles[DataAssign[i][0]];
                                if (value != null)
                                {
                                    Resources.Excel.setCellValue(cell2, value);
                                }
                            }
                        }
                        row4++;
                    }

                    // Captured rows below reportrowdata are rewritten after the inserted rows,
                    // shifting them down by the number of results minus one.
                    foreach (var rowdata in celllist)//Copy dòng trống ngoài rowdata
                    {
                        rowname = sheet1.CreateRow(row4);
                        foreach (var cell in rowdata)
                        {
                            if (cell != null)
                            {
                                var cell2 = rowname.CreateCell(cell.ColumnIndex);
                                cell2.CellStyle = cell.CellStyle;
                                switch (cell.CellType)
                                {
                                    case CellType.Unknown:
                                        break;
                                    case CellType.Numeric:
                                        cell2.SetCellValue(cell.NumericCellValue);
                                        break;
                                    case CellType.String:
                                        cell2.SetCellValue(cell.StringCellValue);
                                        break;
                                    case CellType.Formula:
                                        cell2.SetCellFormula(cell.CellFormula);
                                        break;
                                    case CellType.Blank:
                                        cell2.SetBlank();
                                        break;
                                    case CellType.Boolean:
                                        cell2.SetCellValue(cell.BooleanCellValue);
                                        break;
                                    case CellType.Error:
                                        cell2.SetCellErrorValue(cell.ErrorCellValue);
                                        break;
                                    default:
                                        break;
                                }

                            }
                        }
                        row4++;
                    }
                }
                // Evaluated here because CommandExport writes these workbooks later without
                // evaluating them again.
                XSSFFormulaEvaluator.EvaluateAllFormulaCells(Workbook);
                xlss.Add(Workbook);

                // The name lookup uses the row this method never modifies, so a "filename" column
                // names the file whenever present. Otherwise the name is "Unknow (n)", with n the
                // 1-based row position.
                var a = 0;
                for (a = 0; a < newdata1.Count; a++)
                {
                    if ("filename" == newdata1.ElementAt(a).Key)
                    {
                        names.Add($"{newdata1.ElementAt(a).Value}");
                        break;
                    }
                }
                if (a == newdata1.Count)
                {
                    names.Add($"Unknow ({counter})");
                }
                counter++;
            }
        }
    }
}
