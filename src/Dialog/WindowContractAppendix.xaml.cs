/*
 * Creates the annex window's view model from this window and the source contract, binds it as the
 * DataContext, and exposes it through VM.
 */
using medicine.DataContext;
using System.Windows;
using System.Windows.Controls;

namespace medicine.Dialog
{
    /// <summary>
    /// Interaction logic for WindowContractAppendix.xaml
    /// </summary>
    public partial class WindowContractAppendix : Window
    {
        
        public WindowContractAppendixVM VM;
        public WindowContractAppendix(tb_contract _ct)
        {
            InitializeComponent();
            VM = new WindowContractAppendixVM(this, _ct);
            this.DataContext = VM;

        }
    }
}
