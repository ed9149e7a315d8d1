/*
 * Represents one bill line as a bindable object and loads or updates bill lines in PostgreSQL
 * through Dapper queries. Every property setter stores its value and raises PropertyChanged, so
 * views bound to a line refresh when it changes. A return quantity is entered as text in
 * billdetalreturnitemquantitystring, checked against itemremainingquantity, copied into
 * billdetalreturnitemquantity and then reported through the _execute callback. The static methods
 * build SQL strings, some varying with Account.applicationType, and return mapped lines, or null
 * when dcCore.query reports failure. The debt queries subtract amounts from later lines that point
 * back through billdetal_masterid.
 */
using Dapper;
using medicine.Resources;
using Npgsql;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;

namespace medicine.DataContext
{
    public class tb_billdetal : INotifyPropertyChanged
    {
        private Guid _billdetalid;
        private Guid _billid;
        private int _billdetalordernumber;
        private string _billdetalitemname;
        private string _billdetalitemunit;
        private double _billdetalitemquantity;
        private decimal _billdetalitemprice;
        private decimal _billdetalitemtotalamount;
        private Guid _billdetalstoredetalid;
        private string _billdetalnote;
        private Guid _billdetalitemid;
        private DateTime _billdetaldate;
        private string _billdetalitemcode;
        private decimal _billdetalitempricevat;
        private decimal _billdetalitemtotalamountvat;
        private bool _bd_canpay;
        private decimal _billdetal_paid;
        private Guid _billdetal_masterid;
        private Guid _contractdataid;
        private Guid _tenderid;
        private string _invoice;
        private Guid _billdetal_ownerid;
        private decimal _storedetalitemprice;
        private DateTime _sd_itemexpiry;
        private double _sd_itemremainingquantity;
        private string _sd_itemregistrationnumber;
        private bool _billdetalpayed;
        private bool _ischecked;
        private string _billdetalreturnitemquantitystring;
        private double _billdetalreturnitemquantity;
        private double _itemremainingquantity;
        private decimal _itemsellprice;
        private decimal _conno;
        private decimal _connovat;
        private System.Guid _storedetal_ownerid;
        private System.Guid _warehouseid;
        private string _warehousename;

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills name with the calling property's name, so each setter raises
        /// PropertyChanged for itself without passing a string.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        public Guid billdetalid { get { return _billdetalid; } set { _billdetalid = value; OnPropertyChanged(); } }
        public Guid billid { get { return _billid; } set { _billid = value; OnPropertyChanged(); } }
        public int billdetalordernumber { get { return _billdetalordernumber; } set { _billdetalordernumber = value; OnPropertyChanged(); } }
        public string billdetalitemname { get { return _billdetalitemname; } set { _billdetalitemname = value; OnPropertyChanged(); } }
        public string billdetalitemunit { get { return _billdetalitemunit; } set { _billdetalitemunit = value; OnPropertyChanged(); } }
        public double billdetalitemquantity { get { return _billdetalitemquantity; } set { _billdetalitemquantity = value; OnPropertyChanged(); } }
        public decimal billdetalitemprice { get { return _billdetalitemprice; } set { _billdetalitemprice = value; OnPropertyChanged(); } }
        public decimal billdetalitemtotalamount { get { return _billdetalitemtotalamount; } set { _billdetalitemtotalamount = value; OnPropertyChanged(); } }
        public Guid billdetalstoredetalid { get { return _billdetalstoredetalid; } set { _billdetalstoredetalid = value; OnPropertyChanged(); } }
        public string billdetalnote { get { return _billdetalnote; } set { _billdetalnote = value; OnPropertyChanged(); } }
        public Guid billdetalitemid { get { return _billdetalitemid; } set { _billdetalitemid = value; OnPropertyChanged(); } }
        public DateTime billdetaldate { get { return _billdetaldate; } set { _billdetaldate = value; OnPropertyChanged(); } }
        public string billdetalitemcode { get { return _billdetalitemcode; } set { _billdetalitemcode = value; OnPropertyChanged(); } }
        public decimal billdetalitempricevat { get { return _billdetalitempricevat; } set { _billdetalitempricevat = value; OnPropertyChanged(); } }
        public decimal billdetalitemtotalamountvat { get { return _billdetalitemtotalamountvat; } set { _billdetalitemtotalamountvat = value; OnPropertyChanged(); } }
        public bool bd_canpay { get { return _bd_canpay; } set { _bd_canpay = value; OnPropertyChanged(); } }
        public decimal billdetal_paid { get { return _billdetal_paid; } set { _billdetal_paid = value; OnPropertyChanged(); } }
        public Guid billdetal_masterid { get { return _billdetal_masterid; } set { _billdetal_masterid = value; OnPropertyChanged(); } }
        public Guid contractdataid { get { return _contractdataid; } set { _contractdataid = value; OnPropertyChanged(); } }
        public Guid tenderid { get { return _tenderid; } set { _tenderid = value; OnPropertyChanged(); } }
        public string invoice { get { return _invoice; } set { _invoice = value; OnPropertyChanged(); } }
        public Guid billdetal_ownerid { get { return _billdetal_ownerid; } set { _billdetal_ownerid = value; OnPropertyChanged(); } }
        public decimal storedetalitemprice { get { return _storedetalitemprice; } set { _storedetalitemprice = value; OnPropertyChanged(); } }
        public DateTime sd_itemexpiry { get { return _sd_itemexpiry; } set { _sd_itemexpiry = value; OnPropertyChanged(); } }
        public double sd_itemremainingquantity { get { return _sd_itemremainingquantity; } set { _sd_itemremainingquantity = value; OnPropertyChanged(); } }
        public string sd_itemregistrationnumber { get { return _sd_itemregistrationnumber; } set { _sd_itemregistrationnumber = value; OnPropertyChanged(); } }
        public bool billdetalpayed { get { return _billdetalpayed; } set { _billdetalpayed = value; OnPropertyChanged(); } }
        public bool ischecked { get { return _ischecked; } set { _ischecked = value; OnPropertyChanged(); } }

