/*
 * Holds one row of tb_reportdetal as a bindable object; each row is tied to a report through
 * reportid. Every setter raises PropertyChanged. The static select method loads all detail rows
 * for one report through dcCore, and callers can then attach them to tb_report.reportdetals.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace medicine.DataContext
{
    public class tb_reportdetal : INotifyPropertyChanged
    {
        private Guid _reportdetalid;
        private Guid _reportid;
        private int _reportdetaltype;
        private string _textfind;
        private int _textreplacetype;
        private string _reportdetasql;
        private string _textreplace;

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// Setting a property to its current value still raises PropertyChanged, because no
        /// equality check is made before notifying.
        /// </summary>
        private void SetProperty<T>(ref T field, T value, [CallerMemberName] string name = null)
        {
            field = value;
            OnPropertyChanged(name);
        }

        public Guid reportdetalid { get => _reportdetalid; set => SetProperty(ref _reportdetalid, value); }
        public Guid reportid { get => _reportid; set => SetProperty(ref _reportid, value); }
        public int reportdetaltype { get => _reportdetaltype; set => SetProperty(ref _reportdetaltype, value); }
        public string textfind { get => _textfind; set => SetProperty(ref _textfind, value); }
        public int textreplacetype { get => _textreplacetype; set => SetProperty(ref _textreplacetype, value); }
        public string reportdetasql { get => _reportdetasql; set => SetProperty(ref _reportdetasql, value); }
        public string textreplace { get => _textreplace; set => SetProperty(ref _textreplace, value); }

        public static IEnumerable<tb_reportdetal> select(Guid reportid)
        {
            var sql = "SELECT * FROM tb_reportdetal WHERE reportid = @reportid;";
            // The anonymous object supplies @reportid by its member name. There is no ORDER BY, so
            // rows come back in no set order.
            if (dcCore.query(sql, out IEnumerable<tb_reportdetal> rs, new { reportid }))
            {
                return rs;
            }
            // A failed query gives null instead of an empty sequence, so callers should check for
            // null before enumerating.
            return null;
        }
    }
}
