/*
 * Dialog window that creates a CTUserVM with itself and null as arguments and binds it as
 * DataContext only once the window has loaded.
 */
using System.Windows;
using medicine.DataContext;

namespace medicine.MVVM.View.Danhmuc.ChiTietDanhMuc
{
    /// <summary>
    /// Interaction logic for CTUser.xaml
    /// </summary>
    public partial class CTUser : Window
    {
        public CTUserVM VM;
        public CTUser()
        {
            InitializeComponent();
            Loaded += CTUser_Loaded;
            VM = new CTUserVM(this,null);
        }

        private void CTUser_Loaded(object sender, RoutedEventArgs e)
        {
            DataContext = VM;
        }
    }
}
