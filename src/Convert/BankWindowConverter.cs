using System;
using System.Globalization;
using System.Windows.Data;

namespace medicine.Converters {
    /// <summary>
    /// Makes the CommandParameter of WindowChoseBank's choseBank command: object[] { the chosen
    /// tb_bank, the dialog's Window }, the pair its callers unpack.
    /// </summary>
    class BankWindowConverter : IMultiValueConverter {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture) {
            // A copy, because WPF may reuse the values array.
            return values.Clone();
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) {
            throw new NotSupportedException();
        }
    }
}
