/*
 * Lets the user pick a representative for one bill. The constructor keeps the bill, creates the
 * window and loads every representative. init binds the window to this object and shows it
 * modally. The edit command, enabled once a representative is selected, updates the bill's
 * representative and closes the window.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;
using medicine.DataContext;
using medicine.MVVM;
using medicine.MVVM.Model;
using medicine.Resources;
using System.Windows.Input;
using medicine.Controls;

namespace medicine.Dialog
{
    public class WindowEditRepresentVM : ModelBase
    {
        #region property
        //hiển thị
        private WindowEditRepresent WD;
        //danh sách người đại diện
        private IEnumerable<tb_represent> _represents;
        public IEnumerable<tb_represent> represents
        {
            get => _represents;
            set
            {
                SetProperty(ref _represents, value);
            }
        }
        //người đại diện
        private tb_represent _represent;
        public tb_represent represent
        {
            get => _represent;
            set
            {
                SetProperty(ref _represent, value);
            }
        }
        //đơn nhập
        private tb_bill _bill;
        public tb_bill bill
        {
            get => _bill;
            set
            {
                SetProperty(ref _bill, value);
            }
        }
        #endregion
        #region command
        //cập nhật người đại diện cho đơn nhập
        public ICommand CommandEditRepresent
        {
            get => new RelayCommand(obj =>
            {
                tb_bill.updateRepresent(bill, represent);
                WD.Close();
            },
            arg => represent != null);
        }

        public void init()
        {
            WD.DataContext = this;
            // ShowDialog blocks, so init returns only after the window closes, whether through the
            // command or by the user.
            WD.ShowDialog();
        }
        #endregion
        
        public WindowEditRepresentVM(tb_bill _b)
        {
            bill = _b;
            WD = new WindowEditRepresent();
            represents = tb_represent.getall();
        }
    }
}
