/*
 * Horizontal line style that differs from FontSizeShowPriceLineStyle only by starting with a font
 * size of 20.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace LORRIRIA.Classes.AppColors
{
    [Serializable]
    [DisplayName("Horizontal Line Style")]
    public class HorizontalLinesLineStyle : FontSizeShowPriceLineStyle
    {
        #region Constructors

        public HorizontalLinesLineStyle()
        {
            FontSize = 20;
        }

        #endregion
    }
}
