using System;
using System.ComponentModel;
using System.Windows.Media;

namespace LORRIRIA.Classes.AppColors
{

    /// <summary>
    /// Style of the candlestick pattern markers of one direction: the colour the matching bars are
    /// painted with and the two rules the pattern calculators apply.
    /// </summary>
    [Serializable, DisplayName("Candlestick Style")]
    public class CandlestickStyle : BaseStyleSetting
    {
        private CandleStickColorType _type;
        private bool _includeCandleWicks;
        private bool _requireDecisionCandle;

        [DisplayName("Color")]
        public override Color Color
        {
            get { return base.Color; }
            set { base.Color = value; }
        }

        [Browsable(false)]
        public override uint Thickness
        {
            get { return base.Thickness; }
            set { base.Thickness = value; }
        }

        [Browsable(false)]
        public override double Opacity
        {
            get { return base.Opacity; }
            set { base.Opacity = value; }
        }

        [Browsable(false)]
        public CandleStickColorType Type
        {
            get { return _type; }
            set
            {
                if (value == _type) return;
                _type = value;
                OnPropertyChanged("Type");
            }
        }

        [DisplayName("Include Candle Wicks")]
        public bool IncludeCandleWicks
        {
            get { return _includeCandleWicks; }
            set
            {
                if (value == _includeCandleWicks) return;
                _includeCandleWicks = value;
                OnPropertyChanged("IncludeCandleWicks");
            }
        }

        [DisplayName("Require Decision Candle")]
        public bool RequireDecisionCandle
        {
            get { return _requireDecisionCandle; }
            set
            {
                if (value == _requireDecisionCandle) return;
                _requireDecisionCandle = value;
                OnPropertyChanged("RequireDecisionCandle");
            }
        }

        #region Methods

        /// <summary>
        /// The two pattern rules are copied only from another candlestick style; the direction is
        /// kept.
        /// </summary>
        public override void ApplyOldSettings(BaseStyleSetting oldSet)
        {
            base.ApplyOldSettings(oldSet);
            var candlestickStyle = oldSet as CandlestickStyle;
            if (candlestickStyle != null)
            {
                IncludeCandleWicks = candlestickStyle.IncludeCandleWicks;
                RequireDecisionCandle = candlestickStyle.RequireDecisionCandle;
            }
        }
        #endregion
    }
}
