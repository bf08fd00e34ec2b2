/*
 * Trend angle style that adds its own Extended flag, kept in a private field with change
 * notification, to the font-sized line style. The other overrides forward to the base class.
 * ApplyOldSettings applies the base settings first, then copies Extended from a
 * TrendAngleLinestyle object.
 */
using System;
using System.ComponentModel;
using LORRIRIA.Classes.AppColors;
using System.Xml.Serialization;

namespace LORRIRIA.Classes.AppColors
{
    [Serializable]
    [DisplayName("Trend Angle Style")]
    public class TrendAngleLineStyle : FontSizeLineStyle, IExtendedLineStyle
    {
        private bool _extended;

        public override System.Windows.Media.Color Color { get => base.Color; set => base.Color = value; }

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

        /// <summary>
        /// Not virtual; the value lives in _extended, and an equal value returns early, so
        /// PropertyChanged fires only on a change.
        /// </summary>
        [DisplayName("Extended")]
        public bool Extended
        {
            get { return _extended; }
            set
            {
                if (value.Equals(_extended))
                {
                    return;
                }
                _extended = value;
                OnPropertyChanged("Extended");
            }
        }

        public TrendAngleLineStyle()
        {
            Extended = false;
        }

        public override void ApplyOldSettings(BaseStyleSetting oldSet)
        {
            base.ApplyOldSettings(oldSet);
            // The check is against TrendAngleLinestyle; any other settings type leaves Extended
            // unchanged.
            if (oldSet is TrendAngleLinestyle)
            {
                Extended = ((TrendAngleLinestyle)oldSet).Extended;
            }
        }

    }
}
