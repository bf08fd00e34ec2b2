/*
 * Sell label style that only adds a display name; every setting and default comes unchanged from
 * ArtToolStyle.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using LORRIRIA.Classes.AppColors;

namespace LORRIRIA.Classes.AppColors
{
    [Serializable]
    [DisplayName("Sell Label Style")]
    public class SellLabelArtToolStyle : ArtToolStyle
    {
        #region Constructors

        public SellLabelArtToolStyle()
        {
        }

        #endregion
    }
}
