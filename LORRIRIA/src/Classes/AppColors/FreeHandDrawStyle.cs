/*
 * Free hand drawing style that only adds a display name; every setting and default comes unchanged
 * from LineStyle.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using LORRIRIA.Classes.AppColors;

namespace LORRIRIA.Classes.AppColors
{
    [Serializable]
    [DisplayName("Free Hand Draw Style")]
    public class FreeHandDrawStyle : LineStyle
    {
        #region Constructors

        public FreeHandDrawStyle()
        {
        }

        #endregion
    }
}
