/*
 * Row model for tender contracts on items, with static data access. getTender picks the contract
 * that covers a given usage date for an item. getAllTender and DynamicTenders list all contracts
 * joined with their item rows, and insertTender adds one. The multi and dynamic paths bypass
 * dcCore and open an unpooled connection built from the Host, Port, Database, UserId and Password
 * entries in Application.Current.Properties, so those entries must be set first.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Dapper;
using Npgsql;

namespace medicine.DataContext
{
    public class tb_tender : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
    
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
        
        private Guid _tenderid;
        public Guid tenderid {get{return _tenderid;} set{ _tenderid = value; OnPropertyChanged("tenderid"); }}
        
        private string _tendercontract;
        public string tendercontract {get{return _tendercontract;} set{ _tendercontract = value; OnPropertyChanged("tendercontract"); }}
        
        private DateTime _tendercontracteffectivedate;
        public DateTime tendercontracteffectivedate {get{return _tendercontracteffectivedate;} set{ _tendercontracteffectivedate = value; OnPropertyChanged("tendercontracteffectivedate"); }}
        
        private DateTime _tendercontractexpirydate;
        public DateTime tendercontractexpirydate {get{return _tendercontractexpirydate;} set{ _tendercontractexpirydate = value; OnPropertyChanged("tendercontractexpirydate"); }}
        
        private string _tendertype;
        public string tendertype {get{return _tendertype;} set{ _tendertype = value; OnPropertyChanged("tendertype"); }}
        
        private string _tendernote;
        public string tendernote {get{return _tendernote;} set{ _tendernote = value; OnPropertyChanged("tendernote"); }}
        
        private Guid _itemid;
        public Guid itemid {get{return _itemid;} set{ _itemid = value; OnPropertyChanged("itemid"); }}
        
        private decimal _tenderprice;
        public decimal tenderprice {get{return _tenderprice;} set{ _tenderprice = value; OnPropertyChanged("tenderprice"); }}
        
        private string _tendercongbo;
        public string tendercongbo {get{return _tendercongbo;} set{ _tendercongbo = value; OnPropertyChanged("tendercongbo"); }}
        
        private string _tendermaib;
        public string tendermaib {get{return _tendermaib;} set{ _tendermaib = value; OnPropertyChanged("tendermaib"); }}
        
        /// <summary>
        /// With multi set, the insert runs on its own unpooled connection and any database error
        /// propagates to the caller. Otherwise dcCore.Execute retries and swallows errors, and its
        /// bool result is not passed on from here.
        /// </summary>
        public static void insertTender(tb_tender tender, bool multi = false){
            string sql = "INSERT INTO tb_tender(tendercontract, tendercontracteffectivedate, tendercontractexpirydate, tendertype, tendernote, itemid, tenderprice, tendercongbo, tendermaib)"+
            " VALUES(@tendercontract, @tendercontracteffectivedate, @tendercontractexpirydate, @tendertype, @tendernote, @itemid, @tenderprice, @tendercongbo, @tendermaib);";
            if(multi){
                using (var Connect = new NpgsqlConnection($"Host={Application.Current.Properties["Host"]};Port={Application.Current.Properties["Port"]};Database={Application.Current.Properties["Database"]};User Id={Application.Current.Properties["UserId"]};Password={Application.Current.Properties["Password"]};Pooling=false"))
                {
                    Connect.Execute(sql, tender);
                }
            }
            else dcCore.Execute(sql, tender);
        }
        /// <summary>
        /// A contract covers the date when its effective date is at or before billusedate and its
        /// expiry date is after it, so on the expiry date itself the contract no longer applies.
        /// When several contracts cover the date, the highest tenderid wins. With no match, the
        /// method returns a placeholder whose tenderid is Guid.Empty and whose price is 0.
        /// </summary>
        public static tb_tender getTender(DateTime billusedate , Guid itemid){
            string sql = "SELECT * FROM tb_tender "+
                         "where tendercontracteffectivedate <= @billusedate and "+
                                " tendercontractexpirydate > @billusedate "+
                                " and itemid = @itemid ORDER BY tenderid DESC LIMIT 1;";
            IEnumerable<tb_tender> taptin;
            dcCore.query<tb_tender>(sql,  out taptin, new {itemid = itemid , billusedate = billusedate});
            if(taptin.Any()){
                return taptin.First();
            }
            return new tb_tender(){
                tenderid = new Guid(),
                tenderprice = 0
            };
        }
        
        /// <summary>
        /// Joining tb_item adds item columns, and Dapper ignores any of them that have no matching
        /// property on tb_tender. The result is null if dcCore.query fails.
        /// </summary>
        public static IEnumerable<tb_tender> getAllTender(){
            string sql = "SELECT * FROM tb_tender JOIN tb_item USING(itemid) ORDER BY tenderid DESC;";
            IEnumerable<tb_tender> taptin;
            dcCore.query<tb_tender>(sql,  out taptin);
            return taptin;
        }
        /// <summary>
        /// Returns the same join as getAllTender but as dynamic rows, so the item columns stay
        /// available. Dapper buffers the rows by default, so they remain readable after the using
        /// block disposes the connection.
        /// </summary>
        public static IEnumerable<dynamic> DynamicTenders(){
            //dynamic data
            string sql = "SELECT * FROM tb_tender JOIN tb_item USING(itemid) ORDER BY tenderid DESC;";
            using (var Connect = new NpgsqlConnection($"Host={Application.Current.Properties["Host"]};Port={Application.Current.Properties["Port"]};Database={Application.Current.Properties["Database"]};User Id={Application.Current.Properties["UserId"]};Password={Application.Current.Properties["Password"]};Pooling=false"))
            {
                return Connect.Query(sql);
            }
        }
    }
}
