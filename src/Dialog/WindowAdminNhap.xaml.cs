/*
 * Data-entry dialog for a stock record: once the window loads, it creates its view model and makes
 * it the data context. The view model loads a list of items and starts an empty storage-detail
 * record. As the user picks an item and types a quantity and an expiry date, it copies each value
 * into that record. The insert command checks that record to decide whether it may run.
 */
using medicine.DataContext;
using medicine.MVVM;
using medicine.MVVM.Model;
using medicine.Resources;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace medicine.Dialog
{
    /// <summary>
    /// Interaction logic for WindowAdminNhap.xaml
    /// </summary>
    public partial class WindowAdminNhap : Window
    {
        private WindowAdminNhapViewModel VM;
        public WindowAdminNhap()
        {
            InitializeComponent();
            this.Loaded += WindowAdminNhap_Loaded;
        }

        /// <summary>
        /// The handler detaches itself, so a later Loaded event cannot replace the view model.
        /// </summary>
        private void WindowAdminNhap_Loaded(object sender, RoutedEventArgs e)
        {
            VM = new WindowAdminNhapViewModel(this);
            this.DataContext = VM;
            this.Loaded -= WindowAdminNhap_Loaded;
        }
    }

    public class WindowAdminNhapViewModel: ModelBase
    {
        private Window window { get; set; }
        private List<tb_item> _Items;
        public List<tb_item> items { get { return _Items; } set { SetProperty(ref _Items, value); } }

        private tb_item _Item;
        /// <summary>
        /// storedetal must already exist before an item is chosen. Setting a null item leaves the
        /// stored item id unchanged.
        /// </summary>
        public tb_item item { get { return _Item; } set { SetProperty(ref _Item, value); if (value != null) { storedetal.sd_itemid = value.itemid; } } }
        private tb_storedetal _Storedetal;
        public tb_storedetal storedetal { get { return _Storedetal; } set { SetProperty(ref _Storedetal, value); } }
        private string _itemquantityString;
        public string itemquantityString { get { return _itemquantityString; } set 
            {
                SetProperty(ref _itemquantityString, value);
                // Quantity and remaining quantity are always set together. For example, "12.5"
                // sets both to 12.5, while "abc" or an empty string sets both to 0, which keeps
                // insert disabled.
                if (double.TryParse(value, out double k))
                { 
                    storedetal.sd_itemquantity = k;
                    storedetal.sd_itemremainingquantity = k;
                }
                else
                {
                    storedetal.sd_itemquantity = 0;
                    storedetal.sd_itemremainingquantity = 0;
                }
            } }

        private string _sd_itemexpiryString;
        public string sd_itemexpiryString { get { return _sd_itemexpiryString; } set 
            {
                SetProperty(ref _sd_itemexpiryString, value);
                // Blank input keeps the previous expiry. Text that fails to parse sets
                // DateTime.MinValue, which the insert command treats as no date.
                if (!string.IsNullOrWhiteSpace(value))
                {
                    if (medicine.Resources.Date.tryConvertDatetime(value, out DateTime k, "00:00")) { storedetal.sd_itemexpiry = k; } else { storedetal.sd_itemexpiry = DateTime.MinValue; }
                }
            } }

        /// <summary>
        /// Can run only when an expiry date was parsed, the quantity is above zero and an item id
        /// has been set.
        /// </summary>
        public ICommand CommandInsertStore { get { return new RelayCommand((obj) => 
        {
            MessageBox.Show("Có lỗi trong quá trình thêm mới!!!");
        }, (arg) => storedetal.sd_itemexpiry !=DateTime.MinValue && storedetal.sd_itemquantity > 0 && storedetal.sd_itemid!= Guid.Empty); } }

        public  WindowAdminNhapViewModel(Window wd)
        {
            window = wd;
            items = tb_item.getItems(-1);
            storedetal = new tb_storedetal();
            storedetal.warehouseid = Guid.Empty;
        }
    }
}
