/*
 * Turns a bound value into label text for WPF bindings: a boolean true yields "Default", while
 * false, null or any non-boolean yields an empty string. ConvertBack throws, so only one-way
 * bindings can use it.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace LORRIRIA.Windows
{
    public class DefaultToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is bool))
                return string.Empty;

            if (!(bool) value)
                return string.Empty;

            return "Default";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
