using System.Windows;

namespace medicine.Dialog
{
    /// <summary>
    /// Interaction logic for WindowThanhtoanBill.xaml
    /// </summary>
    public partial class WindowThanhtoanBill : Window
    {
        /// <summary>
        /// Only loads the XAML; no view model is assigned here.
        /// </summary>
        public WindowThanhtoanBill()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A row click is handed to the view model, which ticks or unticks that line.
        /// </summary>
        private void ListViewItem_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            ((WindowThanhtoanBillVM)DataContext).ListViewItem_PreviewMouseLeftButtonDown(sender, e);
        }
    }
}
