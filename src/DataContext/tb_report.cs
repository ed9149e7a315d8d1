/*
 * Holds one row of the tb_report table as a bindable object and provides static helpers that read
 * and write that table through dcCore. Every property setter stores its value and raises
 * PropertyChanged, so a bound view sees each change. getReportShowName lists the reports the
 * current account may see, while getReportById and getReportByTypeID each load a single full row.
 * insertUpdateData chooses between INSERT and UPDATE depending on whether reportid is still
 * Guid.Empty.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;

namespace medicine.DataContext
{
    public class tb_report : INotifyPropertyChanged
    {
        private Guid _reportid;
        private DateTime _reportdate;
        private string _reportname;
        private byte[] _reportvalue;
        private int _reporttype;
        private int _reportuser;
        private Guid _report_masterid;
        private bool _reportenable;
        private int _reportprintsize;
        private string _reportsql;
        private int _reportrowname;
        private int _reportrowformat;
        private int _reportrowdata;
        private Guid[] _reportuseruse;
        private string _reportfilename;
        private IEnumerable<tb_reportdetal> _reportdetals;

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// Assigns and notifies unconditionally, so setting a property to the value it already
        /// holds still raises PropertyChanged. CallerMemberName supplies the property name.
        /// </summary>
        private void SetProperty<T>(ref T field, T value, [CallerMemberName] string name = null)
        {
            field = value;
            OnPropertyChanged(name);
        }

        public Guid reportid { get => _reportid; set => SetProperty(ref _reportid, value); }
        public DateTime reportdate { get => _reportdate; set => SetProperty(ref _reportdate, value); }
        public string reportname { get => _reportname; set => SetProperty(ref _reportname, value); }
        public byte[] reportvalue { get => _reportvalue; set => SetProperty(ref _reportvalue, value); }
        public int reporttype { get => _reporttype; set => SetProperty(ref _reporttype, value); }
        public int reportuser { get => _reportuser; set => SetProperty(ref _reportuser, value); }
        public Guid report_masterid { get => _report_masterid; set => SetProperty(ref _report_masterid, value); }
        public bool reportenable { get => _reportenable; set => SetProperty(ref _reportenable, value); }
        public int reportprintsize { get => _reportprintsize; set => SetProperty(ref _reportprintsize, value); }
        public string reportsql { get => _reportsql; set => SetProperty(ref _reportsql, value); }
        public int reportrowname { get => _reportrowname; set => SetProperty(ref _reportrowname, value); }
        public int reportrowformat { get => _reportrowformat; set => SetProperty(ref _reportrowformat, value); }
        public int reportrowdata { get => _reportrowdata; set => SetProperty(ref _reportrowdata, value); }
        public Guid[] reportuseruse { get => _reportuseruse; set => SetProperty(ref _reportuseruse, value); }
        public string reportfilename { get => _reportfilename; set => SetProperty(ref _reportfilename, value); }
        /// <summary>
        /// No statement in this class writes this property, so insertUpdateData does not save the
        /// detail rows.
        /// </summary>
        public IEnumerable<tb_reportdetal> reportdetals { get => _reportdetals; set => SetProperty(ref _reportdetals, value); }

        /// <summary>
        /// Selects only reportid and reportname, with the highest reportid first, so the other
        /// properties keep their defaults. A normal user sees reports that are enabled, whose
        /// reporttype is not 2, and whose reportuseruse is either null or contains userid.
        /// </summary>
        public static IEnumerable<tb_report> getReportShowName(Guid userid)
        {
            var sql = "SELECT reportid, reportname " +
                " FROM tb_report" +
                $" WHERE reportenable AND reporttype != 2 and (reportuseruse is null or @userid = any(reportuseruse)) ORDER BY reportid DESC ;"; 
            // When the logged-in account equals the configured super-admin UUID, the whole filter
            // is dropped. Disabled reports, type 2 reports and reports restricted to other users
            // then all appear. The userid parameter is still passed, but that query does not use
            // it.
            if (Resources.Account.accountid == Resources.Config.getConfigUUID(Resources.ConfigItem.SupperAdminAccount))
            {
                sql = "SELECT reportid, reportname " +
                " FROM tb_report ORDER BY reportid DESC;";
            }    
            if (dcCore.query(sql, out IEnumerable<tb_report> rs, new
            {
                userid
            }))
            {
                return rs;
            }
            // A false result from dcCore.query yields null rather than an empty sequence, so
            // callers must check for null.
            return null;
        }

        public static tb_report getReportById(Guid reportid)
        {
            var sql = "SELECT * FROM tb_report WHERE reportid = @reportid;";
            if (dcCore.query(sql, out IEnumerable<tb_report> rs, new { reportid = reportid }))
            {
                // Null comes back both when no row matches and when dcCore.query reports failure.
                if (rs.Any()) return rs.First();
            }
            return null;
        }
        public static tb_report getReportByTypeID(int id)
        {

            // Several rows may share a reporttype, and there is no ORDER BY, so First takes
            // whichever matching row the database returns first.
            var sql = $"SELECT * FROM tb_report WHERE reporttype = {id};";
            if (dcCore.query(sql, out IEnumerable<tb_report> rs, null))
            {
                if (rs.Any()) return rs.First();
            }
            return null;
        }
        public static bool insertUpdateData(tb_report report)

        {
            var sql = "";
            // Guid.Empty marks a report that has never been saved. The INSERT leaves out reportid,
            // reportdate and reportenable, so those columns take whatever the table supplies,
            // while the UPDATE writes them from the object. Dapper binds each @name to the
            // property of the same name on report.
            if (report.reportid == Guid.Empty)
            {
                sql = @"INSERT INTO tb_report(reportname, reportvalue, reporttype, reportuser, report_masterid, reportprintsize, reportsql, reportrowname, reportrowformat, reportrowdata, reportuseruse, reportfilename) " +
                    @" VALUES(@reportname, @reportvalue, @reporttype, @reportuser, @report_masterid, @reportprintsize, @reportsql, @reportrowname, @reportrowformat, @reportrowdata, @reportuseruse, @reportfilename);";
            }
            else
            {
                sql = @"UPDATE tb_report SET reportdate = @reportdate, reportname = @reportname, reportvalue = @reportvalue, reporttype = @reporttype, reportuser = @reportuser, report_masterid = @report_masterid, reportenable = @reportenable, reportprintsize = @reportprintsize, reportsql = @reportsql, reportrowname = @reportrowname, reportrowformat = @reportrowformat, reportrowdata = @reportrowdata, reportuseruse = @reportuseruse, reportfilename = @reportfilename WHERE reportid = @reportid";
            }
            // The result is whatever dcCore.Execute reports. After an insert, the new reportid is
            // not read back into report.
            return dcCore.Execute(sql, report);
        }
    }
}
