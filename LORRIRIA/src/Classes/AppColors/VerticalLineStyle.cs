/*
 * Vertical line style that only adds a display name; every setting and default comes unchanged
 * from FontSizeLineStyle.
 */
using System;
using System.ComponentModel;
using LORRIRIA.Classes.AppColors;
using System.Xml.Serialization;

namespace LORRIRIA.Classes.AppColors
{
    [Serializable]
    [DisplayName("Vertical Line Style")]
    public class VerticalLineStyle : FontSizeLineStyle
    {
        #region Constructors

        public VerticalLineStyle()
        {

        }

        #endregion
    }
}
