/*
 * A font-size line style with a ShowPrice flag that starts on. Its ApplyOldSettings restores
 * pattern and font size through the base chain, and the flag only from another
 * FontSizeShowPriceLineStyle.
 */
using System;
using System.ComponentModel;
using ModulusFE;
using System.Windows.Media;

namespace LORRIRIA.Classes.AppColors
{
    [Serializable, DisplayName("Font Size Show Price Style")]
    public class FontSizeShowPriceLineStyle : FontSizeLineStyle, IShowPriceLineStyle
    {
        private bool _showPrice;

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

        [DisplayName("Show price")]
        public bool ShowPrice
        {
            get { return _showPrice; }
            set
            {
                if (value.Equals(_showPrice)) return;
                _showPrice = value;
                OnPropertyChanged("ShowPrice");
            }
        }

        public FontSizeShowPriceLineStyle()
        {
            // The constructors run in order: LineStyle sets Pattern to Normal, then
            // FontSizeLineStyle sets 20. Then this constructor sets ShowPrice to true, a change
            // from false, so OnPropertyChanged is called. It then sets FontSize to 14, so a new
            // instance ends at 14.
            ShowPrice = true;
            FontSize = 14;
        }

        #region Methods

        public override void ApplyOldSettings(BaseStyleSetting oldSet)
        {
            base.ApplyOldSettings(oldSet);
            // An old settings object of any other type leaves ShowPrice at its current value.
            if (oldSet is FontSizeShowPriceLineStyle)
            {
                ShowPrice = ((FontSizeShowPriceLineStyle)oldSet).ShowPrice;
            }
        }
        #endregion
    }
}
