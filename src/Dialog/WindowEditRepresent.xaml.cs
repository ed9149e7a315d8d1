/*
 * Window shell that only loads its XAML; WindowEditRepresentVM creates it and sets its
 * DataContext.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using medicine.DataContext;
using medicine.MVVM;

namespace medicine.Dialog
{
    /// <summary>
    /// Interaction logic for WindowEditRepresent
    /// </summary>
    public partial class WindowEditRepresent : Window
    {

        public WindowEditRepresent()
        {
            InitializeComponent();

        }
    }
}
