/*
 * Holds one row of tb_represent as a bindable object that also implements filter, so a list of
 * representatives can be searched by text and picked by code or id. getall loads the whole table.
 * insert and update write a row through dcCore, or, when multitheard is true, through a new
 * unpooled Npgsql connection built from the Host, Port, Database, UserId and Password entries in
 * Application.Current.Properties. ToString returns the name for display.
 */
using Dapper;
using Npgsql;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Runtime.CompilerServices;
using System.Windows;

namespace medicine.DataContext
{
    public class tb_represent : INotifyPropertyChanged, filter
    {
        private Guid _representid;
        private string _representcode;
        private string _representname;
        private int[] _supplier;
        private string _representphonenumber;
        private string _rp_position;
        private string _rp_powerofattorney;

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        private void SetProperty<T>(ref T field, T value, [CallerMemberName] string name = null)
        {
            field = value;
            OnPropertyChanged(name);
        }

        public Guid representid { get => _representid; set => SetProperty(ref _representid, value); }
        public string representcode { get => _representcode; set => SetProperty(ref _representcode, value); }
        public string representname { get => _representname; set => SetProperty(ref _representname, value); }
        public int[] supplier { get => _supplier; set => SetProperty(ref _supplier, value); }
        public string representphonenumber { get => _representphonenumber; set => SetProperty(ref _representphonenumber, value); }
        public string rp_position { get => _rp_position; set => SetProperty(ref _rp_position, value); }
        public string rp_powerofattorney { get => _rp_powerofattorney; set => SetProperty(ref _rp_powerofattorney, value); }

        public static IEnumerable<tb_represent> getall()
        {
            var sql = "SELECT * FROM tb_represent;";
            // The bool result of dcCore.query is ignored, so rs is returned as dcCore left it.
            dcCore.query(sql, out IEnumerable<tb_represent> rs, null);
            return rs;
        }
        public static bool insert(tb_represent rs, bool multitheard = false)
        {
            // representid is not listed, so the database assigns it and any value already on rs is
            // not used.
            var sql = @"INSERT INTO tb_represent(representcode, representname, supplier, representphonenumber, rp_position, rp_powerofattorney) " +
                @" VALUES(@representcode, @representname, @supplier, @representphonenumber, @rp_position, @rp_powerofattorney);";
            if (multitheard == true)
            {
                // The using block disposes the connection once Execute returns. Dapper opens the
                // closed connection for the call itself. Success means at least one row was
                // affected.
                using (IDbConnection cnn = new NpgsqlConnection(String.Format(
                "Host={0};Port={1};Database={2};User Id={3};Password={4};Pooling=false",
                Application.Current.Properties["Host"],
                Application.Current.Properties["Port"],
                Application.Current.Properties["Database"],
                Application.Current.Properties["UserId"],
                Application.Current.Properties["Password"])))
                {
                    return SqlMapper.Execute(cnn, sql, rs) > 0;
                }
            }
            else
                return dcCore.Execute(sql, rs);
        }
        public static bool update(tb_represent rs, bool multitheard = false)
        {
            // Every editable column is overwritten from rs, keyed by representid. If no row has
            // that id, the multitheard path returns false because zero rows were affected.
            var sql = @"UPDATE tb_represent SET representcode = @representcode, representname = @representname, supplier = @supplier, representphonenumber = @representphonenumber, rp_position = @rp_position, rp_powerofattorney = @rp_powerofattorney WHERE representid = @representid;";
            if (multitheard == true)
            {
                using (IDbConnection cnn = new NpgsqlConnection(String.Format(
                "Host={0};Port={1};Database={2};User Id={3};Password={4};Pooling=false",
                Application.Current.Properties["Host"],
                Application.Current.Properties["Port"],
                Application.Current.Properties["Database"],
                Application.Current.Properties["UserId"],
                Application.Current.Properties["Password"])))
                {
                    return SqlMapper.Execute(cnn, sql, rs) > 0;
                }
            }
            else
                return dcCore.Execute(sql, rs);
        }


        /// <summary>
        /// Matches when hotro.contans, called with false as its third argument, accepts input
        /// against the code, the name or the phone number, checked in that order. The position and
        /// power-of-attorney fields are not searched.
        /// </summary>
        public bool filter(string input)
        {
            if (hotro.contans(representcode, input, false)) return true;
            if (hotro.contans(representname, input, false)) return true;
            if (hotro.contans(representphonenumber, input, false)) return true;
            return false;
        }

        public bool enter(string input)
        {
            // Case-insensitive exact match on the code: input "ab12" matches code "AB12". If both
            // the code and input are null, the two null results compare equal and this returns
            // true.
            if (representcode?.ToLower() == input?.ToLower()) return true;
            // Otherwise input is tried as a Guid, so a representative can also be picked by its
            // exact id.
            if (Guid.TryParse(input, out Guid id)) { if (id == representid) return true; }
            return false;
        }

        public override string ToString()
        {
            return representname;
        }
    }
}
