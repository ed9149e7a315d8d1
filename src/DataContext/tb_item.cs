/*
 * Represents one tb_item row as a bindable object and holds the static queries that read and write
 * such rows. Every property setter stores the value and raises PropertyChanged so bound views
 * refresh, while filter and enter let list views match an item against typed text. Reads build
 * SQL, pass it to dcCore.query, and return an empty list or null when nothing comes back. Writes
 * open their own NpgsqlConnection from the Application.Current.Properties entries Host, Port,
 * Database, UserId and Password, which must be set before any write, and run Dapper's Execute with
 * the item itself as the parameter object.
 */
using medicine.Resources;
using Npgsql;
using Dapper;
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Remoting.Contexts;
using System.Security.Cryptography;
using System.Windows;

namespace medicine.DataContext {
    public class tb_item :INotifyPropertyChanged, filter {
        Guid _itemid;
        string _itemcode;
        string _itembarcode;
        string _itemname;
        string _itemproperties;
        string _itemtypename;
        string _itemunit;
        /// <summary>
        /// The setter replaces the whole array, so changing elements in place raises no
        /// notification; itemstore behaves the same way.
        /// </summary>
        Guid[] _itemtag;
        string _itemcountry;
        string _itemcompany;
        string _itemwrap;
        string _itemnumber;
        bool _itemcanreturn;
        double _itemquantity;
        bool _itemenable;
        string _itemnote;
        int[] _itemstore;
        int _itemversion;
        bool _itemshow;
        string _itemlevel;
        string _itemuse;
        string _itemcontent;
        int _itemtypeid;
        string _itemusermanual;
        int _itemselltypeid;
        int _itemstt20;
        bool _itembidding;
        /// <summary>
        /// Packs two numbers into one int: the last three decimal digits feed tylelon and the
        /// thousands part feeds tylenho. The insert and update statements do not write this column.
        /// </summary>
        int _itemtl;
        string _warning;
        string _itemform;
        string _itemlifespan;
        string _decisionnumber;
        /// <summary>
        /// Filled only by queries that join tb_itemprice; insertwithprice sends it to tb_itemprice
        /// and updateitem never writes it.
        /// </summary>
        decimal _Itemprice;
        string _itemtypecode;
        string _itemselltypename;
        /// <summary>
        /// Receives tb_itemtype's name under an alias so it does not overwrite itemtypename, the
        /// item's own column.
        /// </summary>
        string _it_itemtypename;

