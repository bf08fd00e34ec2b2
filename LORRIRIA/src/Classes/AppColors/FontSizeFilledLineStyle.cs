/*
 * Adds a fill color to the font-size line style. The chain of LineStyle, FontSizeLineStyle and
 * this class builds and restores pattern, font size and fill color in that order.
 */
using System;
using System.Windows.Media;
using System.ComponentModel;
using ModulusFE;

namespace LORRIRIA.Classes.AppColors
{
    [Serializable, DisplayName("Style")]
    public class FontSizeFilledLineStyle : FontSizeLineStyle, IFilledLineStyle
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
        public override int FontSize
        {
            get { return base.FontSize; }
            set { base.FontSize = value; }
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
            set { 
                if (value.Equals(_fillColor)) return;
                _fillColor = value; 
                OnPropertyChanged("FillColor");
            }
        }
        
        public FontSizeFilledLineStyle()
        {
            // An alpha of 128 out of 255 makes the default green fill about half opaque, and the
            // font size stays at the base default of 20.
            FillColor = Color.FromArgb(128, 0, 255, 0);
        }

        public override void ApplyOldSettings(BaseStyleSetting oldSet)
        {
            base.ApplyOldSettings(oldSet);
            // Only another FontSizeFilledLineStyle, or a subclass of it, passes on its fill. A
            // FilledLineStyle does not, because the two classes share IFilledLineStyle but not a
            // base class declaring FillColor.
            if (oldSet is FontSizeFilledLineStyle)
            {
                FillColor = ((FontSizeFilledLineStyle)oldSet).FillColor;
            }
        }
    }
}
