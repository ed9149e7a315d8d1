/*
 * Row model for item prices, with change notification for bound UI, plus static helpers that read
 * and insert prices through dcCore. getPriceItem returns the current price and getPricesItem the
 * full history, newest first. insertItemPrice adds a row and leaves the date to the table when
 * none is set.
 */
using Npgsql;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace medicine.DataContext
{
    public class tb_itemprice : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        private Guid _itempriceid;
        public Guid itempriceid { get { return _itempriceid; } set { _itempriceid = value; OnPropertyChanged("itempriceid"); } }

        private Guid _itemid;
        public Guid itemid { get { return _itemid; } set { _itemid = value; OnPropertyChanged("itemid"); } }

        private decimal _itemprice;
        public decimal itemprice { get { return _itemprice; } set { _itemprice = value; OnPropertyChanged("itemprice"); } }

        private DateTime _itempricedate;
        public DateTime itempricedate { get { return _itempricedate; } set { _itempricedate = value; OnPropertyChanged("itempricedate"); } }

        /// <summary>
        /// Takes the newest price whose date is not in the future. For example, with a past price
        /// of 10 and a future price of 12 it returns 10. It returns 0 when no row qualifies or the
        /// query fails.
        /// </summary>
        public static decimal getPriceItem(Guid itemid){
            string sql = "SELECT * FROM tb_itemprice WHERE itemid = @itemid and itempricedate <= CURRENT_TIMESTAMP ORDER BY itempricedate DESC;";
            IEnumerable<tb_itemprice> itempricefs;
            if (dcCore.query<tb_itemprice>(sql,  out itempricefs, new { itemid = itemid})){
                if(itempricefs.Any()) return itempricefs.First().itemprice;
            }
            return 0;
        }
        
        /// <summary>
        /// Returns an empty list, not null, when there are no rows or the query fails.
        /// </summary>
        public static List<tb_itemprice> getPricesItem(Guid itemid){
            string sql = "SELECT * FROM tb_itemprice WHERE itemid = @itemid ORDER BY itempricedate DESC;";
            IEnumerable<tb_itemprice> itempricefs;
            if (dcCore.query<tb_itemprice>(sql,  out itempricefs, new { itemid = itemid})){
                if(itempricefs.Any()) return itempricefs.ToList();
            }
            return new List<tb_itemprice>();
        }
        
        public static bool insertItemPrice(tb_itemprice pr){
            string sql = "";
            // DateTime.MinValue is the default of an unset DateTime, so in that case the date
            // column is left out of the insert and the table decides its value.
            if(pr.itempricedate == DateTime.MinValue){
                 sql = "INSERT INTO tb_itemprice(itemid, itemprice)"+
                            " VALUES(@itemid, @itemprice);";
            }
            else{
                 sql = "INSERT INTO tb_itemprice(itemid, itemprice, itempricedate)"+
                            " VALUES(@itemid, @itemprice, @itempricedate);";
            }
            return dcCore.Execute(sql, pr);
        }
        }
}
