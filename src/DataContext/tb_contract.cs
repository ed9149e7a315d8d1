/*
 * Defines a bindable contract header and its bindable line items, plus static methods that read
 * and write them in PostgreSQL through Dapper. Every property setter raises PropertyChanged, so
 * instances can be bound to WPF views. On a line item, setting quantity, price, VAT rate or old
 * price also recomputes its derived amounts. Writes go through dcCore.Execute and most reads
 * through dcCore.query; DynamicContract instead opens its own Npgsql connection from settings kept
 * in the application's Properties. The queries link contracts to contracts through
 * contract_masterid and lines to lines through ctd_masterid, and they filter on numeric type ids
 * 1, 4 and 5.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.ComponentModel;
using Dapper;

namespace medicine.DataContext
{
    // thông tin hợp đồng
    public class tb_contract : INotifyPropertyChanged, filter
    {
        /// <summary>
        /// Raised by every setter in this class, with the property name that CallerMemberName fills
        /// in for OnPropertyChanged.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        private Guid _contractid;
        public Guid contractid
        {
            get => _contractid;
            set { _contractid = value; OnPropertyChanged(); }
        }

        private DateTime _contractdate;
        public DateTime contractdate
        {
            get => _contractdate;
            set { _contractdate = value; OnPropertyChanged(); }
        }

        private Guid _supplierid;
        public Guid supplierid
        {
            get => _supplierid;
            set { _supplierid = value; OnPropertyChanged(); }
        }

        private string _ct_suppliercode;
        public string ct_suppliercode
        {
            get => _ct_suppliercode;
            set { _ct_suppliercode = value; OnPropertyChanged(); }
        }

        private string _ct_suppliername;
        public string ct_suppliername
        {
            get => _ct_suppliername;
            set { _ct_suppliername = value; OnPropertyChanged(); }
        }

        private string _ct_supplieraddress;
        public string ct_supplieraddress
        {
            get => _ct_supplieraddress;
            set { _ct_supplieraddress = value; OnPropertyChanged(); }
        }

        private string _ct_supplierphonenumber;
        public string ct_supplierphonenumber
        {
            get => _ct_supplierphonenumber;
            set { _ct_supplierphonenumber = value; OnPropertyChanged(); }
        }

        private string _ct_representative;
        public string ct_representative
        {
            get => _ct_representative;
            set { _ct_representative = value; OnPropertyChanged(); }
        }

        private string _ct_resentativeposition;
        public string ct_resentativeposition
        {
            get => _ct_resentativeposition;
            set { _ct_resentativeposition = value; OnPropertyChanged(); }
        }

        private string _ct_supplierbankaccount;
        public string ct_supplierbankaccount
        {
            get => _ct_supplierbankaccount;
            set { _ct_supplierbankaccount = value; OnPropertyChanged(); }
        }

        private string _ct_suppliertaxcode;
        public string ct_suppliertaxcode
        {
            get => _ct_suppliertaxcode;
            set { _ct_suppliertaxcode = value; OnPropertyChanged(); }
        }

        private DateTime _contracteffectivedate;
        public DateTime contracteffectivedate
        {
            get => _contracteffectivedate;
            set { _contracteffectivedate = value; OnPropertyChanged(); }
        }

        private DateTime _contractexpirydate;
        public DateTime contractexpirydate
        {
            get => _contractexpirydate;
            set { _contractexpirydate = value; OnPropertyChanged(); }
        }

        private string _ct_authority;
        public string ct_authority
        {
            get => _ct_authority;
            set { _ct_authority = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// The subtotal, VAT amount and total of the header are stored as they are set; nothing in
        /// this class derives them from the line items.
        /// </summary>
        private decimal _contractsubtotal;
        public decimal contractsubtotal
        {
            get => _contractsubtotal;
            set { _contractsubtotal = value; OnPropertyChanged(); }
        }

        private double _contractvatrate;
        public double contractvatrate
        {
            get => _contractvatrate;
            set { _contractvatrate = value; OnPropertyChanged(); }
        }

        private decimal _contractvatamount;
        public decimal contractvatamount
        {
            get => _contractvatamount;
            set { _contractvatamount = value; OnPropertyChanged(); }
        }

        private decimal _contracttotalamount;
        public decimal contracttotalamount
        {
            get => _contracttotalamount;
            set { _contracttotalamount = value; OnPropertyChanged(); }
        }

        private string _contractpaymentmethod;
        public string contractpaymentmethod
        {
            get => _contractpaymentmethod;
            set { _contractpaymentmethod = value; OnPropertyChanged(); }
        }

        private string _contractform;
        public string contractform
        {
            get => _contractform;
            set { _contractform = value; OnPropertyChanged(); }
        }

        private string _contractserialno;
        public string contractserialno
        {
            get => _contractserialno;
            set { _contractserialno = value; OnPropertyChanged(); }
        }

        private int _contractinvoiceno;
        public int contractinvoiceno
        {
            get => _contractinvoiceno;
            set { _contractinvoiceno = value; OnPropertyChanged(); }
        }

        private bool _contractenable;
        public bool contractenable
        {
            get => _contractenable;
            set { _contractenable = value; OnPropertyChanged(); }
        }

        private string _contractcode;
        public string contractcode
        {
            get => _contractcode;
            set { _contractcode = value; OnPropertyChanged(); }
        }

        private Guid _representid;
        public Guid representid
        {
            get => _representid;
            set { _representid = value; OnPropertyChanged(); }
        }

        private string _ct_supplierbankname;
        public string ct_supplierbankname
        {
            get => _ct_supplierbankname;
            set { _ct_supplierbankname = value; OnPropertyChanged(); }
        }

        private string _ct_decision;
        public string ct_decision
        {
            get => _ct_decision;
            set { _ct_decision = value; OnPropertyChanged(); }
        }

        private DateTime _ct_decisiondate;
        public DateTime ct_decisiondate
        {
            get => _ct_decisiondate;
            set { _ct_decisiondate = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// Points at another contract; getContractdatathemsoluongs and getContractdataWithMaster
        /// pick up the contracts whose contract_masterid equals the id they are given.
        /// </summary>
        private Guid _contract_masterid;
        public Guid contract_masterid
        {
            get => _contract_masterid;
            set { _contract_masterid = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// Queries in this class compare it with 1 and 5: getContracts returns only type 1
        /// contracts, and getContractdatathemsoluongs reads lines only from type 5 contracts.
        /// </summary>
        private int _contracttypeid;
        public int contracttypeid
        {
            get => _contracttypeid;
            set { _contracttypeid = value; OnPropertyChanged(); }
        }

        private string _contractauthority;
        public string contractauthority
        {
            get => _contractauthority;
            set { _contractauthority = value; OnPropertyChanged(); }
        }

        private string _contractcontent;
        public string contractcontent
        {
            get => _contractcontent;
            set { _contractcontent = value; OnPropertyChanged(); }
        }



        /// <summary>
        /// Returns true as soon as hotro.contans matches the input in one of four fields, checked
        /// in this order: contract code, supplier code, supplier name, representative. If none
        /// matches, the result is false.
        /// </summary>
        public bool filter(string input)
        {
            if (medicine.hotro.contans(this.contractcode, input, false))
            {
                return true;
            }
            else if (medicine.hotro.contans(this.ct_suppliercode, input, false))
            {
                return true;
            }
            else if (medicine.hotro.contans(this.ct_suppliername, input, false))
            {
                return true;
            }
            else if (medicine.hotro.contans(this.ct_representative, input, false))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Case-insensitive exact match on the supplier code only, unlike filter, which matches on
        /// four fields. Because both sides use ?., a null code and a null input compare equal and
        /// give true, while a null on only one side gives false.
        /// </summary>
        public bool enter(string input)
        {
            if (this.ct_suppliercode?.ToLower() == input?.ToLower() )
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Produces "code - (dd/MM/yyyy) - (dd/MM/yyyy)" from the effective and expiry dates, so a
        /// list shows each contract with the period in which it applies.
        /// </summary>
        public override string ToString()
        {
            return contractcode + " - (" + contracteffectivedate.ToString("dd/MM/yyyy") + ") - (" + contractexpirydate.ToString("dd/MM/yyyy") + ")";
        }

        /// <summary>
        /// Inserts a contract header and all of its line items with one SQL statement, so each line
        /// receives the contractid that the database generates for the new header.
        /// </summary>
        public static void insertContract(tb_contract contract, IEnumerable<tb_contractdata> contractdatas)
        {
            // The CTE ins1 inserts the header and returns its generated contractid. The second
            // INSERT then selects that id once for each element of the unnested arrays, so the
            // i-th element of every array forms one line row. With zero lines the arrays are
            // empty, UNNEST yields no rows, and only the header is written. contractid and
            // contractdate are absent from the header column list, so they are left to the
            // database.
            var insre = @"with ins1 as (INSERT INTO tb_contract(supplierid, ct_suppliercode, ct_suppliername, ct_supplieraddress, ct_supplierphonenumber, ct_representative, ct_resentativeposition, ct_supplierbankaccount, ct_suppliertaxcode, contracteffectivedate, contractexpirydate, ct_authority, contractsubtotal, contractvatrate, contractvatamount, contracttotalamount, contractpaymentmethod, contractform, contractserialno, contractcode, ct_supplierbankname, ct_decision, ct_decisiondate, contract_masterid, contracttypeid, contractauthority, contractcontent) 
                    VALUES(@supplierid, @ct_suppliercode, @ct_suppliername, @ct_supplieraddress, @ct_supplierphonenumber, @ct_representative, @ct_resentativeposition, @ct_supplierbankaccount, @ct_suppliertaxcode, @contracteffectivedate, @contractexpirydate, @ct_authority, @contractsubtotal, @contractvatrate, @contractvatamount, @contracttotalamount, @contractpaymentmethod, @contractform, @contractserialno, @contractcode, @ct_supplierbankname, @ct_decision, @ct_decisiondate, @contract_masterid, @contracttypeid, @contractauthority, @contractcontent) returning contractid) "
                    + @"INSERT INTO tb_contractdata(contractid, ctd_no, ctd_itemname, ctd_itemunit, ctd_itemquantity, ctd_itemprice, ctd_itemtotalamount, itemid, ctd_itemquantityimported, ctd_matrungthau, ctd_masterid, ctd_typeid, ctd_itemoldprice, ctd_itemgroup)
                    select contractid, UNNEST(ARRAY[@ctd_no]) as ctd_no, UNNEST(ARRAY[@ctd_itemname]) as ctd_itemname, UNNEST(ARRAY[@ctd_itemunit]) as ctd_itemunit, UNNEST(ARRAY[@ctd_itemquantity]) as ctd_itemquantity , UNNEST(ARRAY[@ctd_itemprice]) as ctd_itemprice, 
                     UNNEST(ARRAY[@ctd_itemtotalamount]) as ctd_itemtotalamount, UNNEST(ARRAY[@itemid]) as itemid , UNNEST(ARRAY[@ctd_itemquantityimported]) as ctd_itemquantityimported ,UNNEST(ARRAY[@ctd_matrungthau]) as ctd_matrungthau,
                    UNNEST(ARRAY[@ctd_masterid]) as  ctd_masterid, UNNEST(ARRAY[@ctd_typeid]) as ctd_typeid, UNNEST(ARRAY[@ctd_itemoldprice]) as ctd_itemoldprice, UNNEST(ARRAY[@ctd_itemgroup]) as  ctd_itemgroup FROM ins1;";

            // Adds every public property of the contract as a parameter under its own name. This
            // covers all the @ names in the header INSERT, and it also adds properties that the
            // SQL does not use.
            var param = new DynamicParameters();
            foreach (var item in contract.GetType().GetProperties())
            {
                param.Add(item.Name, item.GetValue(contract));
            }

            // Each line field goes in as a separate array, taken from contractdatas in the same
            // order, so that the arrays line up element by element when unnested.
            param.Add("ctd_no", contractdatas.Select(x => x.ctd_no).ToArray());
            param.Add("ctd_itemname", contractdatas.Select(x => x.ctd_itemname).ToArray());
            param.Add("ctd_itemunit", contractdatas.Select(x => x.ctd_itemunit).ToArray());
            param.Add("ctd_itemquantity", contractdatas.Select(x => x.ctd_itemquantity).ToArray());
            param.Add("ctd_itemprice", contractdatas.Select(x => x.ctd_itemprice).ToArray());
            param.Add("ctd_itemtotalamount", contractdatas.Select(x => x.ctd_itemtotalamount).ToArray());
            param.Add("itemid", contractdatas.Select(x => x.itemid).ToArray());
            param.Add("ctd_itemquantityimported", contractdatas.Select(x => x.ctd_itemquantityimported).ToArray());
            param.Add("ctd_matrungthau", contractdatas.Select(x => x.ctd_matrungthau).ToArray());
            param.Add("ctd_masterid", contractdatas.Select(x => x.ctd_masterid).ToArray());
            param.Add("ctd_typeid", contractdatas.Select(x => x.ctd_typeid).ToArray());
            param.Add("ctd_itemoldprice", contractdatas.Select(x => x.ctd_itemoldprice).ToArray());
            param.Add("ctd_itemgroup", contractdatas.Select(x => x.ctd_itemgroup).ToArray());
            // One Execute call runs both inserts as a single statement.
            dcCore.Execute(insre, param);
        }

        /// <summary>
        /// Inserts only a header row, with no line items. supplierid, the totals and the VAT
        /// columns are not in the column list, so those columns are left to the database.
        /// </summary>
        public static void insertContractAppendix(tb_contract contract)
        {
            var insre = @"INSERT INTO tb_contract(ct_suppliercode, ct_suppliername, ct_supplieraddress, ct_supplierphonenumber, ct_representative, ct_resentativeposition, ct_supplierbankaccount, ct_suppliertaxcode, contracteffectivedate, contractexpirydate, ct_authority,  contractpaymentmethod, contractform, contractserialno, contractcode, ct_supplierbankname, ct_decision, ct_decisiondate, contract_masterid, contracttypeid, contractauthority, contractcontent) 
                    VALUES(@ct_suppliercode, @ct_suppliername, @ct_supplieraddress, @ct_supplierphonenumber, @ct_representative, @ct_resentativeposition, @ct_supplierbankaccount, @ct_suppliertaxcode, @contracteffectivedate, @contractexpirydate, @ct_authority, @contractpaymentmethod, @contractform, @contractserialno, @contractcode, @ct_supplierbankname, @ct_decision, @ct_decisiondate, @contract_masterid, @contracttypeid, @contractauthority, @contractcontent);";

            // Dapper maps each @name in the SQL to the contract property of the same name.
            dcCore.Execute(insre, contract);
        }

        /// <summary>
        /// Returns the lines of one contract, ordered by contractdataid.
        /// </summary>
        public static IEnumerable<tb_contractdata> getContractdatas(Guid contractid)
        {
            const string selectArticles = @"SELECT * FROM tb_contractdata where contractid = @contractid ORDER BY contractdataid ASC;";
            IEnumerable<tb_contractdata> custs;
            dcCore.query<tb_contractdata>(selectArticles, out custs, new { contractid = contractid });
            return custs;
        }

        /// <summary>
        /// Sums, for each ctd_masterid, the quantities of all lines that belong to type 5 contracts
        /// whose contract_masterid equals the given id. Only ctd_masterid and ctd_itemquantity are
        /// filled on the returned objects.
        /// </summary>
        public static IEnumerable<tb_contractdata> getContractdatathemsoluongs(Guid contractid)
        {
            const string selectArticles = @"select ctd_masterid, sum(ctd_itemquantity) ctd_itemquantity from tb_contractdata where contractid in (
SELECT contractid FROM tb_contract where contract_masterid = @contractid and contracttypeid = 5
)
group by ctd_masterid;";
            IEnumerable<tb_contractdata> custs;
            dcCore.query<tb_contractdata>(selectArticles, out custs, new { contractid = contractid });
            return custs;
        }

        /// <summary>
        /// Builds the current view of one contract's type 1 lines at a given date, merging in price
        /// and quantity lines from linked contracts that are in force on that date.
        /// </summary>
        public static IEnumerable<tb_contractdata> getContractdataWithMaster(Guid contractid, DateTime contractdate)
        {
            // dat keeps the lines of the contract itself and of contracts that point to it, but
            // only contracts whose period contains @contractdate. ctd_ownerid is ctd_masterid when
            // it differs from the zero GUID and is contractdataid otherwise; a null ctd_masterid
            // makes the comparison null, and "null is false" is false, so it also falls back to
            // contractdataid. gia uses DISTINCT ON to keep, per owner, the price of the type 4 or
            // 1 line with the latest effective date. soluong sums the quantities of type 5 and 1
            // lines per owner. The result keeps only type 1 rows, with that price and that summed
            // quantity; the left joins give null where an owner has no matching row.
            const string selectArticles = @"with dat as ( select case when ctd_masterid = '00000000-0000-0000-0000-000000000000' is false then ctd_masterid else contractdataid end ctd_ownerid, * from tb_contract join tb_contractdata using (contractid) 
where contracteffectivedate <= @contractdate and contractexpirydate >= @contractdate and (
contractid = @contractid or contract_masterid= @contractid
)
)
,gia as (
	select DISTINCT ON (ctd_ownerid) contracteffectivedate, ctd_ownerid, ctd_itemprice from dat where ctd_typeid in (4,1) order by ctd_ownerid, contracteffectivedate desc
)
, soluong as (
select ctd_ownerid, sum(ctd_itemquantity) ctd_itemquantity from dat where ctd_typeid in (5,1) group by ctd_ownerid
)
select contractdataid, contractid, ctd_no, ctd_itemname, ctd_itemunit, soluong.ctd_itemquantity, gia.ctd_itemprice, ctd_itemtotalamount, itemid, ctd_itemquantityimported, ctd_matrungthau, ctd_typeid,
ctd_ownerid, ctd_itemoldprice from dat left join gia using (ctd_ownerid) left join soluong using (ctd_ownerid) where ctd_typeid = 1";
            IEnumerable<tb_contractdata> custs;
            // Both parameters are needed: contractid selects the contracts and their linked
            // contracts, and contractdate selects which of them are in force.
            dcCore.query<tb_contractdata>(selectArticles, out custs, new { contractid = contractid, contractdate = contractdate });
            return custs;
        }

        /// <summary>
        /// Returns type 1 contracts of one supplier whose period contains billusedate. Both ends
        /// are inclusive, so a contract that expires on that exact moment still counts.
        /// </summary>
        public static IEnumerable<tb_contract> getContracts(DateTime billusedate, Guid supplierid)
        {
            const string selectArticles = @"SELECT * FROM tb_contract where contracteffectivedate <= @billusedate and  contractexpirydate >= @billusedate and supplierid = @supplierid and contracttypeid = 1 ORDER BY contractid ASC;";
            IEnumerable<tb_contract> custs;
            dcCore.query<tb_contract>(selectArticles, out custs, new { supplierid = supplierid, billusedate = billusedate });
            return custs;
        }

        public static IEnumerable<tb_contract> getAllContract()
        {
            // Uses the database clock through CURRENT_TIMESTAMP, not the client's, to choose the
            // contracts in force now, with all types included.
            const string selectArticles = @"SELECT * FROM tb_contract WHERE contractexpirydate >= CURRENT_TIMESTAMP AND contracteffectivedate <= CURRENT_TIMESTAMP ORDER BY contractid ASC;";
            IEnumerable<tb_contract> custs;
            dcCore.query<tb_contract>(selectArticles, out custs, null);
            return custs;
        }


        /// <summary>
        /// Returns one dynamic row for each line item, with the header columns of its contract
        /// joined onto it, ordered by contractid.
        /// </summary>
        public static IEnumerable<dynamic> DynamicContract()
        {
            const string selectArticles = @"SELECT * FROM tb_contract JOIN tb_contractdata USING(contractid) ORDER BY contractid ASC;";

            // The connection string is assembled from the Host, Port, Database, UserId and
            // Password entries of Application.Current.Properties, which must be set before this
            // runs. Pooling=false opens a new physical connection on every call.
            String strConn = String.Format("Host={0};Port={1};Database={2};User Id={3};Password={4};Pooling=false",
                       System.Windows.Application.Current.Properties["Host"],
                       System.Windows.Application.Current.Properties["Port"],
                       System.Windows.Application.Current.Properties["Database"],
                       System.Windows.Application.Current.Properties["UserId"],
                       System.Windows.Application.Current.Properties["Password"]
                       );
            using (Npgsql.NpgsqlConnection conn = new Npgsql.NpgsqlConnection(strConn))
            {
                // Dapper's Query buffers rows by default, so the results are read before the using
                // block disposes the connection.
                return conn.Query(selectArticles);
            }            
        }
    }

    /// <summary>
    /// A single contract line item. Its derived amounts are kept in step by tinhgia whenever one of
    /// the inputs to that calculation changes.
    /// </summary>
    public class tb_contractdata : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        private Guid _contractdataid;
        public Guid contractdataid
        {
            get => _contractdataid;
            set { _contractdataid = value; OnPropertyChanged(); }
        }

        private Guid _contractid;
        public Guid contractid
        {
            get => _contractid;
            set { _contractid = value; OnPropertyChanged(); }
        }

        private Int32 _ctd_no;
        public Int32 ctd_no
        {
            get => _ctd_no;
            set { _ctd_no = value; OnPropertyChanged(); }
        }

        private string _ctd_itemname;
        public string ctd_itemname
        {
            get => _ctd_itemname;
            set { _ctd_itemname = value; OnPropertyChanged(); }
        }

        private string _ctd_itemunit;
        public string ctd_itemunit
        {
            get => _ctd_itemunit;
            set { _ctd_itemunit = value; OnPropertyChanged(); }
        }

        private Double _ctd_itemquantity;
        public Double ctd_itemquantity
        {
            get => _ctd_itemquantity;
            // Every change to the quantity recomputes the amounts through tinhgia, including the
            // assignments Dapper makes while it loads rows, so loaded derived fields are
            // overwritten by the computed ones.
            set { _ctd_itemquantity = value; OnPropertyChanged(); tinhgia(); }
        }

        private Decimal _ctd_itemprice;
        public Decimal ctd_itemprice
        {
            get => _ctd_itemprice;
            set { _ctd_itemprice = value; OnPropertyChanged(); tinhgia(); }
        }

        private Double _ctd_itemvatrate;
        public Double ctd_itemvatrate
        {
            get => _ctd_itemvatrate;
            set { _ctd_itemvatrate = value; OnPropertyChanged(); tinhgia(); }
        }

        /// <summary>
        /// Set by tinhgia from the subtotal and VAT rate on lines whose type is not 4.
        /// </summary>
        private Decimal _ctd_itemvatmount;
        public Decimal ctd_itemvatmount
        {
            get => _ctd_itemvatmount;
            set { _ctd_itemvatmount = value; OnPropertyChanged(); }
        }

        private Decimal _ctd_itemsubamount;
        public Decimal ctd_itemsubamount
        {
            get => _ctd_itemsubamount;
            set { _ctd_itemsubamount = value; OnPropertyChanged(); }
        }

        private Decimal _ctd_itemtotalamount;
        public Decimal ctd_itemtotalamount
        {
            get => _ctd_itemtotalamount;
            set { _ctd_itemtotalamount = value; OnPropertyChanged(); }
        }

        private Guid _itemid;
        public Guid itemid
        {
            get => _itemid;
            set { _itemid = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// Set by tinhgia as price plus VAT for lines whose type is not 4; getSellPrice reads it.
        /// </summary>
        private decimal _ctd_itempriceaftertax;
        public decimal ctd_itempriceaftertax
        {
            get => _ctd_itempriceaftertax;
            set { _ctd_itempriceaftertax = value; OnPropertyChanged(); }
        }

        private double _ctd_itemquantityimported;
        public double ctd_itemquantityimported
        {
            get => _ctd_itemquantityimported;
            set { _ctd_itemquantityimported = value; OnPropertyChanged(); }
        }

        private string _ctd_matrungthau;
        public string ctd_matrungthau
        {
            get => _ctd_matrungthau;
            set { _ctd_matrungthau = value; OnPropertyChanged(); }
        }
        /// <summary>
        /// Groups this line with other lines in the queries of tb_contract: quantities are summed
        /// per ctd_masterid, and in getContractdataWithMaster it becomes the owner key when it
        /// differs from the zero GUID.
        /// </summary>
        private Guid _ctd_masterid;
        public Guid ctd_masterid
        {
            get => _ctd_masterid;
            set { _ctd_masterid = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// Chooses the formula in tinhgia, but setting it does not call tinhgia, so it must be set
        /// before quantity and prices for the totals to follow the right branch.
        /// </summary>
        private int _ctd_typeid;
        public int ctd_typeid
        {
            get => _ctd_typeid;
            set { _ctd_typeid = value; OnPropertyChanged(); }
        }


        /// <summary>
        /// Only the type 4 branch of tinhgia uses the old price, but setting it recomputes the
        /// amounts on every type.
        /// </summary>
        private decimal _ctd_itemoldprice;
        public decimal ctd_itemoldprice
        {
            get => _ctd_itemoldprice;
            set { _ctd_itemoldprice = value; OnPropertyChanged(); tinhgia(); }
        }

        private String _ctd_itemgroup;
        public String ctd_itemgroup
        {
            get => _ctd_itemgroup;
            set { _ctd_itemgroup = value; OnPropertyChanged(); }
        }

        private decimal _ctd_itempricemax;
        public decimal ctd_itempricemax
        {
            get => _ctd_itempricemax;
            set { _ctd_itempricemax = value; OnPropertyChanged(); }
        }


        /// <summary>
        /// Applies a markup that shrinks as the after-tax price grows, with each threshold
        /// exclusive. For example, 200000 exceeds 100000, so the result is 200000 × 1.05 = 210000,
        /// while exactly 100000 falls to the next tier and gives 107000, and 1000 or less gives ×
        /// 1.15 (1000 → 1150).
        /// </summary>
        public decimal getSellPrice()
        {
            if (ctd_itempriceaftertax > 1000000)
            {
                return ctd_itempriceaftertax * 1.025M;
            }
            else if (ctd_itempriceaftertax > 100000)
            {
                return ctd_itempriceaftertax * 1.05M;
            }
            else if (ctd_itempriceaftertax > 5000)
            {
                return ctd_itempriceaftertax * 1.07M;
            }
            else if (ctd_itempriceaftertax > 1000)
            {
                return ctd_itempriceaftertax * 1.1M;
            }
            else
            {
                return ctd_itempriceaftertax * 1.15M;
            }
        }

        /// <summary>
        /// Recomputes the derived amounts from the current fields, so its result depends on which
        /// fields have already been set when a setter calls it.
        /// </summary>
        private void tinhgia()
        {
            if (this.ctd_typeid != 4)
            {
                // Worked example: price 100, VAT rate 10, quantity 3 gives price after tax 110,
                // subtotal 300, VAT amount 30 and total 330. The double VAT rate is cast to
                // decimal before the multiplication, so the money arithmetic stays in decimal.
                this.ctd_itempriceaftertax = this.ctd_itemprice * (decimal)(100 + this.ctd_itemvatrate) / 100.0M;
                this.ctd_itemsubamount = this.ctd_itemprice * (decimal)this.ctd_itemquantity;
                this.ctd_itemvatmount = this.ctd_itemsubamount * (decimal)this.ctd_itemvatrate / 100.0M;
                this.ctd_itemtotalamount = this.ctd_itemsubamount + this.ctd_itemvatmount;
            }
            else
            {
                // Type 4 lines store only the price difference times the quantity, with no VAT.
                // For example, quantity 3, price 120 and old price 100 give a total of 60, and a
                // lower new price gives a negative total.
                this.ctd_itemtotalamount = (decimal)this.ctd_itemquantity * (this.ctd_itemprice - this.ctd_itemoldprice);
            }
        }
    }
}
