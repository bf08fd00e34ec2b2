/*
 * A line style that adds a font size and sits under the text-bearing styles in this folder, which
 * override FontSize and extend ApplyOldSettings. It also restores the font size from another
 * FontSizeLineStyle.
 */
using System;
using System.Windows.Media;
using System.ComponentModel;
using LORRIRIA.PropertyGrid;
using ModulusFE;

namespace LORRIRIA.Classes.AppColors
{
    [Serializable, DisplayName("Style")]
    public class FontSizeLineStyle : LineStyle, IFontSizeLineStyle
    {
        private int _fontSize;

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

        /// <summary>
        /// The NumericUpDown attribute limits only the grid editor to 1..100; the setter stores any
        /// int, such as 0 or 500 assigned in code.
        /// </summary>
        [NumericUpDown(1, 100, 1)]
        [DisplayName("Font Size")]
        public virtual int FontSize
        {
            get { return _fontSize; }
            set
            {
                if (value.Equals(_fontSize)) return;
                _fontSize = value;
                OnPropertyChanged("FontSize");
            }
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

        public FontSizeLineStyle()
        {
            // The default is 20; FontSizeShowPriceLineStyle (14) and AppAutoABCDToolStyle (12)
            // overwrite it after this constructor runs.
            FontSize = 20;
        }

        public override void ApplyOldSettings(BaseStyleSetting oldSet)
        {
            // LineStyle copies Pattern first, then the font size comes from any FontSizeLineStyle,
            // including its subclasses.
            base.ApplyOldSettings(oldSet);
            if (oldSet is FontSizeLineStyle)
            {
                FontSize = ((FontSizeLineStyle)oldSet).FontSize;
                return;
            }
        }
    }
}
