/*
 * Creates one UCAdminHDNhapVM in the constructor and sets it as this control's DataContext the
 * first time the control is loaded.
 */
using System.Windows;
using System.Windows.Controls;

namespace medicine.MVVM.View
{
    /// <summary>
    /// Interaction logic for UCAdminHDNhap.xaml
    /// </summary>
    public partial class UCAdminHDNhap : UserControl
    {
        public UCAdminHDNhapVM VM;
        public UCAdminHDNhap()
        {
            InitializeComponent();
            VM = new UCAdminHDNhapVM();
            this.Loaded += UCAdminHDNhap_Loaded;
        }

        private void UCAdminHDNhap_Loaded(object sender, RoutedEventArgs e)
        {
            this.DataContext = VM;
            // Detaching the handler makes it run only once, even if the control is later unloaded
            // and loaded again.
            this.Loaded -= UCAdminHDNhap_Loaded;
        }
    }
}
