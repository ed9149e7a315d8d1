/*
 * Window whose constructor builds a WindowEditItemPriceVM for the given item, passing itself so
 * the view model can close it, and uses that view model as its DataContext.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using medicine.DataContext;

namespace medicine.Dialog
{
    /// <summary>
    /// Interaction logic for WindowEditItemPrice
    /// </summary>
    public partial class WindowEditItemPrice : Window
    {
        public WindowEditItemPriceVM VM;

        public WindowEditItemPrice(tb_item _it)
        {
            InitializeComponent();
            VM = new WindowEditItemPriceVM(this, _it);
            this.DataContext = VM;
        }
    }
}
