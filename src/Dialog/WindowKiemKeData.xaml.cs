/*
 * Window shell that only loads its XAML; WindowKiemKeDataVM creates it and sets its DataContext.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using medicine.DataContext;

namespace medicine.Dialog
{
    /// <summary>
    /// Interaction logic for WindowKiemKeData
    /// </summary>
    public partial class WindowKiemKeData : Window
    {
        public WindowKiemKeData()
        {
            InitializeComponent();
        }
    }
}
