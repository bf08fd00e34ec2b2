/*
 * Makes the date-time picker read and write text in the fixed pattern "M/d/yyyy h:mm tt", and uses
 * the base conversion when parsing fails or Value is null.
 */
using System;
using System.Windows;
using Xceed.Wpf.Toolkit;

namespace LORRIRIA
{
    public class CustomDateTimePicker : DateTimePicker
    {
        protected override DateTime? ConvertTextToValue(string text)
        {
            try
            {
                var dt = DateTime.ParseExact(text, "M/d/yyyy h:mm tt", CultureInfo.DateTimeFormat);
                // A parse that yields MinValue is handled like a failed parse and goes to the base
                // conversion.
                if (dt != DateTime.MinValue)
                {
                    return dt;
                }
            }catch{}

            return base.ConvertTextToValue(text);
        } 
        
        protected override string ConvertValueToText()
        {
            
            if (Value.HasValue)
            {
                return Value.Value.ToString("M/d/yyyy h:mm tt");        
            }
            return base.ConvertValueToText();
        }
    }
}
