/*
 * Code-behind for the bill return window: builds its XAML content, creates WindowTraHoaDonVM for
 * the given bill and this window, and binds to it.
 */
using medicine.DataContext;
using medicine.MVVM.Model;
using medicine.Resources;
using System.Windows;
using System.Windows.Controls;

namespace medicine.Dialog
{
    public partial class WindowTraHoaDon : Window
    {
        public WindowTraHoaDonVM VM;
        public WindowTraHoaDon(tb_bill _b)
        {
            InitializeComponent();
            
            VM = new WindowTraHoaDonVM(_b,this);
            DataContext = VM;
        }
    }
}
