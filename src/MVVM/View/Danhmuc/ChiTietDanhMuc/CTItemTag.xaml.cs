/*
 * Dialog window for adding an item tag: CTItemTagVM holds a new tb_itemtag bound to the form, and
 * its addTag command inserts it and closes the window, with no check before the insert.
 */
using medicine.DataContext;
using medicine.MVVM.ViewModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
namespace medicine.MVVM.View.Danhmuc.ChiTietDanhMuc
{
    /// <summary>
    /// Interaction logic for CTItemTag.xaml
    /// </summary>
    public partial class CTItemTag : Window
    {
        public CTItemTagVM VM;
        public CTItemTag()
        {
            InitializeComponent();
            VM = new CTItemTagVM(this);
            DataContext = VM;
        }
    }
    public class CTItemTagVM : MVVM.Model.ModelBase
    {
        public Window Wd { get; set; }

        #region CTItemTagVM
        tb_itemtag _itemtag;
        public tb_itemtag itemtag { get => _itemtag; set => SetProperty(ref _itemtag, value); }
        #endregion

        #region commandCTItemTag
        public System.Windows.Input.ICommand addTag => new RelayCommand(obj =>
        {
            tb_itemtag.insertTag(itemtag);
            Wd.Close();
        }, arg => true);

        #endregion
        public CTItemTagVM(System.Windows.Window _wd)
        {
            Wd = _wd;
            // A new tag starts with this colour value, so it has one even if the form never sets
            // it.
            itemtag = new tb_itemtag() { itemtagcolor="#D3D3D3"};
        }
    }
}
