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
    }
}
