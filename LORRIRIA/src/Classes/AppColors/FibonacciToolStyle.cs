/*
 * A style that combines font size, line settings and an Extended flag with a FiboLevels set marked
 * AggregateObject under the "Levels" category. ApplyOldSettings runs the base chain for pattern
 * and font size. It then takes Extended and Levels from either a FibonacciToolStyle or a
 * FibonacciToolSettings object.
 */
using System;
using System.Windows.Media;
using System.ComponentModel;
using LORRIRIA.PropertyGrid;

namespace LORRIRIA.Classes.AppColors
{
    [Serializable, DisplayName("Style")]
    public class FibonacciToolStyle : FontSizeLineStyle, IExtendedLineStyle
    {
        private bool _Extended;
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
        public override ModulusFE.LinePattern Pattern
        {
            get { return base.Pattern; }
            set { base.Pattern = value; }
        }
        public override double Opacity
        {
            get { return base.Opacity; }
            set { base.Opacity = value; }
        }

        [DisplayName("Extended")]
        public virtual bool Extended
        {
            get { return _Extended; }
            set
            {
                if (value.Equals(_Extended)) return;
                _Extended = value;
                OnPropertyChanged("Extended");
            }
        }

        /// <summary>
        /// This is a plain auto-property, so replacing Levels calls no OnPropertyChanged.
        /// </summary>
        [AggregateObject]
        [Category("Levels")]
        public virtual FiboLevels Levels { get; set; }

        public FibonacciToolStyle()
        {
            // Each instance gets its own default level list from CreateDefault. Setting Extended
            // to false hits the setter's early return, because the field already starts false.
            Levels = FiboLevels.CreateDefault();
            Extended = false;
        }

        public override void ApplyOldSettings(BaseStyleSetting oldSet)
        {
            base.ApplyOldSettings(oldSet);
            if (oldSet is FibonacciToolStyle)
            {
                var olds = (FibonacciToolStyle)oldSet;
                Extended = olds.Extended;
                // Levels is assigned by reference, so afterwards both objects share one
                // FiboLevels, and an edit to a level through either one is seen by both.
                Levels = olds.Levels;
            }
            else if (oldSet is FibonacciToolSettings)
            {
                // After the is-check, this as-cast cannot produce null.
                var set = oldSet as FibonacciToolSettings;
                Extended = set.Extended;
                Levels = set.Levels;
            }
        }
    }
}
