/*
 * Style for 12345 labels that only adds a display name; every setting and default comes unchanged
 * from TextStyle.
 */
using System;
using System.ComponentModel;
using XmlAttributeAttribute = System.Xml.Serialization.XmlAttributeAttribute;

namespace LORRIRIA.Classes.AppColors
{
    [Serializable]
    [DisplayName("12345 Label Style")]
    public class ls12345LabelsStyle : TextStyle
    {
        #region Constructors

        public ls12345LabelsStyle()
        {
        }

        #endregion
    }
}
