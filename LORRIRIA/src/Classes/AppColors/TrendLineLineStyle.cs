/*
 * Trend line style that inherits everything from ExtendedLineStyle and only sets Extended to false
 * when created.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using LORRIRIA.Classes.AppColors;

namespace LORRIRIA.Classes.AppColors
{
    [Serializable]
    [DisplayName("Trend Line Style")]
    public class TrendLineLineStyle : ExtendedLineStyle
    {
        #region Constructors

        public TrendLineLineStyle()
        {
            Extended = false;
        }

        #endregion
    }
}
