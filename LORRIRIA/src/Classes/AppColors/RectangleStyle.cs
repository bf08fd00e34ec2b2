/*
 * Rectangle style that only adds a display name, taking every setting from FilledLineStyle.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace LORRIRIA.Classes.AppColors
{
    [Serializable]
    [DisplayName("Rectangle Style")]
    public class RectangleStyle : FilledLineStyle
    {
        #region Constructors

        public RectangleStyle()
        {
        }

        #endregion
    }
}
