/*
 * Left label style that only adds a display name; every setting and default comes unchanged from
 * ArtToolStyle.
 */
using System;
using System.ComponentModel;
using LORRIRIA.Classes.AppColors;
using System.Xml.Serialization;

namespace LORRIRIA.Classes.AppColors
{
    [Serializable]
    [DisplayName("Left Label Style")]
    public class LeftLabelArtToolStyle : ArtToolStyle
    {
        #region Constructors

        public LeftLabelArtToolStyle()
        {
        }

        #endregion
    }
}
