/*
 * Hosts the contract admin view and binds it to a view model built in the constructor.
 */
using medicine.MVVM.Model;
using medicine.MVVM.View;
using medicine.Resources;
using System.Windows;
using System.Windows.Controls;

namespace medicine.MVVM.View
{
    /// <summary>
    /// Interaction logic for UCAdminContract.xaml
    /// </summary>
    public partial class UCAdminContract : UserControl
    {
        UCAdminContractVM vm;
        public UCAdminContract()
        {
            InitializeComponent();
            vm = new UCAdminContractVM();
            this.Loaded += UCAdminContract_Loaded;
        }

        private void UCAdminContract_Loaded(object sender, RoutedEventArgs e)
        {
            // DataContext is set on the first Loaded only.
            this.DataContext = vm;
            // Detaching the handler keeps later Loaded events from assigning the view model again.
            this.Loaded -= UCAdminContract_Loaded;
        }
    }
}
