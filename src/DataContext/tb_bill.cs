/*
 * Models a bill for WPF data binding and holds the Dapper SQL that reads and writes bills, bill
 * lines, stock batches (tb_storedetal) and contract quantities in PostgreSQL. Property setters
 * raise PropertyChanged, and the payment-method, total, cash and paid-text setters keep billcash,
 * billchange and billtransfer consistent with each other. Most insert methods copy a line list
 * into parallel arrays and send one multi-CTE statement that UNNESTs them into line rows, so every
 * array must keep the same line order. Syncing reads pending bills from dcbanhang with
 * getBillchuadongbo and writes each one into dcCore with insertBillDongBoAsync.
 */
using Dapper;
using medicine.Resources;
using Npgsql;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.Json;

namespace medicine.DataContext
{
    /// <summary>
    /// The filter and enter methods at the end match user search text against one bill; everything
    /// else is either bound state or a static database call that takes or returns bills.
    /// </summary>
    public class tb_bill: INotifyPropertyChanged, filter
    {
        /// <summary>
        /// Backing fields for the bound properties below. Each setter writes its field and then
        /// raises PropertyChanged with its own name. A few setters also assign other properties, so
        /// one assignment can cascade into several notifications.
        /// </summary>
        private Guid _billid;
        private DateTime _billdate;
        private string _billbuyer;
        private string _billphonenumber;
        private string _billaddress;
        private string _invoicepaymethod;
        private string _invoicebanknumber;
        private string _billbuyercccd;
        private string _billtaxcode;
        private string _billcompanyname;
        private Guid _billuserid;
        private string _billusername;
        private decimal _billtotalamount;
        private string _billtotalamountinwords;
        private Guid _billimportagentgroupid;
        private Guid _billimportagentid;
        private string _billimportagentname;
        private DateTime _billusedate;
        private string _billimportagentgroupname;
        private string _billbuyercode;
        private string _billbuyerage;
        private decimal _billcash;
        private decimal _billchange;
        private decimal _billtransfer;
        private int _billprescriptionid;
        private string _billprescriptiondata;
        private string _billnote;
        private string _invoicebankcode;
        private string _billqrkey;
        private int _billtypeid;
        private Guid _supplierid;
        private string _sp_suppliercode;
        private string _sp_suppliername;
        private Guid _representid;
        private string _rp_representcode;
        private string _rp_representname;
        private decimal _billtotalamountvat;
        private string _billtotalamountinwordsshow;
        private string _billusecode;
        private Guid _bill_masterid;
        private Guid _billcontractid;
        private decimal _bill_paid;
        private bool _bill_canpay;
        private Guid _warehouseid;
        private int _syncid;
        private decimal _invoicetotal;
        /// <summary>
        /// Raw text typed for the amount the customer hands over. The khachtraString setter
        /// converts it into billcash, so this text and billcash are always written together.
        /// </summary>
        private string _khachtraString;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged for one property. The setters pass nameof(...) explicitly;
        /// CallerMemberName only supplies the name when a caller leaves it out. With no
        /// subscribers, the null-conditional call does nothing.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        public Guid billid
        {
            get => _billid;
            set
            {
                _billid = value;
                OnPropertyChanged(nameof(billid));
            }
        }
        public DateTime billdate
        {
            get => _billdate;
            set
            {
                _billdate = value;
                OnPropertyChanged(nameof(billdate));
            }
        }
        public string billbuyer
        {
            get => _billbuyer;
            set
            {
                _billbuyer = value;
                OnPropertyChanged(nameof(billbuyer));
            }
        }
        public string billphonenumber
        {
            get => _billphonenumber;
            set
            {
                _billphonenumber = value;
                OnPropertyChanged(nameof(billphonenumber));
            }
        }
        public string billaddress
        {
            get => _billaddress;
            set
            {
                _billaddress = value;
                OnPropertyChanged(nameof(billaddress));
            }
        }
        /// <summary>
        /// The method's own notification fires before any dependent field changes. Bound views
        /// therefore see the new method first, then the cleared cash, change or transfer values.
        /// Values other than the two checked below change only this field.
        /// </summary>
        public string invoicepaymethod
        {
            get => _invoicepaymethod;
            set
            {
                _invoicepaymethod = value;
                OnPropertyChanged(nameof(invoicepaymethod));
                // "Chuyển khoản" zeroes every cash figure. Clearing khachtraString already sets
                // billcash to 0 through its setter. Because the method is no longer "Tiền mặt" at
                // that point, billcash's setter leaves billchange alone, so billchange is zeroed
                // here explicitly.
                if (value == "Chuyển khoản")
                {
                    khachtraString = "";
                    billcash = 0;
                    billchange = 0;
                }
                // With "Tiền mặt", the cleared text sets billcash to 0 and the billcash setter
                // recomputes billchange. The assignment below sets it again by the same rule.
                if (value == "Tiền mặt")
                {
                    khachtraString = "";
                    // Switching to "Tiền mặt" drops any transfer amount entered earlier. With a
                    // total of 45000 and nothing typed yet, billchange ends at 0 - 45000 = -45000
                    // until cash is entered.
                    billtransfer = 0;
                    billchange = billcash - billtotalamount;
                }
            }
        }
        public string invoicebanknumber
        {
            get => _invoicebanknumber;
            set
            {
                _invoicebanknumber = value;
                OnPropertyChanged(nameof(invoicebanknumber));
            }
        }
        public string billbuyercccd
        {
            get => _billbuyercccd;
            set
            {
                _billbuyercccd = value;
                OnPropertyChanged(nameof(billbuyercccd));
            }
        }
        public string billtaxcode
        {
            get => _billtaxcode;
            set
            {
                _billtaxcode = value;
                OnPropertyChanged(nameof(billtaxcode));
            }
        }
        public string billcompanyname
        {
            get => _billcompanyname;
            set
            {
                _billcompanyname = value;
                OnPropertyChanged(nameof(billcompanyname));
            }
        }
        public Guid billuserid
        {
            get => _billuserid;
            set
            {
                _billuserid = value;
                OnPropertyChanged(nameof(billuserid));
            }
        }
        public string billusername
        {
            get => _billusername;
            set
            {
                _billusername = value;
                OnPropertyChanged(nameof(billusername));
            }
        }
        public decimal billtotalamount
        {
            get => _billtotalamount;
            set
            {
                _billtotalamount = value;
                OnPropertyChanged(nameof(billtotalamount));
                // Under cash payment, a new total is compared again with the cash already entered.
                // Cash 50000 against a total of 45000 gives change 5000; raising the total to
                // 60000 gives -10000. Any other method leaves billchange untouched.
                if (invoicepaymethod == "Tiền mặt") billchange = billcash - value;
            }
        }
        public string billtotalamountinwords
        {
            get => _billtotalamountinwords;
            set
            {
                _billtotalamountinwords = value;
                OnPropertyChanged(nameof(billtotalamountinwords));
            }
        }
        public Guid billimportagentgroupid
        {
            get => _billimportagentgroupid;
            set
            {
                _billimportagentgroupid = value;
                OnPropertyChanged(nameof(billimportagentgroupid));
            }
        }
        public Guid billimportagentid
        {
            get => _billimportagentid;
            set
            {
                _billimportagentid = value;
                OnPropertyChanged(nameof(billimportagentid));
            }
        }
        public string billimportagentname
        {
            get => _billimportagentname;
            set
            {
                _billimportagentname = value;
                OnPropertyChanged(nameof(billimportagentname));
            }
        }
        public DateTime billusedate
        {
            get => _billusedate;
            set
            {
                _billusedate = value;
                OnPropertyChanged(nameof(billusedate));
            }
        }
        public string billimportagentgroupname
        {
            get => _billimportagentgroupname;
            set
            {
                _billimportagentgroupname = value;
                OnPropertyChanged(nameof(billimportagentgroupname));
            }
        }
        public string billbuyercode
        {
            get => _billbuyercode;
            set
            {
                _billbuyercode = value;
                OnPropertyChanged(nameof(billbuyercode));
            }
        }
        public string billbuyerage
        {
            get => _billbuyerage;
            set
            {
                _billbuyerage = value;
                OnPropertyChanged(nameof(billbuyerage));
            }
        }
        public decimal billcash
        {
            get => _billcash;
            set
            {
                _billcash = value;
                OnPropertyChanged(nameof(billcash));
                // Change is derived only for "Tiền mặt". The comparison is exact and
                // case-sensitive, so a null method or any other spelling skips it. For example,
                // setting cash to 100000 against a total of 72500 yields billchange 27500.
                if (invoicepaymethod == "Tiền mặt")
                    billchange = value - billtotalamount;
            }
        }
        /// <summary>
        /// A plain stored value written by the cash, total and payment-method setters. A negative
        /// value means the cash entered so far does not cover billtotalamount.
        /// </summary>
        public decimal billchange
        {
            get => _billchange;
            set
            {
                _billchange = value;
                OnPropertyChanged(nameof(billchange));
            }
        }
        public decimal billtransfer
        {
            get => _billtransfer;
            set
            {
                _billtransfer = value;
                OnPropertyChanged(nameof(billtransfer));
            }
        }
        public int billprescriptionid
        {
            get => _billprescriptionid;
            set
            {
                _billprescriptionid = value;
                OnPropertyChanged(nameof(billprescriptionid));
            }
        }
        public string billprescriptiondata
        {
            get => _billprescriptiondata;
            set
            {
                _billprescriptiondata = value;
                OnPropertyChanged(nameof(billprescriptiondata));
            }
        }
        public string billnote
        {
            get => _billnote;
            set
            {
                _billnote = value;
                OnPropertyChanged(nameof(billnote));
            }
        }
        public string invoicebankcode
        {
            get => _invoicebankcode;
            set
            {
                _invoicebankcode = value;
                OnPropertyChanged(nameof(invoicebankcode));
            }
        }
        public string billqrkey
        {
            get => _billqrkey;
            set
            {
                _billqrkey = value;
                OnPropertyChanged(nameof(billqrkey));
            }
        }
        /// <summary>
        /// Bill type code as used by the SQL in this class. insertBillBanHang subtracts stock for 1
        /// and adds it back for 2. getBillNhapByTime treats 3 as imports and sums children of types
        /// 4 to 6 against them. insertBillNhaphang creates a 5 for the payment, and insertChuyenKho
        /// writes 7 for the source warehouse and 8 for the destination.
        /// </summary>
        public int billtypeid
        {
            get => _billtypeid;
            set
            {
                _billtypeid = value;
                OnPropertyChanged(nameof(billtypeid));
            }
        }
        public Guid supplierid
        {
            get => _supplierid;
            set
            {
                _supplierid = value;
                OnPropertyChanged(nameof(supplierid));
            }
        }
        public string sp_suppliercode
        {
            get => _sp_suppliercode;
            set
            {
                _sp_suppliercode = value;
                OnPropertyChanged(nameof(sp_suppliercode));
            }
        }
        public string sp_suppliername
        {
            get => _sp_suppliername;
            set
            {
                _sp_suppliername = value;
                OnPropertyChanged(nameof(sp_suppliername));
            }
        }
        public Guid representid
        {
            get => _representid;
            set
            {
                _representid = value;
                OnPropertyChanged(nameof(representid));
            }
        }
        public string rp_representcode
        {
            get => _rp_representcode;
            set
            {
                _rp_representcode = value;
                OnPropertyChanged(nameof(rp_representcode));
            }
        }
        public string rp_representname
        {
            get => _rp_representname;
            set
            {
                _rp_representname = value;
                OnPropertyChanged(nameof(rp_representname));
            }
        }
        public decimal billtotalamountvat
        {
            get => _billtotalamountvat;
            set
            {
                _billtotalamountvat = value;
                OnPropertyChanged(nameof(billtotalamountvat));
            }
        }
        public string billtotalamountinwordsshow
        {
            get=> _billtotalamountinwordsshow;
            set
            {
                _billtotalamountinwordsshow = value;
                OnPropertyChanged(nameof(billtotalamountinwordsshow));
            }
        }
        public string billusecode
        {
            get=> _billusecode;
            set
            {
                _billusecode = value;
                OnPropertyChanged(nameof(billusecode));
            }
        }
        /// <summary>
        /// Points a bill at another bill. payBill and insertBillTrahang set it to the source bill's
        /// billid, and the payment bill created by insertBillNhaphang points at its import.
        /// getBillNhapByTime groups children through this column.
        /// </summary>
        public Guid bill_masterid
        {
            get=> _bill_masterid;
            set
            {
                _bill_masterid = value;
                OnPropertyChanged(nameof(bill_masterid));
            }
        }
        public Guid billcontractid
        {
            get => _billcontractid;
            set
            {
                _billcontractid = value;
                OnPropertyChanged(nameof(billcontractid));
            }
        }
        public decimal bill_paid
        {
            get=> _bill_paid;
            set
            {
                _bill_paid = value;
                OnPropertyChanged(nameof(bill_paid));
            }
        }
        public bool bill_canpay
        {
            get=> _bill_canpay;
            set
            {
                _bill_canpay = value;
                OnPropertyChanged(nameof(bill_canpay));
            }
        }
        public Guid warehouseid
        {
            get=> _warehouseid;
            set
            {
                _warehouseid = value;
                OnPropertyChanged(nameof(warehouseid));
            }
        }
        /// <summary>
        /// Stamped by getBillchuadongbo with the run's number. dcCore bills with syncid above zero
        /// mark how far syncing has got, so a run stamped 0 does not move that mark.
        /// </summary>
        public int syncid
        {
            get=> _syncid;
            set
            {
                _syncid = value;
                OnPropertyChanged(nameof(syncid));
            }
        }
        public decimal invoicetotal
        {
            get=> _invoicetotal;
            set
            {
                _invoicetotal = value;
                OnPropertyChanged(nameof(invoicetotal));
            }
        }
        /// <summary>
        /// The bill's lines. getBillchuadongbo fills this list. insertBillDongBoAsync,
        /// insertBillBenhVienAsync, insertBillNhaphang and insertBillTrahang read their line data
        /// from it instead of taking a separate list argument, so it must be set before those
        /// calls.
        /// </summary>
        public List<tb_billdetal> billdetals { get; set; }
        /// <summary>
        /// Excluded, together with billdetals, when insertBillBenhVienAsync copies every other
        /// property into SQL parameters by reflection.
        /// </summary>
        public List<tb_bill> bills { get; set; }
        public string khachtraString 
        { 
            get=> _khachtraString;
            set
            {
                _khachtraString = value;
                OnPropertyChanged(nameof(khachtraString));
                decimal amount;
                // The text is read in thousands: "50" gives billcash 50000, and "12.5" gives 12500
                // under a culture whose decimal separator is a dot, because TryParse uses the
                // current culture. Zero, negative numbers, empty text and anything TryParse
                // rejects all set billcash to 0. A parsed value above decimal.MaxValue / 1000
                // makes the multiplication throw OverflowException.
                if(decimal.TryParse(value, out amount))
                {
                    // Every branch writes through billcash's setter. Under "Tiền mặt", billchange
                    // is therefore recomputed immediately: typing "50" against a total of 45000
                    // leaves change at 5000.
                    if (amount > 0)
                        billcash = amount*1000;
                    else
                        billcash = 0; 
                }
                else
                {
                    billcash = 0;
                }
            }
        }
        public string bill_paid_in_words { get; set; }
        //data
        public Guid[] billdetalids { get; set; }
        public int[] billdetalordernumbers { get; set; }
        public string[] billdetalitemnames { get; set; }
        public string[] billdetalitemunits { get; set; }
        public double[] billdetalitemquantitys { get; set; }
        public decimal[] billdetalitemprices { get; set; }
        public decimal[] billdetalitemtotalamounts { get; set; }
        public string[] billdetalnotes { get; set; }
        public Guid[] billdetalitemids { get; set; }
        public string[] billdetalitemcodes { get; set; }
        public Guid[] billdetalstoredetalids { get; set; }
        public decimal[] billdetalitempricevats { get; set; } // giá trước vat
        public decimal[] billdetalitemtotalamountvats { get; set; } // tổng giá trước vat
        public bool[] bd_canpays { get; set; }
        public bool[] billdetalpayeds { get; set; }
        public decimal[] billdetal_paids { get; set; }
        public Guid[] contractdataids { get; set; }
        public Guid[] tenderids { get; set; }
        public decimal billtongtienht { get; set; }
        public DateTime[] sd_itemexpirys { get; set; }
        public string[] sd_itemregistrationnumbers { get; set; }
        public double[] sd_itemremainingquantitys { get; set; }
        public decimal[] itemsellprices { get; set; }
        /// <summary>
        /// Filled from the computed column of the same name in getBillNhapByTime: the import bill's
        /// total minus the summed totals of its child bills of types 4, 5 and 6.
        /// </summary>
        public decimal billcongno { get; set; }

