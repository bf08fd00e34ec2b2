/*
 * The base for the line styles in this folder: it adds a stroke pattern to BaseStyleSetting and
 * passes color, thickness and opacity through to the base. Subclasses extend ApplyOldSettings by
 * calling this version first, so the pattern is restored before their own values.
 */
using System;
using System.ComponentModel;
using System.Windows.Media;
using ModulusFE;

namespace LORRIRIA.Classes.AppColors
{

    [Serializable, DisplayName("Style")]
    public class LineStyle : BaseStyleSetting
    {
    	private LinePattern _pattern;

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

        [DisplayName("Stroke Type")]
        public virtual LinePattern Pattern
        {
            get { return _pattern; }
            set
            {
                // Enum values compare with ==, and an equal pattern returns without calling
                // OnPropertyChanged.
                if (value == _pattern) return;
                _pattern = value;
                OnPropertyChanged("Pattern");
            }
        }
        public override double Opacity
        {
            get { return base.Opacity; }
            set { base.Opacity = value; }
        }

        public LineStyle()
        {
            // The default is Normal, assigned through the setter.
            Pattern = LinePattern.Normal;
        }

        #region Methods

        public override void ApplyOldSettings(BaseStyleSetting oldSet)
        {
            base.ApplyOldSettings(oldSet);
            // Any LineStyle subclass qualifies, so every line style in this folder passes its
            // pattern on.
            if (oldSet is LineStyle)
            {
                Pattern = ((LineStyle)oldSet).Pattern;
            }
        }
        #endregion
    }
}
