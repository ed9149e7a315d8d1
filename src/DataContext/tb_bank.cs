/*
 * Maps a bank-account row of tb_bank for data binding, loads the enabled accounts a user may use
 * in a warehouse, stores a generated QR image and builds a VietQR payment string. Each property
 * setter stores its value and then raises PropertyChanged, even when the value is unchanged.
 * getBanks and edit are static and go through dcCore. getQRCode is an instance method that reads
 * bankacqid and banknumber from the loaded row, so both must be non-null before it is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dapper;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace medicine.DataContext
{
    public class tb_bank : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The setters pass nameof explicitly, so CallerMemberName only fills the name when this is
        /// called with no argument.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        private Guid _bankid;

        public Guid bankid
        {
            get { return _bankid; }
            set
            {
                _bankid = value;
                OnPropertyChanged(nameof(bankid));
            }
        }

        private string _bankcode;

        public string bankcode
        {
            get { return _bankcode; }
            set
            {
                _bankcode = value;
                OnPropertyChanged(nameof(bankcode));
            }
        }

        private string _bankname;

        public string bankname
        {
            get { return _bankname; }
            set
            {
                _bankname = value;
                OnPropertyChanged(nameof(bankname));
            }
        }

        private string _banknumber;

        public string banknumber
        {
            get { return _banknumber; }
            set
            {
                _banknumber = value;
                OnPropertyChanged(nameof(banknumber));
            }
        }

        private string _bacnkaccountname;

        public string bacnkaccountName
        {
            get { return _bacnkaccountname; }
            set
            {
                _bacnkaccountname = value;
                OnPropertyChanged(nameof(bacnkaccountName));
            }
        }

        private string _bankacqid;

        public string bankacqid
        {
            get { return _bankacqid; }
            set
            {
                _bankacqid = value;
                OnPropertyChanged(nameof(bankacqid));
            }
        }

        private byte[] _banklogo;

        public byte[] banklogo
        {
            get { return _banklogo; }
            set
            {
                _banklogo = value;
                OnPropertyChanged(nameof(banklogo));
            }
        }

        private bool _bankenable;

        public bool bankenable
        {
            get { return _bankenable; }
            set
            {
                _bankenable = value;
                OnPropertyChanged(nameof(bankenable));
            }
        }

        private byte[] _bankqr;

        public byte[] bankqr
        {
            get { return _bankqr; }
            set
            {
                _bankqr = value;
                OnPropertyChanged(nameof(bankqr));
            }
        }

        private bool _ismain;

        public bool ismain
        {
            get { return _ismain; }
            set
            {
                _ismain = value;
                OnPropertyChanged(nameof(ismain));
            }
        }

        /// <summary>
        /// A null array makes the account available to every user in getBanks; otherwise the user
        /// id must be one of its elements.
        /// </summary>
        private Guid[] _bankuserid;

        public Guid[] bankuserid
        {
            get { return _bankuserid; }
            set
            {
                _bankuserid = value;
                OnPropertyChanged(nameof(bankuserid));
            }
        }

        /// <summary>
        /// A null array makes the account available in every warehouse in getBanks; otherwise the
        /// warehouse id must be one of its elements.
        /// </summary>
        private Guid[] _bankwarehouse;

        public Guid[] bankwarehouse
        {
            get { return _bankwarehouse; }
            set
            {
                _bankwarehouse = value;
                OnPropertyChanged(nameof(bankwarehouse));
            }
        }

        /// <summary>
        /// Returns enabled accounts, ordered by bankid, whose user and warehouse lists either
        /// contain the given ids or are null. If dcCore.query reports failure, an empty sequence is
        /// returned instead of null.
        /// </summary>
        public static IEnumerable<tb_bank> getBanks(Guid userid, Guid warehouse)
        {
            string sql = @"SELECT * FROM tb_bank WHERE bankenable AND (@userid = ANY(bankuserid) OR bankuserid IS null) AND  (@wh = ANY(bankwarehouse) OR bankwarehouse IS null) ORDER BY bankid;";

            if (dcCore.query(sql, out IEnumerable<tb_bank> banks, new { userid, wh = warehouse }))
            {
                return banks;
            }
            return Enumerable.Empty<tb_bank>();
        }

        /// <summary>
        /// Writes only bankqr, matched by bankid. Dapper binds both parameters from the properties
        /// of _tb, and every other column keeps its stored value.
        /// </summary>
        public static void edit(tb_bank _tb)
        {
            string _sql = @"UPDATE tb_bank SET bankqr = @bankqr WHERE bankid = @bankid;";
            dcCore.connectDB.Execute(_sql, _tb);
        }

        public string getQRCode(decimal st, string noidung)
        {
            // The cast drops the fraction, so an amount of 150000.75 is encoded as "150000".
            string _amount = ((int)st).ToString();
            string description = noidung; // Nội dung chuyển khoản

            // Tạo thông tin thanh toán theo chuẩn VietQR
            string _dsc = $@"00{bankacqid.Count().ToString().PadLeft(2, '0')}{bankacqid}01{banknumber.Count().ToString().PadLeft(2, '0')}{banknumber}";

            // Each field is tag, two-digit length, value. _dsc holds tag 00 with the acquirer id
            // and tag 01 with the account number, so acquirer "123456" gives "0006123456". build
            // then wraps _dsc as sub-field 01, after its fixed prefix, and adds a fixed sub-field
            // 02.
            string build = $"0010A00000072701{_dsc.Count().ToString().PadLeft(2, '0')}{_dsc}0208QRIBFTTA";

            // Tag 08 carries the transfer text, and its length is the character count, so "abc"
            // becomes "0803abc".
            string bdisc = $"08{description.Count().ToString().PadLeft(2, '0')}{description}";

            // The outer string joins fixed fields, tag 38 wrapping build, tag 54 with the amount,
            // tag 62 wrapping bdisc, and a trailing "6304" that opens the four-character checksum
            // field. The CRC is computed over the string including "6304" and is then appended as
            // that field's value.
            string qrData =
                $"00020101021238{build.Count().ToString().PadLeft(2, '0')}{build}530370454{_amount.Count().ToString().PadLeft(2, '0')}{_amount}5802VN62{bdisc.Count().ToString().PadLeft(2, '0')}{bdisc}6304";
            // Tính toán CRC
            string crc = Resources.Crypt.Crc16Ccitt(qrData);

            // Thêm CRC vào chuỗi thanh toán

            // Trả về chuỗi thanh toán hoàn chỉnh
            return qrData + crc;
        }
    }
}
