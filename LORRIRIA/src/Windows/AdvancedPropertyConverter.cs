using System;
using System.Windows;
using System.Windows.Data;

namespace LORRIRIA.Windows
{
    #region AdvancedPropertyConverter class

    /// <summary>
    /// Maps a checkbox's checked state to Visible or Collapsed so advanced settings take no layout
    /// space when hidden.
    /// </summary>
    internal class AdvancedPropertyConverter : IValueConverter
    {
        /// <summary>
        /// Convert boolean value to visibility value.
        /// </summary>
        /// <param name="value">Checkbox control is it checked or not.</param>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null or non-bool value throws on the cast, so bind only to a non-null bool.
            return ((bool)value) == true ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Convert back visibility value to boolean value.
        /// </summary>
        /// <param name="value">Visibility value.</param>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Hidden and Collapsed both map back to false.
            return ((Visibility)value) == Visibility.Visible;
        }
    }

    #endregion
}
