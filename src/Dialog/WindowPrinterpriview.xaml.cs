/*
 * Shows a user control in a preview window and prints it as a visual on a chosen local print
 * queue, as many copies as the quantity box holds. Printing closes the window. With autoprint the
 * print runs as soon as the window loads, without a click.
 */
using System.Printing;
using System.Windows;
using System.Windows.Controls;

namespace medicine.Dialog
{
    /// <summary>
    /// Interaction logic for WindowPrinterpriview.xaml
    /// </summary>
    public partial class WindowPrinterpriview : Window
    {
        /// <summary>
        /// Copy count used when the quantity text does not parse as an integer.
        /// </summary>
        int sl = 1;
        bool auto = false;
        public WindowPrinterpriview(System.Windows.Controls.UserControl userControl, bool autoprint = false, int _soluong = 1)
        {
            InitializeComponent();
            soluong.Text = _soluong.ToString();
            auto = autoprint;
            gridconten.Height = userControl.Height;
            gridconten.Width = userControl.Width;
            conten.Content = userControl;
            PrintQueue defaultPrinter = LocalPrintServer.GetDefaultPrintQueue();
            PrintQueueCollection printers = new LocalPrintServer().GetPrintQueues();
            cbbPrinter.ItemsSource = printers;
            // Queues are matched by FullName because the default queue and the listed queues come
            // from separate calls and are different objects.
            for (int i = 0; i < cbbPrinter.Items.Count; i++)
            {
                if ((cbbPrinter.Items.GetItemAt(i) as PrintQueue).FullName == defaultPrinter.FullName)
                {
                    cbbPrinter.SelectedIndex = i;
                    break;
                }
            }
            this.Loaded += WindowPrinterpriview_Loaded;
        }

        private void WindowPrinterpriview_Loaded(object sender, RoutedEventArgs e)
        {
            if (auto)
            {
                this.Button_Click(sender, e);
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.IsEnabled = false;
                // Text that is not an integer leaves sl at its last value, and a count of zero or
                // less prints nothing.
                if (int.TryParse(soluong.Text, out int q))
                    sl = q;
                for (int i = 0; i < sl; i++)
                {
                    PrintDialog dialog = new PrintDialog();
                    dialog.PrintQueue = cbbPrinter.SelectedValue as PrintQueue;
                    // The page size is set to the hosted content's width and height, so each copy
                    // is printed on a page that fits the control.
                    dialog.PrintTicket.PageMediaSize = new PageMediaSize(conten.Width, conten.Height);
                    dialog.PrintVisual(conten, "invoice");
                }
            }
            finally
            {
                // Closing in finally also shuts the window when printing throws, and the exception
                // still reaches the caller.
                this.Close();
            }
        }
    }
}
