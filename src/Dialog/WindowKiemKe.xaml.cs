/*
 * Window that creates its WindowKiemKeViewModel at construction but assigns it as DataContext only
 * on the first Loaded. It then unsubscribes, so a later Loaded does not assign it again.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using medicine.DataContext;

namespace medicine.Dialog
{
    /// <summary>
    /// Interaction logic for WindowKiemKe
    /// </summary>
    public partial class WindowKiemKe : Window
    {
        private WindowKiemKeViewModel VM;
        public WindowKiemKe()
        {
            InitializeComponent();
            VM = new WindowKiemKeViewModel();
            Loaded += WindowKiemKe_Loaded;
        }

        private void WindowKiemKe_Loaded(object sender, RoutedEventArgs e)
        {
            this.DataContext = VM;
            this.Loaded -= WindowKiemKe_Loaded;
        }
    }
}
