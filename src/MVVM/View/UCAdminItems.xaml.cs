/*
 * Code-behind that, each time the control raises Loaded, builds a fresh UCAdminItemsViewModel and
 * sets it as the DataContext, so bindings only get data after loading.
 */
using medicine.DataContext;
using medicine.Resources;
using Microsoft.Win32;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using System.Windows;
using System.Windows.Controls;

namespace medicine.MVVM.View
{
    /// <summary>
    /// Interaction logic for UCAdminItems.xaml
    /// </summary>
    public partial class UCAdminItems : UserControl
    {
        UCAdminItemsViewModel VM;
        public UCAdminItems()
        {
            InitializeComponent();
            this.Loaded += UCAdminItems_Loaded;
        }

        private void UCAdminItems_Loaded(object sender, RoutedEventArgs e)
        {
            VM = new UCAdminItemsViewModel();
            this.DataContext = VM;
        }
    }
}
