/*
 * Edits a new price for one item. The constructor creates a tb_itemprice tied to the item's id,
 * and the two string properties parse user input straight into that object's price and its date.
 * Saving inserts the price row and closes the window passed in. Saving is enabled only while the
 * parsed price is above zero.
 */
using System;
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
    public class WindowEditItemPriceVM : ModelBase
    {
        #region propertype
        private tb_item _item;
        public tb_item item
        {
            get => _item;
            set
            {
                SetProperty(ref _item, value);
            }
        }
        private tb_itemprice _itemprice;
        public tb_itemprice itemprice
        {
            get => _itemprice;
            set
            {
                SetProperty(ref _itemprice, value);
            }
        }
        private string _itemPriceString;
        public string itemPriceString
        {
            get => _itemPriceString;
            set
            {
                SetProperty(ref _itemPriceString, value);

                // Unparsable text sets the price to 0, which disables SaveItemPrice until valid
                // text is entered.
                if (decimal.TryParse(value, out decimal result))
                {
                    itemprice.itemprice = result;
                }
                else
                {
                    itemprice.itemprice = 0;
                }
            }
        }

        private string _priceUseDateString;
        public string priceUseDateString
        {
            get => _priceUseDateString;
            set
            {
                SetProperty(ref _priceUseDateString, value);
                // A string of 16 or more characters is split in two: its first ten characters
                // become the date, and everything from index 11 onward becomes the time, skipping
                // the separator at index 10. Shorter strings, like any failed conversion, set the
                // date to DateTime.MinValue.
                if (value.Length > 15)
                {
                    DateTime temp;
                    if (Date.tryConvertDatetime(value.Substring(0, 10), out temp, value.Substring(11))) { itemprice.itempricedate = temp; }
                    else { itemprice.itempricedate = DateTime.MinValue; }
                }
                else { itemprice.itempricedate = DateTime.MinValue; }
            }
        }

        private Window WD;
        #endregion

        #region command

        public ICommand SaveItemPrice
        {
            get => new RelayCommand(obj =>
            {
                tb_itemprice.insertItemPrice(itemprice);
                WD.Close();
            },
               arg => itemprice.itemprice > 0);
        }
        #endregion



        public WindowEditItemPriceVM(Window _wd, tb_item _it)
        {
            WD = _wd;
            item = _it;
            // itemprice must exist before any binding writes itemPriceString or
            // priceUseDateString, since both setters write into it.
            itemprice = new tb_itemprice() { itemid = _it.itemid };
        }
    }
}
