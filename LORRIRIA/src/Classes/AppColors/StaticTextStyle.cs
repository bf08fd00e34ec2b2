/*
 * Text style for static text that adds a font name and bold and italic flags to TextStyle, and
 * sets its own defaults. Each of the three raises PropertyChanged only on a real change. The font
 * name uses a custom property editor. Colour, thickness and opacity forward to the base class.
 */
using System;
using System.ComponentModel;
using System.Windows.Media;
using LORRIRIA.Classes.AppColors;
using System.Xml.Serialization;
using LORRIRIA.Custom_Controls;
using LORRIRIA.PropertyGrid;

namespace LORRIRIA.Classes.AppColors
{
    [Serializable]
    [DisplayName("Static Text Style")]
    public class StaticTextStyle : TextStyle
    {
        #region Constructors

        public StaticTextStyle()
        {
            // Defaults: thickness 20, Verdana, black, not bold, not italic. Bold and Italic
            // already start false, so those two assignments return early without a notification.
            Thickness = 20;
            FontName = "Verdana";
            Color = Colors.Black;
            Italic = false;
            Bold = false;
        }

        #endregion

        #region Properties

        [DisplayName("Color")]
        public override Color Color { get => base.Color; set => base.Color = value; }

        [DisplayName("Font Name")]
        [CustomEditor(typeof(FontNamePropertyEditor))]
        public string FontName
        {
            get { return _FontName; }
            set
            {
                // Calls Equals on the new value, so assigning null throws NullReferenceException.
                // The first assignment, "Verdana" against a null field, compares unequal and is
                // stored.
                if (value.Equals(_FontName))
                {
                    return;
                }
                _FontName = value;
                OnPropertyChanged("FontName");
            }
        }

        public override uint Thickness
        {
            get { return base.Thickness; }
            set { base.Thickness = value; }
        }

        [DisplayName("Bold")]
        public bool Bold
        {
            get { return _Bold; }
            set
            {
                if (value.Equals(_Bold))
                {
                    return;
                }
                _Bold = value;
                OnPropertyChanged("Bold");
            }
        }

        [DisplayName("Italic")]
        public bool Italic
        {
            get { return _Italic; }
            set
            {
                if (value.Equals(_Italic))
                {
                    return;
                }
                _Italic = value;
                OnPropertyChanged("Italic");
            }
        }

        public override double Opacity
        {
            get { return base.Opacity; }
            set { base.Opacity = value; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Only the base settings are restored; FontName, Bold and Italic keep their current
        /// values.
        /// </summary>
        public override void ApplyOldSettings(BaseStyleSetting oldSet)
        {
            base.ApplyOldSettings(oldSet);
        }

        #endregion

        #region  Backing Fields

        private bool _Italic;
        private bool _Bold;
        private string _FontName;

        #endregion
    }
}
