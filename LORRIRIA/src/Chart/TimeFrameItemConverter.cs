using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using LORRIRIA.Interfaces;

namespace LORRIRIA.Chart
{
    /// <summary>
    /// Finds the chart's time frame among the listed ones (the parameter): the chart sets new
    /// instances, so they are matched by their text, ignoring case, as the backtest window does.
    /// The chosen item goes back as it is.
    /// </summary>
    public class TimeFrameItemConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var items = parameter as IEnumerable<ITimeFrame>;
            if (value == null || items == null)
                return value;
            return items.FirstOrDefault(frame => frame.ToString().Equals(value.ToString(), StringComparison.InvariantCultureIgnoreCase)) ?? value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
