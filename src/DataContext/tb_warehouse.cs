/*
 * Warehouse model with change notification and the filter contract, plus two lookups through
 * dcCore. getwarehouse lists the warehouses the current account may use, and getwarehousebyid
 * loads one warehouse by its id.
 */
using Npgsql;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using medicine.Resources;
using Dapper;

namespace medicine.DataContext
{
    public class tb_warehouse : INotifyPropertyChanged, filter
    {
        public event PropertyChangedEventHandler PropertyChanged;
    
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
        
        private Guid _warehouseid;
		public Guid warehouseid {get{return _warehouseid;}  set{ _warehouseid = value; OnPropertyChanged("warehouseid"); } }
		
        private string _warehousecode;
		public string warehousecode {get{return _warehousecode;}  set{ _warehousecode = value; OnPropertyChanged("warehousecode"); } }
		
        private string _warehousename;
		public string warehousename {get{return _warehousename;}  set{ _warehousename = value; OnPropertyChanged("warehousename"); } }
		
        private Guid _warehousekeeper;
		public Guid warehousekeeper {get{return _warehousekeeper;}  set{ _warehousekeeper = value; OnPropertyChanged("warehousekeeper"); } }
		
        private Guid[] _warehousetypeid;
		public Guid[] warehousetypeid {get{return _warehousetypeid;}  set{ _warehousetypeid = value; OnPropertyChanged("warehousetypeid"); } }
		
        /// <summary>
        /// A warehouse is listed when its userids array is empty or NULL, or when it contains
        /// Account.accountid. NULL = '{}' yields NULL, and IS NOT FALSE turns that into true. The
        /// method returns null if the query fails.
        /// </summary>
        public static IEnumerable<tb_warehouse> getwarehouse(){
            string sql = "SELECT * FROM public.tb_warehouse where " +
                        "(userids = '{}') IS NOT FALSE " +
                        "or @accountid = any(userids) ORDER BY warehouseid ASC;";
            IEnumerable<tb_warehouse> warehouseregulars;
            dcCore.query<tb_warehouse>(sql,  out warehouseregulars, new { accountid = Account.accountid});
            return warehouseregulars;
        }
        /// <summary>
        /// QueryFirst throws when no warehouse has that id, rather than returning null.
        /// </summary>
        public static tb_warehouse getwarehousebyid(Guid whid){
            string sql = "SELECT * FROM public.tb_warehouse where warehouseid = @warehouseid ;";
            using (var connection = dcCore.Connect())
            {
                return connection.QueryFirst<tb_warehouse>(sql, new { warehouseid = whid });
            }
        }
        public override string ToString()
        {
            return warehousename;
        }

        /// <summary>
        /// Passes when hotro.contans matches input against the id text, the code or the name,
        /// checked in that order.
        /// </summary>
        public bool filter(string input)
        {
            if (hotro.contans(warehouseid.ToString(), input)) return true;
            else if (hotro.contans(warehousecode, input)) return true;
            else if (hotro.contans(warehousename, input)) return true;
            else return false;
        }

        /// <summary>
        /// Exact case-insensitive match on the id text or on warehousecode. A null code against a
        /// null input counts as a match.
        /// </summary>
        public bool enter(string input)
        {
            if (warehouseid.ToString().ToLower() == input?.ToLower()) return true;
            else if (warehousecode?.ToLower() == input?.ToLower()) return true;
            else return false;
        }
    }
}