        /// <summary>
        /// Appends one row to tb_bill_kiemke on dcbanhang with dm_billstatusid 5. No other column
        /// is supplied, so the rest get whatever the table gives unsupplied columns.
        /// </summary>
        public static void insertthoigian()
        {
            string sql = "INSERT INTO public.tb_bill_kiemke(dm_billstatusid) VALUES (5);";
            using (NpgsqlConnection dcbanhang = medicine.DataContext.dcbanhang.Connect())
            {
                dcbanhang.Execute(sql);
            }
        }
        /// <summary>
        /// Reads every item from dcbanhang. Dapper's Query buffers rows by default, so the whole
        /// list is materialised before the using block closes the connection and can be enumerated
        /// afterwards. getBillchuadongbo uses this list to look up itemselltypeid.
        /// </summary>
        public static IEnumerable<tb_item> getItemBan()
        {
            string sql = $"SELECT * FROM tb_item;";
            using (NpgsqlConnection dcbanhang = medicine.DataContext.dcbanhang.Connect())
            {
                var response = dcbanhang.Query<tb_item>(sql);
                return response;
            }
        }
        /// <summary>
        /// Upserts one item into dcCore keyed on itemid. OVERRIDING SYSTEM VALUE makes the supplied
        /// itemid be written even when that column is declared as an identity column, so the same
        /// id exists in both databases. On conflict, every other listed column is replaced with the
        /// incoming value.
        /// </summary>
        public static void insertItem(tb_item item)
        {
            string sql = "INSERT INTO tb_item(itemid, itemcode, itembarcode, itemname, itemproperties, itemtypename, itemunit, itemtag, itemcountry, itemcompany, itemwrap, itemnumber, itemcanreturn, itemquantity, itemenable, itemnote, itemstore, itemversion, itemshow, itemlevel, itemuse, itemcontent, itemtypeid, itemusermanual, itemselltypeid, itemstt20, itembidding, itemtl, warning) OVERRIDING SYSTEM VALUE " +
                "VALUES(@itemid, @itemcode, @itembarcode, @itemname, @itemproperties, @itemtypename, @itemunit, @itemtag, @itemcountry, @itemcompany, @itemwrap, @itemnumber, @itemcanreturn, @itemquantity, @itemenable, @itemnote, @itemstore, @itemversion, @itemshow, @itemlevel, @itemuse, @itemcontent, @itemtypeid, @itemusermanual, @itemselltypeid, @itemstt20, @itembidding, @itemtl, @warning) " +
                "ON CONFLICT (itemid) DO UPDATE SET itemcode = excluded.itemcode, itembarcode = excluded.itembarcode, itemname = excluded.itemname, itemproperties = excluded.itemproperties, itemtypename = excluded.itemtypename, itemunit = excluded.itemunit, itemtag = excluded.itemtag, itemcountry = excluded.itemcountry, itemcompany = excluded.itemcompany, itemwrap = excluded.itemwrap, itemnumber = excluded.itemnumber, itemcanreturn = excluded.itemcanreturn, itemquantity = excluded.itemquantity, itemenable = excluded.itemenable, itemnote = excluded.itemnote, itemstore = excluded.itemstore, itemversion = excluded.itemversion, itemshow = excluded.itemshow, itemlevel = excluded.itemlevel, itemuse = excluded.itemuse, itemcontent = excluded.itemcontent, itemtypeid = excluded.itemtypeid, itemusermanual = excluded.itemusermanual, itemselltypeid = excluded.itemselltypeid, itemstt20 = excluded.itemstt20, itembidding = excluded.itembidding, itemtl = excluded.itemtl, warning = excluded.warning;";
            using (NpgsqlConnection dcCore = medicine.DataContext.dcCore.Connect())
            {
                dcCore.Execute(sql, item);

            }
        }
        /// <summary>
        /// Reads all users from dcbanhang; the list is buffered before the connection is disposed,
        /// as in getItemBan.
        /// </summary>
        public static IEnumerable<tb_user> getUserBan()
        {
            string sql = $"SELECT * FROM tb_user;";
            using (NpgsqlConnection dcbanhang = medicine.DataContext.dcbanhang.Connect())
            {
                var response = dcbanhang.Query<tb_user>(sql);
                return response;
            }
        }
        /// <summary>
        /// Same upsert pattern as insertItem, for tb_user and keyed on userid. An existing dcCore
        /// user has every listed column, including userpassword, replaced by the passed object's
        /// values.
        /// </summary>
        public static void insertUser(tb_user item)
        {
            string sql = "INSERT INTO tb_user(userid, usercode, userpassword, usertypeid, userisdocter, username, usercode2, user2id, usergroup, usergroupid, userphonenumber) OVERRIDING SYSTEM VALUE " +
                "VALUES(@userid, @usercode, @userpassword, @usertypeid, @userisdocter, @username, @usercode2, @user2id, @usergroup, @usergroupid, @userphonenumber) " +
                "ON CONFLICT (userid) DO UPDATE SET usercode = excluded.usercode, userpassword = excluded.userpassword, usertypeid = excluded.usertypeid, userisdocter = excluded.userisdocter, username = excluded.username, usercode2 = excluded.usercode2, user2id = excluded.user2id, usergroup = excluded.usergroup, usergroupid = excluded.usergroupid, userphonenumber = excluded.userphonenumber;";
            using (NpgsqlConnection dcCore = medicine.DataContext.dcCore.Connect())
            {
                dcCore.Execute(sql, item);

            }
        }

        /// <summary>
        /// Removes the given lines and adjusts their bills in one statement on dcbanhang. dsxoa
        /// captures each line together with its bill's current total. tinhtoan subtracts the
        /// deleted line totals per bill. A bill left above zero gets the new total, a bill at
        /// exactly zero is deleted, and a bill pushed below zero is neither updated nor deleted.
        /// Example: a bill of 100000 with lines of 30000, 20000 and 50000 stores 50000 when the
        /// first two are deleted, and disappears when all three are.
        /// </summary>
        public static void deleteBill(Guid[] billdetalids)
        {
            // All CTEs run against the same snapshot. tinhtoan therefore works from the totals
            // dsxoa read, not from the rows left after xoabilldetal. Line ids that match nothing
            // produce no rows, so no bill changes.
            string sql = "WITH dsxoa as (SELECT billid, billtotalamount, billdetalid, billdetalitemtotalamount from tb_billdetal join tb_bill using (billid) where billdetalid = ANY(@billdetalids)), xoabilldetal as (DELETE FROM tb_billdetal WHERE billdetalid in (select billdetalid from dsxoa)), tinhtoan as (select billid billidtinhtoan, billtotalamount - sum(billdetalitemtotalamount) billtotalamounttinhtoan from dsxoa group by billid, billtotalamount), updatebill as (UPDATE tb_bill set billtotalamount = billtotalamounttinhtoan from tinhtoan where billid = billidtinhtoan and billtotalamounttinhtoan > 0::money) delete from tb_bill where billid in (select billidtinhtoan from tinhtoan where billtotalamounttinhtoan = 0::money);";
            using (NpgsqlConnection dcbanhang = medicine.DataContext.dcbanhang.Connect())
            {
                dcbanhang.Execute(sql, new { billdetalids = billdetalids });

            }
        }
        /// <summary>
        /// Looks up, in dcCore, the bill and line pairs whose bill_ownerid is one of the given ids.
        /// Each row maps into billowner with the bill id, its owner id, the line id and the line's
        /// owner id.
        /// </summary>
        public static IEnumerable<billowner> getOwnerID(Guid[] bill_masterids)
        {
            // One row per bill line; bills with the empty (all-zero) bill_ownerid are left out.
            string sql = $"select billid, bill_ownerid, billdetalid, billdetal_ownerid from tb_bill join tb_billdetal using (billid) where bill_ownerid = ANY(@bill_masterids) and bill_ownerid <> '00000000-0000-0000-0000-000000000000'";
            using (NpgsqlConnection db = medicine.DataContext.dcCore.Connect())
            {
                var response = db.Query<billowner>(sql, new { bill_masterids = bill_masterids });
                return response;
            }
        }

