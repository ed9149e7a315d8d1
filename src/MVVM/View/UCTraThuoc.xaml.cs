/*
 * Restricts the quantity box to numeric input: typed text and pasted strings are each checked with
 * hotro.IsNumberAllowed, and a paste is cancelled when its text fails that check.
 */
using medicine.DataContext;
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using medicine.Controls;

namespace medicine.MVVM.View
{
    /// <summary>
    /// Interaction logic for UCTraThuoc.xaml
    /// </summary>
    public partial class UCTraThuoc : UserControl
    {
        public UCTraThuoc()
        {
            InitializeComponent();
        }

        // Handle preview text input for numeric validation
        private void lbThuocSoLuong_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Setting Handled stops the typed text from reaching the box when the check fails.
            e.Handled = !hotro.IsNumberAllowed(e.Text);
        }

        // Handle paste event for numeric validation
        private void lbThuocSoLuong_Pasting(object sender, DataObjectPastingEventArgs e)
        {
            if (e.DataObject.GetDataPresent(typeof(String)))
            {
                String text = (String)e.DataObject.GetData(typeof(String));

                if (!hotro.IsNumberAllowed(text))
                {
                    e.CancelCommand();
                }
            }
            else
            {
                // A paste with no string data, such as an image or a file, is rejected outright.
                e.CancelCommand();
            }
        }
    }
}