        /// <summary>
        /// Optional callback run after every assignment to billdetalreturnitemquantity, including
        /// the reset to 0 done by the text setter; when it is null nothing extra happens.
        /// </summary>
        public Action _execute { get; set; }

        /// <summary>
        /// Validates typed return-quantity text. Empty text sets the quantity to 0. Text that
        /// parses and does not exceed itemremainingquantity becomes the quantity. Otherwise the
        /// setter assigns "" to itself, which re-enters, raises PropertyChanged again and sets the
        /// quantity to 0. Example with itemremainingquantity 5: "3" gives 3, while "7" and "abc"
        /// both end as "" and 0. "5" is allowed, since only values greater than the remainder are
        /// rejected.
        /// </summary>
        public string billdetalreturnitemquantitystring { get { return _billdetalreturnitemquantitystring; } set {
                _billdetalreturnitemquantitystring = value; 
                OnPropertyChanged(); 
                if(value == "")
                {
                    billdetalreturnitemquantity = 0;
                }    
                else
                {
                    double soluong;
                    // double.TryParse returns false for null as well as for non-numeric text, so a
                    // null value falls through to the reset branch.
                    if(double.TryParse(value, out soluong))
                    {
                        if(soluong > itemremainingquantity)
                        {
                            billdetalreturnitemquantitystring = "";
                        }    
                        else
                        {
                            billdetalreturnitemquantity = soluong;
                        }    
                    }    
                    else
                    {
                        billdetalreturnitemquantitystring = "";
                    }   
                }    
            } }

        /// <summary>
        /// Raises PropertyChanged before calling _execute, so the callback already sees the new
        /// value.
        /// </summary>
        public double billdetalreturnitemquantity { get { return _billdetalreturnitemquantity; } set { _billdetalreturnitemquantity = value; OnPropertyChanged(); 
                if(_execute != null)
                {
                    _execute();
                }    
            
            } }