        /// <summary>
        /// Collects bills from dcbanhang that dcCore has not received yet and stamps each with
        /// synid. The item list and remembered prices are loaded once up front and reused for every
        /// line. Lines for all pending bills come from one query and are grouped back onto their
        /// bills in memory.
        /// </summary>
        public static List<tb_bill> getBillchuadongbo(int synid)
        {
            var lstitem = getItemBan();
            // Remembered prices, read once with Guid.Empty; each line of a type 3 bill looks up
            // its item in this list.
            var listprice = Resources.rememberPrice.GetLastPrice(Guid.Empty);
            // The newest dcCore bill with syncid above zero is the last one synced; with none yet
            // (first run) the empty Guid is used, so every bill of dcbanhang is taken.
            var sql = "select billid from tb_bill WHERE syncid > 0 order by billid desc limit 1";
            IEnumerable<tb_bill> billsgetSync;
            using (NpgsqlConnection dcCore = medicine.DataContext.dcCore.Connect())
            {
                billsgetSync = dcCore.Query<tb_bill>(sql);
            }
            // The cut-off compares uuid values in PostgreSQL's uuid ordering, which is the same
            // ordering the "order by billid desc" lookup used to find the last synced id.
            sql = "select * from tb_bill where billid > @maxbillid;";
            var parameter = new DynamicParameters();
            if (billsgetSync != null)
                parameter.Add("maxbillid", billsgetSync.Select(x => x.billid).FirstOrDefault());
            else
                return new List<tb_bill>();
            using (NpgsqlConnection db = medicine.DataContext.dcbanhang.Connect())
            {
                var response = db.Query<tb_bill>(sql, parameter);
                // One query fetches the lines of every pending bill. With no pending bills, the id
                // array is empty, ANY matches nothing and every bill loop below is skipped.
                sql = "select * from tb_billdetal where billid = ANY(@billids) order by billdetalid ";
                var listbilldetal = db.Query<tb_billdetal>(sql, new { billids = response.Select(x => x.billid).ToArray() });
                foreach (var item in response)
                {
                    item.billdetals = listbilldetal.Where(x => x.billid == item.billid).ToList();
                    // Type 3 bills are repriced. Each line's incoming price and total are first
                    // kept in the ...vat fields. Then, for items whose itemselltypeid is not 1 and
                    // that have a remembered price, the price is replaced and the total recomputed
                    // as price × quantity. Example: quantity 2 with a remembered price of 12000
                    // gives a total of 24000, while billdetalitemtotalamountvat keeps the old
                    // figure.
                    if (item.billtypeid == 3)
                    {
                        rememberPrice lastPrice = new rememberPrice();
                        foreach (var item1 in item.billdetals)
                        {
                            // A remembered entry must match both the item and whether the line
                            // carries a contract: its contractdataid is compared with the boolean
                            // "line contractdataid is not empty". When nothing matches,
                            // FirstOrDefault returns null and the price stays as it was.
                            lastPrice = listprice.FirstOrDefault(x => x.itemid == item1.billdetalitemid && x.contractdataid == (item1.contractdataid != Guid.Empty));
                            item1.billdetalitempricevat = item1.billdetalitemprice;
                            item1.billdetalitemtotalamountvat = item1.billdetalitemtotalamount;
                            // An item missing from dcbanhang's tb_item leaves test null, so that
                            // line keeps its original price whatever the remembered list holds.
                            var test = lstitem.FirstOrDefault(x => x.itemid == item1.billdetalitemid);

                            if (test != null && test.itemselltypeid != 1)
                            {
                                if (lastPrice != null)
                                {
                                    item1.billdetalitemprice = lastPrice.itemprice;                                     
                                    item1.billdetalitemtotalamount = item1.billdetalitemprice * (decimal)item1.billdetalitemquantity;
                                }
                            }

                        }
                        // The old total moves to billtotalamountvat, and billtotalamount becomes
                        // the sum of the possibly repriced line totals. For example, lines of
                        // 24000 and 10000 give 34000.
                        item.billtotalamountvat = item.billtotalamount;
                        item.billtotalamount = item.billdetals.Sum(x => x.billdetalitemtotalamount);
                        // lastPrice holds whatever the last line's lookup returned, so the
                        // represent copied onto the bill comes from that line's entry. For a type
                        // 3 bill with no lines, lastPrice is still the object constructed before
                        // the loop, which is not null, so its fields are copied.
                        if (lastPrice != null)
                        {
                            item.representid = lastPrice.representid;
                            item.rp_representcode = lastPrice.representcode;
                            item.rp_representname = lastPrice.representname;
                        }
                    }
                    else
                    {
                        // Other bill types are not repriced. The ...vat fields on the bill and its
                        // lines simply mirror the plain total and prices, so dcCore receives both
                        // sets of columns filled.
                        item.billtotalamountvat = item.billtotalamount;
                        foreach (var pr in item.billdetals)
                        {
                            pr.billdetalitempricevat = pr.billdetalitemprice;
                            pr.billdetalitemtotalamountvat = pr.billdetalitemtotalamount;
                        }
                    }
                    item.syncid = synid;
                }

                // ToList materialises the bills while the connection is still open. Each bill
                // already carries its billdetals list, which insertBillDongBoAsync reads.
                return response.ToList();
            }
        }
        /// <summary>
        /// Copies one bill and all its billdetals into dcCore, keeping their original billid and
        /// billdetalid so the same rows exist in both databases. It runs on the calling thread and
        /// returns true once Execute finishes. A duplicate key or any other database error reaches
        /// the caller as an exception.
        /// </summary>
        public static bool insertBillDongBoAsync(tb_bill bill)
        {
            // rbill inserts the bill and passes its billid to the line insert. That insert UNNESTs
            // one array per column side by side; PostgreSQL pairs the nth element of every UNNEST
            // in one select list, so each output row is one line. With an empty billdetals list,
            // the bill row is still inserted and no lines are.
            string sql =
                "WITH rbill AS(INSERT INTO public.tb_bill(billid, billdate, billbuyer, billphonenumber, billaddress, invoicepaymethod, invoicebanknumber, billuserid, billusername, billtotalamount, billimportagentgroupid, billimportagentid, billimportagentname, billimportagentgroupname, billusedate, billbuyercode, billbuyerage, billcash, billchange, billtransfer, billprescriptionid, billprescriptiondata, billnote, invoicebankcode, billqrkey, billtypeid, supplierid, sp_suppliercode, sp_suppliername, representid, rp_representcode, rp_representname, billtotalamountvat, billusecode, bill_masterid, warehouseid, syncid, invoicetotal, billtaxcode, billbuyercccd, billcompanyname, billcontractid) VALUES (@billid, @billdate, @billbuyer, @billphonenumber, @billaddress, @invoicepaymethod, @invoicebanknumber, @billuserid, @billusername, @billtotalamount, @billimportagentgroupid, @billimportagentid, @billimportagentname, @billimportagentgroupname, @billusedate, @billbuyercode, @billbuyerage, @billcash, @billchange, @billtransfer, @billprescriptionid, @billprescriptiondata, @billnote, @invoicebankcode, @billqrkey, @billtypeid, @supplierid, @sp_suppliercode, @sp_suppliername, @representid, @rp_representcode, @rp_representname, @billtotalamountvat, @billusecode, @bill_masterid, @warehouseid, @syncid, @invoicetotal, @billtaxcode, @billbuyercccd, @billcompanyname, @billcontractid) RETURNING billid) INSERT INTO public.tb_billdetal(billid, billdetalid, billdetalordernumber, billdetalitemname, billdetalitemunit, billdetalitemquantity, billdetalitemprice, billdetalitemtotalamount, billdetalstoredetalid, billdetalnote, billdetalitemid, billdetaldate, billdetalitemcode, billdetalitempricevat, billdetalitemtotalamountvat, billdetalpayed, bd_canpay, billdetal_masterid, contractdataid, tenderid, invoice, billdetal_ownerid) SELECT billid , UNNEST(ARRAY[@billdetalid]) as billdetalid " +
                ", UNNEST(ARRAY[@billdetalordernumber]) as billdetalordernumber " +
                ", UNNEST(ARRAY[@billdetalitemname]) as billdetalitemname " +
                ", UNNEST(ARRAY[@billdetalitemunit]) as billdetalitemunit " +
                ", UNNEST(ARRAY[@billdetalitemquantity]) as billdetalitemquantity " +
                ", UNNEST(ARRAY[@billdetalitemprice]) as billdetalitemprice " +
                ", UNNEST(ARRAY[@billdetalitemtotalamount]) as billdetalitemtotalamount " +
                ", UNNEST(ARRAY[@billdetalstoredetalid]) as billdetalstoredetalid " +
                ", UNNEST(ARRAY[@billdetalnote]) as billdetalnote " +
                ", UNNEST(ARRAY[@billdetalitemid]) as billdetalitemid " +
                ", UNNEST(ARRAY[@billdetaldate]) as billdetaldate " +
                ", UNNEST(ARRAY[@billdetalitemcode]) as billdetalitemcode " +
                ", UNNEST(ARRAY[@billdetalitempricevat]) as billdetalitempricevat " +
                ", UNNEST(ARRAY[@billdetalitemtotalamountvat]) as billdetalitemtotalamountvat " +
                ", UNNEST(ARRAY[@billdetalpayed]) as billdetalpayed " +
                ", UNNEST(ARRAY[@bd_canpay]) as bd_canpay " +
                ", UNNEST(ARRAY[@billdetal_masterid]) as billdetal_masterid " +
                ", UNNEST(ARRAY[@contractdataid]) as contractdataid " +
                ", UNNEST(ARRAY[@tenderid]) as tenderid " +
                ", UNNEST(ARRAY[@invoice]) as invoice " +
                ", UNNEST(ARRAY[@billdetal_ownerid]) as billdetal_ownerid  FROM (SELECT billid FROM rbill) as xara RETURNING billid, billdetalid;";

            // Only these bill properties become scalar parameters. The reflection loop skips
            // everything else, including the bill's own plural array properties, which keeps them
            // apart from the singular line arrays added next.
            string[] strings = new string[] { "billid", "billdate", "billbuyer", "billphonenumber", "billaddress", "invoicepaymethod", "invoicebanknumber", "billuserid", "billusername", "billtotalamount", "billimportagentgroupid", "billimportagentid", "billimportagentname", "billimportagentgroupname", "billusedate", "billbuyercode", "billbuyerage", "billcash", "billchange", "billtransfer", "billprescriptionid", "billprescriptiondata", "billnote", "invoicebankcode", "billqrkey", "billtypeid", "supplierid", "sp_suppliercode", "sp_suppliername", "representid", "rp_representcode", "rp_representname", "billtotalamountvat", "billusecode", "bill_masterid", "warehouseid", "syncid", "invoicetotal", "billtaxcode", "billbuyercccd", "billcompanyname", "billcontractid" };
            var parameter = new DynamicParameters();
            var Fields = bill.GetType().GetProperties();
           
            // GetValue reads through the property getters, so each parameter is the bill's current
            // state. billchange, for example, carries whatever the cash setters last computed.
            foreach (var field in Fields)
            {
                if (strings.Contains(field.Name))
                    parameter.Add(field.Name, field.GetValue(bill));
            }
            // Each line column is sent as one array projected from billdetals in the same order,
            // so element i of every array belongs to the same line. A null billdetals list throws
            // here, before any connection is opened.
            parameter.Add("billdetalid", bill.billdetals.Select(x => x.billdetalid).ToArray());
            parameter.Add("billdetalordernumber", bill.billdetals.Select(x => x.billdetalordernumber).ToArray());
            parameter.Add("billdetalitemname", bill.billdetals.Select(x => x.billdetalitemname).ToArray());
            parameter.Add("billdetalitemunit", bill.billdetals.Select(x => x.billdetalitemunit).ToArray());
            parameter.Add("billdetalitemquantity", bill.billdetals.Select(x => x.billdetalitemquantity).ToArray());
            parameter.Add("billdetalitemprice", bill.billdetals.Select(x => x.billdetalitemprice).ToArray());
            parameter.Add("billdetalitemtotalamount", bill.billdetals.Select(x => x.billdetalitemtotalamount).ToArray());
            parameter.Add("billdetalstoredetalid", bill.billdetals.Select(x => x.billdetalstoredetalid).ToArray());
            parameter.Add("billdetalnote", bill.billdetals.Select(x => x.billdetalnote).ToArray());
            parameter.Add("billdetalitemid", bill.billdetals.Select(x => x.billdetalitemid).ToArray());
            parameter.Add("billdetaldate", bill.billdetals.Select(x => x.billdetaldate).ToArray());
            parameter.Add("billdetalitemcode", bill.billdetals.Select(x => x.billdetalitemcode).ToArray());
            parameter.Add("billdetalitempricevat", bill.billdetals.Select(x => x.billdetalitempricevat).ToArray());
            parameter.Add("billdetalitemtotalamountvat", bill.billdetals.Select(x => x.billdetalitemtotalamountvat).ToArray());
            parameter.Add("billdetalpayed", bill.billdetals.Select(x => x.billdetalpayed).ToArray());
            parameter.Add("bd_canpay", bill.billdetals.Select(x => x.bd_canpay).ToArray());
            parameter.Add("billdetal_masterid", bill.billdetals.Select(x => x.billdetal_masterid).ToArray());
            parameter.Add("contractdataid", bill.billdetals.Select(x => x.contractdataid).ToArray());
            parameter.Add("tenderid", bill.billdetals.Select(x => x.tenderid).ToArray());
            parameter.Add("invoice", bill.billdetals.Select(x => x.invoice).ToArray());
            parameter.Add("billdetal_ownerid", bill.billdetals.Select(x => x.billdetal_ownerid).ToArray());
            using (NpgsqlConnection dcCore = medicine.DataContext.dcCore.Connect())
            {
                dcCore.Execute(sql, parameter);

            }
            return true;
        }

        /// <summary>
        /// Reads batches by id from dcbanhang. Core_GetStoredetals runs the identical query against
        /// dcCore. An empty id array returns no rows.
        /// </summary>
        public static IEnumerable<tb_storedetal> GetStoredetals(Guid[] storedetalids)
        {
            string sql = "SELECT * FROM tb_storedetal where storedetalid = any(@storedetalids);";
            using (NpgsqlConnection db = medicine.DataContext.dcbanhang.Connect())
            {
                var response = db.Query<tb_storedetal>(sql, new { storedetalids = storedetalids });
                return response;
            }
        }
        /// <summary>
        /// Same lookup as GetStoredetals, against dcCore; the result is buffered before the
        /// connection closes.
        /// </summary>
        public static IEnumerable<tb_storedetal> Core_GetStoredetals(Guid[] storedetalids)
        {
            string sql = "SELECT * FROM tb_storedetal where storedetalid = any(@storedetalids);";
            using (NpgsqlConnection db = medicine.DataContext.dcCore.Connect())
            {
                var response = db.Query<tb_storedetal>(sql, new { storedetalids = storedetalids });
                return response;
            }
        }

        /// <summary>
        /// Upserts a batch into dcCore keyed on storedetalid. A new batch is inserted with every
        /// listed column. An existing one has only its total, remaining and locked quantities
        /// replaced, so price, supplier or expiry values that differ are not carried over by this
        /// call.
        /// </summary>
        public static void updateStoredetalDongBo(tb_storedetal storedetal)
        {
            string sql = "INSERT INTO public.tb_storedetal(storedetalid, warehouseid, sd_itemid, sd_itemregistrationnumber, sd_itemexpiry, sd_itemquantity, sd_itemremainingquantity, storedetadate, storedetanote, sd_itemseries, sd_itemsellprice, sd_supplierid, sd_representid, sd_itempricevat, storedetal_masterid, sd_contractdataid, storedetal_ownerid, sd_itemlockquantity, storedetaltypeid) VALUES (@storedetalid, @warehouseid, @sd_itemid, @sd_itemregistrationnumber, @sd_itemexpiry, @sd_itemquantity, @sd_itemremainingquantity, @storedetadate, @storedetanote, @sd_itemseries, @sd_itemsellprice, @sd_supplierid, @sd_representid, @sd_itempricevat, @storedetal_masterid, @sd_contractdataid, @storedetal_ownerid, @sd_itemlockquantity, @storedetaltypeid) ON CONFLICT (storedetalid) DO UPDATE SET sd_itemquantity = excluded.sd_itemquantity, sd_itemremainingquantity = excluded.sd_itemremainingquantity, sd_itemlockquantity = excluded.sd_itemlockquantity;";
            using (NpgsqlConnection dcCore = medicine.DataContext.dcCore.Connect())
            {
                dcCore.Execute(sql, storedetal);
            }
        }

        /// <summary>
        /// Same upsert against dcBaoCao, without the sd_itemseries column. The local variable is
        /// named dcCore, but the connection comes from dcBaoCao.
        /// </summary>
        public static void updateStoredetalBenhVien(tb_storedetal storedetal)
        {
            string sql = "INSERT INTO public.tb_storedetal(storedetalid, warehouseid, sd_itemid, sd_itemregistrationnumber, sd_itemexpiry, sd_itemquantity, sd_itemremainingquantity, storedetadate, storedetanote, sd_itemsellprice, sd_supplierid, sd_representid, sd_itempricevat, storedetal_masterid, sd_contractdataid, storedetal_ownerid, sd_itemlockquantity, storedetaltypeid) VALUES (@storedetalid, @warehouseid, @sd_itemid, @sd_itemregistrationnumber, @sd_itemexpiry, @sd_itemquantity, @sd_itemremainingquantity, @storedetadate, @storedetanote, @sd_itemsellprice, @sd_supplierid, @sd_representid, @sd_itempricevat, @storedetal_masterid, @sd_contractdataid, @storedetal_ownerid, @sd_itemlockquantity, @storedetaltypeid) ON CONFLICT (storedetalid) DO UPDATE SET sd_itemquantity = excluded.sd_itemquantity, sd_itemremainingquantity = excluded.sd_itemremainingquantity, sd_itemlockquantity = excluded.sd_itemlockquantity;";
            using (NpgsqlConnection dcCore = medicine.DataContext.dcBaoCao.Connect())
            {
                dcCore.Execute(sql, storedetal);
            }
        }

