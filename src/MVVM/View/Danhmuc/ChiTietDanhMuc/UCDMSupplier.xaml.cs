/*
 * User control that creates its DMSupplierVM in the constructor and makes it the DataContext on
 * the first Loaded event, then unhooks the handler so later Loaded events do nothing.
 */
using medicine.MVVM.View.Danhmuc.ChiTietDanhMuc;
using System.Windows;
using System.Windows.Controls;

namespace medicine.MVVM.View.Danhmuc.ChiTietDanhMuc
{
    /// <summary>
    /// Interaction logic for UCDMSupplier.xaml
    /// </summary>
    public partial class UCDMSupplier : UserControl
    {
        public DMSupplierVM VM;
        public UCDMSupplier()
        {
            InitializeComponent();
            VM = new DMSupplierVM();
            Loaded += UCDMSupplier_Loaded;
        }

        private void UCDMSupplier_Loaded(object sender, RoutedEventArgs e)
        {
            DataContext = VM;
            Loaded -= UCDMSupplier_Loaded;
        }
    }
}
