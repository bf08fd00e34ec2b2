/*
 * Binding converter that turns an order side plus a parameter of SL or TP, matched
 * case-insensitively, into a comparison sign. SL gives <= for Buy and >= otherwise, TP gives the
 * reverse, and any other parameter gives an empty string.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using LORRIRIA.Interfaces;

namespace LORRIRIA.Trading
{
	internal class SideToConditionSign : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			EOrderSide side = (EOrderSide)value;
			string paramStr = parameter.ToString();
			if (paramStr.Equals("SL", StringComparison.InvariantCultureIgnoreCase))
			{
				if (side == EOrderSide.Buy)
					return "<=";
				return ">=";
			}
			else if (paramStr.Equals("TP", StringComparison.InvariantCultureIgnoreCase))
			{
				if (side == EOrderSide.Buy)
					return ">=";
				return "<=";
			}

			return string.Empty;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
