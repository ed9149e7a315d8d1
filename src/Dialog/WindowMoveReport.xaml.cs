/*
 * Copies one report definition and its detail rows from the application's database into another
 * PostgreSQL database named by a user-entered connection string. The window hands the chosen
 * tb_report and itself to the view model. The move command reads the report and its detail rows by
 * reportid through dcCore, opens an Npgsql connection to connectSql, upserts the report row and
 * then each detail row, and finally closes the window.
 */
using Dapper;
using medicine.DataContext;
using medicine.MVVM;
using medicine.MVVM.Model;
using System.Windows;

namespace medicine.Dialog
{
    public partial class WindowMoveReport : Window
    {
        public WindowMoveReportVM VM;

        public WindowMoveReport(tb_report _rp)
        {
            InitializeComponent();
            VM = new WindowMoveReportVM(_rp, this);
            this.DataContext = VM;
        }
    }

    public class WindowMoveReportVM : ModelBase
    {
        private tb_report report;
        private Window WD;

        public WindowMoveReportVM(tb_report _report, Window wD)
        {
            this.report = _report;
            this.WD = wD;
        }

        private string _connectSql;

        public string connectSql
        {
            get { return _connectSql; }
            set { SetProperty(ref _connectSql, value); }
        }
        /// <summary>
        /// A new RelayCommand is built on every read of this property, and it can run only while
        /// connectSql holds non-whitespace text.
        /// </summary>
        public System.Windows.Input.ICommand commandMoveReport =>
            new RelayCommand(obj =>
            {
                string rp_sql = $@"SELECT * FROM tb_reportdetal where reportid = @reportid;";

                using (var conn = dcCore.Connect())
                {
                    string rp_insert = $@"INSERT INTO tb_report(reportid, reportdate, reportname, reportvalue, reporttype, reportuser, report_masterid, reportenable, reportprintsize, reportsql, reportrowname, reportrowformat, reportrowdata, reportfilename, reportvaluebase64, reportuseruse)  VALUES(@reportid, @reportdate, @reportname, @reportvalue, @reporttype, @reportuser, @report_masterid, @reportenable, @reportprintsize, @reportsql, @reportrowname, @reportrowformat, @reportrowdata, @reportfilename, @reportvaluebase64, @reportuseruse) ON CONFLICT (reportid) DO UPDATE SET  reportid = excluded.reportid, reportdate = excluded.reportdate, reportname = excluded.reportname, reportvalue = excluded.reportvalue, reporttype = excluded.reporttype, reportuser = excluded.reportuser, report_masterid = excluded.report_masterid, reportenable = excluded.reportenable, reportprintsize = excluded.reportprintsize, reportsql = excluded.reportsql, reportrowname = excluded.reportrowname, reportrowformat = excluded.reportrowformat, reportrowdata = excluded.reportrowdata, reportfilename = excluded.reportfilename, reportvaluebase64 = excluded.reportvaluebase64, reportuseruse = excluded.reportuseruse;";
                    string rpdetal_insert = $@"INSERT INTO tb_reportdetal(reportdetalid, reportid, reportdetaltype, textfind, textreplacetype, reportdetasql, textreplace)  VALUES(@reportdetalid, @reportid, @reportdetaltype, @textfind, @textreplacetype, @reportdetasql, @textreplace) ON CONFLICT (reportdetalid) DO UPDATE SET  reportdetalid = excluded.reportdetalid, reportid = excluded.reportid, reportdetaltype = excluded.reportdetaltype, textfind = excluded.textfind, textreplacetype = excluded.textreplacetype, reportdetasql = excluded.reportdetasql, textreplace = excluded.textreplace;";

                    // Dapper binds @reportid from the report object's matching property, and every
                    // detail row with that id comes back as a dynamic row.
                    var rp_detal =  conn.Query(rp_sql, report);
                    // QueryFirst throws if no tb_report row has this id, so nothing is written to
                    // the target.
                    var rp = conn.QueryFirst($@"SELECT * FROM tb_report where reportid = @reportid;", report);

                    using (var npg = new Npgsql.NpgsqlConnection(connectSql))
                    {
                        // The dynamic row is cast to object because extension methods such as
                        // Execute cannot be dispatched on a dynamic argument. ON CONFLICT makes a
                        // repeat run overwrite the existing row instead of failing on the key.
                        npg.Execute(rp_insert, (object)rp);

                        // No transaction wraps these calls, so an exception partway through keeps
                        // the rows already written, skips the message and leaves the window open.
                        foreach (var _rp in rp_detal)
                        {
                            npg.Execute(rpdetal_insert, (object)_rp);
                        }
                    }
                }

                MessageBox.Show("Done");

                WD.Close();
            }, arg => !string.IsNullOrWhiteSpace(connectSql));

                  

        public System.Windows.Input.ICommand commandCancel =>
            new RelayCommand(obj =>
            {
                WD.Close();
            }, arg => true);

    }
}