        public double itemremainingquantity { get { return _itemremainingquantity; } set { _itemremainingquantity = value; OnPropertyChanged(); } }
        public decimal itemsellprice { get { return _itemsellprice; } set { _itemsellprice = value; OnPropertyChanged(); } }
        public decimal conno { get { return _conno; } set { _conno = value; OnPropertyChanged(); } }
        public decimal connovat { get { return _connovat; } set { _connovat = value; OnPropertyChanged(); } }
        public System.Guid storedetal_ownerid { get { return _storedetal_ownerid; } set { _storedetal_ownerid = value; OnPropertyChanged(); } }
        public System.Guid warehouseid { get { return _warehouseid; } set { _warehouseid = value; OnPropertyChanged(); } }
        public string warehousename { get { return _warehousename; } set { _warehousename = value; OnPropertyChanged(); } }




        /// <summary>
        /// Collapses lines of a bill that share order number, name, unit, price, note, item id and
        /// code into one row with summed quantity and totals. For example, two lines of the same
        /// item with quantities 2 and 3 come back as one line of 5. When applicationType is 1, the
        /// VAT unit price is selected unaggregated, so it must also appear in the GROUP BY, and the
        /// VAT total is summed. Columns that are not selected, such as billdetalid, stay at their
        /// default values on the returned objects.
        /// </summary>
        public static IEnumerable<tb_billdetal> getBilldetalByBillidGroup(Guid billid)
        {
            string sql = @"SELECT billid,billdetalordernumber,billdetalitemname,billdetalitemunit,billdetalitemprice";
            if (Account.applicationType == 1)
                sql += @",billdetalitempricevat, sum(billdetalitemtotalamountvat) billdetalitemtotalamountvat";
            sql += @",billdetalnote,billdetalitemid,billdetalitemcode,sum(billdetalitemquantity) billdetalitemquantity, sum(billdetalitemtotalamount) billdetalitemtotalamount FROM tb_billdetal WHERE billid = @billid GROUP BY(billid,billdetalordernumber,billdetalitemname,billdetalitemunit,billdetalitemprice,billdetalnote,billdetalitemid,billdetalitemcode";
            if (Account.applicationType == 1)
                sql += @", billdetalitempricevat";
            sql += @") ORDER BY billdetalordernumber;";
            if (dcCore.query<tb_billdetal>(sql, out IEnumerable<tb_billdetal> results, new { billid }))
                return results;
            return null;
        }         

        /// <summary>
        /// Returns every column of the bill's lines in order-number order, or null if dcCore.query
        /// reports failure.
        /// </summary>
        public static IEnumerable<tb_billdetal> getBilldetalByBillid(Guid billid)
        {
            string sql = @"SELECT * FROM tb_billdetal WHERE billid = @billid ORDER BY billdetalordernumber;";
            if (dcCore.query<tb_billdetal>(sql, out IEnumerable<tb_billdetal> results, new { billid }))
                return results;
            return null;
        } 
        
        public static IEnumerable<tb_billdetal> getBilldetalPay(Guid billid)
        {
            // sl1 holds the bill's lines. sl2 looks at lines on bills of type 4 and 5 whose
            // billdetal_masterid points at one of them, and sums type-4 quantities as sltra and
            // type-5 amounts as tientra. The left join keeps lines with no such rows, and COALESCE
            // turns their nulls into 0. sltra also fills billdetalreturnitemquantity.
            string sql = @"WITH sl1 AS (select * from tb_billdetal where billid = @billid), sl2 AS (select billdetal_masterid billdetalid, sum(case billtypeid when 4 then billdetalitemquantity else 0 end) sltra, sum(case billtypeid when 5 then billdetalitemtotalamount else 0::money end) tientra from tb_bill join tb_billdetal using (billid) where billtypeid in (4,5) and billdetal_masterid in (select billdetalid from sl1) group by billdetal_masterid) select *, sltra billdetalreturnitemquantity";
            // conno is (quantity - sltra) * unit price - tientra, using the VAT unit price when
            // applicationType is 1. Example: quantity 10, sltra 3, price 2 and tientra 4 give 7 *
            // 2 - 4 = 10.
            if(Account.applicationType == 1)
                sql += ", ((billdetalitemquantity -  COALESCE(sltra,0)) * billdetalitempricevat -  COALESCE(tientra,0::money)) conno ";
            else
                sql += ", ((billdetalitemquantity -  COALESCE(sltra,0)) * billdetalitemprice -  COALESCE(tientra,0::money)) conno ";

            sql += " from sl1 left join sl2 using (billdetalid)";
            if (dcCore.query<tb_billdetal>(sql, out IEnumerable<tb_billdetal> results, new { billid }))
                return results;
            return null;
        }
        
