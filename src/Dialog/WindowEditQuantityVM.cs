/*
 * Holds a quantity entered as text for a window supplied by the caller. The constructor seeds the
 * text from the starting quantity and sets the upper limit, and the text setter keeps itemQuantity
 * in step with the text. CanSaveItemQuantity checks the parsed value against that limit.
 * SaveItemQuantity is a settable command that nothing in this class assigns.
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
    public class WindowEditQuantityVM : ModelBase
    {
        #region propertype
        //window edit quantity
        public Window wd { get; private set; }

        // cho phép nhập 
        private bool _IsItemQuantityForcus;
        public bool IsItemQuantityForcus
        {
            get => _IsItemQuantityForcus;
            set
            {
                SetProperty(ref _IsItemQuantityForcus, value);
            }
        }
        //số lượng hiển thị
        private string _itemQuantityString;
        public string itemQuantityString
        {
            get => _itemQuantityString;
            set
            {
                SetProperty(ref _itemQuantityString, value);

                // Unparsable text gives 0, which fails CanSaveItemQuantity.
                if (double.TryParse(value, out double result)) itemQuantity = result; else itemQuantity = 0;
            }
        }
        //số lượng
        private double _itemQuantity;
        public double itemQuantity
        {
            get => _itemQuantity;
            private set
            {
                SetProperty(ref _itemQuantity, value);
            }
        }
        //số lượng giá trị tối đa
        private double _itemQuantityMax;
        public double itemQuantityMax
        {
            get => _itemQuantityMax;
            private set
            {
                SetProperty(ref _itemQuantityMax, value);
            }
        }
        #endregion

        #region command
        public ICommand cancelItemQuantity
        {
            get => new RelayCommand(obj =>
            {
                wd?.Close();
            },
            arg => true);
        }

        public ICommand SaveItemQuantity { get; set; }

        public bool CanSaveItemQuantity(object arg)
        {
            // Zero is excluded and the maximum is included: with a maximum of 5, the value 5
            // passes but 0 and 5.5 fail.
            return itemQuantity > 0 && itemQuantity <= itemQuantityMax;
        }
        #endregion

        /// <summary>
        /// The default maximum of double.MaxValue sets no practical upper bound. The default
        /// starting quantity of 0 means saving starts out disallowed.
        /// </summary>
        public WindowEditQuantityVM(Window _wd, double _quantity = 0, double _quantitymax = double.MaxValue)
        {
            wd = _wd;
            wd.Loaded += Wd_Loaded;

            itemQuantityString = _quantity.ToString();
            itemQuantityMax = _quantitymax;
        }

        private void Wd_Loaded(object sender, RoutedEventArgs e)
        {
            // Toggling makes the value change on every load, so a bound focus setter sees a new
            // value each time.
            IsItemQuantityForcus = !IsItemQuantityForcus;
        }
    }
}