        /// <summary>
        /// Deletes batches whose sd_contractdataid is the empty Guid from dcbanhang. With quantity
        /// true, the id list is ignored and every such batch is deleted. With the default false,
        /// only listed batches with exactly 0 remaining are removed. Example: for ids {A, B}, where
        /// A has 0 left and B has 3, only A is deleted.
        /// </summary>
        public static void DeleteStoredetals(Guid[] sdids, bool quantity = false)
        {
            string sql = "DELETE FROM tb_storedetal where sd_contractdataid = '00000000-0000-0000-0000-000000000000'";
            if (quantity)
            {
                sql = sql + ";";
            }
            else
            {
                sql = sql + " and sd_itemremainingquantity = 0 and storedetalid = ANY(@sdids);";
            }
            using (NpgsqlConnection db = medicine.DataContext.dcbanhang.Connect())
            {
                var response = db.Execute(sql, new { sdids = sdids });
            }
        }
        /// <summary>
        /// Returns every dcbanhang batch whose sd_contractdataid is the empty Guid, which is the
        /// same set DeleteStoredetals works on.
        /// </summary>
        public static IEnumerable<tb_storedetal> GetStoredetalDangCon()
        {
            string sql = "SELECT * FROM tb_storedetal where sd_contractdataid = '00000000-0000-0000-0000-000000000000';";
            using (NpgsqlConnection db = medicine.DataContext.dcbanhang.Connect())
            {
                var response = db.Query<tb_storedetal>(sql);
                return response;
            }
        }
        /// <summary>
        /// Copies a bill and its lines into dcBaoCao under their existing ids. The statement stores
        /// billtotalamountvat in the billtotalamount column, and each line's ...vat price and total
        /// in the plain price and total columns. dcBaoCao therefore holds the ...vat figures as its
        /// main amounts.
        /// </summary>
        public static bool insertBillBenhVienAsync(tb_bill bill)
        {

            string sql =
                "WITH rows AS (INSERT INTO tb_bill(billid, billdate, billbuyer, billphonenumber, billaddress, invoicepaymethod, invoicebanknumber, billuserid, billusername, billtotalamount, billimportagentgroupid, billimportagentid, billimportagentname, billusedate, billimportagentgroupname, billbuyercode, billbuyerage, billcash, billchange, billtransfer, billprescriptionid, billprescriptiondata, billnote, invoicebankcode, billqrkey, billtypeid, supplierid, sp_suppliercode, sp_suppliername, billusecode, bill_masterid, warehouseid, invoicetotal)  VALUES(@billid, @billdate, @billbuyer, @billphonenumber, @billaddress, @invoicepaymethod, @invoicebanknumber, @billuserid, @billusername, @billtotalamountvat, @billimportagentgroupid, @billimportagentid, @billimportagentname, @billusedate, @billimportagentgroupname, @billbuyercode, @billbuyerage, @billcash, @billchange, @billtransfer, @billprescriptionid, @billprescriptiondata, @billnote, @invoicebankcode, @billqrkey, @billtypeid, @supplierid, @sp_suppliercode, @sp_suppliername, @billusecode, @bill_masterid, @warehouseid, @invoicetotal) RETURNING billid)  INSERT INTO public.tb_billdetal( billid, billdetalid, billdetalordernumber, billdetalitemname, billdetalitemunit, billdetalitemquantity, billdetalitemprice, billdetalitemtotalamount, billdetalstoredetalid, billdetalnote, billdetalitemid, billdetaldate, billdetalitemcode, billdetalpayed, bd_canpay, billdetal_masterid, contractdataid, tenderid) SELECT billid, UNNEST(ARRAY[@billdetalid]) as billdetalid, UNNEST(ARRAY[@billdetalordernumber]) as billdetalordernumber, UNNEST(ARRAY[@billdetalitemname]) as billdetalitemname, UNNEST(ARRAY[@billdetalitemunit]) as billdetalitemunit, UNNEST(ARRAY[@billdetalitemquantity]) as billdetalitemquantity, UNNEST(ARRAY[@billdetalitempricevat]) as billdetalitemprice, UNNEST(ARRAY[@billdetalitemtotalamountvat]) as billdetalitemtotalamount, UNNEST(ARRAY[@billdetalstoredetalid]) as billdetalstoredetalid, UNNEST(ARRAY[@billdetalnote]) as billdetalnote, UNNEST(ARRAY[@billdetalitemid]) as billdetalitemid, UNNEST(ARRAY[@billdetaldate]) as billdetaldate, UNNEST(ARRAY[@billdetalitemcode]) as billdetalitemcode, UNNEST(ARRAY[@billdetalpayed]) as billdetalpayed, UNNEST(ARRAY[@bd_canpay]) as bd_canpay, UNNEST(ARRAY[@billdetal_masterid]) as billdetal_masterid, UNNEST(ARRAY[@contractdataid]) as contractdataid, UNNEST(ARRAY[@tenderid]) as tenderid FROM (SELECT billid FROM rows) as xara RETURNING billid, billdetalid, billdetalstoredetalid, billdetalitemid, billdetalitemquantity;";

            var parameter = new DynamicParameters();
            var Fields = bill.GetType().GetProperties();
            foreach (var field in Fields)
            {
                // Every other public property, scalar or array, is added by name. The SQL only
                // reads the names it mentions, and the line arrays are added separately below.
                if (!(new string[] { "billdetals", "bills" }.Contains(field.Name)))
                    parameter.Add(field.Name, field.GetValue(bill));
            }
            parameter.Add("billdetalid", bill.billdetals.Select(x => x.billdetalid).ToArray());
            parameter.Add("billdetalordernumber", bill.billdetals.Select(x => x.billdetalordernumber).ToArray());
            parameter.Add("billdetalitemname", bill.billdetals.Select(x => x.billdetalitemname).ToArray());
            parameter.Add("billdetalitemunit", bill.billdetals.Select(x => x.billdetalitemunit).ToArray());
            parameter.Add("billdetalitemquantity", bill.billdetals.Select(x => x.billdetalitemquantity).ToArray());
            parameter.Add("billdetalitempricevat", bill.billdetals.Select(x => x.billdetalitempricevat).ToArray());
            parameter.Add("billdetalitemtotalamountvat", bill.billdetals.Select(x => x.billdetalitemtotalamountvat).ToArray());
            parameter.Add("billdetalstoredetalid", bill.billdetals.Select(x => x.billdetalstoredetalid).ToArray());
            parameter.Add("billdetalnote", bill.billdetals.Select(x => x.billdetalnote).ToArray());
            parameter.Add("billdetalitemid", bill.billdetals.Select(x => x.billdetalitemid).ToArray());
            parameter.Add("billdetaldate", bill.billdetals.Select(x => x.billdetaldate).ToArray());
            parameter.Add("billdetalitemcode", bill.billdetals.Select(x => x.billdetalitemcode).ToArray());
            parameter.Add("billdetalpayed", bill.billdetals.Select(x => x.billdetalpayed).ToArray());
            parameter.Add("bd_canpay", bill.billdetals.Select(x => x.bd_canpay).ToArray());
            parameter.Add("billdetal_masterid", bill.billdetals.Select(x => x.billdetal_masterid).ToArray());
            parameter.Add("billdetal_paid", bill.billdetals.Select(x => x.billdetal_paid).ToArray());
            parameter.Add("contractdataid", bill.billdetals.Select(x => x.contractdataid).ToArray());
            parameter.Add("tenderid", bill.billdetals.Select(x => x.tenderid).ToArray());
            using (NpgsqlConnection dcBaoCao = medicine.DataContext.dcBaoCao.Connect())
            {
                // The affected count comes from the top-level line INSERT. A bill with no lines
                // therefore returns false even though the bill row itself was written.
                var affected = dcBaoCao.Execute(sql, parameter);
                return affected > 0;
            }
        }
        /// <summary>
        /// Sets the represent on one bill in dcCore and on every batch its lines point to, using
        /// two statements sent in one command. The represent values come from the represent object;
        /// only billid is read from the bill.
        /// </summary>
        public static void updateRepresent(tb_bill bill, tb_represent represent)
        {
            string sql = "UPDATE tb_bill SET representid = @representid, rp_representcode = @representcode, rp_representname = @representname WHERE billid = @billid; update tb_storedetal set sd_representid = @representid where storedetalid in (select billdetalstoredetalid from tb_billdetal where billid = @billid);";

            using (NpgsqlConnection db = medicine.DataContext.dcCore.Connect())
            {
                db.Execute(sql, new { billid = bill.billid, representid = represent.representid, representcode = represent.representcode, representname = represent.representname });
            }
        }

        /// <summary>
        /// Inserts a sale (type 1) or a type-2 bill with its lines, and moves the referenced
        /// batches' remaining quantity in the same statement. Any other billtypeid shows a message
        /// box and returns no rows without touching the database; a failed statement also returns
        /// no rows, which the callers (rs.Any()) report as not saved.
        /// </summary>
        public static IEnumerable<tb_billdetal> insertBillBanHang(tb_bill bill, List<tb_billdetal> billdetals)
        {
            // Only types 1 and 2 have a stock rule below. Any other type returns before the line
            // arrays are built or any SQL is assembled.
            if (!(new int[] { 1, 2 }).Contains(bill.billtypeid))
            {
                System.Windows.MessageBox.Show("Không đúng loại bill!!!!");
                return Enumerable.Empty<tb_billdetal>();
            }
            // The arrays are built from the billdetals argument, not from bill.billdetals, in list
            // order; each list element becomes one row inserted by ins2.
            bill.billdetalordernumbers = billdetals.Select(x => x.billdetalordernumber).ToArray();
            bill.billdetalitemnames = billdetals.Select(x => x.billdetalitemname).ToArray();
            bill.billdetalitemunits = billdetals.Select(x => x.billdetalitemunit).ToArray();
            bill.billdetalitemquantitys = billdetals.Select(x => x.billdetalitemquantity).ToArray();
            bill.billdetalitemprices = billdetals.Select(x => x.billdetalitemprice).ToArray();
            bill.billdetalitemtotalamounts = billdetals.Select(x => x.billdetalitemtotalamount).ToArray();
            bill.billdetalstoredetalids = billdetals.Select(x => x.billdetalstoredetalid).ToArray();
            bill.billdetalnotes = billdetals.Select(x => x.billdetalnote).ToArray();
            bill.billdetalitemids = billdetals.Select(x => x.billdetalitemid).ToArray();
            bill.billdetalitemcodes = billdetals.Select(x => x.billdetalitemcode).ToArray();
            // The ...vat arrays are filled only when the statement below adds the matching columns
            // under the same applicationType test. Otherwise they are left as they were and the
            // SQL never references them.
            if (Account.applicationType == 1)
            {
                bill.billdetalitempricevats = billdetals.Select(x => x.billdetalitempricevat).ToArray();
                bill.billdetalitemtotalamountvats = billdetals.Select(x => x.billdetalitemtotalamountvat).ToArray();
            }
            bill.contractdataids = billdetals.Select(x => x.contractdataid).ToArray();
            // The bill column list, its VALUES list and the line column list all grow under the
            // same applicationType test. Each added column has its parameter inserted at the same
            // position. Changing one branch without the matching branches misaligns columns and
            // values.
            string sql =
                "WITH rows AS (INSERT INTO tb_bill( billbuyer, billphonenumber, billaddress, invoicepaymethod, invoicebanknumber, billuserid, billusername, billtotalamount, billimportagentgroupid, billimportagentid, billimportagentname, billusedate, billusecode, billimportagentgroupname, billbuyercode, billbuyerage, billcash, billchange, billtransfer, billprescriptionid, billprescriptiondata, billnote, invoicebankcode, billqrkey, billtypeid, supplierid, sp_suppliercode, sp_suppliername";
            if (Account.applicationType == 1)
            {
                sql = sql + ", representid, rp_representcode, rp_representname, billtotalamountvat";
            }
            sql = sql + ", warehouseid)  VALUES( @billbuyer, @billphonenumber, @billaddress, @invoicepaymethod, @invoicebanknumber, @billuserid, @billusername, @billtotalamount, @billimportagentgroupid, @billimportagentid, @billimportagentname, @billusedate, @billusecode, @billimportagentgroupname, @billbuyercode, @billbuyerage, @billcash, @billchange, @billtransfer, @billprescriptionid, @billprescriptiondata, @billnote, @invoicebankcode, @billqrkey, @billtypeid, @supplierid, @sp_suppliercode, @sp_suppliername";
            if (Account.applicationType == 1)
                 sql = sql + ", @representid, @rp_representcode, @rp_representname, @billtotalamountvat";
            // rows returns the new billid, which ins2 repeats on every unnested line. billid and
            // billdetalid are not supplied by this statement, so they come from the database
            // rather than from the bill object.
            sql = sql + ", @warehouseid) RETURNING billid) " +
                ", ins2 AS (INSERT INTO tb_billdetal(billid, billdetalordernumber, billdetalitemname, billdetalitemunit, billdetalitemquantity, billdetalitemprice, billdetalitemtotalamount, billdetalstoredetalid, billdetalnote, billdetalitemid, billdetalitemcode";
            if (Account.applicationType == 1)
                sql = sql + ", billdetalitempricevat, billdetalitemtotalamountvat";
            sql = sql + ", contractdataid) SELECT billid, UNNEST(ARRAY[@billdetalordernumbers]) as billdetalordernumber, UNNEST(ARRAY[@billdetalitemnames]) as billdetalitemname, UNNEST(ARRAY[@billdetalitemunits]) as billdetalitemunit, UNNEST(ARRAY[@billdetalitemquantitys]) as billdetalitemquantity, UNNEST(ARRAY[@billdetalitemprices]) as billdetalitemprice, UNNEST(ARRAY[@billdetalitemtotalamounts]) as billdetalitemtotalamount, UNNEST(ARRAY[@billdetalstoredetalids]) as billdetalstoredetalid, UNNEST(ARRAY[@billdetalnotes]) as billdetalnote, UNNEST(ARRAY[@billdetalitemids]) as billdetalitemid,  UNNEST(ARRAY[@billdetalitemcodes]) as billdetalitemcode,  ";
            if (Account.applicationType == 1)
            {
                sql = sql + "UNNEST(ARRAY[@billdetalitempricevats]) as billdetalitempricevat, UNNEST(ARRAY[@billdetalitemtotalamountvats]) as billdetalitemtotalamountvat, ";
            }
            sql = sql + "UNNEST(ARRAY[@contractdataids]) as contractdataid FROM (SELECT billid FROM rows) as xara RETURNING billid, billdetalid, billdetalstoredetalid, billdetalitemid, billdetalitemquantity) ";
            // Type 2 adds each line's quantity back to its batch, and type 1 subtracts it. A batch
            // with 10 left becomes 13 after a type 2 line of 3 and 7 after a type 1 line of 3. The
            // returned rows come from this UPDATE, so a line whose billdetalstoredetalid matches
            // no batch is inserted but missing from the result.
            if (bill.billtypeid == 2)
                sql = sql + "UPDATE tb_storedetal SET sd_itemremainingquantity = sd_itemremainingquantity + ins2.billdetalitemquantity FROM ins2 WHERE storedetalid = billdetalstoredetalid RETURNING billid, billdetalid, billdetalstoredetalid, billdetalitemid, billdetalitemquantity;";

            if (bill.billtypeid == 1)
                sql = sql + "UPDATE tb_storedetal SET sd_itemremainingquantity = sd_itemremainingquantity - ins2.billdetalitemquantity FROM ins2 WHERE storedetalid = billdetalstoredetalid RETURNING billid, billdetalid, billdetalstoredetalid, billdetalitemid, billdetalitemquantity;";
            // dcCore.query reports success through its return value and the rows through result.
            // Its false case is turned into an empty sequence here.
            if (dcCore.query<tb_billdetal>(sql, out var result, bill))
            {
                return result;
            }
            return Enumerable.Empty<tb_billdetal>();
        }

