namespace LORRIRIA.Chart
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Media;

    using LORRIRIA.Interfaces;

    /// <summary>
    /// Flags a bar with a long lower shadow following a strong bearish bar.
    /// </summary>
    public class BullishShootingStarCalculator : ICandlestickCalculator
    {
        #region ICandlestickCalculator Interface

        public CandlestickType Type
        {
            get { return CandlestickType.BullishShootingStar; }
        }

        public Color Color
        {
            get;
            set;
        }

        public bool IncludeCandleWicks
        {
            get;
            set;
        }

        public bool RequireDecisionCandle
        {
            get;
            set;
        }

        /// <summary>
        /// Returns the dates of the bars that complete the pattern.
        /// These candles will be colored with the Color property.
        /// </summary>
        /// <param name="bars">Bars list to process</param>
        /// <returns>Returned list of dates to color</returns>
        public List<DateTime> Calculate(List<BarData> bars)
        {
            List<DateTime> dates = new List<DateTime>();
            for(int i = 1; i < bars.Count; i++)
            {
                // Both 60% tests are relative to each bar's own range; for example, range 10 needs
                // a body over 6 and a lower shadow of at least 6.
                if(
                    Math.Abs(bars[i - 1].Open -  bars[i - 1].Close) > (bars[i - 1].High - bars[i - 1].Low) * 0.6 
                    && bars[i - 1].Open > bars[i - 1].Close
                    && Math.Min(bars[i].Open, bars[i].Close) - bars[i].Low >= (bars[i].High - bars[i].Low) * 0.6
                )
                {
                    dates.Add(bars[i].Date);
                }
            }
            return dates;
        }

        #endregion
    }
}
