/*
 * WPF value converter that parses the bound value's text as a decimal and shows it through
 * Money.Amount, showing Money.Amount(0) when parsing fails.
 */
using System;
using System.Globalization;
using medicine.Resources;
using System.Windows.Data;

namespace medicine.Converters {
    class MoneyConvert: IValueConverter {
        
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            if(decimal.TryParse(value.ToString(), out decimal p)) {
                return Money.Amount(p);
            }
            return Money.Amount(0);
        }

        //Hàm này hổ trợ trả dữ liệu ngược lại
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            // Strips the " đ" suffix and every "." before parsing, so "12.500 đ" becomes "12500"
            // and yields 12500.
            if(decimal.TryParse(value.ToString().Replace(" đ","").Replace(".",""),out decimal p)) {
                return p;
            }
            return 0;
        }
    }
}
