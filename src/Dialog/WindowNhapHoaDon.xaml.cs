/*
 * Creates its WindowNhapHoaDonVm in the constructor and hands it the window itself, but assigns it
 * as DataContext only on the first Loaded event, after which the handler unsubscribes so later
 * loads leave it alone.
 */
using medicine.DataContext;
using medicine.MVVM;
using medicine.MVVM.Model;
using Npgsql;
using System.Windows;

namespace medicine.Dialog
{
    public partial class WindowNhapHoaDon : Window
    {
        private WindowNhapHoaDonVm VM;

        public WindowNhapHoaDon()
        {
            InitializeComponent();
            VM = new WindowNhapHoaDonVm(this);
            Loaded += WindowNhapHoaDon_Loaded;
        }

        private void WindowNhapHoaDon_Loaded(object sender, RoutedEventArgs e)
        {
            this.DataContext = VM;
            this.Loaded -= WindowNhapHoaDon_Loaded;
        }
    }
}
