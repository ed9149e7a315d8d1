/*
 * Window code-behind whose constructor only loads the XAML-defined components. Its public VM field
 * is not assigned anywhere in this class.
 */
using System.Windows;
using System.Windows.Controls;
using medicine.MVVM;
using medicine.MVVM.Model;
using medicine.DataContext;
using System.Windows.Threading;
using medicine.Resources;
using medicine.Controls;

namespace medicine.Dialog
{
    /// <summary>
    /// Interaction logic for WindowBaoCaoChiTiet.xaml
    /// </summary>
    public partial class WindowBaoCaoChiTiet : Window
    {
        public WindowBaoCaoChiTietVM VM;
        public WindowBaoCaoChiTiet()
        {
            InitializeComponent();
        }
    }
}
