/*
 * Turns a bound value into a brush for WPF bindings: a boolean true gives a light green brush, and
 * false, null or any non-boolean gives a transparent one. ConvertBack throws, so only one-way
 * bindings can use it.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace LORRIRIA.Windows
{
    public class DefaultToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is bool))
                return Brushes.Transparent;

            if (!(bool) value)
                return Brushes.Transparent;

            return Brushes.LightGreen;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
