/*
 * Holds one flat row that mixes bill-level fields with billdetal-prefixed line fields, for data
 * binding. Each property keeps its value in a private field and raises PropertyChanged with its
 * own name after each assignment. No property is derived from another, and no setter checks or
 * adjusts a value. Whatever fills the object has to keep related values consistent: totals, paid
 * amounts, and ids with their names.
 */
using System.ComponentModel;
using System;
using System.Runtime.CompilerServices;
using medicine.DataContext;
using Dapper;
using RestSharp;
using Newtonsoft.Json;
using System.Net.NetworkInformation;
using Npgsql;

namespace medicine.Resources
{
    /// <summary>
    /// Every setter notifies, even when the new value equals the old one, so listeners may get
    /// repeated events for the same value.
    /// </summary>
    public class billbilldetal : INotifyPropertyChanged
    {
        /// <summary>
        /// The event stays null until a listener subscribes, and the ?. in OnPropertyChanged then
        /// skips raising it.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the caller's name when the argument is left out. The setters
        /// pass nameof explicitly, which yields the same string.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
        /// <summary>
        /// The backing fields start at their type defaults until a setter runs: Guid.Empty for
        /// Guids, null for strings, 0 for numbers, false for flags and DateTime.MinValue for dates.
        /// </summary>
        private
     System.Guid _billid;
        public
        System.Guid billid
        {
            get { return
     _billid; }
            set
            {
                _billid
     = value;
                // The notification follows the assignment, so a handler that reads billid already
                // sees the new value.
                OnPropertyChanged(nameof(billid));
            }
        }
        private
     bool _isreturn;
        public
        bool isreturn
        {
            get { return
     _isreturn; }
            set
            {
                _isreturn
     = value;
                // isreturn is a plain flag; flipping it changes no amount or other property.
                OnPropertyChanged(nameof(isreturn));
            }
        }
        private
     DateTime _billdate;
        public
        DateTime billdate
        {
            get { return
     _billdate; }
            set
            {
                _billdate
     = value;
                // billdate is stored exactly as given, with no trimming of the time of day and no
                // range check.
                OnPropertyChanged(nameof(billdate));
            }
        }
        private
     string _billbuyer;
        public
        string billbuyer
        {
            get { return
     _billbuyer; }
            set
            {
                _billbuyer
     = value;
                // String setters accept null and empty text without trimming.
                OnPropertyChanged(nameof(billbuyer));
            }
        }
        private
     string _billphonenumber;
        public
        string billphonenumber
        {
            get { return
     _billphonenumber; }
            set
            {
                _billphonenumber
     = value;
                // The phone number is held as text, so leading zeros and separators are kept as
                // assigned.
                OnPropertyChanged(nameof(billphonenumber));
            }
        }
        private
     string _billaddress;
        public
        string billaddress
        {
            get { return
     _billaddress; }
            set
            {
                _billaddress
     = value;
                OnPropertyChanged(nameof(billaddress));
            }
        }
        private
     string _invoicepaymethod;
        public
        string invoicepaymethod
        {
            get { return
     _invoicepaymethod; }
            set
            {
                _invoicepaymethod
     = value;
                // invoicepaymethod is free text; this class does not limit it to a fixed set of
                // values.
                OnPropertyChanged(nameof(invoicepaymethod));
            }
        }
        private
     string _invoicebanknumber;
        public
        string invoicebanknumber
        {
            get { return
     _invoicebanknumber; }
            set
            {
                _invoicebanknumber
     = value;
                OnPropertyChanged(nameof(invoicebanknumber));
            }
        }
        private
     System.Guid _billuserid;
        public
        System.Guid billuserid
        {
            get { return
     _billuserid; }
            set
            {
                _billuserid
     = value;
                // Guid ids are not checked against any table here, and Guid.Empty is accepted like
                // any other value.
                OnPropertyChanged(nameof(billuserid));
            }
        }
        private
     string _billusername;
        public
        string billusername
        {
            get { return
     _billusername; }
            set
            {
                _billusername
     = value;
                // billusername is set apart from billuserid; changing one leaves the other
                // untouched.
                OnPropertyChanged(nameof(billusername));
            }
        }
        private
     decimal _billtotalamount;
        public
        decimal billtotalamount
        {
            get { return
     _billtotalamount; }
            set
            {
                _billtotalamount
     = value;
                // billtotalamount is not summed from the line amounts; it holds whatever was last
                // assigned.
                OnPropertyChanged(nameof(billtotalamount));
            }
        }
        private
     string _billtotalamountinwords;
        public
        string billtotalamountinwords
        {
            get { return
     _billtotalamountinwords; }
            set
            {
                _billtotalamountinwords
     = value;
                // The amount in words is not regenerated when billtotalamount changes.
                OnPropertyChanged(nameof(billtotalamountinwords));
            }
        }
        private
     System.Guid _billimportagentgroupid;
        public
        System.Guid billimportagentgroupid
        {
            get { return
     _billimportagentgroupid; }
            set
            {
                _billimportagentgroupid
     = value;
                // The group id here and billimportagentgroupname are set separately, and so are
                // billimportagentid and billimportagentname.
                OnPropertyChanged(nameof(billimportagentgroupid));
            }
        }
        private
     System.Guid _billimportagentid;
        public
        System.Guid billimportagentid
        {
            get { return
     _billimportagentid; }
            set
            {
                _billimportagentid
     = value;
                OnPropertyChanged(nameof(billimportagentid));
            }
        }
        private
     string _billimportagentname;
        public
        string billimportagentname
        {
            get { return
     _billimportagentname; }
            set
            {
                _billimportagentname
     = value;
                OnPropertyChanged(nameof(billimportagentname));
            }
        }
        private
     DateTime _billusedate;
        public
        DateTime billusedate
        {
            get { return
     _billusedate; }
            set
            {
                _billusedate
     = value;
                // billusedate is independent of billdate, and no order between the two is
                // enforced.
                OnPropertyChanged(nameof(billusedate));
            }
        }
        private
     string _billimportagentgroupname;
        public
        string billimportagentgroupname
        {
            get { return
     _billimportagentgroupname; }
            set
            {
                _billimportagentgroupname
     = value;
                OnPropertyChanged(nameof(billimportagentgroupname));
            }
        }
        private
     string _billbuyercode;
        public
        string billbuyercode
        {
            get { return
     _billbuyercode; }
            set
            {
                _billbuyercode
     = value;
                OnPropertyChanged(nameof(billbuyercode));
            }
        }
        private
     string _billbuyerage;
        public
        string billbuyerage
        {
            get { return
     _billbuyerage; }
            set
            {
                _billbuyerage
     = value;
                // The age is a string, so non-numeric text is stored as given.
                OnPropertyChanged(nameof(billbuyerage));
            }
        }
        private
     decimal _billcash;
        public
        decimal billcash
        {
            get { return
     _billcash; }
            set
            {
                _billcash
     = value;
                // billcash, billchange and billtransfer are separate decimals; billchange is never
                // derived from the cash and a total.
                OnPropertyChanged(nameof(billcash));
            }
        }
        private
     decimal _billchange;
        public
        decimal billchange
        {
            get { return
     _billchange; }
            set
            {
                _billchange
     = value;
                OnPropertyChanged(nameof(billchange));
            }
        }
        private
     decimal _billtransfer;
        public
        decimal billtransfer
        {
            get { return
     _billtransfer; }
            set
            {
                _billtransfer
     = value;
                // Amounts use decimal, which keeps base-10 values such as 0.1 exact, unlike
                // double.
                OnPropertyChanged(nameof(billtransfer));
            }
        }
        private
     int _billprescriptionid;
        public
        int billprescriptionid
        {
            get { return
     _billprescriptionid; }
            set
            {
                _billprescriptionid
     = value;
                // Unlike most ids here, this one is an int and defaults to 0.
                OnPropertyChanged(nameof(billprescriptionid));
            }
        }
        private
     string _billprescriptiondata;
        public
        string billprescriptiondata
        {
            get { return
     _billprescriptiondata; }
            set
            {
                _billprescriptiondata
     = value;
                // The prescription data is stored as raw text and is not parsed or validated here.
                OnPropertyChanged(nameof(billprescriptiondata));
            }
        }
        private
     string _billnote;
        public
        string billnote
        {
            get { return
     _billnote; }
            set
            {
                _billnote
     = value;
                OnPropertyChanged(nameof(billnote));
            }
        }
        private
     string _invoicebankcode;
        public
        string invoicebankcode
        {
            get { return
     _invoicebankcode; }
            set
            {
                _invoicebankcode
     = value;
                OnPropertyChanged(nameof(invoicebankcode));
            }
        }
        private
     string _billqrkey;
        public
        string billqrkey
        {
            get { return
     _billqrkey; }
            set
            {
                _billqrkey
     = value;
                // The QR key is stored as text only; no image is built from it in this class.
                OnPropertyChanged(nameof(billqrkey));
            }
        }
        private
     int _billtypeid;
        public
        int billtypeid
        {
            get { return
     _billtypeid; }
            set
            {
                _billtypeid
     = value;
                // billtypeid takes any int, with no range check.
                OnPropertyChanged(nameof(billtypeid));
            }
        }
        private
     System.Guid _supplierid;
        public
        System.Guid supplierid
        {
            get { return
     _supplierid; }
            set
            {
                _supplierid
     = value;
                // supplierid, sp_suppliercode and sp_suppliername are each set on their own, with
                // no lookup between them.
                OnPropertyChanged(nameof(supplierid));
            }
        }
        private
     string _sp_suppliercode;
        public
        string sp_suppliercode
        {
            get { return
     _sp_suppliercode; }
            set
            {
                _sp_suppliercode
     = value;
                OnPropertyChanged(nameof(sp_suppliercode));
            }
        }
        private
     string _sp_suppliername;
        public
        string sp_suppliername
        {
            get { return
     _sp_suppliername; }
            set
            {
                _sp_suppliername
     = value;
                OnPropertyChanged(nameof(sp_suppliername));
            }
        }
        private
     System.Guid _representid;
        public
        System.Guid representid
        {
            get { return
     _representid; }
            set
            {
                _representid
     = value;
                // representid and the rp_ code and name follow the same pattern: each is set
                // independently.
                OnPropertyChanged(nameof(representid));
            }
        }
        private
     string _rp_representcode;
        public
        string rp_representcode
        {
            get { return
     _rp_representcode; }
            set
            {
                _rp_representcode
     = value;
                OnPropertyChanged(nameof(rp_representcode));
            }
        }
        private
     string _rp_representname;
        public
        string rp_representname
        {
            get { return
     _rp_representname; }
            set
            {
                _rp_representname
     = value;
                OnPropertyChanged(nameof(rp_representname));
            }
        }
        private
     decimal _billtotalamountvat;
        public
        decimal billtotalamountvat
        {
            get { return
     _billtotalamountvat; }
            set
            {
                _billtotalamountvat
     = value;
                // The VAT total is held alongside billtotalamount, but no rate is applied and the
                // two are not linked.
                OnPropertyChanged(nameof(billtotalamountvat));
            }
        }
        private
     string _billtotalamountinwordsshow;
        public
        string billtotalamountinwordsshow
        {
            get { return
     _billtotalamountinwordsshow; }
            set
            {
                _billtotalamountinwordsshow
     = value;
                // This second words string is independent of billtotalamountinwords; setting one
                // does not touch the other.
                OnPropertyChanged(nameof(billtotalamountinwordsshow));
            }
        }
        private
     string _billusecode;
        public
        string billusecode
        {
            get { return
     _billusecode; }
            set
            {
                _billusecode
     = value;
                OnPropertyChanged(nameof(billusecode));
            }
        }
        private
     System.Guid _bill_masterid;
        public
        System.Guid bill_masterid
        {
            get { return
     _bill_masterid; }
            set
            {
                _bill_masterid
     = value;
                // bill_masterid stays Guid.Empty until it is assigned.
                OnPropertyChanged(nameof(bill_masterid));
            }
        }
        private
     decimal _bill_paid;
        public
        decimal bill_paid
        {
            get { return
     _bill_paid; }
            set
            {
                _bill_paid
     = value;
                // bill_paid is not compared with billtotalamount, so nothing keeps the paid amount
                // within the total.
                OnPropertyChanged(nameof(bill_paid));
            }
        }
        private
     bool _bill_canpay;
        public
        bool bill_canpay
        {
            get { return
     _bill_canpay; }
            set
            {
                _bill_canpay
     = value;
                // bill_canpay does not follow from bill_paid or from bd_canpay; each flag is set
                // directly.
                OnPropertyChanged(nameof(bill_canpay));
            }
        }
        private
     System.Guid _warehouseid;
        public
        System.Guid warehouseid
        {
            get { return
     _warehouseid; }
            set
            {
                _warehouseid
     = value;
                // warehouseid is a bare Guid with no check that it matches any stock record.
                OnPropertyChanged(nameof(warehouseid));
            }
        }
        private
     System.Guid _billdetalid;
        public
        System.Guid billdetalid
        {
            get { return
     _billdetalid; }
            set
            {
                _billdetalid
     = value;
                // The billdetal-prefixed properties from here on live in the same object as the
                // bill-level ones, and nothing ties billdetalid to billid.
                OnPropertyChanged(nameof(billdetalid));
            }
        }
        private
     int _billdetalordernumber;
        public
        int billdetalordernumber
        {
            get { return
     _billdetalordernumber; }
            set
            {
                _billdetalordernumber
     = value;
                // The order number is a plain int; the class keeps no sequence and does not
                // enforce uniqueness.
                OnPropertyChanged(nameof(billdetalordernumber));
            }
        }
        private
     string _billdetalitemname;
        public
        string billdetalitemname
        {
            get { return
     _billdetalitemname; }
            set
            {
                _billdetalitemname
     = value;
                OnPropertyChanged(nameof(billdetalitemname));
            }
        }
        private
     string _billdetalitemunit;
        public
        string billdetalitemunit
        {
            get { return
     _billdetalitemunit; }
            set
            {
                _billdetalitemunit
     = value;
                OnPropertyChanged(nameof(billdetalitemunit));
            }
        }
        private
     double _billdetalitemquantity;
        public
        double billdetalitemquantity
        {
            get { return
     _billdetalitemquantity; }
            set
            {
                _billdetalitemquantity
     = value;
                // Quantity is a double while prices and totals are decimal. C# has no implicit
                // double-to-decimal conversion, so any arithmetic needs a cast, as in
                // (decimal)quantity * price.
                OnPropertyChanged(nameof(billdetalitemquantity));
            }
        }
        private
     decimal _billdetalitemprice;
        public
        decimal billdetalitemprice
        {
            get { return
     _billdetalitemprice; }
            set
            {
                _billdetalitemprice
     = value;
                OnPropertyChanged(nameof(billdetalitemprice));
            }
        }
        private
     decimal _billdetalitemtotalamount;
        public
        decimal billdetalitemtotalamount
        {
            get { return
     _billdetalitemtotalamount; }
            set
            {
                _billdetalitemtotalamount
     = value;
                // The line total is not recomputed when billdetalitemquantity or
                // billdetalitemprice changes.
                OnPropertyChanged(nameof(billdetalitemtotalamount));
            }
        }
        private
     System.Guid _billdetalstoredetalid;
        public
        System.Guid billdetalstoredetalid
        {
            get { return
     _billdetalstoredetalid; }
            set
            {
                _billdetalstoredetalid
     = value;
                // billdetalstoredetalid is stored as given, with no lookup behind it.
                OnPropertyChanged(nameof(billdetalstoredetalid));
            }
        }
        private
     string _billdetalnote;
        public
        string billdetalnote
        {
            get { return
     _billdetalnote; }
            set
            {
                _billdetalnote
     = value;
                OnPropertyChanged(nameof(billdetalnote));
            }
        }
        private
     System.Guid _billdetalitemid;
        public
        System.Guid billdetalitemid
        {
            get { return
     _billdetalitemid; }
            set
            {
                _billdetalitemid
     = value;
                OnPropertyChanged(nameof(billdetalitemid));
            }
        }
        private
     DateTime _billdetaldate;
        public
        DateTime billdetaldate
        {
            get { return
     _billdetaldate; }
            set
            {
                _billdetaldate
     = value;
                // The line date is kept separate from billdate and may differ from it.
                OnPropertyChanged(nameof(billdetaldate));
            }
        }
        private
     string _billdetalitemcode;
        public
        string billdetalitemcode
        {
            get { return
     _billdetalitemcode; }
            set
            {
                _billdetalitemcode
     = value;
                OnPropertyChanged(nameof(billdetalitemcode));
            }
        }
        private
     decimal _billdetalitempricevat;
        public
        decimal billdetalitempricevat
        {
            get { return
     _billdetalitempricevat; }
            set
            {
                _billdetalitempricevat
     = value;
                // No VAT rate is stored, so the VAT price is whatever value is assigned, not one
                // derived from billdetalitemprice.
                OnPropertyChanged(nameof(billdetalitempricevat));
            }
        }
        private
     decimal _billdetalitemtotalamountvat;
        public
        decimal billdetalitemtotalamountvat
        {
            get { return
     _billdetalitemtotalamountvat; }
            set
            {
                _billdetalitemtotalamountvat
     = value;
                // The VAT line total is likewise not computed from the VAT price and quantity.
                OnPropertyChanged(nameof(billdetalitemtotalamountvat));
            }
        }
        private
     bool _billdetalpayed;
        public
        bool billdetalpayed
        {
            get { return
     _billdetalpayed; }
            set
            {
                _billdetalpayed
     = value;
                // Setting billdetalpayed does not change billdetal_paid, and setting
                // billdetal_paid does not change billdetalpayed.
                OnPropertyChanged(nameof(billdetalpayed));
            }
        }
        private
     bool _bd_canpay;
        public
        bool bd_canpay
        {
            get { return
     _bd_canpay; }
            set
            {
                _bd_canpay
     = value;
                // bd_canpay is independent of bill_canpay, so the line flag and the bill flag can
                // disagree.
                OnPropertyChanged(nameof(bd_canpay));
            }
        }
        private
     System.Guid _billdetal_masterid;
        public
        System.Guid billdetal_masterid
        {
            get { return
     _billdetal_masterid; }
            set
            {
                _billdetal_masterid
     = value;
                // billdetal_masterid is set apart from bill_masterid, and no check keeps the two
                // equal.
                OnPropertyChanged(nameof(billdetal_masterid));
            }
        }
        private
     decimal _billdetal_paid;
        public
        decimal billdetal_paid
        {
            get { return
     _billdetal_paid; }
            set
            {
                _billdetal_paid
     = value;
                // The paid amount is a decimal held apart from the billdetalpayed flag.
                OnPropertyChanged(nameof(billdetal_paid));
            }
        }
        private
     System.Guid _contractid;
        public
        System.Guid contractid
        {
            get { return
     _contractid; }
            set
            {
                _contractid
     = value;
                // contractid, contractdataid and tenderid are separate Guid references, each
                // defaulting to Guid.Empty.
                OnPropertyChanged(nameof(contractid));
            }
        }
        private
     System.Guid _contractdataid;
        public
        System.Guid contractdataid
        {
            get { return
     _contractdataid; }
            set
            {
                _contractdataid
     = value;
                OnPropertyChanged(nameof(contractdataid));
            }
        }
        private
     System.Guid _tenderid;
        public
        System.Guid tenderid
        {
            get { return
     _tenderid; }
            set
            {
                _tenderid
     = value;
                OnPropertyChanged(nameof(tenderid));
            }
        }
        private
     string _invoice;
        public
        string invoice
        {
            get { return
     _invoice; }
            set
            {
                _invoice
     = value;
                // invoice is free text, with no format check.
                OnPropertyChanged(nameof(invoice));
            }
        }
        private
     int _itemselltypeid;
        public
        int itemselltypeid
        {
            get { return
     _itemselltypeid; }
            set
            {
                _itemselltypeid
     = value;
                // itemselltypeid takes any int, with no range check.
                OnPropertyChanged(nameof(itemselltypeid));
            }
        }
        private
     decimal _invoicetotal;
        public
        decimal invoicetotal
        {
            get { return
     _invoicetotal; }
            set
            {
                _invoicetotal
     = value;
                // invoicetotal is never compared with billtotalamount or billtotalamountvat; it
                // holds only what was last assigned.
                OnPropertyChanged(nameof(invoicetotal));
            }
        }

    }
}
