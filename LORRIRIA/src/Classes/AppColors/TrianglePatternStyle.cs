/*
 * Triangle pattern style that only adds a display name, taking every setting from
 * FontSizeFilledLineStyle.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace LORRIRIA.Classes.AppColors
{
    [Serializable]
    [DisplayName("Triangle Pattern Style")]
    public class TrianglePatternStyle : FontSizeFilledLineStyle
    {
        #region Constructors

        public TrianglePatternStyle()
        {
        }

        #endregion
    }
}
