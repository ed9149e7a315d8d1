/*
 * Represents a customer row as a bindable object, loads and inserts customers through Dapper over
 * PostgreSQL, and supports lookup by text. filter gives loose matching on name, code or id text,
 * while enter demands an exact, case-insensitive match on code or id.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Npgsql;
using Dapper;

namespace medicine.DataContext
{
    public class tb_customer : INotifyPropertyChanged, filter
    {
        private Guid _customerid;
        private string _customername;
        private string _customeraddress;
        private string _customercode;
        private string _customerage;
        private DateTime _customerdate;
        private string _customerphonenumber;

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        public Guid customerid { get { return _customerid; } set { _customerid = value; OnPropertyChanged(); } }
        public string customername { get { return _customername; } set { _customername = value; OnPropertyChanged(); } }
        public string customeraddress { get { return _customeraddress; } set { _customeraddress = value; OnPropertyChanged(); } }
        public string customercode { get { return _customercode; } set { _customercode = value; OnPropertyChanged(); } }
        public string customerage { get { return _customerage; } set { _customerage = value; OnPropertyChanged(); } }
        public DateTime customerdate { get { return _customerdate; } set { _customerdate = value; OnPropertyChanged(); } }
        public string customerphonenumber { get { return _customerphonenumber; } set { _customerphonenumber = value; OnPropertyChanged(); } }

        /// <summary>
        /// Returns an empty list rather than null when the query fails or finds no rows, so callers
        /// can iterate the result directly.
        /// </summary>
        public static List<tb_customer> getAll()
        {
            string sql = @"SELECT * FROM tb_customer ORDER BY customerid;";
            if (dcCore.query<tb_customer>(sql, out IEnumerable<tb_customer> results, null))
            {
                if (results.Any())
                {
                    return results.ToList();
                }
            }
            return new List<tb_customer>();
        }

        /// <summary>
        /// Tries name, then code, then the id text, and returns true at the first field that
        /// hotro.contans accepts. The false argument is passed unchanged to each call.
        /// </summary>
        public bool filter(string input)
        {
            if (hotro.contans(customername, input, false))
            {
                return true;
            }
            if (hotro.contans(customercode, input, false))
            {
                return true;
            }
            if (hotro.contans(customerid.ToString(), input, false))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Compares lower-cased code and id text for equality. Because of the null-conditional
        /// operators, a null customercode and a null input compare equal and return true. The id
        /// check can never match a null input.
        /// </summary>
        public bool enter(string input)
        {
            if (customercode?.ToLower() == input?.ToLower())
            {
                return true;
            }
            if (customerid.ToString().ToLower() == input?.ToLower())
            {
                return true;
            }
            return false;
        }

        public override string ToString()
        {
            return customername;
        }

        /// <summary>
        /// customerid and customerdate are not inserted, so the table supplies them, and RETURNING
        /// * brings the stored row back with those values. The result is null if the query fails or
        /// returns nothing.
        /// </summary>
        public static tb_customer insertCustomer(tb_customer cus)
        {
            string sql = @"INSERT INTO tb_customer(customername, customeraddress, customercode, customerage, customerphonenumber) " +
                @" VALUES(@customername, @customeraddress, @customercode, @customerage, @customerphonenumber) RETURNING *;";
            if (dcCore.query<tb_customer>(sql, out IEnumerable<tb_customer> results, cus) && results.Any())
            {
                return results.First();
            }
            return null;
        }
    }
}
