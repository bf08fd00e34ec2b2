/*
 * A line style with an extra fill color, which ApplyOldSettings carries over from another
 * FilledLineStyle after the base chain has restored the pattern.
 */
using System;
using System.Windows.Media;
using System.ComponentModel;
using ModulusFE;

namespace LORRIRIA.Classes.AppColors
{
    [Serializable, DisplayName("Style")]
    public class FilledLineStyle : LineStyle, IFilledLineStyle
    {
        private Color _fillColor;

        public override Color Color
        {
            get { return base.Color; }
            set { base.Color = value; }
        }

        public override uint Thickness
        {
            get { return base.Thickness; }
            set { base.Thickness = value; }
        }

        public override LinePattern Pattern
        {
            get { return base.Pattern; }
            set { base.Pattern = value; }
        }

        public override double Opacity
        {
            get { return base.Opacity; }
            set { base.Opacity = value; }
        }

        [DisplayName("Fill Color")]
        public Color FillColor
        {
            get { return _fillColor; }
            set
            {
                // An equal value returns early; a change calls OnPropertyChanged with "FillColor".
                if (value.Equals(_fillColor)) return;
                _fillColor = value;
                OnPropertyChanged("FillColor");
            }
        }
        
        /// <summary>
        /// Runs after the LineStyle constructor has set Pattern to Normal, and sets the fill to
        /// Colors.Transparent through the setter.
        /// </summary>
        public FilledLineStyle()
        {
            FillColor = Colors.Transparent;
        }

        public override void ApplyOldSettings(BaseStyleSetting oldSet)
        {
            base.ApplyOldSettings(oldSet);
            // Matches FilledLineStyle and its subclasses only; FontSizeFilledLineStyle does not
            // derive from it, so that type's fill color is not taken here.
            if (oldSet is FilledLineStyle)
            {
                FillColor = ((FilledLineStyle)oldSet).FillColor;
            }
        }
    }
}
