/*
 * Fibonacci time zones style that only adds a display name; every setting and default comes
 * unchanged from FontSizeLineStyle.
 */
using System;
using System.ComponentModel;
using LORRIRIA.Classes.AppColors;
using System.Xml.Serialization;

namespace LORRIRIA.Classes.AppColors
{
    [Serializable]
    [DisplayName("Fibonacci Time Zones Style")]
    public class FibonacciTimeZonesStyle : FontSizeLineStyle
    {
        #region Constructors

        public FibonacciTimeZonesStyle()
        {
        }

        #endregion
    }
}
