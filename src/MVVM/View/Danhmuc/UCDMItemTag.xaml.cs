/*
 * Shows item tags: the view builds a UCDMItemTagVM in its constructor and binds to it right away,
 * the view model fills its tag list once from tb_itemtag.getAllTags, and its add command opens a
 * CTItemTag window.
 */
using medicine.DataContext;
using medicine.MVVM.Model;
using medicine.MVVM.View.Danhmuc.ChiTietDanhMuc;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace medicine.MVVM.View.Danhmuc
{
    /// <summary>
    /// Interaction logic for UCDMItemTag.xaml
    /// </summary>
    public partial class UCDMItemTag : UserControl
    {
        public UCDMItemTagVM VM;

        public UCDMItemTag()
        {
            VM = new UCDMItemTagVM();
            this.InitializeComponent();
            this.DataContext = VM;
        }
    }

    #region viewmodel
    public class UCDMItemTagVM : ModelBase
    {
        // Backing fields
        private tb_itemtag _tag;
        private IEnumerable<tb_itemtag> _tags;

        // Constructor
        public UCDMItemTagVM()
        {
            // Assigned through the property so change notification is raised; nothing in this
            // class assigns the list again.
            tags = tb_itemtag.getAllTags();
        }

        // Properties
        public tb_itemtag tag
        {
            get => _tag;
            set => SetProperty(ref _tag, value, "tag");
        }

        public IEnumerable<tb_itemtag> tags
        {
            get => _tags;
            set => SetProperty(ref _tags, value, "tags");
        }

        // Command
        public ICommand CommandAddItemTag => new RelayCommand(
            (obj) =>
            {
                CTItemTag ctitemtag = new CTItemTag();
                // ShowDialog blocks until the CTItemTag window closes; the command's can-execute
                // delegate always returns true.
                ctitemtag.ShowDialog();
            },
            (arg) => true
        );
    }
    #endregion
}
