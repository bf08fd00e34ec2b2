/*
 * Returns a pack URI string for a chat icon, not an image object. The coloured icon is returned
 * only for a boxed true. False, null or a non-bool value gives the gray icon.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace LORRIRIA
{
  public class NewsImageSelector : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      return (value is bool && (bool) value) ? "pack://application:,,,/LORRIRIA.Resources;component/Images/Img_Chat.png" : "pack://application:,,,/LORRIRIA.Resources;component/Images/Img_ChatGray.png";
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      throw new NotSupportedException();
    }
  }
}
