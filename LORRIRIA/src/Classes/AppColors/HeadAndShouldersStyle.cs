/*
 * Head and shoulders style that only adds a display name; every setting comes unchanged from
 * FontSizeFilledLineStyle.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace LORRIRIA.Classes.AppColors
{
    [Serializable]
    [DisplayName("Head And Shoulders Style")]
    public class HeadAndShouldersStyle : FontSizeFilledLineStyle
    {
        #region Constructors

        public HeadAndShouldersStyle()
        {
        }

        #endregion
    }
}
