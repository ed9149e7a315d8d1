/*
 * Lists the reports available to the current account and lets the user export, add, edit or move
 * one. The view builds and binds its view model on the first Loaded event only. Add and edit open
 * WindowSetupReport modally and read the list again once it closes. Export and edit first reload
 * the selected report by its id.
 */
namespace medicine.MVVM.View
{
    using medicine.Dialog;
    using medicine.DataContext;
    using medicine.MVVM.Model;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using medicine.Document;
    using medicine.Resources;

    public partial class UCAdminReport : UserControl
    {
        public UCAdminReportVM Vm;

        public UCAdminReport()
        {
            this.InitializeComponent();
            this.Loaded += UCAdminReport_Loaded;
        }

        private void UCAdminReport_Loaded(object sender, RoutedEventArgs e)
        {
            Vm = new UCAdminReportVM();
            this.DataContext = Vm;
            this.Loaded -= UCAdminReport_Loaded;
        }
    }

    public class UCAdminReportVM : ModelBase
    {
        /// <summary>
        /// Set once in the constructor without change notification: Visible only for the configured
        /// super admin account, otherwise Hidden, which unlike Collapsed still reserves layout
        /// space.
        /// </summary>
        public Visibility showMove { get; set; }

        private IEnumerable<tb_report> _Reports;

        public IEnumerable<tb_report> Reports
        {
            get { return _Reports; }
            set { SetProperty(ref _Reports, value); }
        }

        private tb_report _Report;

        public tb_report Report
        {
            get { return _Report; }
            set { SetProperty(ref _Report, value); }
        }

        public ICommand CommandExport
        {
            get
            {
                return new RelayCommand((obj) =>
                {
                    // The selection is replaced by a copy reloaded by id before the detail view
                    // model is built, so the export works on that copy rather than on the list
                    // entry.
                    Report = tb_report.getReportById(Report.reportid); 
                    new WindowBaoCaoChiTietVM(Report, null).init();
                }, (arg) => Report != null);
            }
        }

        public ICommand CommandAddReport
        {
            get
            {
                return new RelayCommand((obj) =>
                {
                    // The setup window gets a blank tb_report, and ShowDialog blocks, so the list
                    // below is read only after the window closes.
                    new WindowSetupReport(new tb_report()).ShowDialog();
                    Reports = tb_report.getReportShowName(Account.accountid);
                }, (arg) => true);
            }
        }

        public ICommand CommandEditReport
        {
            get
            {
                return new RelayCommand((obj) =>
                {
                    // Edit works on a reloaded copy, which also replaces the selection through
                    // SetProperty before the dialog opens.
                    Report = tb_report.getReportById(Report.reportid);
                    new WindowSetupReport(Report).ShowDialog();
                    Reports = tb_report.getReportShowName(Account.accountid);
                }, (arg) => Report != null);
            }
        }

        public ICommand CommandMoveReport
        {
            get
            {
                return new RelayCommand((obj) =>
                {
                    // The move dialog gets the selected list entry without reloading it, and the
                    // list is not read again afterwards.
                    WindowMoveReport moveReport = new WindowMoveReport(Report);
                    moveReport.ShowDialog();
                }, (arg) => Report != null);
            }
        }

        public UCAdminReportVM()
        {
            if(Account.accountid == Config.getConfigUUID(ConfigItem.SupperAdminAccount))
            {
                showMove = Visibility.Visible;
            }
            else{
                showMove = Visibility.Hidden;
            }

            // The list is read here, and again after the add and edit dialogs close, so reports
            // added or changed through them show up.
            Reports = tb_report.getReportShowName(Account.accountid);
        }
    }
}