        /// <summary>
        /// Inserts a bill and its lines on dcCore without touching stock, taking billdate from the
        /// bill. It accepts any billtypeid. When the query fails it returns null rather than an
        /// empty sequence, so callers must check for null.
        /// </summary>
        public static IEnumerable<tb_billdetal> insertBill(tb_bill bill, List<tb_billdetal> billdetals)
        {
            bill.billdetalordernumbers = billdetals.Select(x => x.billdetalordernumber).ToArray();
            bill.billdetalitemnames = billdetals.Select(x => x.billdetalitemname).ToArray();
            bill.billdetalitemunits = billdetals.Select(x => x.billdetalitemunit).ToArray();
            bill.billdetalitemquantitys = billdetals.Select(x => x.billdetalitemquantity).ToArray();
            bill.billdetalitemprices = billdetals.Select(x => x.billdetalitemprice).ToArray();
            bill.billdetalitemtotalamounts = billdetals.Select(x => x.billdetalitemtotalamount).ToArray();
            bill.billdetalstoredetalids = billdetals.Select(x => x.billdetalstoredetalid).ToArray();
            bill.billdetalnotes = billdetals.Select(x => x.billdetalnote).ToArray();
            bill.billdetalitemids = billdetals.Select(x => x.billdetalitemid).ToArray();
            bill.billdetalitemcodes = billdetals.Select(x => x.billdetalitemcode).ToArray();
            if (Account.applicationType == 1)
            {
                bill.billdetalitempricevats = billdetals.Select(x => x.billdetalitempricevat).ToArray();
                bill.billdetalitemtotalamountvats = billdetals.Select(x => x.billdetalitemtotalamountvat).ToArray();
            }
            // contractdataids is filled for every application type because the contractdataid
            // column is always part of the line insert.
            bill.contractdataids = billdetals.Select(x => x.contractdataid).ToArray();
            string sql =
                "WITH rows AS (INSERT INTO tb_bill( billbuyer, billdate, billphonenumber, billaddress, invoicepaymethod, invoicebanknumber, billuserid, billusername, billtotalamount, billimportagentgroupid, billimportagentid, billimportagentname, billusedate, billusecode, billimportagentgroupname, billbuyercode, billbuyerage, billcash, billchange, billtransfer, billprescriptionid, billprescriptiondata, billnote, invoicebankcode, billqrkey, billtypeid, supplierid, sp_suppliercode, sp_suppliername";
            if (Account.applicationType == 1)
            {
                sql = sql + ", representid, rp_representcode, rp_representname, billtotalamountvat";
            }
            sql = sql + ", warehouseid)  VALUES( @billbuyer, @billdate, @billphonenumber, @billaddress, @invoicepaymethod, @invoicebanknumber, @billuserid, @billusername, @billtotalamount, @billimportagentgroupid, @billimportagentid, @billimportagentname, @billusedate, @billusecode, @billimportagentgroupname, @billbuyercode, @billbuyerage, @billcash, @billchange, @billtransfer, @billprescriptionid, @billprescriptiondata, @billnote, @invoicebankcode, @billqrkey, @billtypeid, @supplierid, @sp_suppliercode, @sp_suppliername";
            if (Account.applicationType == 1) sql = sql + ", @representid, @rp_representcode, @rp_representname, @billtotalamountvat";
            sql = sql + ", @warehouseid) RETURNING billid) "
                + " INSERT INTO tb_billdetal(billid, billdetalordernumber, billdetalitemname, billdetalitemunit, billdetalitemquantity, billdetalitemprice, billdetalitemtotalamount, billdetalstoredetalid, billdetalnote, billdetalitemid, billdetalitemcode";
            if (Account.applicationType == 1) sql = sql + ", billdetalitempricevat, billdetalitemtotalamountvat";

            sql = sql + ", contractdataid) SELECT billid, UNNEST(ARRAY[@billdetalordernumbers]) as billdetalordernumber, UNNEST(ARRAY[@billdetalitemnames]) as billdetalitemname, UNNEST(ARRAY[@billdetalitemunits]) as billdetalitemunit, UNNEST(ARRAY[@billdetalitemquantitys]) as billdetalitemquantity, UNNEST(ARRAY[@billdetalitemprices]) as billdetalitemprice, UNNEST(ARRAY[@billdetalitemtotalamounts]) as billdetalitemtotalamount, UNNEST(ARRAY[@billdetalstoredetalids]) as billdetalstoredetalid, UNNEST(ARRAY[@billdetalnotes]) as billdetalnote, UNNEST(ARRAY[@billdetalitemids]) as billdetalitemid,  UNNEST(ARRAY[@billdetalitemcodes]) as billdetalitemcode,  ";
            if (Account.applicationType == 1)
            {
                sql = sql + "UNNEST(ARRAY[@billdetalitempricevats]) as billdetalitempricevat, UNNEST(ARRAY[@billdetalitemtotalamountvats]) as billdetalitemtotalamountvat, ";
            }
            // Each returned row carries the database-assigned billid and billdetalid of one line,
            // together with its batch, item and quantity.
            sql = sql + "UNNEST(ARRAY[@contractdataids]) as contractdataid FROM (SELECT billid FROM rows) as xara RETURNING billid, billdetalid, billdetalstoredetalid, billdetalitemid, billdetalitemquantity;";

            if (dcCore.query<tb_billdetal>(sql, out var result, bill))
            {
                return result;
            }
            // Failure gives null, unlike insertBillBanHang, which returns an empty sequence.
            return null;
        }
        /// <summary>
        /// Like insertBill, but it also writes bill_masterid on the bill and billdetal_masterid on
        /// each line, linking the new rows to an earlier bill and its lines. It returns null on
        /// failure.
        /// </summary>
        public static IEnumerable<tb_billdetal> insertBillWithBilldate(tb_bill bill, List<tb_billdetal> billdetals)
        {
            bill.billdetalordernumbers = billdetals.Select(x => x.billdetalordernumber).ToArray();
            bill.billdetalitemnames = billdetals.Select(x => x.billdetalitemname).ToArray();
            bill.billdetalitemunits = billdetals.Select(x => x.billdetalitemunit).ToArray();
            bill.billdetalitemquantitys = billdetals.Select(x => x.billdetalitemquantity).ToArray();
            bill.billdetalitemprices = billdetals.Select(x => x.billdetalitemprice).ToArray();
            bill.billdetalitemtotalamounts = billdetals.Select(x => x.billdetalitemtotalamount).ToArray();
            bill.billdetalstoredetalids = billdetals.Select(x => x.billdetalstoredetalid).ToArray();
            bill.billdetalnotes = billdetals.Select(x => x.billdetalnote).ToArray();
            bill.billdetalitemids = billdetals.Select(x => x.billdetalitemid).ToArray();
            bill.billdetalitemcodes = billdetals.Select(x => x.billdetalitemcode).ToArray();
            // billdetalids carries each line's billdetal_masterid here, not its own id. The SQL
            // unnests it into the billdetal_masterid column.
            bill.billdetalids = billdetals.Select(x => x.billdetal_masterid).ToArray();
            if (Account.applicationType == 1)
            {
                bill.billdetalitempricevats = billdetals.Select(x => x.billdetalitempricevat).ToArray();
                bill.billdetalitemtotalamountvats = billdetals.Select(x => x.billdetalitemtotalamountvat).ToArray();
            }
            bill.contractdataids = billdetals.Select(x => x.contractdataid).ToArray();
            string sql =
                "WITH rows AS (INSERT INTO tb_bill( billdate, bill_masterid, billbuyer, billphonenumber, billaddress, invoicepaymethod, invoicebanknumber, billuserid, billusername, billtotalamount, billimportagentgroupid, billimportagentid, billimportagentname, billusedate, billusecode, billimportagentgroupname, billbuyercode, billbuyerage, billcash, billchange, billtransfer, billprescriptionid, billprescriptiondata, billnote, invoicebankcode, billqrkey, billtypeid, supplierid, sp_suppliercode, sp_suppliername";
            if (Account.applicationType == 1)
            {
                sql = sql + ", representid, rp_representcode, rp_representname, billtotalamountvat";
            }
            sql = sql + ", warehouseid)  VALUES( @billdate, @bill_masterid, @billbuyer, @billphonenumber, @billaddress, @invoicepaymethod, @invoicebanknumber, @billuserid, @billusername, @billtotalamount, @billimportagentgroupid, @billimportagentid, @billimportagentname, @billusedate, @billusecode, @billimportagentgroupname, @billbuyercode, @billbuyerage, @billcash, @billchange, @billtransfer, @billprescriptionid, @billprescriptiondata, @billnote, @invoicebankcode, @billqrkey, @billtypeid, @supplierid, @sp_suppliercode, @sp_suppliername";
            if (Account.applicationType == 1) sql = sql + ", @representid, @rp_representcode, @rp_representname, @billtotalamountvat";
            sql = sql + ", @warehouseid) RETURNING billid) "
                + " INSERT INTO tb_billdetal(billid, billdetalordernumber, billdetalitemname, billdetalitemunit, billdetalitemquantity, billdetalitemprice, billdetalitemtotalamount, billdetalstoredetalid, billdetalnote, billdetalitemid, billdetal_masterid, billdetalitemcode";
            if (Account.applicationType == 1) sql = sql + ", billdetalitempricevat, billdetalitemtotalamountvat";
            sql = sql + ", contractdataid) SELECT billid, UNNEST(ARRAY[@billdetalordernumbers]) as billdetalordernumber, UNNEST(ARRAY[@billdetalitemnames]) as billdetalitemname, UNNEST(ARRAY[@billdetalitemunits]) as billdetalitemunit, UNNEST(ARRAY[@billdetalitemquantitys]) as billdetalitemquantity, UNNEST(ARRAY[@billdetalitemprices]) as billdetalitemprice, UNNEST(ARRAY[@billdetalitemtotalamounts]) as billdetalitemtotalamount, UNNEST(ARRAY[@billdetalstoredetalids]) as billdetalstoredetalid, UNNEST(ARRAY[@billdetalnotes]) as billdetalnote, UNNEST(ARRAY[@billdetalitemids]) as billdetalitemid,  UNNEST(ARRAY[@billdetalids]) as billdetal_masterid,  UNNEST(ARRAY[@billdetalitemcodes]) as billdetalitemcode,  ";
            if (Account.applicationType == 1)
            {
                sql = sql + "UNNEST(ARRAY[@billdetalitempricevats]) as billdetalitempricevat, UNNEST(ARRAY[@billdetalitemtotalamountvats]) as billdetalitemtotalamountvat, ";
            }
            sql = sql + "UNNEST(ARRAY[@contractdataids]) as contractdataid FROM (SELECT billid FROM rows) as xara RETURNING billid, billdetalid, billdetalstoredetalid, billdetalitemid, billdetalitemquantity;";

            if (dcCore.query<tb_billdetal>(sql, out var result, bill))
            {
                return result;
            }
            return null;
        }
        /// <summary>
        /// Records an import in one statement on a fresh connection. The statement inserts the
        /// bill, one new batch per line, an optional type 5 payment bill and the bill lines
        /// pointing at their batches, and it raises each contract line's imported quantity.
        /// bill.billdetals must be set and is the only source of line data.
        /// </summary>
        public static IEnumerable<tb_billdetal> insertBillNhaphang(tb_bill bill)

