/*
 * Holds a supplier record for WPF binding, with setters that raise PropertyChanged, plus static
 * Dapper methods that list, fetch, insert and update tb_supplier rows. getall goes through
 * dcCore.query. getById, insert and update each open their own NpgsqlConnection, built from the
 * Host, Port, Database, UserId and Password application properties with pooling off. filter and
 * enter let a searchable list match a supplier by text or pick it exactly, and ToString gives the
 * name as its text form.
 */
using Dapper;
using Npgsql;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;

namespace medicine.DataContext
{
    public class tb_supplier: INotifyPropertyChanged, filter
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
        private Guid _supplierid;
        public Guid supplierid { get { return _supplierid; } set { _supplierid = value; OnPropertyChanged(); } }
        private string _suppliercode;
        public string suppliercode { get { return _suppliercode; } set { _suppliercode = value; OnPropertyChanged(); } }
        private string _suppliername;
        public string suppliername { get { return _suppliername; } set { _suppliername = value; OnPropertyChanged(); } }
        private string _supplieraddress;
        public string supplieraddress { get { return _supplieraddress; } set { _supplieraddress = value; OnPropertyChanged(); } }
        private string _supplierphonenumber;
        public string supplierphonenumber { get { return _supplierphonenumber; } set { _supplierphonenumber = value; OnPropertyChanged(); } }
        private string _representative;
        public string representative { get { return _representative; } set { _representative = value; OnPropertyChanged(); } }
        private string _resentativeposition;
        public string resentativeposition { get { return _resentativeposition; } set { _resentativeposition = value; OnPropertyChanged(); } }
        private string _supplierbankaccount;
        public string supplierbankaccount { get { return _supplierbankaccount; } set { _supplierbankaccount = value; OnPropertyChanged(); } }
        private string _suppliertaxcode;
        public string suppliertaxcode { get { return _suppliertaxcode; } set { _suppliertaxcode = value; OnPropertyChanged(); } }
        private string _supplierbankname;
        public string supplierbankname { get { return _supplierbankname; } set { _supplierbankname = value; OnPropertyChanged(); } }
        private string _powerofattorney;
        public string powerofattorney { get { return _powerofattorney; } set { _powerofattorney = value; OnPropertyChanged(); } }

        /// <summary>
        /// The success flag from dcCore.query is ignored; whatever it placed in the out value is
        /// returned.
        /// </summary>
        public static IEnumerable<tb_supplier> getall()
        {
            string query = @"SELECT * FROM tb_supplier;";

            dcCore.query(query, out IEnumerable<tb_supplier> re, null);
            return re;
        }

        /// <summary>
        /// Returns the first row with that id, or a new supplier whose supplierid is Guid.Empty,
        /// never null, so callers test the id instead of checking for null.
        /// </summary>
        public static tb_supplier getById(Guid supid)
        {
            // Pooling=false means every call opens and closes its own physical connection.
            using (var _cnn = new NpgsqlConnection(string.Format("Host={0};Port={1};Database={2};User Id={3};Password={4};Pooling=false", Application.Current.Properties["Host"], Application.Current.Properties["Port"], Application.Current.Properties["Database"], Application.Current.Properties["UserId"], Application.Current.Properties["Password"])))
            {
                string query = @"SELECT * FROM tb_supplier WHERE supplierid = @supid;";

                var re = _cnn.Query<tb_supplier>(query, new { supid });
                if (re.Any())
                {
                    return re.First();
                }
                return new tb_supplier() { supplierid = Guid.Empty };
            }
        }

        /// <summary>
        /// supplierid is not inserted. Returns true when Execute reports at least one row written.
        /// </summary>
        public static bool insert(tb_supplier sl)
        {
            using (var _cnn = new NpgsqlConnection(string.Format("Host={0};Port={1};Database={2};User Id={3};Password={4};Pooling=false", Application.Current.Properties["Host"], Application.Current.Properties["Port"], Application.Current.Properties["Database"], Application.Current.Properties["UserId"], Application.Current.Properties["Password"])))
            {
                string query = @"INSERT INTO tb_supplier(suppliercode, suppliername, supplieraddress, supplierphonenumber, representative, resentativeposition, supplierbankaccount, suppliertaxcode, supplierbankname, powerofattorney)  VALUES(@suppliercode, @suppliername, @supplieraddress, @supplierphonenumber, @representative, @resentativeposition, @supplierbankaccount, @suppliertaxcode, @supplierbankname, @powerofattorney);";

                return _cnn.Execute(query, sl) > 0;
            }
        }

        /// <summary>
        /// Overwrites every listed column of the row matching sl.supplierid; returns false when no
        /// row has that id.
        /// </summary>
        public static bool update(tb_supplier sl)
        {
            using (var _cnn = new NpgsqlConnection(string.Format("Host={0};Port={1};Database={2};User Id={3};Password={4};Pooling=false", Application.Current.Properties["Host"], Application.Current.Properties["Port"], Application.Current.Properties["Database"], Application.Current.Properties["UserId"], Application.Current.Properties["Password"])))
            {
                string query = @"UPDATE tb_supplier SET suppliercode = @suppliercode, suppliername = @suppliername, supplieraddress = @supplieraddress, supplierphonenumber = @supplierphonenumber, representative = @representative, resentativeposition = @resentativeposition, supplierbankaccount = @supplierbankaccount, suppliertaxcode = @suppliertaxcode, supplierbankname = @supplierbankname, powerofattorney = @powerofattorney WHERE supplierid = @supplierid;";

                return _cnn.Execute(query, sl) > 0;
            }
        }

        /// <summary>
        /// Tries code, then name, then phone number through hotro.contans and returns on the first
        /// match; address, tax code and other fields are never searched.
        /// </summary>
        public bool filter(string input)
        {
            if (hotro.contans(suppliercode, input)) return true;
            if (hotro.contans(suppliername, input)) return true;
            if (hotro.contans(supplierphonenumber, input)) return true;
            return false;
        }
        /// <summary>
        /// Matches suppliercode case-insensitively through ToLower, so "ab1" picks "AB1", and two
        /// nulls also count as equal. Failing that, input that parses as a GUID equal to supplierid
        /// is accepted.
        /// </summary>
        public bool enter(string input)
        {
            if (suppliercode?.ToLower() == input?.ToLower())
            {
                return true;
            }
            if (Guid.TryParse(input,out Guid re))
            {
                if (re == supplierid) return true;
            }

            return false;
        }

        /// <summary>
        /// Wherever the object is turned into text, the supplier name is shown; a null name gives
        /// null.
        /// </summary>
        public override string ToString()
        {
            return suppliername;
        }
    }
}
