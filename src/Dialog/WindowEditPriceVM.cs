/*
 * Edits the two unit prices of one bill line in place. The constructor keeps the window and the
 * caller's tb_billdetal. On Loaded, the window snapshots both prices as text and shows the second
 * price box only for application type 1. Each price setter writes the parsed price and recomputes
 * the matching total on that same object, so the caller sees the change at once. Saving closes
 * with DialogResult true. Cancelling writes the snapshots back through the setters, restoring
 * prices and totals, then closes.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using medicine.MVVM;
using Microsoft.Win32;
using medicine.DataContext;
using medicine.MVVM.Model;
using medicine.Resources;
using System.Windows.Input;

namespace medicine.Dialog
{
    public class WindowEditPriceVM : ModelBase
    {
        #region propertype
        //window edit giá
        public Window wd { get; private set; }
        // khởi tạo object billdetal
        private tb_billdetal _billdetal;
        public tb_billdetal billdetal
        {
            get => _billdetal;
            set
            {
                SetProperty(ref _billdetal, value);
            }
        }

        //hiển thị giá AD
        private Visibility _ADVisibility;
        public Visibility ADVisibility
        {
            get => _ADVisibility;
            set
            {
                SetProperty(ref _ADVisibility, value);
            }
        }
        // cho phép nhập giá
        private bool _IsItemPriceForcus;
        public bool IsItemPriceForcus
        {
            get => _IsItemPriceForcus;
            set
            {
                SetProperty(ref _IsItemPriceForcus, value);
            }
        }
        //cho phép nhập giá AD
        private bool _IsItemPriceADForcus;
        public bool IsItemPriceADForcus
        {
            get => _IsItemPriceADForcus;
            set
            {
                SetProperty(ref _IsItemPriceADForcus, value);
            }
        }
        private string _itemPriceString;
        public string itemPriceString
        {
            get => _itemPriceString;
            set
            {
                SetProperty(ref _itemPriceString, value);

                // int parsing rejects decimals, which sets both price and total to 0. For example,
                // "12000" with a quantity of 3 gives a VAT price of 12000 and a VAT total of
                // 36000.
                if (int.TryParse(value, out int result))
                {
                    billdetal.billdetalitempricevat = result;
                    billdetal.billdetalitemtotalamountvat = (decimal)(result * billdetal.billdetalitemquantity);
                }
                else
                {
                    billdetal.billdetalitempricevat = 0;
                    billdetal.billdetalitemtotalamountvat = 0;

                }
            }
        }
        private string _itemPriceADString;
        public string itemPriceADString
        {
            get => _itemPriceADString;
            set
            {
                SetProperty(ref _itemPriceADString, value);

                // Same rule for the other price, which fills billdetalitemprice and
                // billdetalitemtotalamount.
                if (int.TryParse(value, out int result))
                {

                    billdetal.billdetalitemprice = result;
                    billdetal.billdetalitemtotalamount = (decimal)(result * billdetal.billdetalitemquantity);
                }
                else
                {
                    billdetal.billdetalitemprice = 0;
                    billdetal.billdetalitemtotalamount = 0;
                }
            }
        }
        /// <summary>
        /// Snapshots taken in Wd_Loaded; cancelItemPrice writes them back to restore the original
        /// values.
        /// </summary>
        public string priceAD { get; set; }
        public string price { get; set; }
        #endregion

        #region command
        public ICommand cancelItemPrice
        {
            get => new RelayCommand(obj =>
            {
                wd.DialogResult = false;
                itemPriceADString = priceAD;
                itemPriceString = price;
                wd.Close();
            },
            arg => true);
        }

        public ICommand SaveItemPrice
        {
            get => new RelayCommand(obj =>
            {
                wd.DialogResult = true;
                wd.Close();
            },
               arg => true);
        }

        /// <summary>
        /// True only when both prices are above zero, so any entry that failed to parse, and so
        /// became 0, fails it.
        /// </summary>
        public bool CanSaveItemPrice(object arg)
        {
            return billdetal.billdetalitemprice > 0 && billdetal.billdetalitempricevat > 0;
        }
        #endregion

        //khời tạo
        public WindowEditPriceVM(Window _wd, tb_billdetal _Billdetal)
        {
            wd = _wd;
            billdetal = _Billdetal;
            wd.Loaded += Wd_Loaded;
        }

        private void Wd_Loaded(object sender, RoutedEventArgs e)
        {
            ADVisibility = Account.applicationType == 1 ? Visibility.Visible : Visibility.Hidden;
            // The int casts drop any fraction, so 12500.75 is snapshotted, and restored on cancel,
            // as "12500".
            priceAD = ((int)billdetal.billdetalitemprice).ToString();
            price = ((int)billdetal.billdetalitempricevat).ToString();
            // Toggling rather than setting true makes the value differ from its last one on every
            // load, so a bound focus setter always sees a change.
            IsItemPriceADForcus = !IsItemPriceADForcus;
        }
    }
}