        {
            // Whitelist of bill properties sent as scalar parameters. Every bill column in the
            // statement, and bill_paid for the payment bill, comes from this set; fields outside
            // it, such as billbuyer, are never sent.
            string[] strings = new string[] { "invoicepaymethod", "invoicebanknumber", "billuserid", "billusername", "billtotalamount", "billusedate", "billusecode", "billbuyercode", "billbuyerage", "billcash", "billchange", "billtransfer", "billnote", "invoicebankcode", "billqrkey", "billtypeid", "supplierid", "sp_suppliercode", "sp_suppliername", "representid", "rp_representcode", "rp_representname", "billtotalamountvat", "warehouseid", "invoicetotal", "billcontractid", "bill_paid" };
            // Totals are recomputed from the lines before reflection reads them. With
            // applicationType 1 the plain and ...vat totals are kept apart; otherwise the ...vat
            // line totals become billtotalamount. Example: lines of 100000/110000 and 50000/55000
            // give 150000 and 165000 under type 1, but billtotalamount 165000 otherwise.
            if (Account.applicationType == 1)
            {
                bill.billtotalamount = bill.billdetals.Sum(x => x.billdetalitemtotalamount);
                bill.billtotalamountvat = bill.billdetals.Sum(x => x.billdetalitemtotalamountvat);
            }
            else
            {
                bill.billtotalamount = bill.billdetals.Sum(x => x.billdetalitemtotalamountvat);
            }
            var parameter = new DynamicParameters();
            var Fields = bill.GetType().GetProperties();
            foreach (var field in Fields)
            {
                if (strings.Contains(field.Name))
                    parameter.Add(field.Name, field.GetValue(bill));
            }
            // Outside applicationType 1, the ...vat prices and totals are sent under the plain
            // names. The line rows and the batches' sd_itempricevat therefore receive those
            // figures.
            if(Account.applicationType == 1)
            {
                parameter.Add("billdetalitemprices", bill.billdetals.Select(x => x.billdetalitemprice).ToArray());
                parameter.Add("billdetalitemtotalamounts", bill.billdetals.Select(x => x.billdetalitemtotalamount).ToArray());
                parameter.Add("billdetalitempricevats", bill.billdetals.Select(x => x.billdetalitempricevat).ToArray());
                parameter.Add("billdetalitemtotalamountvats", bill.billdetals.Select(x => x.billdetalitemtotalamountvat).ToArray());
            }
            else
            {
                parameter.Add("billdetalitemprices", bill.billdetals.Select(x => x.billdetalitempricevat).ToArray());
                parameter.Add("billdetalitemtotalamounts", bill.billdetals.Select(x => x.billdetalitemtotalamountvat).ToArray());
            }
           
            // Sell prices go only to the new batches (sd_itemsellprice); the bill lines have no
            // column for them.
            parameter.Add("itemsellprices", bill.billdetals.Select(x => x.itemsellprice).ToArray());
            parameter.Add("billdetalordernumbers", bill.billdetals.Select(x => x.billdetalordernumber).ToArray());
            parameter.Add("billdetalitemnames", bill.billdetals.Select(x => x.billdetalitemname).ToArray());
            parameter.Add("billdetalitemunits", bill.billdetals.Select(x => x.billdetalitemunit).ToArray());
            parameter.Add("billdetalitemquantitys", bill.billdetals.Select(x => x.billdetalitemquantity).ToArray());
            // A new batch starts full, so its remaining quantity is the imported quantity.
            // Importing 20 units gives a batch with 20 of 20 left.
            parameter.Add("sd_itemremainingquantitys", bill.billdetals.Select(x => x.billdetalitemquantity).ToArray());
            parameter.Add("billdetalnotes", bill.billdetals.Select(x => x.billdetalnote).ToArray());
            parameter.Add("billdetalitemids", bill.billdetals.Select(x => x.billdetalitemid).ToArray());
            parameter.Add("sd_itemexpirys", bill.billdetals.Select(x => x.sd_itemexpiry).ToArray());
            parameter.Add("billdetalitemcodes", bill.billdetals.Select(x => x.billdetalitemcode).ToArray());
            parameter.Add("sd_itemregistrationnumbers", bill.billdetals.Select(x => x.sd_itemregistrationnumber).ToArray());
            parameter.Add("contractdataids", bill.billdetals.Select(x => x.contractdataid).ToArray());
            parameter.Add("tenderids", bill.billdetals.Select(x => x.tenderid).ToArray());
            string sql =
                "WITH rows2 AS (INSERT INTO tb_bill( invoicepaymethod, invoicebanknumber, billuserid, billusername, billtotalamount, billusedate, billusecode, billbuyercode, billbuyerage, billcash, billchange, billtransfer, billnote, invoicebankcode, billqrkey, billtypeid, supplierid, sp_suppliercode, sp_suppliername";
            if (Account.applicationType == 1) sql = sql + ", representid, rp_representcode, rp_representname, billtotalamountvat";
            sql = sql + ", warehouseid, invoicetotal, billcontractid)  VALUES(  @invoicepaymethod, @invoicebanknumber, @billuserid, @billusername, @billtotalamount, @billusedate, @billusecode, @billbuyercode, @billbuyerage, @billcash, @billchange, @billtransfer, @billnote, @invoicebankcode, @billqrkey, @billtypeid, @supplierid, @sp_suppliercode, @sp_suppliername";
            if (Account.applicationType == 1) sql = sql + ", @representid, @rp_representcode, @rp_representname, @billtotalamountvat";
            // rows2 returns the new import billid, which the payment bill and the line insert both
            // reuse.
            sql = sql + ", @warehouseid, @invoicetotal, @billcontractid) RETURNING billid) "
                + ", ins2 AS (INSERT INTO tb_storedetal(warehouseid, sd_itemid, sd_itemregistrationnumber, sd_itemexpiry, sd_itemquantity";
            if (Account.applicationType == 1) sql = sql + ", sd_representid, sd_itemseries";
            // ins2 inserts one batch per line in the bill's warehouse and under its supplier.
            // Under applicationType 1 it also stores the represent, puts the plain line price in
            // sd_itemseries and puts the ...vat price in sd_itempricevat.
            sql = sql + ", sd_itempricevat, sd_itemsellprice, sd_supplierid, sd_itemremainingquantity, sd_contractdataid) SELECT @warehouseid, UNNEST(ARRAY[@billdetalitemids]) as sd_itemid, UNNEST(ARRAY[@sd_itemregistrationnumbers]) as sd_itemregistrationnumber, UNNEST(ARRAY[@sd_itemexpirys]) as sd_itemexpiry, UNNEST(ARRAY[@billdetalitemquantitys]) as sd_itemquantity, ";
            if (Account.applicationType == 1)
            {
                sql = sql + "@representid as sd_representid, UNNEST(ARRAY[@billdetalitemprices]) as sd_itemseries, UNNEST(ARRAY[@billdetalitempricevats]) as sd_itempricevat, ";
            } else
            {
                sql = sql + "UNNEST(ARRAY[@billdetalitemprices]) as sd_itempricevat, ";
            }
            // INSERT ... SELECT matches columns by position, so the expression aliased
            // contractdataid still lands in sd_contractdataid. The returned item id and
            // registration number are what ins4 uses to find each line's batch.
            sql = sql + "UNNEST(ARRAY[@itemsellprices]) as sd_itemsellprice, @supplierid as sd_supplierid, UNNEST(ARRAY[@sd_itemremainingquantitys]) as sd_itemremainingquantity,UNNEST(ARRAY[@contractdataids]) as contractdataid returning storedetalid, sd_itemid, sd_itemregistrationnumber) ";
            // A positive bill_paid adds ins3: a type 5 bill whose bill_masterid is the new import
            // and whose total is bill_paid. getBillNhapByTime subtracts such children, so an
            // import of 1000000 with 400000 paid shows billcongno 600000.
            if(bill.bill_paid > 0)
            {
                sql = sql + ", ins3 AS (INSERT INTO tb_bill(bill_masterid, billuserid,billusername,billtotalamount,billtypeid, supplierid, sp_suppliercode, sp_suppliername";
                if (Account.applicationType == 1) 
                    sql = sql + ", representid, rp_representcode, rp_representname, billtotalamountvat";
                sql = sql +") SELECT billid, @billuserid,@billusername, @bill_paid, 5, @supplierid, @sp_suppliercode, @sp_suppliername";
                if (Account.applicationType == 1) 
                    sql = sql + ", @representid, @rp_representcode, @rp_representname, @bill_paid ";
                sql = sql + " from rows2 RETURNING billid) ";
            }
            // ins4 inserts the lines. rows2, which has one row, is joined with every new batch and
            // then with the unnested line data, keeping pairs whose item id and registration
            // number match. Each line's billdetalstoredetalid is therefore the storedetalid just
            // created for it.
            sql = sql + ", ins4 AS (INSERT INTO tb_billdetal(billid, billdetalordernumber, billdetalitemname, billdetalitemunit, billdetalitemquantity, billdetalitemprice, billdetalitemtotalamount, billdetalstoredetalid, billdetalnote, billdetalitemid, billdetalitemcode";
            if (Account.applicationType == 1) sql = sql + ", billdetalitempricevat, billdetalitemtotalamountvat";
            sql = sql + ", contractdataid, tenderid) SELECT billid, billdetalordernumber, billdetalitemname, billdetalitemunit, billdetalitemquantity, billdetalitemprice, billdetalitemtotalamount, storedetalid as billdetalstoredetalid, billdetalnote, billdetalitemid, billdetalitemcode";
            if (Account.applicationType == 1) sql = sql + ", billdetalitempricevat, billdetalitemtotalamountvat";
            sql = sql + ", contractdataid, tenderid FROM (SELECT * FROM rows2 JOIN ins2 on TRUE) as fd, (SELECT UNNEST(ARRAY[@billdetalordernumbers]) as billdetalordernumber, UNNEST(ARRAY[@billdetalitemnames]) as billdetalitemname, UNNEST(ARRAY[@billdetalitemunits]) as billdetalitemunit, UNNEST(ARRAY[@billdetalitemquantitys]) as billdetalitemquantity, UNNEST(ARRAY[@billdetalitemprices]) as billdetalitemprice, UNNEST(ARRAY[@billdetalitemtotalamounts]) as billdetalitemtotalamount, UNNEST(ARRAY[@billdetalnotes]) as billdetalnote, UNNEST(ARRAY[@billdetalitemids]) as billdetalitemid,  UNNEST(ARRAY[@billdetalitemcodes]) as billdetalitemcode,  ";
            if (Account.applicationType == 1) sql = sql + "UNNEST(ARRAY[@billdetalitempricevats]) as billdetalitempricevat, UNNEST(ARRAY[@billdetalitemtotalamountvats]) as billdetalitemtotalamountvat,";
            // contractdataid is returned as ctid so the final update can sum the inserted
            // quantities per contract line.
            sql = sql + "UNNEST(ARRAY[@contractdataids]) as contractdataid, UNNEST(ARRAY[@tenderids]) as tenderid, UNNEST(ARRAY[@sd_itemregistrationnumbers]) as bd_itemregistrationnumber) as rt where billdetalitemid = sd_itemid and bd_itemregistrationnumber = sd_itemregistrationnumber RETURNING billdetalid, billid, billdetalordernumber, billdetalitemname, billdetalitemunit, billdetalitemquantity, billdetalitemprice, billdetalitemtotalamount, billdetalstoredetalid, billdetalnote, billdetalitemid, billdetalitemcode, billdetalpayed, contractdataid as ctid) ";

            // Adds the imported quantities to tb_contractdata, summed per contract line first. Two
            // lines of 5 and 3 on one contract line raise ctd_itemquantityimported by 8. A
            // contractdataid that matches no contract row changes nothing.
            sql = sql + "UPDATE tb_contractdata SET ctd_itemquantityimported = ctd_itemquantityimported + billdetalitemquantity FROM ( select ctid, sum(billdetalitemquantity) billdetalitemquantity from ins4 group by ctid ) s WHERE contractdataid = s.ctid;";
            // Opens a new, unpooled connection from the Host, Port, Database, UserId and Password
            // entries in Application.Current.Properties. Those entries must be set before this
            // runs. Query buffers the rows before the connection is disposed.
            using (NpgsqlConnection dcbanhang = new NpgsqlConnection($"Host={System.Windows.Application.Current.Properties["Host"]};Port={System.Windows.Application.Current.Properties["Port"]};Database={System.Windows.Application.Current.Properties["Database"]};User Id={System.Windows.Application.Current.Properties["UserId"]};Password={System.Windows.Application.Current.Properties["Password"]};Pooling=false"))
            {
                var billdetalrows = dcbanhang.Query<tb_billdetal>(sql, parameter);
                return billdetalrows;
            }
        }
        /// <summary>
        /// Reprices existing lines of one bill, rewrites the bill's totals and copies the new
        /// prices onto every batch that shares an owner with those lines' batches, all in one
        /// statement.
        /// </summary>
        public static bool updateBilldetals(tb_bill bill, List<tb_billdetal> billdetals)
        {
            // The arrays are set on the bill because the bill itself is the Dapper parameter
            // object. @billtotalamount and @billtotalamountvat are read from it as well, so the
            // caller must set the new totals before calling.
            bill.billdetalids = billdetals.Select(x => x.billdetalid).ToArray();
            bill.billdetalitemprices = billdetals.Select(x => x.billdetalitemprice).ToArray();
            bill.billdetalitemtotalamounts = billdetals.Select(x => x.billdetalitemtotalamount).ToArray();
            bill.billdetalitempricevats = billdetals.Select(x => x.billdetalitempricevat).ToArray();
            bill.billdetalitemtotalamountvats = billdetals.Select(x => x.billdetalitemtotalamountvat).ToArray();
            string sql = "";
            if (Account.applicationType == 1)
            {
                // fsd updates lines by id and returns their batch ids and new prices; udbill
                // writes the bill totals. The top-level update then reprices every batch whose
                // storedetal_ownerid equals that of an updated line's batch. This includes copies
                // made by insertChuyenKho and insertBillTrahang, which carry the owner id.
                // sd_itemseries gets the plain price and sd_itempricevat the ...vat price.
                sql = "with fsd as(UPDATE tb_billdetal set billdetalitemprice = billdetalitemprices, billdetalitempricevat = billdetalitempricevats," +
                "billdetalitemtotalamount = billdetalitemtotalamounts, billdetalitemtotalamountvat = billdetalitemtotalamountvats " +
                "FROM  (SELECT UNNEST(ARRAY[@billdetalids]) as billdetalids, UNNEST(ARRAY[@billdetalitemprices]) as billdetalitemprices, UNNEST(ARRAY[@billdetalitempricevats]) as billdetalitempricevats, UNNEST(ARRAY[@billdetalitemtotalamounts]) as billdetalitemtotalamounts, UNNEST(ARRAY[@billdetalitemtotalamountvats]) as billdetalitemtotalamountvats ) as foo where billdetalid = billdetalids " +
                " returning billid, billdetalstoredetalid storedetalid, billdetalitemprice, billdetalitempricevat) ,udbill as (update tb_bill set billtotalamount = @billtotalamount, billtotalamountvat = @billtotalamountvat where billid in (select billid from fsd))" +
                " update tb_storedetal set sd_itemseries = billdetalitemprice, sd_itempricevat = billdetalitempricevat from " +
                " (select storedetal_ownerid ownerid, billdetalitemprice, billdetalitempricevat from tb_storedetal join fsd using (storedetalid) ) sdtnupdate where storedetal_ownerid = ownerid;";
            }
            else
            {
                // Outside applicationType 1, only the plain price and total are written, and the
                // plain price goes into the batches' sd_itempricevat.
                sql = "with fsd as(UPDATE tb_billdetal set billdetalitemprice = billdetalitemprices," +
                "billdetalitemtotalamount = billdetalitemtotalamounts " +
                "FROM  (SELECT UNNEST(ARRAY[@billdetalids]) as billdetalids, UNNEST(ARRAY[@billdetalitemprices]) as billdetalitemprices, UNNEST(ARRAY[@billdetalitemtotalamounts]) as billdetalitemtotalamounts ) as foo where billdetalid = billdetalids " +
                " returning billid, billdetalstoredetalid storedetalid, billdetalitemprice) ,udbill as (update tb_bill set billtotalamount = @billtotalamount where billid in (select billid from fsd))" +
                " update tb_storedetal set sd_itempricevat = billdetalitemprice from " +
                " (select storedetal_ownerid ownerid, billdetalitemprice from tb_storedetal join fsd using (storedetalid) ) sdtnupdate where storedetal_ownerid = ownerid;";
            }

            using (NpgsqlConnection db = new NpgsqlConnection($"Host={System.Windows.Application.Current.Properties["Host"]};Port={System.Windows.Application.Current.Properties["Port"]};Database={System.Windows.Application.Current.Properties["Database"]};User Id={System.Windows.Application.Current.Properties["UserId"]};Password={System.Windows.Application.Current.Properties["Password"]};Pooling=false"))
            {
                // The count is taken from the top-level tb_storedetal update. true means at least
                // one batch row was repriced.
                var affected = db.Execute(sql, bill);
                return affected > 0;
            }
        }
        public static bool payBill(tb_bill bill, IEnumerable<tb_billdetal> billdetals)
        {
            bill.billdetalids = billdetals.Select(x => x.billdetalid).ToArray();
            bill.billdetalitemnames = billdetals.Select(x => x.billdetalitemname).ToArray();
            bill.billdetalitemunits = billdetals.Select(x => x.billdetalitemunit).ToArray();
            bill.billdetalitemquantitys = billdetals.Select(x => x.billdetalitemquantity).ToArray();
            bill.billdetalitemprices = billdetals.Select(x => x.billdetalitemprice).ToArray();
            bill.billdetalitemtotalamounts = billdetals.Select(x => x.billdetalitemtotalamount).ToArray();
            bill.billdetalstoredetalids = billdetals.Select(x => x.billdetalstoredetalid).ToArray();
            bill.billdetalnotes = billdetals.Select(x => x.billdetalnote).ToArray();
            bill.billdetalitemids = billdetals.Select(x => x.billdetalitemid).ToArray();
            bill.billdetalitemcodes = billdetals.Select(x => x.billdetalitemcode).ToArray();
            // bd_canpays is copied line by line into the bd_canpay column of the new lines.
            bill.bd_canpays = billdetals.Select(x => x.bd_canpay).ToArray();

            string sql = "with dff as (INSERT INTO tb_bill( billbuyer, billphonenumber, billaddress, invoicepaymethod, invoicebanknumber, billuserid, billusername, billtotalamount, billimportagentgroupid, billimportagentid, billimportagentname, billusedate, billimportagentgroupname, billbuyercode, billbuyerage, billcash, billchange, billtransfer, billprescriptionid, billprescriptiondata, billnote, invoicebankcode, billqrkey, billtypeid, supplierid, sp_suppliercode, sp_suppliername, ";
            if (Account.applicationType == 1) sql = sql + "representid, rp_representcode, rp_representname, billtotalamountvat, ";
            sql = sql + "billusecode, bill_masterid, warehouseid)  VALUES(@billbuyer, @billphonenumber, @billaddress, @invoicepaymethod, @invoicebanknumber, @billuserid, @billusername, @billtotalamount, @billimportagentgroupid, @billimportagentid, @billimportagentname, @billusedate, @billimportagentgroupname, @billbuyercode, @billbuyerage, @billcash, @billchange, @billtransfer, @billprescriptionid, @billprescriptiondata, @billnote, @invoicebankcode, @billqrkey, @billtypeid, @supplierid, @sp_suppliercode, @sp_suppliername, ";
            if (Account.applicationType == 1) sql = sql + "@representid, @rp_representcode, @rp_representname, @billtotalamountvat, ";
            sql = sql + "@billusecode, @billid, @warehouseid) returning billid, billtotalamount ,bill_masterid) "
                + " INSERT INTO tb_billdetal(billdetalordernumber, billid, billdetal_masterid, billdetalitemname, billdetalitemunit, billdetalitemquantity, billdetalitemprice, billdetalitemtotalamount, billdetalstoredetalid, billdetalnote, billdetalitemid, billdetalitemcode, ";
            if (Account.applicationType == 1) sql = sql + "billdetalitempricevat, billdetalitemtotalamountvat, ";
            // row_number() OVER () numbers the new lines from 1 upward; the source lines' order
            // numbers are not used. dff has one row, so every unnested line receives the new
            // billid.
            sql = sql + "bd_canpay) SELECT row_number() OVER () as billdetalordernumber, * FROM (SELECT dff.billid, UNNEST(ARRAY[@billdetalids]) as billdetal_masterid, UNNEST(ARRAY[@billdetalitemnames]) as billdetalitemname, UNNEST(ARRAY[@billdetalitemunits]) as billdetalitemunit, UNNEST(ARRAY[@billdetalitemquantitys]) as billdetalitemquantity, UNNEST(ARRAY[@billdetalitemprices]) as billdetalitemprice, UNNEST(ARRAY[@billdetalitemtotalamounts]) as billdetalitemtotalamount, UNNEST(ARRAY[@billdetalstoredetalids]) as billdetalstoredetalid, UNNEST(ARRAY[@billdetalnotes]) as billdetalnote, UNNEST(ARRAY[@billdetalitemids]) as billdetalitemid,  UNNEST(ARRAY[@billdetalitemcodes]) as billdetalitemcode,  ";
            // Under applicationType 1, the ...vat columns receive the plain prices and totals
            // again, not separate ...vat figures.
            if (Account.applicationType == 1) sql = sql + "UNNEST(ARRAY[@billdetalitemprices]) as billdetalitempricevat, UNNEST(ARRAY[@billdetalitemtotalamounts]) as billdetalitemtotalamountvat, ";           
            sql = sql + "UNNEST(ARRAY[@bd_canpays]) as bd_canpay FROM dff) danhso RETURNING billdetalid bd_id, billdetal_masterid bd_mid, billdetalitemtotalamount bd_ttam; ";
            using (NpgsqlConnection db = new NpgsqlConnection($"Host={System.Windows.Application.Current.Properties["Host"]};Port={System.Windows.Application.Current.Properties["Port"]};Database={System.Windows.Application.Current.Properties["Database"]};User Id={System.Windows.Application.Current.Properties["UserId"]};Password={System.Windows.Application.Current.Properties["Password"]};Pooling=false"))
            {
                // The count comes from the top-level line INSERT, so true means at least one line
                // was inserted.
                var affected = db.Execute(sql, bill);
                return affected > 0;
            }
        }