        //filter
        public bool filter(string input) {
            // Tests itemcode, itemname, itemproperties and itemcontent in that order through
            // hotro.contans and stops at the first hit; the barcode is searched only by enter.
            if (hotro.contans(itemcode, input, false)) {
                return true;
            }
            if (hotro.contans(itemname, input, false)) {
                return true;
            }
            if (hotro.contans(itemproperties, input, false)) {
                return true;
            }
            if (hotro.contans(itemcontent, input, false)) {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Exact match for a typed or scanned code: string.Compare with ignoreCase true returns 0
        /// only when the whole text equals itemcode or itembarcode, so "ABC" matches "abc" but not
        /// "ABC1". A null field equals only a null input.
        /// </summary>
        public bool enter(string input) {
            if (string.Compare(itemcode, input, true) == 0) {
                return true;
            }
            if(string.Compare(itembarcode,input, true) == 0) {
                return true;
            }
            return false;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Setters pass nameof explicitly, so CallerMemberName only matters for calls made without
        /// an argument. Each setter raises the event even when the new value equals the old one.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string name = null) {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        //dữ liệu getter setter
        public Guid itemid {
            get { return _itemid; }
            set { _itemid = value; OnPropertyChanged(nameof(itemid)); }
        }
        public string itemcode {
            get { return _itemcode; }
            set { _itemcode = value; OnPropertyChanged(nameof(itemcode)); }
        }
        public string itembarcode {
            get { return _itembarcode; }
            set { _itembarcode = value; OnPropertyChanged(nameof(itembarcode)); }
        }
        public string itemname {
            get { return _itemname; }
            set { _itemname = value; OnPropertyChanged(nameof(itemname)); }
        }
        public string itemproperties {
            get { return _itemproperties; }
            set { _itemproperties = value; OnPropertyChanged(nameof(itemproperties)); }
        }
        public string itemtypename {
            get { return _itemtypename; }
            set { _itemtypename = value; OnPropertyChanged(nameof(itemtypename)); }
        }
        public string itemunit {
            get { return _itemunit; }
            set { _itemunit = value; OnPropertyChanged(nameof(itemunit)); }
        }
        public Guid[] itemtag {
            get { return _itemtag; }
            set { _itemtag = value; OnPropertyChanged(nameof(itemtag)); }
        }
        public string itemcountry {
            get { return _itemcountry; }
            set { _itemcountry = value; OnPropertyChanged(nameof(itemcountry)); }
        }
        public string itemcompany {
            get { return _itemcompany; }
            set { _itemcompany = value; OnPropertyChanged(nameof(itemcompany)); }
        }
        public string itemwrap {
            get { return _itemwrap; }
            set { _itemwrap = value; OnPropertyChanged(nameof(itemwrap)); }
        }
        public string itemnumber {
            get { return _itemnumber; }
            set { _itemnumber = value; OnPropertyChanged(nameof(itemnumber)); }
        }
        public bool itemcanreturn {
            get { return _itemcanreturn; }
            set { _itemcanreturn = value; OnPropertyChanged(nameof(itemcanreturn)); }
        }
        public double itemquantity {
            get { return _itemquantity; }
            set { _itemquantity = value; OnPropertyChanged(nameof(itemquantity)); }
        }
        public bool itemenable {
            get { return _itemenable; }
            set { _itemenable = value; OnPropertyChanged(nameof(itemenable)); }
        }
        public string itemnote {
            get { return _itemnote; }
            set { _itemnote = value; OnPropertyChanged(nameof(itemnote)); }
        }
        public int[] itemstore {
            get { return _itemstore; }
            set { _itemstore = value; OnPropertyChanged(nameof(itemstore)); }
        }
        public int itemversion {
            get { return _itemversion; }
            set { _itemversion = value; OnPropertyChanged(nameof(itemversion)); }
        }
        public bool itemshow {
            get { return _itemshow; }
            set { _itemshow = value; OnPropertyChanged(nameof(itemshow)); }
        }
        public string itemlevel {
            get { return _itemlevel; }
            set { _itemlevel = value; OnPropertyChanged(nameof(itemlevel)); }
        }
        public string itemuse {
            get { return _itemuse; }
            set { _itemuse = value; OnPropertyChanged(nameof(itemuse)); }
        }
        public string itemcontent {
            get { return _itemcontent; }
            set { _itemcontent = value; OnPropertyChanged(nameof(itemcontent)); }
        }
        public int itemtypeid {
            get { return _itemtypeid; }
            set { _itemtypeid = value; OnPropertyChanged(nameof(itemtypeid)); }
        }
        public string itemusermanual {
            get { return _itemusermanual; }
            set { _itemusermanual = value; OnPropertyChanged(nameof(itemusermanual)); }
        }
        public int itemselltypeid {
            get { return _itemselltypeid; }
            set { _itemselltypeid = value; OnPropertyChanged(nameof(itemselltypeid)); }
        }
        public int itemstt20 {
            get { return _itemstt20; }
            set { _itemstt20 = value; OnPropertyChanged(nameof(itemstt20)); }
        }
        public bool itembidding {
            get { return _itembidding; }
            set { _itembidding = value; OnPropertyChanged(nameof(itembidding)); }
        }
        public int itemtl {
            get { return _itemtl; }
            set { _itemtl = value; OnPropertyChanged(nameof(itemtl)); }
        }
        public string warning {
            get { return _warning; }
            set { _warning = value; OnPropertyChanged(nameof(warning)); }
        }
        public string itemform {
            get { return _itemform; }
            set { _itemform = value; OnPropertyChanged(nameof(itemform)); }
        }
        public string itemlifespan {
            get { return _itemlifespan; }
            set { _itemlifespan = value; OnPropertyChanged(nameof(itemlifespan)); }
        }
        public string decisionnumber {
            get { return _decisionnumber; }
            set { _decisionnumber = value; OnPropertyChanged(nameof(decisionnumber)); }
        }
        public decimal itemprice {
            get { return _Itemprice; }
            set { _Itemprice = value; OnPropertyChanged(nameof(itemprice)); }
        }
        public string itemtypecode {
            get { return _itemtypecode; }
            set { _itemtypecode = value; OnPropertyChanged(nameof(itemtypecode)); }
        }
        public string itemselltypename {
            get { return _itemselltypename; }
            set { _itemselltypename = value; OnPropertyChanged(nameof(itemselltypename)); }
        }
        public string it_itemtypename {
            get { return _it_itemtypename; }
            set { _it_itemtypename = value; OnPropertyChanged(nameof(it_itemtypename)); }
        }
        /// <summary>
        /// With itemtl 12034, tylelon uses 12034 % 1000 = 34 and tylenho uses 12034 / 1000 = 12,
        /// and the 35 and 12 arguments are swapped between the two calls. Both are recomputed on
        /// each read, and changing itemtl raises no change event for them.
        /// </summary>
        public int tylelon => modulo.InverseTransform(itemtl % 1000, 35, 12);
        public int tylenho => modulo.InverseTransform(itemtl / 1000, 12, 35);

        /// <summary>
        /// Lets lists and combo boxes without a template show the item by its name.
        /// </summary>
        public override string ToString() {
            return itemname;
        }

        //static method
        public static List<tb_item> getItems(int enable = -1) {
            // enable picks the filter. -1 and any unlisted value return every item, and 0 keeps
            // rows whose itemenable is true or NULL. 1 keeps only true rows, since NULL fails a
            // WHERE. 2 ignores itemenable and keeps items with at least one tb_storedetal row
            // whose remaining quantity is above zero; the GROUP BY gives one row per item, so none
            // is duplicated. The LEFT JOIN keeps items that have no sell type.
            string sql = "SELECT * FROM tb_item LEFT JOIN tb_itemselltype USING (itemselltypeid) ";
            switch (enable) {
                case -1:
                    sql += "ORDER BY itemid;";
                    break;
                case 0:
                    sql += "WHERE itemenable IS NOT FALSE ORDER BY itemid;";
                    break;
                case 1:
                    sql += "WHERE itemenable ORDER BY itemid;";
                    break;
                case 2:
                    sql += "JOIN LATERAL (select sd_itemid from tb_storedetal where sd_itemremainingquantity > 0 group by (sd_itemid) ) t1 on itemid = t1.sd_itemid ORDER BY itemid;";
                    break;
                default:
                    sql += "ORDER BY itemid;";
                    break;
            }
            // A failed query and an empty result both end in a new empty list, so callers never
            // receive null.
            if (dcCore.query(sql, out IEnumerable<tb_item> li)) {
                if (li.Any()) {
                    return li.ToList();
                }
            }
            return new List<tb_item>();
        }

        public static List<tb_item> getItemsFromWareHouse(Guid wahouseid) {
            string sql = "SELECT * FROM tb_item t JOIN LATERAL (select sd_itemid from tb_storedetal where sd_itemremainingquantity > 0 and warehouseid = @wahouseid group by (sd_itemid) ) t1 on t.itemid = t1.sd_itemid ORDER BY itemid;";
            if (dcCore.query(sql, out IEnumerable<tb_item> li, new { wahouseid })) {
                if (li.Any()) {
                    return li.ToList();
                }
            }
            return new List<tb_item>();
        }
        
        /// <summary>
        /// Returns the first row the query yields for the id, with price columns from tb_itemprice
        /// when such a row exists; returns null when the item is absent or the query fails.
        /// </summary>
        public static tb_item getItemWithPrice(Guid itemid) {
            string sql = "SELECT * FROM tb_item LEFT JOIN tb_itemprice USING(itemid) WHERE itemid = @itemid;";
            if (dcCore.query(sql, out IEnumerable<tb_item> li, new {itemid })) {
                if (li.Any()) {
                    return li.First();
                }
            }
            return null;
        }
        public static List<tb_item> getItemsWithPrice() {
            // The comma join with WHERE it.itemid = ip.itemid acts as an inner join, so items
            // without a tb_itemprice row are left out and an item with several price rows appears
            // once per row.
            string sql = "SELECT it.*,itemselltypename, itemprice, itt.itemtypecode, itt.itemtypename it_itemtypename  FROM tb_item it left join tb_itemselltype using(itemselltypeid) left  join tb_itemtype itt using(itemtypeid), tb_itemprice ip WHERE it.itemid = ip.itemid ORDER BY it.itemid; ";
            if (dcCore.query(sql, out IEnumerable<tb_item> li)) {
                if (li.Any()) {
                    return li.ToList();
                }
            }
            return new List<tb_item>();
        }
        public static void getitem99() {
            
        }
        //static method
        public static void editItemShow(tb_item _Item) {
            // Pooling=false means each call opens and closes its own physical connection. Only
            // itemshow is written, for the row whose itemid matches, and Dapper opens the
            // connection itself. The affected-row count is discarded, so an unknown id changes
            // nothing and reports nothing.
            using (NpgsqlConnection con = new NpgsqlConnection($"Host={Application.Current.Properties["Host"]};Port={Application.Current.Properties["Port"]};Database={Application.Current.Properties["Database"]};User Id={Application.Current.Properties["UserId"]};Password={Application.Current.Properties["Password"]};Pooling=false")) {
                string InsertQuery = 
                    "UPDATE tb_item set itemshow = @itemshow where itemid = @itemid;";

                con.Execute(InsertQuery, _Item);
            }
        }
        /// <summary>
        /// Follows the same pattern as editItemShow but writes only itemenable; a row set to false
        /// here drops out of getItems(0) and getItems(1).
        /// </summary>
        public static void editItemEnable(tb_item _Item) {
            using (NpgsqlConnection con = new NpgsqlConnection($"Host={Application.Current.Properties["Host"]};Port={Application.Current.Properties["Port"]};Database={Application.Current.Properties["Database"]};User Id={Application.Current.Properties["UserId"]};Password={Application.Current.Properties["Password"]};Pooling=false")) {
                string InsertQuery =
                    "UPDATE tb_item set itemenable = @itemenable where itemid = @itemid;";

                con.Execute(InsertQuery, _Item);
            }
        }

        public static int insertwithprice(tb_item _Item) {
            using (NpgsqlConnection con = new NpgsqlConnection($"Host={Application.Current.Properties["Host"]};Port={Application.Current.Properties["Port"]};Database={Application.Current.Properties["Database"]};User Id={Application.Current.Properties["UserId"]};Password={Application.Current.Properties["Password"]};Pooling=false")) {
                string InsertQuery =
                    "WITH rows AS (INSERT INTO tb_item(itemcode, itembarcode, itemname, itemproperties, itemtypename, itemunit, itemtag, itemcountry, itemcompany, itemwrap, itemnumber, itemcanreturn, itemquantity, itemenable, itemnote, itemstore, itemversion, itemshow, itemlevel, itemuse, itemcontent, itemtypeid, itemusermanual, itemselltypeid, itemstt20, itembidding, warning, itemform, itemlifespan, decisionnumber) " +
                    " VALUES(@itemcode, @itembarcode, @itemname, @itemproperties, @itemtypename, @itemunit, @itemtag, @itemcountry, @itemcompany, @itemwrap, @itemnumber, @itemcanreturn, @itemquantity, @itemenable, @itemnote, @itemstore, @itemversion, @itemshow, @itemlevel, @itemuse, @itemcontent, @itemtypeid, @itemusermanual, @itemselltypeid, @itemstt20, @itembidding, @warning, @itemform, @itemlifespan, @decisionnumber) RETURNING itemid) " +
                        "INSERT INTO tb_itemprice(itemid, itemprice) " +
                        "SELECT itemid, @itemprice as itemprice FROM (SELECT itemid FROM rows) as xara;";

                return con.Execute(InsertQuery, _Item);
            }
        }
        /// <summary>
        /// Inserts only the tb_item row. Execute discards the RETURNING itemid value and returns
        /// the affected-row count, so the caller does not learn the new id. With no tb_itemprice
        /// row, getItemsWithPrice does not list the item.
        /// </summary>
        public static int insertwithoutprice(tb_item _Item) {
            using (NpgsqlConnection con = new NpgsqlConnection($"Host={Application.Current.Properties["Host"]};Port={Application.Current.Properties["Port"]};Database={Application.Current.Properties["Database"]};User Id={Application.Current.Properties["UserId"]};Password={Application.Current.Properties["Password"]};Pooling=false")) {
                string InsertQuery =
                    "INSERT INTO tb_item(itemcode, itembarcode, itemname, itemproperties, itemtypename, itemunit, itemtag, itemcountry, itemcompany, itemwrap, itemnumber, itemcanreturn, itemquantity, itemenable, itemnote, itemstore, itemversion, itemshow, itemlevel, itemuse, itemcontent, itemtypeid, itemusermanual, itemselltypeid, itemstt20, itembidding, warning, itemform, itemlifespan, decisionnumber) " +
                    " VALUES(@itemcode, @itembarcode, @itemname, @itemproperties, @itemtypename, @itemunit, @itemtag, @itemcountry, @itemcompany, @itemwrap, @itemnumber, @itemcanreturn, @itemquantity, @itemenable, @itemnote, @itemstore, @itemversion, @itemshow, @itemlevel, @itemuse, @itemcontent, @itemtypeid, @itemusermanual, @itemselltypeid, @itemstt20, @itembidding, @warning, @itemform, @itemlifespan, @decisionnumber) RETURNING itemid;";

                return con.Execute(InsertQuery, _Item);
            }
        }
        public static int updateitem(tb_item _Item) {
            using (NpgsqlConnection con = new NpgsqlConnection($"Host={Application.Current.Properties["Host"]};Port={Application.Current.Properties["Port"]};Database={Application.Current.Properties["Database"]};User Id={Application.Current.Properties["UserId"]};Password={Application.Current.Properties["Password"]};Pooling=false")) {
                string InsertQuery =
                    "UPDATE tb_item SET itembarcode = @itembarcode, itemname = @itemname, itemproperties = @itemproperties, itemtypename = @itemtypename, itemunit = @itemunit, itemtag = @itemtag, itemcountry = @itemcountry, itemcompany = @itemcompany, itemwrap = @itemwrap, itemnumber = @itemnumber, itemcanreturn = @itemcanreturn, itemquantity = @itemquantity, itemenable = @itemenable, itemnote = @itemnote, itemstore = @itemstore, itemversion = @itemversion, itemshow = @itemshow, itemlevel = @itemlevel, itemuse = @itemuse, itemcontent = @itemcontent, itemtypeid = @itemtypeid, itemusermanual = @itemusermanual, itemselltypeid = @itemselltypeid, itemstt20 = @itemstt20, itembidding = @itembidding, warning = @warning, itemform = @itemform, itemlifespan = @itemlifespan, decisionnumber = @decisionnumber WHERE itemid = @itemid;";

                return con.Execute(InsertQuery, _Item);
            }
        }

    }
}
