/*
 * Backs a debt-confirmation dialog. The constructor loads every stored confirmation into
 * debtconfirmations, and the view selects one into debtconfirmation. A typed date string is parsed
 * into debtConfirmationDate. That parsed date enables the add and export commands, while the
 * selected confirmation enables the command that opens a list of its lines. Adding writes a new
 * confirmation with the current account id and the parsed date.
 */
using System;
using System.Windows;
using medicine.DataContext;
using medicine.MVVM;
using medicine.MVVM.Model;
using Dapper;
using System.Windows.Input;
using System.Collections.Generic;
using System.Linq;
using medicine.Controls;
using medicine.Resources;
using Newtonsoft.Json.Linq;
using NPOI.XSSF.UserModel;
using System.Windows.Input;
using System.Windows.Controls;
using medicine.Resources;
using medicine.DataContext;

namespace medicine.Dialog
{
    public class WindowDebtConfirmationVM : ModelBase
    {
        #region propertype
        //danh sách xác nhận
        private IEnumerable<tb_debtconfirmation> _debtconfirmations;
        public IEnumerable<tb_debtconfirmation> debtconfirmations
        {
            get => _debtconfirmations;
            set => SetProperty(ref _debtconfirmations, value);
        }
        //xác nhận
        private tb_debtconfirmation _debtconfirmation;
        public tb_debtconfirmation debtconfirmation
        {
            get => _debtconfirmation;
            set => SetProperty(ref _debtconfirmation, value);
        }


        //ngày tạo
        private string _debtConfirmationDateString;
        /// <summary>
        /// Text the user types for the new confirmation date; each non-blank write parses it again
        /// into debtConfirmationDate.
        /// </summary>
        public string debtConfirmationDateString
        {
            get => _debtConfirmationDateString;
            set
            {
                SetProperty(ref _debtConfirmationDateString, value);
                // Blank or whitespace-only input leaves debtConfirmationDate at its previous value
                // rather than resetting it.
                if (!string.IsNullOrWhiteSpace(value))
                {
                    DateTime temp;
                    // The time part is fixed at 00:00. A string that does not convert sets
                    // DateTime.MinValue, which the commands below treat as having no date.
                    if (Date.tryConvertDatetime(value, out temp, "00:00")) { debtConfirmationDate = temp; }
                    else { debtConfirmationDate = DateTime.MinValue; }
                }
            }
        }
        /// <summary>
        /// A plain field with no change notification. Its starting value, default(DateTime), equals
        /// DateTime.MinValue, so the add and export commands stay disabled until a date string
        /// parses.
        /// </summary>
        public DateTime debtConfirmationDate;


        #endregion
        #region command
        public ICommand CommandXuatCongNo
        {
            // The anonymous object carries a property named debtconfirmationid, matching the
            // @debtconfirmationid parameter in the query. The two "using" joins match rows on the
            // same-named billid and billdetalid columns.
            get => new RelayCommand(obj =>
            {
                // Lists the lines of the selected confirmation, joined to their bill and bill line
                // and keyed by debtconfirmationinfoid. It is enabled only once a confirmation is
                // selected, because its id is read when the command runs.
                PersonsViewModel Vmsupplier = new PersonsViewModel(new ColumnDescriptor[]
                {
                    new ColumnDescriptor(){HeaderText="ID",DisplayMember="debtconfirmationinfoid"},
                    new ColumnDescriptor(){HeaderText="NCC Code",DisplayMember="sp_suppliercode"},
                    new ColumnDescriptor(){HeaderText="NCC Name",DisplayMember="sp_suppliername"},
                    new ColumnDescriptor(){HeaderText="Trình Code",DisplayMember="rp_representcode"},
                    new ColumnDescriptor(){HeaderText="Trình Name",DisplayMember="rp_representname"},
                    new ColumnDescriptor(){HeaderText="Trình Name",DisplayMember="rp_representname"},
                    new ColumnDescriptor(){HeaderText="Hàng hóa code",DisplayMember="billdetalitemcode"},
                    new ColumnDescriptor(){HeaderText="Hàng hóa name",DisplayMember="billdetalitemname"},
                    new ColumnDescriptor(){HeaderText="Giá nhập",DisplayMember="dcfi_price"},
                    new ColumnDescriptor(){HeaderText="Số lượng",DisplayMember="dcfi_quantity"},
                    new ColumnDescriptor(){HeaderText="Công nợ",DisplayMember="debtvalue"},
                },
                $@"select * from tb_debtconfirmationinfo join tb_bill using (billid) join tb_billdetal using (billid, billdetalid) where debtconfirmationid = @debtconfirmationid ORDER BY debtconfirmationinfoid ASC;", "debtconfirmationinfoid", new { debtconfirmation.debtconfirmationid })
                { };
                // Replaces the list's execute action with one that only closes the list, and it is
                // enabled only while exactly one row is selected.
                Vmsupplier.CommandExecute = new RelayCommand(obj2 =>
                {
                    Vmsupplier.Close();
                }, arg => Vmsupplier.getSelecteds().Length == 1);
                // init runs after CommandExecute is assigned, so the list opens with this close
                // action already in place.
                Vmsupplier.init();
            },
            arg => debtconfirmation != null);
        }
        public ICommand CommandAddDebtCF
        {
            get => new RelayCommand(obj =>
            {
                // The new row gets only the current account id and the parsed date; every other
                // field keeps its default.
                tb_debtconfirmation debtcf = new tb_debtconfirmation()
                {
                    dcf_userid = Account.accountid,
                    dcf_date = debtConfirmationDate,
                };
                tb_debtconfirmation.insert(debtcf);
                MessageBox.Show("Hoàn thành");
            },
            arg => debtConfirmationDate != DateTime.MinValue);
        }
        public ICommand CommandExportExcel
        {
            get => new RelayCommand(obj =>
            {
                MessageBox.Show("Hoàn thành");
            },
            arg => debtConfirmationDate != DateTime.MinValue);
        }
        #endregion
        public WindowDebtConfirmationVM()
        {
            // Loads every confirmation once, at construction; none of the commands here reload
            // this list.
            debtconfirmations = tb_debtconfirmation.selectAll();
        }
    }
}
