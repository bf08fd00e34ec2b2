/*
 * A line style that adds an Extended flag shown as "Extended"; color, thickness, pattern and
 * opacity read and write the base LineStyle properties.
 */
using System;
using System.ComponentModel;
using System.Windows.Media;
using ModulusFE;

namespace LORRIRIA.Classes.AppColors
{

    [Serializable, DisplayName("Extended Line Style")]
    public class ExtendedLineStyle : LineStyle, IExtendedLineStyle
    {
        private bool _extended;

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

        public virtual LinePattern Pattern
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
            get { return _extended; }
            set
            {
                // An equal value returns with no OnPropertyChanged call.
                if (value.Equals(_extended)) return;
                _extended = value;
                OnPropertyChanged("Extended");
            }
        }

        /// <summary>
        /// _extended already starts false, so this assignment hits the setter's early return and
        /// raises no change.
        /// </summary>
        public ExtendedLineStyle()
        {
            Extended = false;
        }
    }
}
