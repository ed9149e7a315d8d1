/*
 * Window that builds a WindowEditPriceVM over the given bill line, passing itself so the view
 * model can set DialogResult and close it.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using medicine.DataContext;

namespace medicine.Dialog
{
    /// <summary>
    /// Interaction logic for WindowEditPrice
    /// </summary>
    public partial class WindowEditPrice : Window
    {
        public WindowEditPriceVM VM;

        public WindowEditPrice(tb_billdetal _b)
        {
            InitializeComponent();
            VM = new WindowEditPriceVM(this, _b);
            this.DataContext = VM;
        }
    }
}
