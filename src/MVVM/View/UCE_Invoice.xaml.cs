/*
 * Code-behind for an invoice control that builds its view model in the constructor but sets it as
 * data context only on the first Loaded event.
 */
using medicine.MVVM.View;
using System.Windows;
using System.Windows.Controls;

namespace medicine.MVVM.View
{
    /// <summary>
    /// Interaction logic for UCE_Invoice.xaml
    /// </summary>
    public partial class UCE_Invoice : UserControl
    {
        public UCE_InvoiceVM VM;
        public UCE_Invoice()
        {
            InitializeComponent();
            VM = new UCE_InvoiceVM();
            this.Loaded += UCE_Invoice_Loaded;
        }

        private void UCE_Invoice_Loaded(object sender, RoutedEventArgs e)
        {
            this.DataContext = VM;
            // Unsubscribing stops later Loaded events, such as re-adding the control to a tree,
            // from running this handler again.
            this.Loaded -=UCE_Invoice_Loaded;
        }
    }
}
