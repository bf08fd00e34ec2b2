/*
 * Converts a bound value to display text for data binding by replacing every underscore with a
 * space.
 */
using System;
using System.Windows.Data;

namespace LORRIRIA.SmartToolsTrading
{
	/// <summary>
	/// Converts all the "_" in the values into spaces 
	/// </summary>
	public class TradeEventConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (value != null)
				return value.ToString().Replace('_', ' ');
			// A null value shows as an empty string instead of calling ToString on null.
			return String.Empty;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
