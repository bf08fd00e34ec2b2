/*
 * Up label style that only adds a display name; every setting and default comes unchanged from
 * ArtToolStyle.
 */
using System;
using System.ComponentModel;
using LORRIRIA.Classes.AppColors;
using System.Xml.Serialization;

namespace LORRIRIA.Classes.AppColors
{
    [Serializable]
    [DisplayName("Up Label Style")]
    public class UpLabelArtToolStyle :ArtToolStyle
    {
        #region Constructors

        public UpLabelArtToolStyle()
        {
        }

        #endregion
    }
}