        /// <summary>
        /// Records a return against an existing bill in one statement. It inserts the return bill,
        /// one type 2 batch row per line holding the returned quantity, and lines pointing at those
        /// rows, then lowers each contract line's imported quantity. bill.billdetals supplies the
        /// lines, with billdetalreturnitemquantity as the quantity going back.
        /// </summary>
        public static IEnumerable<tb_billdetal> insertBillTrahang(tb_bill bill)
        {
            string[] strings = new string[] { "billid", "billdate", "billbuyer", "billphonenumber", "billaddress", "invoicepaymethod", "invoicebanknumber", "billuserid", "billusername", "billtotalamount", "billimportagentgroupid", "billimportagentid", "billimportagentname", "billimportagentgroupname", "billusedate", "billbuyercode", "billbuyerage", "billcash", "billchange", "billtransfer", "billprescriptionid", "billprescriptiondata", "billnote", "invoicebankcode", "billqrkey", "billtypeid", "supplierid", "sp_suppliercode", "sp_suppliername", "representid", "rp_representcode", "rp_representname", "billtotalamountvat", "billusecode", "bill_masterid", "warehouseid", "invoicetotal" };
            // Totals use the returned quantity, not the original one. Returning 2 units at 15000
            // (15750 ...vat) gives billtotalamount 30000 and billtotalamountvat 31500.
            bill.billtotalamount = bill.billdetals.Sum(x => (decimal)x.billdetalreturnitemquantity * x.billdetalitemprice);
            bill.billtotalamountvat = bill.billdetals.Sum(x => (decimal)x.billdetalreturnitemquantity * x.billdetalitempricevat);
            var parameter = new DynamicParameters();
            var Fields = bill.GetType().GetProperties();
            foreach (var field in Fields)
            {
                if (strings.Contains(field.Name))
                    parameter.Add(field.Name, field.GetValue(bill));
            }
            parameter.Add("billdetalids", bill.billdetals.Select(x => x.billdetalid).ToArray());
            parameter.Add("billdetalordernumbers", bill.billdetals.Select(x => x.billdetalordernumber).ToArray());
            parameter.Add("billdetalitemnames", bill.billdetals.Select(x => x.billdetalitemname).ToArray());
            parameter.Add("billdetalitemunits", bill.billdetals.Select(x => x.billdetalitemunit).ToArray());
            // The returned quantities travel under billdetalitemquantitys, so the new lines, the
            // type 2 batch rows and the contract update all use them.
            parameter.Add("billdetalitemquantitys", bill.billdetals.Select(x => x.billdetalreturnitemquantity).ToArray());
            parameter.Add("billdetalitemprices", bill.billdetals.Select(x => x.billdetalitemprice).ToArray());
            parameter.Add("billdetalitemtotalamounts", bill.billdetals.Select(x => x.billdetalitemprice * (decimal)x.billdetalreturnitemquantity).ToArray());
            parameter.Add("billdetalstoredetalids", bill.billdetals.Select(x => x.billdetalstoredetalid).ToArray());
            parameter.Add("billdetalnotes", bill.billdetals.Select(x => x.billdetalnote).ToArray());
            parameter.Add("billdetalitemids", bill.billdetals.Select(x => x.billdetalitemid).ToArray());
            parameter.Add("billdetalitemcodes", bill.billdetals.Select(x => x.billdetalitemcode).ToArray());
            parameter.Add("billdetalitempricevats", bill.billdetals.Select(x => x.billdetalitempricevat).ToArray());
            parameter.Add("billdetalitemtotalamountvats", bill.billdetals.Select(x => x.billdetalitempricevat * (decimal)x.billdetalreturnitemquantity).ToArray());
            parameter.Add("contractdataids", bill.billdetals.Select(x => x.contractdataid).ToArray());
            parameter.Add("tenderids", bill.billdetals.Select(x => x.tenderid).ToArray());
            parameter.Add("billdetal_paids", bill.billdetals.Select(x => x.billdetal_paid).ToArray());
            // Owner ids are copied onto the new batch rows, so a later updateBilldetals on the
            // original batch also reaches them.
            parameter.Add("storedetal_ownerids", bill.billdetals.Select(x => x.storedetal_ownerid).ToArray());

            // rows2 inserts the bill with bill_masterid = @billid. insertstoretra adds one type 2
            // batch row per line whose master is the line's original batch. ins2 left-joins those
            // rows on the original batch id, so billdetalstoredetalid becomes the new row's id, or
            // null when nothing matched. The final update lowers ctd_itemquantityimported by the
            // returned amount per contract line; returning 2 and 1 on one contract line lowers it
            // by 3. This statement does not change the original batch's remaining quantity.
            string sql =
                "WITH rows2 AS (INSERT INTO tb_bill( billbuyer, billphonenumber, billaddress, invoicepaymethod, invoicebanknumber, billuserid, billusername, billtotalamount, billimportagentgroupid, billimportagentid, billimportagentname, billusedate, billimportagentgroupname, billbuyercode, billbuyerage, billcash, billchange, billtransfer, billprescriptionid, billprescriptiondata, billnote, invoicebankcode, billqrkey, billtypeid, supplierid, sp_suppliercode, sp_suppliername, representid, rp_representcode, rp_representname, billtotalamountvat, billusecode, bill_masterid, warehouseid)  VALUES( @billbuyer, @billphonenumber, @billaddress, @invoicepaymethod, @invoicebanknumber, @billuserid, @billusername, @billtotalamount, @billimportagentgroupid, @billimportagentid, @billimportagentname, @billusedate, @billimportagentgroupname, @billbuyercode, @billbuyerage, @billcash, @billchange, @billtransfer, @billprescriptionid, @billprescriptiondata, @billnote, @invoicebankcode, @billqrkey, @billtypeid, @supplierid, @sp_suppliercode, @sp_suppliername, @representid, @rp_representcode, @rp_representname, @billtotalamountvat, @billusecode, @billid, @warehouseid) RETURNING billid) " +
                ", insertstoretra as (INSERT INTO tb_storedetal(sd_itemquantity, storedetal_masterid, storedetaltypeid, storedetal_ownerid) (SELECT UNNEST(ARRAY[@billdetalitemquantitys]) as sd_itemquantity,UNNEST(ARRAY[@billdetalstoredetalids]) as storedetal_masterid, 2,UNNEST(ARRAY[@storedetal_ownerids]) as storedetal_ownerid)  RETURNING storedetalid, storedetal_masterid), ins2 as" +
                "(INSERT INTO tb_billdetal(billid, billdetalordernumber, billdetalitemname, billdetalitemunit, billdetalitemquantity, billdetalitemprice, billdetalitemtotalamount, billdetalstoredetalid, billdetalnote, billdetalitemid, billdetalitemcode, billdetalitempricevat, billdetalitemtotalamountvat, billdetal_masterid, billdetal_paid, contractdataid, tenderid) " +
                "select billid, billdetalordernumber, billdetalitemname, billdetalitemunit, billdetalitemquantity, billdetalitemprice, billdetalitemtotalamount, storedetalid, billdetalnote, billdetalitemid, billdetalitemcode, billdetalitempricevat, billdetalitemtotalamountvat, billdetal_masterid, billdetal_paid, contractdataid, tenderid FROM (SELECT billid,UNNEST(ARRAY[@billdetalordernumbers]) as billdetalordernumber, UNNEST(ARRAY[@billdetalitemnames]) as billdetalitemname, UNNEST(ARRAY[@billdetalitemunits]) as billdetalitemunit, UNNEST(ARRAY[@billdetalitemquantitys]) as billdetalitemquantity, UNNEST(ARRAY[@billdetalitemprices]) as billdetalitemprice, UNNEST(ARRAY[@billdetalitemtotalamounts]) as billdetalitemtotalamount, UNNEST(ARRAY[@billdetalstoredetalids]) as billdetalstoredetalid, UNNEST(ARRAY[@billdetalnotes]) as billdetalnote, UNNEST(ARRAY[@billdetalitemids]) as billdetalitemid,  UNNEST(ARRAY[@billdetalitemcodes]) as billdetalitemcode,  UNNEST(ARRAY[@billdetalitempricevats]) as billdetalitempricevat, UNNEST(ARRAY[@billdetalitemtotalamountvats]) as billdetalitemtotalamountvat, UNNEST(ARRAY[@billdetalids]) as billdetal_masterid, UNNEST(ARRAY[@billdetal_paids]) as billdetal_paid, UNNEST(ARRAY[@contractdataids]) as contractdataid,UNNEST(ARRAY[@tenderids]) as tenderid FROM (SELECT billid FROM rows2) as r2) as stdl left join insertstoretra on billdetalstoredetalid = storedetal_masterid returning billdetalstoredetalid,billdetalitemquantity,billdetal_masterid, contractdataid as ctid) " +
                " UPDATE tb_contractdata SET ctd_itemquantityimported = ctd_itemquantityimported - billdetalitemquantity FROM (select ctid, sum(billdetalitemquantity) billdetalitemquantity from ins2 group by ctid) yt WHERE contractdataid = yt.ctid ";
            // Fresh unpooled connection built from the same Application.Current.Properties entries
            // as insertBillNhaphang.
            using (NpgsqlConnection db = new NpgsqlConnection($"Host={System.Windows.Application.Current.Properties["Host"]};Port={System.Windows.Application.Current.Properties["Port"]};Database={System.Windows.Application.Current.Properties["Database"]};User Id={System.Windows.Application.Current.Properties["UserId"]};Password={System.Windows.Application.Current.Properties["Password"]};Pooling=false"))
            {
                var billdetalrows = db.Query<tb_billdetal>(sql, parameter);
                return billdetalrows;
            }
        }
        /// <summary>
        /// Moves quantities between warehouses in one statement. It records each move against the
        /// source batch, lowers the source's remaining quantity, and creates a type 7 bill for
        /// khotu and a type 8 bill for khoden. It inserts new batches in khoden and gives each bill
        /// one line per moved batch.
        /// </summary>
        public static bool insertChuyenKho(IEnumerable<tb_storedetal> storedetals, Guid khotu, Guid khoden)
        {
            // dat unnests the moved batches. upd1 records each move as a type 3 batch row whose
            // master is the source batch. updatestoredetal lowers the source's remaining quantity
            // by the moved amount, so a batch with 10 left keeps 6 after moving 4.
            string sql = " with dat as (select UNNEST(ARRAY[@storedetalids]) as storedetalid, UNNEST(ARRAY[@warehouseids]) as warehouseid, UNNEST(ARRAY[@sd_itemids]) as sd_itemid, UNNEST(ARRAY[@sd_itemregistrationnumbers]) as sd_itemregistrationnumber, UNNEST(ARRAY[@sd_itemexpirys]) as sd_itemexpiry, UNNEST(ARRAY[@sd_itemquantitys]) as sd_itemquantity, UNNEST(ARRAY[@sd_itemseries]) as sd_itemseries, UNNEST(ARRAY[@sd_itemsellprices]) as sd_itemsellprice, UNNEST(ARRAY[@sd_supplierids]) as sd_supplierid, UNNEST(ARRAY[@sd_representids]) as sd_representid, UNNEST(ARRAY[@sd_itempricevats]) as sd_itempricevat, UNNEST(ARRAY[@sd_contractdataids]) as sd_contractdataid, UNNEST(ARRAY[@storedetal_ownerids]) as storedetal_ownerid) " +
                ",upd1 as(insert into tb_storedetal(sd_itemquantity, storedetal_masterid, storedetaltypeid, storedetal_ownerid) select sd_itemquantity,  storedetalid, 3, storedetal_ownerid from dat RETURNING storedetalid newstoredetalid, storedetal_masterid newstoredetal_masterid) " +
                ",updatestoredetal as(update tb_storedetal set sd_itemremainingquantity = sd_itemremainingquantity - dat.sd_itemquantity from dat where dat.storedetalid = tb_storedetal.storedetalid) " +
                ",ins1 as( insert into tb_bill(billuserid, billusername, billtypeid, warehouseid) Values (@userid, @username, 7, @khotu) returning billid billidnhap) " +
                ",ins2 as(INSERT INTO tb_billdetal(billid, billdetalitemname, billdetalitemunit, billdetalitemquantity, billdetalitemprice, billdetalstoredetalid, billdetalitemid, billdetalitemcode, ";
            if (Account.applicationType == 1)  sql = sql + "billdetalitempricevat, ";
            // The type 7 lines point at the source batch (newstoredetal_masterid from upd1). Name,
            // unit and code come from tb_item through a left join, so an item missing there leaves
            // them null.
            sql = sql + "contractdataid) select billidnhap, itemname, itemunit, sd_itemquantity, sd_itemseries,  newstoredetal_masterid, sd_itemid, itemcode, ";
            if (Account.applicationType == 1)  sql = sql + "sd_itempricevat, ";
            
            // ins3 creates the destination bill. ins4 then creates one batch per moved row in
            // khoden, with quantity and remaining quantity both set to the moved amount, the
            // source as master and the owner id carried over.
            sql = sql + "sd_contractdataid from ins1, dat left join tb_item on sd_itemid = itemid left join upd1 on storedetalid  = newstoredetal_masterid returning billdetalstoredetalid, billdetalitemquantity) " +
                ",ins3 as (insert into tb_bill(billuserid, billusername, billtypeid, warehouseid) values (@userid, @username, 8, @khoden )   returning billid billidnhap) " +
                ", ins4 as(INSERT INTO tb_storedetal(warehouseid, sd_itemid, sd_itemregistrationnumber, sd_itemexpiry, sd_itemquantity, sd_itemremainingquantity, ";
            if (Account.applicationType == 1)  sql = sql + "sd_itemseries, sd_representid, ";
            sql = sql + "sd_itemsellprice, sd_supplierid, sd_itempricevat,storedetal_masterid,storedetal_ownerid, sd_contractdataid) select @khoden, sd_itemid,sd_itemregistrationnumber, sd_itemexpiry,sd_itemquantity,sd_itemquantity,";
            if (Account.applicationType == 1)  sql = sql + "sd_itemseries,sd_representid,";
            // ins4 returns the source id under the name storedetalid. The final insert joins on it
            // with USING, so each type 8 line points at the batch just created for it.
            sql = sql + "sd_itemsellprice,sd_supplierid,sd_itempricevat, storedetalid, storedetal_ownerid, sd_contractdataid from dat returning storedetalid storedetalidnhap,storedetal_masterid storedetalid) " +

                "INSERT INTO tb_billdetal(billid, billdetalitemname, billdetalitemunit, billdetalitemquantity, billdetalitemprice, billdetalstoredetalid, billdetalitemid, billdetalitemcode, ";
            if (Account.applicationType == 1) sql = sql + "billdetalitempricevat, ";
            sql = sql + " contractdataid) select billidnhap, itemname, itemunit, sd_itemquantity, sd_itemseries, storedetalidnhap, sd_itemid, itemcode, ";
            if (Account.applicationType == 1)  sql = sql + "sd_itempricevat, "; 
            sql = sql + " sd_contractdataid from ins3, dat left join tb_item on sd_itemid = itemid left join ins4 using (storedetalid)";
            
            var parameter = new DynamicParameters();
            parameter.Add("storedetalids", storedetals.Select(x => x.storedetalid).ToArray());
            parameter.Add("warehouseids", storedetals.Select(x => x.warehouseid).ToArray());
            parameter.Add("sd_itemids", storedetals.Select(x => x.sd_itemid).ToArray());
            parameter.Add("sd_itemregistrationnumbers", storedetals.Select(x => x.sd_itemregistrationnumber).ToArray());
            parameter.Add("sd_itemexpirys", storedetals.Select(x => x.sd_itemexpiry).ToArray());
            // slChuyen, the amount to move, is sent as the quantity, not the batch's stored
            // quantity. Every statement step uses it: the move record, the source decrement and
            // the new batch.
            parameter.Add("sd_itemquantitys", storedetals.Select(x => x.slChuyen).ToArray());
            // Outside applicationType 1, sd_itempricevat is sent as sd_itemseries. It then becomes
            // the line price in both bills, while the new batches get no sd_itemseries column.
            if (Account.applicationType == 1) parameter.Add("sd_itemseries", storedetals.Select(x => x.sd_itemseries).ToArray());
            else
            {
                parameter.Add("sd_itemseries", storedetals.Select(x => x.sd_itempricevat).ToArray());
            }
            parameter.Add("sd_itemsellprices", storedetals.Select(x => x.sd_itemsellprice).ToArray());
            parameter.Add("sd_supplierids", storedetals.Select(x => x.sd_supplierid).ToArray());
            parameter.Add("sd_representids", storedetals.Select(x => x.sd_representid).ToArray());
            parameter.Add("sd_itempricevats", storedetals.Select(x => x.sd_itempricevat).ToArray());
            parameter.Add("sd_contractdataids", storedetals.Select(x => x.sd_contractdataid).ToArray());
            parameter.Add("storedetal_ownerids", storedetals.Select(x => x.storedetal_ownerid).ToArray());
            // The current account from Account is recorded as the user on both bills.
            parameter.Add("userid", Account.accountid);
            parameter.Add("username", Account.accountName);
            // khoden receives the new batches and the type 8 bill; khotu is only written as the
            // warehouse of the type 7 bill.
            parameter.Add("khoden", khoden);
            parameter.Add("khotu", khotu);

            // Returns dcCore.Execute's boolean result for the whole statement.
            return dcCore.Execute(sql, parameter);
            
        }
        #region QueryBill
        /// <summary>
        /// Returns the first dcCore bill with that id, or null when the query fails or finds
        /// nothing.
        /// </summary>
        public static tb_bill getBillByID(Guid billid)
        {
            string sql = $"SELECT * FROM tb_bill WHERE billid = @billid;";
            if (dcCore.query<tb_bill>(sql, out var result, new { billid = billid }))
            {
                if (result.Any())
                {
                    return result.First();
                }
            }
            return null;
        }
        /// <summary>
        /// Lists type 3 import bills dated within [begin, end), newest id first. Each row adds
        /// billcongno, the bill total minus the totals of its child bills of types 4, 5 and 6; a
        /// bill with no children keeps its full total through COALESCE. Example: 1000000 with
        /// children of 300000 and 100000 gives 700000.
        /// </summary>
        public static IEnumerable<tb_bill> getBillNhapByTime(DateTime begin, DateTime end)
        {
            string sql = "WITH sl1 as (select * from tb_bill where billtypeid = 3 and billdate >= @begin and billdate < @end), sl2 as (select bill_masterid billid, sum(billtotalamount) ttra from tb_bill where billtypeid in (4,5,6) and bill_masterid in (select billid from sl1) group by (bill_masterid)) select *, billtotalamount  - COALESCE(ttra,0::money) billcongno from sl1 left join sl2 using (billid) order by billid desc;";
            // Any account other than the configured super-admin sees only imports that have at
            // least one line with a non-empty contractdataid. DISTINCT collapses the duplicate
            // bill rows produced by joining to the lines.
            if (Account.accountid != Config.getConfigUUID(ConfigItem.SupperAdminAccount))
                sql = "WITH sl1 as (select DISTINCT tb_bill.* from tb_bill join tb_billdetal using (billid)  where billtypeid = 3  and contractdataid <> '00000000-0000-0000-0000-000000000000' and billdate >= @begin and billdate < @end), sl2 as (select bill_masterid billid, sum(billtotalamount) ttra from tb_bill where billtypeid in (4,5,6) and bill_masterid in (select billid from sl1) group by (bill_masterid)) select *, billtotalamount  - COALESCE(ttra,0::money) billcongno from sl1 left join sl2 using (billid) order by billid desc;";
            if (dcCore.query<tb_bill>(sql, out var result, new { begin = begin, end = end }))
            {
                return result;
            }
            return Enumerable.Empty<tb_bill>();
        }
        /// <summary>
        /// Bills of every type dated within [begin, end), newest id first. A failed query yields an
        /// empty sequence rather than null.
        /// </summary>
        public static IEnumerable<tb_bill> getBillByTime(DateTime begin, DateTime end)
        {
            string sql = $"SELECT * FROM tb_bill WHERE billdate >= @begin and billdate < @end ORDER BY billid DESC;";
            if (dcCore.query<tb_bill>(sql, out var result, new { begin = begin, end = end }))
            {
                return result;
            }
            return Enumerable.Empty<tb_bill>();
        }
        /// <summary>
        /// Returns one dynamic row per line of type 1 and type 2 bills in [begin, end), ordered by
        /// billid, on a fresh unpooled connection. The date is returned as text in the DD/MM/yyyy
        /// hh24:mi:ss pattern, so callers read it as a string.
        /// </summary>
        public static IEnumerable<dynamic> getBillBuySellByTime(DateTime begin, DateTime end)
        {
            // Type 2 quantities and totals are negated, so summing rows gives net sales: 5 sold
            // and 2 returned sum to 3. "= empty Guid is not true" keeps lines whose contractdataid
            // is non-empty or null.
            string sql = "select billid, to_char(billdate, 'DD/MM/yyyy hh24:mi:ss') billdate, billbuyer, billusername, billtypeid, warehouseid, billdetalid, billdetalitemid, billdetalitemname, billdetalitemunit, case billtypeid when 1 then billdetalitemquantity else 0 - billdetalitemquantity end billdetalitemquantity, billdetalitemprice, case billtypeid when 1 then billdetalitemtotalamount else 0::money - billdetalitemtotalamount end billdetalitemtotalamount, contractdataid, invoice from tb_bill join tb_billdetal using (billid) where billtypeid in (1,2) and contractdataid  = '00000000-0000-0000-0000-000000000000' is not true  and billdate >= @begin and billdate < @end ORDER BY billid;";
            using (NpgsqlConnection db = new NpgsqlConnection($"Host={System.Windows.Application.Current.Properties["Host"]};Port={System.Windows.Application.Current.Properties["Port"]};Database={System.Windows.Application.Current.Properties["Database"]};User Id={System.Windows.Application.Current.Properties["UserId"]};Password={System.Windows.Application.Current.Properties["Password"]};Pooling=false"))
            {
                var response = db.Query(sql, new { begin = begin, end = end });
                return response;
            }
        }
        /// <summary>
        /// Aggregates type 1 and type 2 lines in [begin, end) per item, name, unit and price, with
        /// type 2 counted negatively. "(invoice = '') IS NOT false" keeps lines whose invoice is
        /// empty or null. HAVING drops groups whose net quantity is 0, so an item sold 5 and
        /// returned 5 at one price does not appear.
        /// </summary>
        public static IEnumerable<tb_billdetal> getthang(DateTime begin, DateTime end)
        {
            string sql = "select billdetalitemid, billdetalitemname, billdetalitemunit, billdetalitemprice, sum(case billtypeid when 1 then billdetalitemquantity else 0 - billdetalitemquantity end)  billdetalitemquantity, sum(case billtypeid when 1 then billdetalitemtotalamount else 0::money - billdetalitemtotalamount end) billdetalitemtotalamount from tb_bill join tb_billdetal using (billid) where billtypeid in (1,2) and contractdataid = '00000000-0000-0000-0000-000000000000' is not true  and billdate >= @begin and billdate < @end and (invoice = '') IS NOT false group by billdetalitemid, billdetalitemname, billdetalitemunit,billdetalitemprice having sum(case billtypeid when 1 then billdetalitemquantity else 0 - billdetalitemquantity end) <> 0 order by billdetalitemname;";
            using (NpgsqlConnection db = new NpgsqlConnection($"Host={System.Windows.Application.Current.Properties["Host"]};Port={System.Windows.Application.Current.Properties["Port"]};Database={System.Windows.Application.Current.Properties["Database"]};User Id={System.Windows.Application.Current.Properties["UserId"]};Password={System.Windows.Application.Current.Properties["Password"]};Pooling=false"))
            {
                var response = db.Query<tb_billdetal>(sql, new { begin = begin, end = end });
                return response;
            }
        }
        /// <summary>
        /// Type 1 and 2 bills from the 24 hours before the database server's CURRENT_TIMESTAMP,
        /// newest id first; a failed query yields an empty sequence.
        /// </summary>
        public static IEnumerable<tb_bill> getBillByTime(int hour)
        {
            string sql = $"SELECT * FROM tb_bill WHERE billtypeid in (1,2) AND billdate >= CURRENT_TIMESTAMP  - interval '24 hour' ORDER BY billid DESC;";
            if (dcCore.query<tb_bill>(sql, out var result, null))
            {
                return result;
            }
            return Enumerable.Empty<tb_bill>();
        }
        /// <summary>
        /// Finds the newest type 3 line, by billdetalid, for an item. The bill's two total fields
        /// are reused to carry that line's ...vat price and plain price, together with its supplier
        /// and represent. With no such line, or a failed query, both prices come back as 0.
        /// </summary>
        public static tb_bill getLastHoaDon(int thuocid)
        {
            string sql = "SELECT billdetalitempricevat billtotalamountvat, billdetalitemprice billtotalamount, supplierid, representid FROM tb_bill JOIN tb_billdetal USING(billid) WHERE billtypeid in (3) and billdetalitemid = @thuocid ORDER BY billdetalid DESC LIMIT 1;";
            if (dcCore.query<tb_bill>(sql, out var result, new { thuocid = thuocid }))
            {
                if (result.Any())
                {
                    return result.First();
                }
            }
            return new tb_bill() { billtotalamountvat = 0, billtotalamount = 0};
        }
        #endregion

        /// <summary>
        /// Returns true on the first of billid, represent name, represent code or supplier name
        /// that hotro.contans matches against input; otherwise false.
        /// </summary>
        public bool filter(string input)
        {
            if (hotro.contans(billid.ToString(), input, false)) return true;
            if (hotro.contans(rp_representname, input, false)) return  true;
            if (hotro.contans(rp_representcode, input, false)) return true;
            if (hotro.contans(sp_suppliername, input, false)) return true;
            return false;

        }

        public bool enter(string input)
        {
            // Guid.ToString() produces lowercase hex, so lowering the input makes the id match
            // regardless of the case typed. A null input never matches.
            if(billid.ToString() == input?.ToLower()) return true;
            return false;
        }
    }
}
