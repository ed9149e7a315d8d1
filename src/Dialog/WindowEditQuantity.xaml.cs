/*
 * Window shell that only loads its XAML; no DataContext is set here.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using medicine.DataContext;

namespace medicine.Dialog
{
    /// <summary>
    /// Interaction logic for WindowEditQuantity
    /// </summary>
    public partial class WindowEditQuantity : Window
    {
        public WindowEditQuantity()
        {
            InitializeComponent();
        }
    }
}
