/*
 * Creates its view model in the constructor but assigns it as DataContext only when the window
 * first loads, then unhooks the handler so the assignment happens once.
 */
using System.Windows;
using System.Windows.Controls;

namespace medicine.Dialog
{
    /// <summary>
    /// Interaction logic for WindowDebtConfirmation.xaml
    /// </summary>
    public partial class WindowDebtConfirmation : Window
    {
        public WindowDebtConfirmationVM vm;
        public WindowDebtConfirmation()
        {
            InitializeComponent();
            vm = new WindowDebtConfirmationVM();
            this.Loaded += WindowDebtConfirmation_Loaded;
        }

        private void WindowDebtConfirmation_Loaded(object sender, RoutedEventArgs e)
        {
            this.DataContext = vm;
            this.Loaded -= WindowDebtConfirmation_Loaded;
        }
    }
}
