/*
 * XABCD pattern style that only adds a display name; every setting comes unchanged from
 * FontSizeFilledLineStyle.
 */
using System;
using System.ComponentModel;
using LORRIRIA.Classes.AppColors;
using System.Xml.Serialization;

namespace LORRIRIA.Classes.AppColors
{
    [Serializable]
    [DisplayName("XABCD Style")]
    public class XABCDStyle : FontSizeFilledLineStyle
    {
        #region Constructors

        public XABCDStyle()
        {

        }

        #endregion
    }
}