        public static IEnumerable<tb_billdetal> getBilldetalPayChietKhauuu(Guid billid)
        {
            // Only applicationType 1 runs this query; any other type gets null without touching
            // the database.
            if (Account.applicationType != 1)
                return null;
            // Same shape as getBilldetalPay, but amounts come from bill type 6 instead of 5, and
            // conno depends on contractdataid. One branch multiplies by billdetalitemprice -
            // billdetalitempricevat, the other by billdetalitemprice. Example: quantity 10, sltra
            // 2, prices 5 and 3, tientra 1 give 8 * 2 - 1 = 15 or 8 * 5 - 1 = 39. A NULL
            // contractdataid makes the comparison NULL, and NULL IS FALSE is false, so such lines
            // take the second branch.
            string sql = @"WITH sl1 AS (select * from tb_billdetal where billid = @billid), sl2 AS (select billdetal_masterid billdetalid, sum(case billtypeid when 4 then billdetalitemquantity else 0 end) sltra, sum(case billtypeid when 6 then billdetalitemtotalamount else 0::money end) tientra from tb_bill join tb_billdetal using (billid) where billtypeid in (4,6) and billdetal_masterid in (select billdetalid from sl1) group by billdetal_masterid) select *, sltra billdetalreturnitemquantity, case when contractdataid = '00000000-0000-0000-0000-000000000000' is false then ((billdetalitemquantity -  COALESCE(sltra,0)) * (billdetalitemprice  - billdetalitempricevat) -  COALESCE(tientra,0::money)) else ((billdetalitemquantity -  COALESCE(sltra,0)) * (billdetalitemprice) -  COALESCE(tientra,0::money)) end conno ";
            
            sql += " from sl1 left join sl2 using (billdetalid)";
            if (dcCore.query<tb_billdetal>(sql, out IEnumerable<tb_billdetal> results, new { billid }))
                return results;
            return null;
        }
        
        public static IEnumerable<tb_billdetal> getBilldetalReturnByBillid(Guid billid)
        {
            // Expands each bill line into the stock rows it came from. sd takes stock rows whose
            // storedetal_ownerid matches a line's billdetalstoredetalid. sdmain keeps type 1 rows,
            // sdtru sums sd_itemquantity of type 2 and 3 rows per storedetal_masterid, and sdxong
            // subtracts that sum from sd_itemremainingquantity. Example: remaining 10 with
            // deductions of 3 and 2 gives 5, which becomes itemremainingquantity and caps
            // billdetalreturnitemquantitystring. A line matching several stock rows yields several
            // results, each carrying that row's storedetalid and sd_itemquantity.
            string sql = "with bdt as (select * from tb_billdetal where billid = @billid), sd as (select * from tb_storedetal where storedetal_ownerid in (select billdetalstoredetalid from bdt)), sdmain as (select * from sd where storedetaltypeid = 1), sdtru as (select storedetal_masterid storedetalid,  sum (sd_itemquantity) soluongtru from sd where storedetaltypeid in (2,3) group by storedetal_masterid), sdxong as (select soluongtru,storedetalid, warehouseid, sd_itemid, sd_itemregistrationnumber, sd_itemexpiry, sd_itemquantity, sd_itemremainingquantity - COALESCE(soluongtru, 0) sd_itemremainingquantity, storedetadate, storedetanote, sd_itemseries, sd_itemsellprice, sd_supplierid, sd_representid, sd_itempricevat, storedetal_masterid, sd_contractdataid, storedetal_ownerid, sd_itemlockquantity, storedetaltypeid from  sdmain left join sdtru using (storedetalid)) select sd_itemremainingquantity as itemremainingquantity,warehouseid,warehousename,warehousecode,billdetalid,billdetalordernumber,billdetalitemname,billdetalitemunit, sd_itemquantity billdetalitemquantity,billdetalitemprice,billdetalitemtotalamount, storedetalid billdetalstoredetalid,billdetalnote,billdetalitemid,billdetalitemcode,billdetalitempricevat,billdetalitemtotalamountvat,contractdataid,tenderid,billdetal_paid,storedetal_ownerid from bdt left join sdxong on billdetalstoredetalid = storedetal_ownerid left join tb_warehouse using (warehouseid) order by storedetalid";
            if (dcCore.query<tb_billdetal>(sql, out IEnumerable<tb_billdetal> results, new { billid }))
                return results;
            return null;
        }

