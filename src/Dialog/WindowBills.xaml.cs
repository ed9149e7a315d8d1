/*
 * Window that creates a BillsViewModel on its first Loaded event and uses it as its data context.
 * The handler unsubscribes itself, so a later Loaded event keeps the same view model.
 */
using SevenZip;
using SimHub.BitmapDisplay.Core;
using System.Windows;
using System.Windows.Controls;

namespace medicine.Dialog
{
    /// <summary>
    /// Interaction logic for WindowBills.xaml
    /// </summary>
    public partial class WindowBills : Window
    {
        BillsViewModel viewModel;
        public WindowBills()
        {
            InitializeComponent();
            this.Loaded += WindowBills_Loaded;
        }

        private void WindowBills_Loaded(object sender, RoutedEventArgs e)
        {
            viewModel = new BillsViewModel();
            this.DataContext = viewModel;
            this.Loaded -= WindowBills_Loaded;
        }
    }
}
