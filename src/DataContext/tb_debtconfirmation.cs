/*
 * Maps one debt confirmation header row and offers two static database calls: insert writes a
 * header and, in the same SQL statement, its detail lines in tb_debtconfirmationinfo, while
 * selectAll reads the headers back. Each property setter stores the value and raises
 * PropertyChanged so bound views refresh. Both calls open their own connection from dcCore.Connect
 * and dispose it before returning.
 */
using Dapper;
using Npgsql;
using System;
using System.Collections.Generic;
using System.ComponentModel;



namespace medicine.DataContext
{
    public class tb_debtconfirmation : INotifyPropertyChanged
    {
        private Guid _debtconfirmationid;

        public Guid debtconfirmationid
        {
            get { return _debtconfirmationid; }
            set
            {
                _debtconfirmationid = value;
                // The name is passed as a literal rather than left to CallerMemberName, so
                // renaming the property without changing this string stops bound controls from
                // updating.
                OnPropertyChanged("debtconfirmationid");
            }
        }
        private DateTime _dcf_date;

        public DateTime dcf_date
        {
            get { return _dcf_date; }
            set
            {
                _dcf_date = value;
                OnPropertyChanged("dcf_date");
            }
        }
        private int _dcf_status;

        public int dcf_status
        {
            get { return _dcf_status; }
            set
            {
                _dcf_status = value;
                OnPropertyChanged("dcf_status");
            }
        }
        private Guid _dcf_userid;

        public Guid dcf_userid
        {
            get { return _dcf_userid; }
            set
            {
                _dcf_userid = value;
                OnPropertyChanged("dcf_userid");
            }
        }
        #region "Thuộc tính"
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills name only when a caller omits it; the null-conditional invoke
        /// makes raising the event do nothing when no one has subscribed.
        /// </summary>
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
        #endregion

        /// <summary>
        /// Only dcf_date, dcf_status and dcf_userid are read from _dcf; the new header's id comes
        /// from RETURNING and is attached to every detail row. The final select subtracts returned
        /// quantity times the carried price, and summed payments: a line of 10 at price 5 with debt
        /// 50, a return of 2 and payments of 20 becomes quantity 8 and debt 50 - 10 - 20 = 20.
        /// Lines at zero quantity or zero debt are dropped, as is a return or payment with no
        /// matching line, whose null quantity fails the WHERE.
        /// </summary>
        public static void insert(tb_debtconfirmation _dcf)
        {
            // Builds the new confirmation from congno, the lines of the highest-id confirmation
            // dated at or before @dcf_date. It takes congno's carried lines plus purchase lines
            // (billtypeid 3) dated after congno's date and up to @dcf_date. It subtracts returns
            // (4) and payments (5) dated after congno's date and up to @dcf_date, matched on the
            // master bill and line ids. When no earlier confirmation exists, every bill passes the
            // date test.
            string sql = @"WITH rows AS (INSERT INTO tb_debtconfirmation(dcf_date, dcf_status, dcf_userid) 
                    VALUES(@dcf_date, @dcf_status, @dcf_userid) RETURNING  debtconfirmationid)
                    INSERT INTO tb_debtconfirmationinfo(debtconfirmationid, billid, billdetalid, dcfi_quantity, dcfi_price, debtvalue)
        select debtconfirmationid, tom.* from rows, (with congno as (select * from tb_debtconfirmation 
join tb_debtconfirmationinfo using (debtconfirmationid) where debtconfirmationid = (select debtconfirmationid from tb_debtconfirmation where dcf_date <= @dcf_date order by debtconfirmationid desc limit 1))
        ,nhap as (select * from tb_bill join tb_billdetal using (billid)  where billtypeid = 3 and billdate <= @dcf_date and
case when exists(select 1 from  congno) then billdate > (select dcf_date from congno limit 1) else true end)
,tra as (select billdetal_masterid billdetalid, bill_masterid billid, sum(billdetalitemquantity) tongsoluong from tb_bill 
join tb_billdetal using (billid) where billtypeid = 4 and  billdate <= @dcf_date and 
case when exists(select 1 from  congno) then billdate > (select dcf_date from congno limit 1) else true end group by billdetal_masterid, bill_masterid)
,thanhtoan as (select billdetal_masterid billdetalid , bill_masterid billid, sum(billdetalitemtotalamount) tongtien from tb_bill 
join tb_billdetal using (billid) where billtypeid = 5 and billdate <= @dcf_date and
case when exists(select 1 from  congno) then billdate > (select dcf_date from congno limit 1) else true end group by billdetal_masterid, bill_masterid)
,moitinh as (select billid, billdetalid, dcfi_quantity, dcfi_price, debtvalue from congno union all
        select billid, billdetalid, billdetalitemquantity dcfi_quantity, billdetalitemprice dcfi_price, billdetalitemtotalamount debtvalue 
        from nhap)
select billid, billdetalid, dcfi_quantity - COALESCE(tongsoluong,0) dcfi_quantity, dcfi_price, 
        debtvalue - (COALESCE(tongsoluong,0) * dcfi_price) - COALESCE(tongtien,0::money) debtvalue from moitinh
        full join tra using (billid, billdetalid)
        full join thanhtoan using (billid, billdetalid)

        where dcfi_quantity <> 0 and debtvalue <> 0::money
) tom";

            using (NpgsqlConnection connection = dcCore.Connect())
            {
                // Execute sends _dcf as the parameter object, and the header and detail inserts
                // run as one command.
                var res = connection.Execute(sql, _dcf);
            }
        }


        public static IEnumerable<tb_debtconfirmation> selectAll()
        {
            string sql = @"Select * from tb_debtconfirmation order by debtconfirmationid desc";
            using (NpgsqlConnection connection = dcCore.Connect())
            {
                // Dapper buffers Query results by default, so the rows are read into memory before
                // the using block disposes the connection.
                return connection.Query<tb_debtconfirmation>(sql);
            }
        }
    }
}
