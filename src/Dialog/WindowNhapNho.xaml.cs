/*
 * A dialog for building a bill with type id 3 from a list of lines. The window creates its view
 * model on the first Loaded event. The view model loads representatives and items, then adds lines
 * to billdetals one at a time from the chosen item, the parsed price and the contract flag. Saving
 * passes the chosen representative and every line to tb_bill.insertBill, then empties the list so
 * another bill can be entered.
 */
using medicine.DataContext;
using medicine.MVVM;
using medicine.MVVM.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace medicine.Dialog
{
    /// <summary>
    /// Interaction logic for WindowNhapNho.xaml
    /// </summary>
    public partial class WindowNhapNho : Window
    {
        /// <summary>
        /// Stays null until the window's first Loaded event creates the view model.
        /// </summary>
        WindowNhapNhoVM vm;
        public WindowNhapNho()
        {
            InitializeComponent();
            this.Loaded += WindowNhapNho_Loaded;
        }

        private void WindowNhapNho_Loaded(object sender, RoutedEventArgs e)
        {
            vm = new WindowNhapNhoVM();
            this.DataContext = vm;
            // The handler is removed so that a later Loaded event cannot replace the view model
            // and lose lines already entered.
            this.Loaded -= WindowNhapNho_Loaded;
        }
    }
    public class WindowNhapNhoVM : ModelBase
    {
        private List<tb_represent> _represents;
        private bool _contract;
        private tb_represent _represent;
        private List<tb_item> _items;
        private tb_item _item;
        private ObservableCollection<tb_billdetal> _billdetals;
        private tb_billdetal _selectedItem;
        private string _priceString;

        public List<tb_represent> represents
        {
            get => _represents;
            set => SetProperty(ref _represents, value);
        }

        public bool contract
        {
            get => _contract;
            set => SetProperty(ref _contract, value);
        }

        public tb_represent represent
        {
            get => _represent;
            set => SetProperty(ref _represent, value);
        }

        public List<tb_item> items
        {
            get => _items;
            set => SetProperty(ref _items, value);
        }

        public tb_item item
        {
            get => _item;
            set => SetProperty(ref _item, value);
        }

        public ObservableCollection<tb_billdetal> billdetals
        {
            get => _billdetals;
            set => SetProperty(ref _billdetals, value);
        }
        public tb_billdetal selectedItem
        {
            get => _selectedItem;
            set => SetProperty(ref _selectedItem, value);
        }

        public string priceString
        {
            get => _priceString;
            set
            {
                // Blank text, or text that does not parse as a decimal, sets price to 0, which
                // keeps the add disabled.
                SetProperty(ref _priceString, value);
                if (!string.IsNullOrWhiteSpace(value))
                {
                    if (decimal.TryParse(value, out decimal v))
                        price = v;
                    else
                        price = 0;
                }
                else price = 0;
            }
        }
        /// <summary>
        /// Only the priceString setter writes this, so the view binds to the text and the add
        /// command reads the parsed number.
        /// </summary>
        private decimal price { get; set; }

        public ICommand CommandAddItem
        {
            // Each read of the property builds a new RelayCommand. Adding is enabled only when an
            // item is chosen and the price is above zero.
            get => new RelayCommand(
                (obj) =>
                {
                    this.billdetals.Add(new tb_billdetal
                    {
                        contractdataid = contract ? Guid.NewGuid() : Guid.Empty,
                        billdetalitemid = item.itemid,
                        billdetalitemcode = item.itemcode,
                        billdetalitemname = item.itemname,
                        billdetalitemunit = item.itemunit,
                        billdetalitemprice = price,
                    });
                    // Clearing the item and setting the text to "" (price 0) disables the add
                    // command until both are entered again.
                    item = null;
                    priceString = "";
                    contract = false;
                }, b => item != null && price > 0);
        }

        public ICommand addItemBanHang
        {
            get => new RelayCommand(
                (obj) =>
                {
                    var _bill = new tb_bill
                    {
                        representid = represent.representid,
                        rp_representcode = represent.representcode,
                        rp_representname = represent.representname,
                        billtypeid = 3
                    };
                    // ToList hands the insert a separate list, so clearing the collection on the
                    // next line does not empty what was passed.
                    tb_bill.insertBill(_bill, billdetals.ToList());
                    billdetals.Clear();
                    MessageBox.Show("OK");
                }, b => represent != null && billdetals.Count > 0);
        }

        public WindowNhapNhoVM()
        {
            billdetals = new ObservableCollection<tb_billdetal>();
            represents = tb_represent.getall().ToList();
            // The item list is fetched once when the dialog opens.
            items = tb_item.getItems(-1);
        }
    }
}
