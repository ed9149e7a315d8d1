/*
 * Holds small helpers: a WPF resource lookup, plain data holders, Vietnamese currency formatting
 * in Money, and rememberPrice, which reads the latest recorded price per item through Dapper.
 * Money's word conversion splits an amount into three-digit groups, spells each group with
 * chuyenChuNghin and appends a scale word. GetLastPrice picks its SQL by Account.applicationType
 * and by whether an item id was given.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Dapper;

namespace medicine.Resources
{
    internal class FindResource
    {
        /// <summary>
        /// TryFindResource returns null rather than throwing when the key is absent.
        /// </summary>
        public static object Find(string resource)
        {
            return Application.Current.TryFindResource(resource);
        }
    }
    public class HDKO
    {
        private double _hd;
        private double _ko;
        private double _ton;
        public double hd
        {
            get { return _hd; }
            set { _hd = value; }
        }
        public double ko
        {
            get { return _ko; }
            set { _ko = value; }
        }
        public double ton
        {
            get { return _ton; }
            set { _ton = value; }
        }
    }
    public class ColumnDescriptor
    {
        public string HeaderText { get; set; }
        public string DisplayMember { get; set; }
        public ColumnType ColumnType { get; set; } = Resources.ColumnType.text;
        public ICommand? Command {  get; set; }
    }
    /// <summary>
    /// Phương thức dùng để chuyển đổi số tiền sang dạng chữ
    /// </summary>
    public class Money
    {
        /// <summary>
        /// Each word begins with a space, which callers rely on when they strip the first
        /// character.
        /// </summary>
        static string[] soThuTu = { " không", " một", " hai", " ba", " bốn", " năm", " sáu", " bảy", " tám", " chín" };
        /// <summary>
        /// Returns the digit form and the words. For 1500, the first is "1.500 đ". The groups 500
        /// and 1 give " năm trăm" and " một nghìn", so the second is "Một nghìn năm trăm đồng".
        /// </summary>
        public static string[] chuyenChu(int input)
        {
            string[] res = new string[2];
            string str = "";
            string strNhapVao = input + "";
            // Inserts a dot every three digits from the right, so "1234567" becomes "1.234.567".
            for (int i = strNhapVao.Count() - 3; i > 0; i = i - 3) strNhapVao = strNhapVao.Insert(i, ".");
            string[] doiTuong = { "", " nghìn", " triệu", " tỷ" };
            int tach = input;
            // Four passes cover the units, thousand, million and billion groups, enough for any
            // positive int. Zero groups are skipped, so 1000005 reads " một triệu năm".
            for (int i = 0; i < 4; i++)
            {
                tach = input % 1000;
                if (tach > 0) str = chuyenChuNghin(tach) + doiTuong[i] + str;
                input = input / 1000;
            }
            // chuyenChuNghin renders a tens digit of 1 as "một mươi", which is replaced by "mười",
            // so 15 reads "mười năm". Substring(1,1) and Substring(2) then drop the leading space
            // and capitalise the first letter.
            string r = (str.Replace("một mươi", "mười") + " đồng");
            r = r.Substring(1, 1).ToUpper() + r.Substring(2);
            res[0] = strNhapVao + " đ";
            res[1] = r;
            return res;
        }
        /// <summary>
        /// Uses the same spelling as chuyenChu for a long, without the digit form. Only the lowest
        /// four groups are read, so digits at 10^12 and above are left out of the words.
        /// </summary>
        public static string AmountInWords(long input)
        {
            string str = "";
            string[] doiTuong = { "", " nghìn", " triệu", " tỷ" };
            long tach = input;
            for (int i = 0; i < 4; i++)
            {
                tach = input % 1000;
                if (tach > 0) str = chuyenChuNghin(tach) + doiTuong[i] + str;
                input = input / 1000;
            }
            string r = str.Replace("một mươi", "mười") + " đồng";
            return r.Substring(1, 1).ToUpper() + r.Substring(2);
        }
        /// <summary>
        /// Spells a 0–999 group digit by digit from the right, skipping zeros: 205 gives " hai trăm
        /// năm" and 40 gives " bốn mươi".
        /// </summary>
        private static string chuyenChuNghin(long input)
        {
            string[] doiTuong = { "", " mươi", " trăm" };
            string str = "";
            long tach;
            for (int i = 0; i < 3; i++)
            {
                tach = input % 10;
                if (tach != 0) str = soThuTu[tach] + doiTuong[i] + str;
                input = input / 10;
            }
            return str;
        }
        /// <summary>
        /// Splitting on both ',' and '.' accepts either decimal separator from ToString. A nonzero
        /// fraction is kept after a comma, so 1234567.50 gives "1.234.567,50 đ" while 1234567.00
        /// gives "1.234.567 đ".
        /// </summary>
        public static string Amount(decimal input)
        {
            string[] splitted = input.ToString().Trim().Split([',', '.']);
            if (splitted.Length != 0)
            {
                string output = splitted[0];
                for (int i = output.Length - 3; i > 0; i = i - 3) 
                {
                    // Stops before a dot would follow the minus sign, so -123456 gives "-123.456".
                    if (i - 1 > -1 && output[i - 1] == '-') break;
                    output = output.Insert(i, ".");
                }
                if (splitted.Length == 2)
                {
                    if (int.TryParse(splitted[1], out int _result))
                    {
                        if (_result != 0)
                        {
                            output += ",";
                            output += splitted[1];
                        }
                    }
                }
                return output += " đ";
            }
            else return " - đ";
        }
    }
    /// <summary>
    /// One row of the price query. Dapper fills the properties matching column aliases and ignores
    /// the other columns, such as itemcode.
    /// </summary>
    public class rememberPrice
    {
        public Guid itemid {  get; set; }
        public Guid supplierid { get; set; }
        public Guid representid {  get; set; }
        public string representcode { get; set; }
        public string representname { get; set; }
        public bool contractdataid { get; set; }
        public decimal itemprice { get; set; }
        public decimal itempriceshow { get; set; }
        public decimal itemsellprice { get; set;}
        /// <summary>
        /// Uses PostgreSQL DISTINCT ON with billdetalid descending to keep the newest bill detail
        /// of billtypeid 3 per item. When applicationType is 1, it also keeps one row per
        /// contractdataid test and adds representative columns and billdetalitempricevat as
        /// itempriceshow. The connection is disposed on return, after Dapper's default buffered
        /// query has read the rows.
        /// </summary>
        public static IEnumerable<rememberPrice> GetLastPrice(Guid itemid = default)
        {
            using var cn = DataContext.dcCore.Connect();
            if (Account.applicationType == 1)
            {
                if (itemid == Guid.Empty)
                {
                    var str = "SELECT DISTINCT ON ( billdetalitemid, contractdataid > '00000000-0000-0000-0000-000000000000'::uuid) billdetalitemid itemid, itemcode, itemname, supplierid";
                    if (Account.applicationType == 1) str += ", representid, rp_representcode representcode, rp_representname representname, billdetalitempricevat itempriceshow";
                    str += ", contractdataid > '00000000-0000-0000-0000-000000000000'::uuid  contractdataid,billdetalitemprice itemprice,sd_itemsellprice itemsellprice FROM tb_billdetal join tb_bill using (billid) left join tb_item on billdetalitemid = itemid left join tb_storedetal on storedetalid = billdetalstoredetalid where billtypeid = 3  " +
                        "ORDER BY billdetalitemid, contractdataid > '00000000-0000-0000-0000-000000000000'::uuid, billdetalid DESC;";
                    var res1 = cn.Query<rememberPrice>(str);
                    return res1;
                }
                else
                {
                    // The item id goes in as a parameter, not spliced into the SQL text.
                    var param = new Dapper.DynamicParameters();
                    param.Add("itemid", itemid);
                    var str = "SELECT DISTINCT ON ( billdetalitemid, contractdataid > '00000000-0000-0000-0000-000000000000'::uuid) billdetalitemid itemid, itemcode, itemname, supplierid";
                    if (Account.applicationType == 1) str += ", representid, rp_representcode representcode, rp_representname representname, billdetalitempricevat itempriceshow";
                    str += ", contractdataid > '00000000-0000-0000-0000-000000000000'::uuid  contractdataid,billdetalitemprice itemprice,sd_itemsellprice itemsellprice FROM tb_billdetal join tb_bill using (billid) left join tb_item on billdetalitemid = itemid left join tb_storedetal on storedetalid = billdetalstoredetalid where billtypeid = 3 and billdetalitemid = @itemid " +
                        "ORDER BY billdetalitemid, contractdataid > '00000000-0000-0000-0000-000000000000'::uuid, billdetalid DESC;";
                    var res1 = cn.Query<rememberPrice>(str, param);
                    return res1;
                }
            } 
            else
            {
                if (itemid == Guid.Empty)
                {
                    var str = "SELECT DISTINCT ON ( billdetalitemid) billdetalitemid itemid, itemcode, itemname, supplierid";
                    if (Account.applicationType == 1) str += ", representid, rp_representcode representcode, rp_representname representname, billdetalitempricevat itempriceshow";
                    str += ", billdetalitemprice itemprice,sd_itemsellprice itemsellprice FROM tb_billdetal join tb_bill using (billid) left join tb_item on billdetalitemid = itemid left join tb_storedetal on storedetalid = billdetalstoredetalid where billtypeid = 3  " +
                        "ORDER BY billdetalitemid, billdetalid DESC;";
                    var res1 = cn.Query<rememberPrice>(str);
                    return res1;
                }
                else
                {
                    var param = new Dapper.DynamicParameters();
                    param.Add("itemid", itemid);
                    var str = "SELECT DISTINCT ON ( billdetalitemid) billdetalitemid itemid, itemcode, itemname, supplierid";
                    if (Account.applicationType == 1) str += ", representid, rp_representcode representcode, rp_representname representname, billdetalitempricevat itempriceshow";
                    str += ", billdetalitemprice itemprice,sd_itemsellprice itemsellprice FROM tb_billdetal join tb_bill using (billid) left join tb_item on billdetalitemid = itemid left join tb_storedetal on storedetalid = billdetalstoredetalid where billtypeid = 3 and billdetalitemid = @itemid " +
                        "ORDER BY billdetalitemid, billdetalid DESC;";
                    var res1 = cn.Query<rememberPrice>(str, param);
                    return res1;
                }
            }
        }
    }

}
