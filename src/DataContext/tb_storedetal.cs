/*
 * Represents one stock lot row of tb_storedetal for WPF binding, and holds static Dapper methods
 * that read, check, lock and insert these rows in PostgreSQL. Setters raise PropertyChanged so
 * bound views refresh. stringSLChuyen checks typed text against sd_itemremainingquantity before
 * copying it into slChuyen. The read methods build SQL text, adding columns or filters from
 * Account.applicationType and the GetContractOnly config, and pass it to dcCore.query, whose
 * success flag decides between the rows and a fallback. lockItemQuantity checks quantities through
 * checkstoredetalquantity before moving remaining stock into the lock, and unlockItemQuantity
 * moves it back.
 */
using Dapper;
using medicine.Resources;
using Npgsql;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace medicine.DataContext
{
    /// <summary>
    /// Implements filter so a searchable list can match a lot by code, name or registration number,
    /// while enter never accepts a lot.
    /// </summary>
    public class tb_storedetal: INotifyPropertyChanged, filter
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills name with the calling property's name, so each setter calls this
        /// with no argument.
        /// </summary>
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
        public bool filter(string input)
        {
            // The first match returns true. itemcode and itemname hold text only when a query
            // returns those columns, such as the tb_item join in getStores; otherwise only the
            // registration number can match.
            if (hotro.contans(itemcode, input)) return true;
            if (hotro.contans(itemname, input)) return true;
            if (hotro.contans(sd_itemregistrationnumber, input)) return true;
            return false;
        }

        public bool enter(string input)
        {
            // Always false, so exact-match entry never selects a lot.
            return false;
        }

        private Guid _storedetalid;
        public Guid storedetalid { get { return _storedetalid; } set { _storedetalid = value; OnPropertyChanged(); } }

        private int _storedetaltypeid;
        public int storedetaltypeid { get { return _storedetaltypeid; } set { _storedetaltypeid = value; OnPropertyChanged(); } }
        
        private Guid _warehouseid;
        public Guid warehouseid { get { return _warehouseid; } set { _warehouseid = value;  OnPropertyChanged();} }
        
        private Guid _sd_itemid;
        public Guid sd_itemid { get { return _sd_itemid; } set { _sd_itemid = value; OnPropertyChanged(); } }
        
        private string _sd_itemregistrationnumber;
        public string sd_itemregistrationnumber { get { return _sd_itemregistrationnumber; } set { _sd_itemregistrationnumber = value; OnPropertyChanged(); } }
        
        private DateTime _sd_itemexpiry;
        public DateTime sd_itemexpiry { get { return _sd_itemexpiry; } set { _sd_itemexpiry = value; OnPropertyChanged(); } }
        
        private double _sd_itemquantity;
        public double sd_itemquantity { get { return _sd_itemquantity; } set { _sd_itemquantity = value; OnPropertyChanged(); } }
        
        private double _sd_itemremainingquantity;
        public double sd_itemremainingquantity { get { return _sd_itemremainingquantity; } set { _sd_itemremainingquantity = value; OnPropertyChanged(); } }
        
        private decimal _sd_itemseries;
        public decimal sd_itemseries { get { return _sd_itemseries; } set { _sd_itemseries = value; OnPropertyChanged(); } }
        
        private decimal _sd_itempricevat;
        public decimal sd_itempricevat { get { return _sd_itempricevat; } set { _sd_itempricevat = value; OnPropertyChanged(); } }
        
        private decimal _sd_itemsellprice;
        public decimal sd_itemsellprice { get { return _sd_itemsellprice; } set { _sd_itemsellprice = value; OnPropertyChanged(); } }
        
        private Guid _sd_supplierid;
        public Guid sd_supplierid { get { return _sd_supplierid; } set { _sd_supplierid = value; OnPropertyChanged(); } }
        
        private Guid _sd_representid;
        public Guid sd_representid { get { return _sd_representid; } set { _sd_representid = value;  OnPropertyChanged();} }
        
        private DateTime _storedetadate;
        public DateTime storedetadate { get { return _storedetadate; } set { _storedetadate = value; OnPropertyChanged(); } }
        
        private string _storedetanote;
        public string storedetanote { get { return _storedetanote; } set { _storedetanote = value; OnPropertyChanged(); } }

        /// <summary>
        /// This setter and the next two raise no PropertyChanged, so bound views are not told when
        /// storedetal_masterid, sd_contractdataid or storedetal_ownerid change.
        /// </summary>
        private Guid _storedetal_masterid;
        public Guid storedetal_masterid { get { return _storedetal_masterid; } set { _storedetal_masterid = value; } }

        private Guid _sd_contractdataid;
        public Guid sd_contractdataid { get { return _sd_contractdataid; } set { _sd_contractdataid = value; } }

        private Guid _storedetal_ownerid;
        public Guid storedetal_ownerid { get { return _storedetal_ownerid; } set { _storedetal_ownerid = value; } }

        private double _sd_itemlockquantity;
        public double sd_itemlockquantity { get { return _sd_itemlockquantity; } set { _sd_itemlockquantity = value; OnPropertyChanged(); } }
        private string _itemcode;
        public string itemcode { get { return _itemcode; } set { _itemcode = value; OnPropertyChanged(); } }
        private string _itemname;
        public string itemname { get { return _itemname; } set { _itemname = value; OnPropertyChanged(); } }
        private string _itemunit;
        public string itemunit { get { return _itemunit; } set { _itemunit = value; OnPropertyChanged(); } }
        /// <summary>
        /// Filled by the read queries from expiry: 2 when expiry is null, already past or under 31
        /// days away, 1 when under 91 days, otherwise 0; for example, 45 days gives 1.
        /// </summary>
        private int _sd_itemexpirytype;
        public int sd_itemexpirytype { get { return _sd_itemexpirytype; } set { _sd_itemexpirytype = value; OnPropertyChanged(); } }

        private string _stringSLChuyen;
        /// <summary>
        /// Text front for slChuyen, parsed with double.TryParse in the current culture and accepted
        /// only when greater than 0 and at most sd_itemremainingquantity. Rejected text sets this
        /// property to "", which re-enters the setter, takes the blank branch and sets slChuyen to
        /// 0. With 10 remaining, "4" gives slChuyen 4, while "12" or "abc" clears the text and
        /// gives 0.
        /// </summary>
        public string stringSLChuyen
        {
            get { return _stringSLChuyen; }
            set
            {
                _stringSLChuyen = value;
                OnPropertyChanged();
                if (!string.IsNullOrWhiteSpace(value))
                {
                    double dvalue;
                    if (double.TryParse(value,out dvalue))
                    {
                        // The bound is read when the text is set, so sd_itemremainingquantity must
                        // be loaded before text is entered.
                        if (dvalue > 0 && dvalue <= sd_itemremainingquantity)
                        {
                            slChuyen = dvalue;
                        }
                        else stringSLChuyen = "";
                    }
                    else stringSLChuyen = "";
                }
                else
                {
                    slChuyen = 0;
                }
            }
        }

        private double _slChuyen;
        /// <summary>
        /// Setting this directly skips the range check done by stringSLChuyen.
        /// </summary>
        public double slChuyen
        {
            get { return _slChuyen; }
            set
            {
                _slChuyen = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Returns the ids of lots whose database remaining quantity is below the total asked for
        /// by billdetals. Both arrays come from the same list in the same order, so UNNEST pairs
        /// ids and quantities by position, and grktr adds up repeated ids. Two lines of 3 and 4
        /// against a lot with 6 remaining sum to 7 and flag it. Ids missing from tb_storedetal drop
        /// out of the join and are never reported.
        /// </summary>
        public static Guid[] checkstoredetalquantity(List<tb_billdetal> billdetals)
        {
            DynamicParameters dynamicParameters = new DynamicParameters();
            dynamicParameters.Add("billdetalstoredetalids", billdetals.Select(x => x.billdetalstoredetalid).ToArray());
            dynamicParameters.Add("billdetalitemquantitys", billdetals.Select(x => x.billdetalitemquantity).ToArray());
            string _query = @"with ktr as (select UNNEST(ARRAY[@billdetalstoredetalids]) storedetalid,UNNEST(ARRAY[@billdetalitemquantitys]) soluong) , grktr as (select storedetalid, sum(soluong) soluong from ktr group by (storedetalid)) select storedetalid from tb_storedetal join grktr using (storedetalid) where sd_itemremainingquantity < soluong;";

            using (var _cnn = dcCore.Connect())
            {
                // Rows map onto tb_storedetal only to read storedetalid.
                var res = _cnn.Query<tb_storedetal>(_query, dynamicParameters);

                return res.Select(x => x.storedetalid).ToArray();
            }
        }

        /// <summary>
        /// Locks a lot's remaining quantity. The check sends the caller's sd_itemremainingquantity
        /// as the demand, so it fails when the database now holds less; then a warning box appears
        /// and -1 is returned with nothing changed. Otherwise the result is Execute's row count,
        /// which is 0 when no row has that id.
        /// </summary>
        public static int lockItemQuantity(tb_storedetal sd)
        {
            var err = checkstoredetalquantity(new List<tb_billdetal>() { new tb_billdetal() { billdetalstoredetalid = sd.storedetalid, billdetalitemquantity = sd.sd_itemremainingquantity } });

            if (err.Length > 0)
            {
                System.Windows.MessageBox.Show("Không còn đủ số lượng\r\nMời nhập lại", "Cảnh báo", System.Windows.MessageBoxButton.OK);
                return -1;
            }

            // Both assignments read pre-update values, so remaining 5 with lock 2 becomes lock 7
            // and remaining 0; the lock adds to any earlier lock.
            string query = "update tb_storedetal set sd_itemlockquantity = sd_itemlockquantity + sd_itemremainingquantity, sd_itemremainingquantity = 0 where storedetalid = @storedetalid ;";
            using (var _cnn = dcCore.Connect())
            {
                return _cnn.Execute(query, sd);
            }
        }

        /// <summary>
        /// Reverses the lock with no quantity check: lock 7 and remaining 0 become remaining 7 and
        /// lock 0. Returns the affected row count.
        /// </summary>
        public static int unlockItemQuantity(tb_storedetal sd)
        {
            string query = "update tb_storedetal set sd_itemremainingquantity = sd_itemlockquantity + sd_itemremainingquantity, sd_itemlockquantity = 0 where storedetalid = @storedetalid ;";
            using (var _cnn = dcCore.Connect())
            {
                return _cnn.Execute(query, sd);
            }
        }
        /// <summary>
        /// Lists type 1 lots of one item in one warehouse. master sums sd_itemquantity of type 2
        /// and 3 rows pointing back through storedetal_masterid, and that sum is subtracted from
        /// the lot's sd_itemquantity, so 100 with such rows of 30 and 20 reports 50. Only lots with
        /// remaining quantity above 0 are kept, ordered by earliest expiry, then by id.
        /// </summary>
        public static IEnumerable<tb_storedetal> getStore(Guid itemid, Guid _Warehouseid)
        {
            string query = @"with sd as (select * from tb_storedetal where storedetaltypeid = 1 AND sd_itemid = @itemid AND warehouseid = @warehouseid)
,master as (select storedetal_masterid storedetalid,  sum (sd_itemquantity) soluongtru from tb_storedetal where storedetaltypeid in (2,3) and storedetal_masterid in (select storedetalid from sd)  group by storedetal_masterid)
select storedetalid, warehouseid, sd_itemid, sd_itemregistrationnumber, sd_itemexpiry, sd_itemquantity - COALESCE(soluongtru, 0) sd_itemquantity, sd_itemremainingquantity, storedetadate, storedetanote, ";
            // The trailing comma lets the next fragment continue the column list. When
            // applicationType is not 1, sd_itemseries and sd_representid keep their defaults.
            if(medicine.Resources.Account.applicationType == 1) query += "sd_itemseries, sd_representid, ";
            query += @"sd_itemsellprice, sd_supplierid, sd_itempricevat,
storedetal_masterid, sd_contractdataid, storedetal_ownerid, sd_itemlockquantity, storedetaltypeid, case when sd_itemexpiry is null then 2 when  EXTRACT(epoch FROM (sd_itemexpiry - CURRENT_TIMESTAMP))/86400 < 31 then 2 WHEN  EXTRACT(epoch FROM (sd_itemexpiry - CURRENT_TIMESTAMP))/86400 < 91 then 1 else 0 end as sd_itemexpirytype from sd left join master
using (storedetalid) where sd_itemremainingquantity  > 0 ";
            // Lands inside the WHERE and before ORDER BY, so the order of the appends matters.
            if (Config.getconfignumber(ConfigItem.GetContractOnly) == 1) query += @" AND sd_contractdataid <> '00000000-0000-0000-0000-000000000000' ";
            query += " ORDER BY sd_itemexpiry, storedetalid;";
            IEnumerable<tb_storedetal> res;
            // Both a failed query and an empty result give null.
            if (dcCore.query(query, out res, new { itemid, warehouseid = _Warehouseid }))
            {
                if (res.Any())
                {
                    return res;
                }
            }
            return null;
        }

        /// <summary>
        /// Nets bill quantities per lot, price, item and contract: type 1 lines add and type 2
        /// lines subtract, so 10 and 4 give 6. Only bills from the last five days whose invoice is
        /// empty or null count, because (invoice = '') IS NOT false is true for both. Groups
        /// netting to 0 or less are dropped.
        /// </summary>
        public static IEnumerable<tb_storedetal> getStoreReturn(Guid itemid, Guid _Warehouseid)
        {
            string query = @"select * from ( select contractdataid sd_contractdataid, billdetalitemid sd_itemid, billdetalstoredetalid storedetalid, sum(case billtypeid when 1 then billdetalitemquantity else 0 - billdetalitemquantity end) sd_itemremainingquantity, billdetalitemprice sd_itemsellprice from tb_bill join tb_billdetal using(billid) where billtypeid in (1,2) and  (invoice = '') IS NOT false and billdate > CURRENT_TIMESTAMP - INTERVAL '5 days' ";
            if (Config.getconfignumber(ConfigItem.GetContractOnly) == 1) query += @" AND contractdataid <> '00000000-0000-0000-0000-000000000000' ";
            query += @" and billdetalitemid = @itemid AND warehouseid = @warehouseid group by billdetalstoredetalid, billdetalitemprice, billdetalitemid, contractdataid) t  where sd_itemremainingquantity > 0;";

            IEnumerable<tb_storedetal> res;
            if (dcCore.query(query, out res, new { itemid, warehouseid = _Warehouseid }))
            {
                if (res.Any())
                {
                    return res;
                }
            }
            // Unlike getStore, failure or no rows gives an empty sequence, not null.
            return Enumerable.Empty<tb_storedetal>();
        }

        /// <summary>
        /// Sums type 1 bill quantities for the item since the later of seven days ago and the
        /// bill_kiemkedate of the lowest-id tb_bill_kiemke row with status 5. GREATEST skips a
        /// null, so without such a row the window is seven days. Per-lot totals are split by the
        /// lot's sd_contractdataid into hd (set) and ko (all-zero), with ton as their sum. The
        /// outer aggregate has no GROUP BY, so one row returns, and COALESCE turns no sales into
        /// zeros.
        /// </summary>
        public static HDKO getSLDaBan(Guid itemid)
        {
		    string query = @"select COALESCE(ton,0) ton, COALESCE(hd,0) hd, COALESCE(ko,0) ko from (
select sum(case when sd_contractdataid != '00000000-0000-0000-0000-000000000000' then billdetalitemquantity else 0 end) hd,
sum(case when sd_contractdataid = '00000000-0000-0000-0000-000000000000' then billdetalitemquantity else 0 end) ko, 
sum(billdetalitemquantity) ton 
from (
select billdetalitemid,sum(billdetalitemquantity) billdetalitemquantity,billdetalstoredetalid storedetalid from tb_bill join tb_billdetal using (billid) 
where billtypeid = 1 and billdate >= GREATEST( CURRENT_DATE - 7, (select bill_kiemkedate from tb_bill_kiemke where dm_billstatusid = 5 order by bill_kiemkeid limit 1)) and billdetalitemid = @itemid 
group by billdetalitemid,billdetalstoredetalid) as df join tb_storedetal using (storedetalid)) dff;";

            using (var _cnn = dcCore.Connect())
            {
                var res = _cnn.Query<HDKO>(query, new { itemid });
                if (res.Any())
                {
                    return res.First();
                }
            }
            return null;

        }

        /// <summary>
        /// Loads every type 1 lot of a warehouse, including ones with nothing remaining, with the
        /// same reduced quantity and expiry flag as getStore. tb_item columns map by name onto
        /// matching properties, and rows are ordered by itemname. Null means the query failed.
        /// </summary>
        public static IEnumerable<tb_storedetal> getStores(Guid warehouseid)
        {
            string query = @"with sd as (select * from tb_storedetal where storedetaltypeid = 1 AND warehouseid = @warehouseid), master as (select storedetal_masterid storedetalid,  sum (sd_itemquantity) soluongtru from tb_storedetal where storedetaltypeid in (2,3) and storedetal_masterid in (select storedetalid from sd)  group by storedetal_masterid) select storedetalid, warehouseid, sd_itemid, sd_itemregistrationnumber, sd_itemexpiry, sd_itemquantity - COALESCE(soluongtru, 0) sd_itemquantity, sd_itemremainingquantity, storedetadate, storedetanote, ";
            if (Account.applicationType == 1) query += "sd_itemseries, sd_representid, ";
            query += @"sd_itemsellprice, sd_supplierid, sd_itempricevat, storedetal_masterid, sd_contractdataid, storedetal_ownerid, sd_itemlockquantity, storedetaltypeid, case when sd_itemexpiry is null then 2 when  EXTRACT(epoch FROM (sd_itemexpiry - CURRENT_TIMESTAMP))/86400 < 31 then 2 WHEN  EXTRACT(epoch FROM (sd_itemexpiry - CURRENT_TIMESTAMP))/86400 < 91 then 1 else 0 end as sd_itemexpirytype, tb_item.* from sd left join master using (storedetalid) left JOIN tb_item ON itemid = sd_itemid ORDER BY itemname;";
            IEnumerable<tb_storedetal> res;
            if (dcCore.query(query, out res, new { warehouseid }))
            {
                return res;
            }
            return null;
        }

        public static IEnumerable<tb_storedetal> getStoresWithExpiry(Guid whid)
        {
            string query = @"with sd as (select * from tb_storedetal where storedetaltypeid = 1 AND warehouseid = @warehouseid), master as (select storedetal_masterid storedetalid,  sum (sd_itemquantity) soluongtru from tb_storedetal where storedetaltypeid in (2,3) and storedetal_masterid in (select storedetalid from sd)  group by storedetal_masterid) select storedetalid, warehouseid, sd_itemid, sd_itemregistrationnumber, sd_itemexpiry, sd_itemquantity - COALESCE(soluongtru, 0) sd_itemquantity, sd_itemremainingquantity, storedetadate, storedetanote, ";
            if (Account.applicationType == 1) query += "sd_itemseries, sd_representid, ";
            query += @"sd_itemsellprice, sd_supplierid, sd_itempricevat, storedetal_masterid, sd_contractdataid, storedetal_ownerid, sd_itemlockquantity, storedetaltypeid, case when sd_itemexpiry is null then 2 when  EXTRACT(epoch FROM (sd_itemexpiry - CURRENT_TIMESTAMP))/86400 < 31 then 2 WHEN  EXTRACT(epoch FROM (sd_itemexpiry - CURRENT_TIMESTAMP))/86400 < 91 then 1 else 0 end as sd_itemexpirytype, tb_item.* from sd left join master using (storedetalid) left JOIN tb_item ON itemid = sd_itemid ORDER BY storedetalid;";
            IEnumerable<tb_storedetal> res;
            if (dcCore.query(query, out res, new { warehouseid = whid }))
            {
                return res;
            }
            return null;
        }

        /// <summary>
        /// Returns contract-linked lots with stock left for the donEHCs items, ordered by item and
        /// then expiry, only when every line passes both checks; otherwise no rows. servicecode and
        /// thuoc_soluong come from one list in one order, so UNNEST pairs them by position. A code
        /// with no tb_item row leaves its checks false and fails the whole request. An empty list
        /// makes BOOL_AND run over no rows and yield null, which also returns nothing.
        /// </summary>
        public static IEnumerable<tb_storedetal> getStoresWithFullCT(List<donEHC> donEHCs, Guid warehouseid)
        {
            // tllon is computed from itemtl, for example 1050 gives 50, then 38, then 988, then
            // 79. tlban is the percentage of the item's type 1 quantity since the later of two
            // days ago and the status 5 kiemke date whose contractdataid is set, for example 30 of
            // 120 gives 25, or 0 when nothing was sold. A line passes when tlban is below tllon
            // and its quantity is at most the warehouse's contract-linked remaining stock.
            string query = @"with donthuoc as (select UNNEST(ARRAY[@itemcode]) as itemcode, UNNEST(ARRAY[@thuocsoluong]) as itemsl)
,ganitem as (select MOD((mod(itemtl,1000)-12) * 26, 101) tllon, itemcode, itemsl, itemid from donthuoc left join tb_item using(itemcode))
,tyle as (
select billdetalitemid itemid, case when COALESCE(ton,0) = 0 then 0 else COALESCE(hd,0) * 100 / ton end tlban from (
select billdetalitemid,sum(case when sd_contractdataid != '00000000-0000-0000-0000-000000000000' then billdetalitemquantity else 0 end) hd,
sum(case when sd_contractdataid = '00000000-0000-0000-0000-000000000000' then billdetalitemquantity else 0 end) ko, 
sum(billdetalitemquantity) ton 
from (
select billdetalitemid ,sum(billdetalitemquantity) billdetalitemquantity,contractdataid sd_contractdataid from tb_bill join tb_billdetal using (billid) 
where billtypeid = 1 and billdate >= GREATEST( CURRENT_DATE - 2, (select bill_kiemkedate from tb_bill_kiemke where dm_billstatusid = 5 order by bill_kiemkeid limit 1)) 
and billdetalitemid in (select itemid from ganitem)
group by billdetalitemid,contractdataid) fd group by billdetalitemid) ghf
)

, slcon as (
select sd_itemid itemid, sum(sd_itemremainingquantity) from tb_storedetal where sd_itemid in (select itemid from ganitem) and sd_contractdataid != '00000000-0000-0000-0000-000000000000' and sd_itemremainingquantity > 0 and warehouseid = @warehouseid
group by sd_itemid
)
,checkcuoi as (select BOOL_AND(checktyle and checkcon) as all_true from (
select *, COALESCE(COALESCE(tlban,0) < tllon, false) checktyle, COALESCE(itemsl <= sum, false) checkcon from ganitem left join tyle using (itemid) left join slcon using (itemid)

) dfgs)
select * from tb_storedetal where (select all_true from checkcuoi) and sd_contractdataid != '00000000-0000-0000-0000-000000000000' and sd_itemid in (select itemid from ganitem) and warehouseid = @warehouseid and sd_itemremainingquantity > 0
order by sd_itemid,sd_itemexpiry 
";
            IEnumerable<tb_storedetal> res;
            if (dcCore.query(query, out res, new { warehouseid, itemcode = donEHCs.Select(x => x.servicecode).ToArray(), thuocsoluong = donEHCs.Select(x => x.thuoc_soluong).ToArray() }))
            {
                return res;
            }
            return null;
        }

        /// <summary>
        /// storedetalid, storedetaltypeid, storedetadate, storedetal_masterid and
        /// storedetal_ownerid are not in the column list.
        /// </summary>
        public static bool insertStore(tb_storedetal storedetal)
        {
            string query = "INSERT INTO tb_storedetal(warehouseid,sd_itemid,sd_itemregistrationnumber,sd_itemexpiry,sd_itemquantity,sd_itemremainingquantity,sd_itemprice,sd_itempricevat,sd_itemsellprice,sd_supplierid,sd_representid,storedetanote, sd_contractdataid) VALUES(@warehouseid,@sd_itemid,@sd_itemregistrationnumber,@sd_itemexpiry,@sd_itemquantity,@sd_itemremainingquantity,@sd_itemprice,@sd_itempricevat,@sd_itemsellprice,@sd_supplierid,@sd_representid,@storedetanote,@sd_contractdataid);";
            return dcCore.Execute(query, storedetal);
        }

    }
}
