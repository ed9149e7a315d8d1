/*
 * Dialog window for creating or editing a tb_item through CTItemVM. The constructor loads sale
 * types, item types and all tags and preselects those matching the passed item, and the selection
 * setters copy each chosen id back onto that same item object. CommandAddItem copies the selected
 * tag ids onto the item, saves it and closes the window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using medicine.DataContext;
using System.Collections.ObjectModel;

namespace medicine.MVVM.View.Danhmuc.ChiTietDanhMuc
{
    /// <summary>
    /// Interaction logic for CTItem.xaml
    /// </summary>
    public partial class CTItem : Window
    {
        public CTItemVM VM;

        public CTItem(tb_item item)
        {
            InitializeComponent();
            VM = new CTItemVM(this,item);
            // DataContext is assigned only once the window has loaded, and the handler removes
            // itself so a later Loaded event does not assign it again.
            Loaded += CTItem_Loaded;
        }

        private void CTItem_Loaded(object sender, RoutedEventArgs e)
        {
            DataContext = VM;
            this.Loaded -= CTItem_Loaded;
        }
    }
    public class CTItemVM : MVVM.Model.ModelBase
    {

        #region FormProductVM

        tb_item _Item;
        public tb_item Item { get => _Item; set => SetProperty(ref _Item, value); }


        IEnumerable<tb_itemselltype> _itemselltypes;
        public IEnumerable<tb_itemselltype> itemselltypes { get => _itemselltypes; set => SetProperty(ref _itemselltypes, value); }
        tb_itemselltype _itemselltype;
        public tb_itemselltype itemselltype 
        { 
            get => _itemselltype; 
            set 
            { 
                SetProperty(ref _itemselltype, value);
                // Keeps Item.itemselltypeid in step with the selection; clearing the selection
                // sets it to 0, which disables CommandAddItem.
                if (value != null)
                {
                    Item.itemselltypeid = value.itemselltypeid;
                }
                else
                {
                    Item.itemselltypeid = 0;
                }
            }
        }
        IEnumerable<tb_itemtype> _itemtypes;
        public IEnumerable<tb_itemtype> itemtypes { get => _itemtypes; set => SetProperty(ref _itemtypes, value); }

        tb_itemtype _itemtype;
        public tb_itemtype itemtype 
        { 
            get => _itemtype; 
            set 
            { 
                SetProperty(ref _itemtype, value); 
                if(value != null)
                {
                    Item.itemtypeid = value.itemtypeid;
                    // itemtypename receives the type's code, not a name field; clearing the
                    // selection resets the id to 0 and the name to an empty string.
                    Item.itemtypename = value.itemtypecode;
                }
                else
                {
                    Item.itemtypeid = 0;
                    Item.itemtypename = "";
                }
            }
        }

        ObservableCollection<tb_itemtag> _itemtags;
        public ObservableCollection<tb_itemtag> itemtags { get => _itemtags; set => SetProperty(ref _itemtags, value); }
        tb_itemtag _itemtag;
        public tb_itemtag itemtag { get => _itemtag; set => SetProperty(ref _itemtag, value); }

        ObservableCollection<tb_itemtag> _itemtagsselected;
        public ObservableCollection<tb_itemtag> itemtagsselected { get => _itemtagsselected; set => SetProperty(ref _itemtagsselected, value); }






        #endregion
        #region commandCTItem
        /// <summary>
        /// Enabled only while both type ids are above 0. A new item (empty Guid id) goes to
        /// insertwithprice when itemprice is above 0 and to insertwithoutprice otherwise; any other
        /// id goes to updateitem.
        /// </summary>
        public System.Windows.Input.ICommand CommandAddItem => new RelayCommand(obj =>
        {


            // Replaces the item's tag ids with the current selection, so tags removed in the
            // dialog are dropped from the saved item.
            Item.itemtag = itemtagsselected.Select(x => x.itemtagid).ToArray();

            if (Item.itemid == Guid.Empty)
                if (Item.itemprice > 0)
                {
                    tb_item.insertwithprice(Item);
                }
                else
                {
                    tb_item.insertwithoutprice(Item);
                }
            else
                tb_item.updateitem(Item);
            Wd.Close();
        }, arg => Item.itemtypeid > 0 && Item.itemselltypeid>0);


        public System.Windows.Window Wd { get; set; }

        #endregion
        #region AddTag
        public RelayCommand AddTagCommand => new RelayCommand(obj =>
        {
            // Skips a tag already in the selected list; after an add the picker is cleared, which
            // disables this command until another tag is chosen.
            if (!itemtagsselected.Contains(itemtag))
            {
                itemtagsselected.Add(itemtag);
                itemtag = null;
            }
        }, arg => itemtag != null);
        #endregion
        #region Remove Tag
        public RelayCommand RemoveTagCommand => new RelayCommand(obj =>
        {
            // The tag to remove comes in as the command parameter, not from itemtag; a parameter
            // of any other type is ignored.
            if (obj is tb_itemtag tag)
            {
                itemtagsselected.Remove(tag);
            }
        }, arg => true);
        #endregion
        /// <summary>
        /// The item's own sale unit and type are preselected, or the first ones for a new item.
        /// First() throws if either list is empty.
        /// </summary>
        public CTItemVM(Window _wd,tb_item _it)
        {
            Wd = _wd;
            Item = _it;
			itemselltypes = tb_itemselltype.getitemselltype();
			// Item must be set before this line because the setter writes into it; when the item's
			// sale type id has no match, the first type is chosen and its id overwrites
			// Item.itemselltypeid.
			itemselltype = itemselltypes.FirstOrDefault(x => x.itemselltypeid == Item.itemselltypeid) ?? itemselltypes.First();
			itemtypes = tb_itemtype.getitemtype();
			itemtype = itemtypes.FirstOrDefault(x => x.itemtypeid == Item.itemtypeid) ?? itemtypes.First();
            itemtags = new ObservableCollection<tb_itemtag>(tb_itemtag.getAllTags());
            // Selected tags are the loaded tags whose id appears in Item.itemtag, so stored ids
            // with no matching tag are dropped; a null or empty array starts with no selection.
            if (Item.itemtag?.Length > 0)
                itemtagsselected = new ObservableCollection<tb_itemtag>(itemtags.Where(x => Item.itemtag.Contains(x.itemtagid)));
            else
            {
                itemtagsselected = new ObservableCollection<tb_itemtag>();
            }
        }

  
    }
}
