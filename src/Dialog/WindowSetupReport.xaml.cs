/*
 * Edits a report record that holds a file's bytes and file name. The record can take the bytes of
 * a file picked from disk, write its stored bytes back out to a file, or be saved through
 * tb_report.insertUpdateData. The window builds the view model in its constructor and gives it the
 * window's Close as CloseWindow, which the save command calls. The view model becomes the
 * DataContext on the first Loaded event.
 */
using medicine.DataContext;
using medicine.MVVM;
using medicine.MVVM.Model;
using System;
using System.IO;
using System.Windows;
using System.Windows.Input;

namespace medicine.Dialog
{
    /// <summary>
    /// Interaction logic for WindowSetupReport.xaml
    /// </summary>
    public partial class WindowSetupReport : Window
    {
        public WindowSetupReportVM Vm;
        public WindowSetupReport(tb_report _rp)
        {
            InitializeComponent();
            Vm = new WindowSetupReportVM(_rp);
            // The view model is new at this point, so the window's Close is always the action used
            // after saving.
            if (Vm.CloseWindow == null)
            {
                Vm.CloseWindow = new Action(this.Close);
            }
            this.Loaded += WindowSetupReport_Loaded;
        }

        private void WindowSetupReport_Loaded(object sender, RoutedEventArgs e)
        {
            this.DataContext = Vm;
            this.Loaded -= WindowSetupReport_Loaded;
        }
    }

    public class WindowSetupReportVM : ModelBase
    {
        private Action _CloseWindow;
        private tb_report _Report;

        public Action CloseWindow { get => _CloseWindow; set => SetProperty(ref _CloseWindow, value); }
        public tb_report Report
        {
            get => _Report;
            set => SetProperty(ref _Report, value);
        }

        public ICommand CommandChangeFile
        {
            get => new RelayCommand(
                (obj) =>
                {
                    var fi = new Microsoft.Win32.OpenFileDialog();
                    // ShowDialog returns a nullable bool whose value is true only when the user
                    // confirms, so cancelling does nothing.
                    if (fi.ShowDialog().Value)
                    {
                        // FileShare.ReadWrite lets the file be read even while another process has
                        // it open for writing.
                        using (var a = new FileStream(fi.FileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                        {
                            using (var b = new BinaryReader(a))
                            {
                                // The whole file is read in one call, its length cast to int. Only
                                // the file name without the folder is stored.
                                Report.reportvalue = b.ReadBytes((int)a.Length);
                                Report.reportfilename = Path.GetFileName(fi.FileName);
                            }
                        }
                    }
                }, p => true);
        }
        public ICommand CommandExportFile
        {
            // Exporting is enabled only once the report holds bytes.
            get => new RelayCommand(
                (obj) =>
                {
                    var fi = new Microsoft.Win32.SaveFileDialog
                    {
                        FileName = Report.reportfilename
                    };
                    // The filter comes from the stored extension. For example, "template.xlsx"
                    // gives "XLSX Files|*.xlsx"; a name without one offers all files.
                    string ext = Path.GetExtension(Report.reportfilename);
                    fi.Filter = string.IsNullOrEmpty(ext) ? "All Files|*.*" : ext.Substring(1).ToUpper() + " Files|*" + ext;
                    if (fi.ShowDialog().Value)
                    {
                        File.WriteAllBytes(fi.FileName, Report.reportvalue);
                    }
                }, p => Report.reportvalue != null);
        }

        public ICommand CommandSaveReport
        {
            get => new RelayCommand(
                (obj) =>
                {
                    // The result of the insert or update is shown as text, and the window closes
                    // whatever that result is.
                    MessageBox.Show(tb_report.insertUpdateData(Report).ToString());
                    CloseWindow();
                }, p => true);
        }

        public WindowSetupReportVM(tb_report _rp)
        {
            // The dialog edits this report object's fields directly.
            Report = _rp;
        }

    }
}
