
/*
 * Keeps a quantity field numeric: both typed input and pasted text are checked with
 * hotro.IsNumberAllowed, and a paste is cancelled when it fails that check.
 */
using medicine.Dialog;

using medicine.MVVM.ViewModel;



using Newtonsoft.Json;

using RestSharp;

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace medicine.Controls
{
    /// <summary>
    /// Interaction logic for ucbanthuoc.xaml
    /// </summary>
    public partial class UCBanThuoc : UserControl
    {
        private void lbThuocSoLuong_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Handling the event drops the typed characters when they are rejected.
            e.Handled = !hotro.IsNumberAllowed(e.Text);
        }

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
                // Clipboard data that holds no string is refused outright.
                e.CancelCommand();
            }
        }

        public UCBanThuoc()
        {
            InitializeComponent();
        }
    }
}
