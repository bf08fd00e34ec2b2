/*
 * Holds a serializable basket order, made of buy and sell symbol lists with amount, stop-loss and
 * take-profit settings, together with a WPF converter that shows "demo" for a true flag.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;

namespace LORRIRIA.Windows
{
    [Serializable]
    public class BasketOrder
    {
        public String Name { get; set; }
        public List<String> Buy { get; set; }
        public List<String> Sell { get; set; }
        public Double Amount { get; set; }
        public Double SL { get; set; }
        public Double TP { get; set; }
        public Boolean UseSL { get; set; }
        public Boolean UseTP { get; set; }

        /// <summary>
        /// Starts both symbol lists empty so callers can add to them without null checks, and
        /// defaults the amount to 0.1.
        /// </summary>
        public BasketOrder()
        {
            Buy = new List<string>();
            Sell = new List<string>();
            Amount = 0.1;
        }
    }

    public class DemoToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Anything that is not a bool, including null, and false both produce an empty string.
            if (!(value is bool)) return String.Empty;
            if (!(bool)value) return String.Empty;
            return "demo";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Conversion works in one direction only; a two-way binding that writes back would
            // throw here.
            throw new NotImplementedException();
        }

        public DemoToStringConverter()
        {
        }
    }
}
