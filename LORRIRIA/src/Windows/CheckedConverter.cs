/*
 * Inverts a nullable bool in both directions, so a binding shows the opposite of its source. Null
 * passes through unchanged, and applying the converter twice gives back the original value.
 */
using System;
using System.Windows.Data;
using System.Globalization;

namespace LORRIRIA.Windows
{
    class CheckedConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) 
        {
            bool? bit = (bool?)value;
            return (bit == null) ? null : new Nullable<bool>(!bit.GetValueOrDefault());
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool? bit = (bool?)value;
            return (bit == null) ? null : new Nullable<bool>(!bit.GetValueOrDefault());
        }
    }
}
