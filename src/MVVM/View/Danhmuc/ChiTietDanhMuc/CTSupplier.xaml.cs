/*
 * Dialog window for adding a supplier: CTSupplierVM binds a blank tb_supplier to the form, and
 * addSuppelier inserts it through tb_supplier.insert and closes the window. The command can always
 * run, so empty fields reach the insert unchecked.
 */
using medicine.DataContext;
using medicine.MVVM.ViewModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
namespace medicine.MVVM.View.Danhmuc.ChiTietDanhMuc
{
    /// <summary>
    /// Interaction logic for CTSupplier.xaml
    /// </summary>
    public partial class CTSupplier : Window
    {
        public CTSupplierVM VM;
        public CTSupplier()
        {
            InitializeComponent();
            VM = new CTSupplierVM(this);
            DataContext = VM;
        }
    }
    public class CTSupplierVM : MVVM.Model.ModelBase
    {
        public Window Wd { get; set; }

        #region CTSupplierVM
        tb_supplier _Supplier;
        public tb_supplier Supplier { get => _Supplier; set => SetProperty(ref _Supplier, value); }
        #endregion

        #region commandCTSupplier
        public System.Windows.Input.ICommand addSuppelier => new RelayCommand(obj =>
        {
            tb_supplier.insert(Supplier);
            Wd.Close();
        }, arg => true);

        #endregion
        public CTSupplierVM(System.Windows.Window _wd)
        {
            Wd = _wd;
            // A fresh object for each dialog, so every opening starts from empty fields.
            Supplier = new tb_supplier();
        }
    }
}
