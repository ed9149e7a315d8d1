/*
 * Dialog window for adding a tb_represent record: CTRepresentVM binds a new instance to the form,
 * and addRepresent inserts it and closes the window. Unlike the sibling dialogs, both the view
 * model and its window reference are private, so callers cannot reach the data once the dialog
 * closes.
 */
using medicine.DataContext;
using medicine.MVVM.ViewModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace medicine.MVVM.View.Danhmuc.ChiTietDanhMuc
{
    /// <summary>
    /// Interaction logic for CTRepresent.xaml
    /// </summary>
    public partial class CTRepresent : Window
    {
        CTRepresentVM VM;
        public CTRepresent()
        {
            InitializeComponent();
            VM = new CTRepresentVM(this);
            DataContext = VM;
        }
    }
    public class CTRepresentVM : MVVM.Model.ModelBase
    {
        /// <summary>
        /// Set once in the constructor; the command closes this window right after the insert.
        /// </summary>
        System.Windows.Window Wd;

        #region CTRepresentVM
        tb_represent _Represent;
        public tb_represent Represent { get => _Represent; set => SetProperty(ref _Represent, value); }
        #endregion

        #region commandCTRepresent
        public System.Windows.Input.ICommand addRepresent => new RelayCommand(obj =>
        {
            tb_represent.insert(Represent, false);
            Wd.Close();
        }, arg => true);

        #endregion
        public CTRepresentVM(System.Windows.Window _wd)
        {
            Wd = _wd;
            Represent = new tb_represent();
        }
    }
}
