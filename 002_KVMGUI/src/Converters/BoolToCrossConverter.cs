/*
 * Shows true as "X" and false as a single space; only the exact text "X" converts back to true,
 * while null or any other text gives false.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace KVM.GUI.Converters {
    public class BoolToCrossConverter : IValueConverter {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            return (bool)value ? "X" : " ";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            if (value == null)
                return false;

            return value.ToString() == "X";
        }
    }
}