        public static int updateBilldetalInvoice(Guid billid, string invoice)
        {
            string sql = @"UPDATE tb_billdetal set invoice = @invoice where billid = @billid;";
            // Sets the same invoice on every line of the bill and returns the affected-row count
            // that Execute reports, which is 0 when the bill has no lines.
            using (NpgsqlConnection conn = dcCore.Connect())
            {
                return conn.Execute(sql, new { billid, invoice });
            }
        }

        public static IEnumerable<dynamic> DynamicCongNo(DateTime begin,DateTime end)
        {
            // Builds debt data for lines on type 3 bills dated in the half-open range begin <=
            // billdate < end, so passing the next day's midnight as end includes the whole last
            // day. sl2 sums type 4 quantities, type 5 amounts and type 6 amounts separately. conno
            // uses the VAT price and type 5 amounts as in getBilldetalPay; connock uses the
            // contractdataid rule and type 6 amounts as in getBilldetalPayChietKhauuu. Each
            // computed line is joined back to its bill header. Unlike the other queries, this one
            // does not vary with Account.applicationType.
            string sql = @"  WITH sl1 as (select tb_billdetal.* from tb_bill join tb_billdetal using (billid)  where billtypeid = 3  
 and billdate >= @begin and billdate < @end)
, sl2 AS (select billdetal_masterid billdetalid, sum(case billtypeid when 4 then billdetalitemquantity else 0 end) sltra, 
sum(case billtypeid when 5 then billdetalitemtotalamount else 0::money end) tientra ,
sum(case billtypeid when 6 then billdetalitemtotalamount else 0::money end) tientrack 
from tb_bill join tb_billdetal using (billid) where billtypeid in (4,5,6) and billdetal_masterid in (select billdetalid from sl1) group by billdetal_masterid) 
,ds as (select *, sltra billdetalreturnitemquantity, ((billdetalitemquantity -  COALESCE(sltra,0)) * billdetalitempricevat -  COALESCE(tientra,0::money)) conno,
 case when contractdataid = '00000000-0000-0000-0000-000000000000' is false then ((billdetalitemquantity -  COALESCE(sltra,0)) * (billdetalitemprice  - billdetalitempricevat) -  COALESCE(tientrack,0::money)) else ((billdetalitemquantity -  COALESCE(sltra,0)) * (billdetalitemprice) -  COALESCE(tientrack,0::money)) end connock 
 from sl1 left join sl2 using (billdetalid))

 select * from tb_bill join ds using (billid) ";
            using (NpgsqlConnection conn = dcCore.Connect())
            {
                // Dapper's Query buffers rows by default, so the dynamic rows are read before the
                // using block disposes the connection.
                return conn.Query(sql, new { begin, end });
            }
        }

    }
}
