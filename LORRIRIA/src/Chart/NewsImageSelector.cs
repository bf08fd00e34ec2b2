using System;
using System.Globalization;
using System.Windows.Data;

namespace LORRIRIA.Chart
{
    /// <summary>
    /// Конвертер для изменения иконки информации в облаке, в зависимости от того новое сообщение или нет.
    /// </summary>
    public class NewsImageSelector : IValueConverter
    {
        /// <summary>
        /// Only a boxed true selects the new-message icon. False, null and any other value give the
        /// grey icon.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool && (bool)value == true)
            {
                return @"pack://application:,,,/LORRIRIA.Resources;component/Images/Img_NewMsg.png";
            }

            return @"pack://application:,,,/LORRIRIA.Resources;component/Images/Img_NewMsgGray.png";
        }

        /// <summary>
        /// This is a one-way converter.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
