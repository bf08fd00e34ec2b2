namespace LORRIRIA.Chart
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Media;

    using LORRIRIA.Interfaces;

    /// <summary>
    /// Flags two consecutive bars whose lower shadows each exceed 60% of their range; the dates are
    /// those of the second bar.
    /// </summary>
    public class BullishTweezerBottomsCalculator : ICandlestickCalculator
    {
        #region ICandlestickCalculator Interface

        public CandlestickType Type
        {
            get { return CandlestickType.BullishTweezerBottoms; }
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
                // The test is strict, so zero-range bars never qualify.
                if(Math.Min(bars[i].Open, bars[i].Close) - bars[i].Low > (bars[i].High - bars[i].Low) * 0.6
                    && Math.Min(bars[i - 1].Open, bars[i - 1].Close) - bars[i - 1].Low > (bars[i - 1].High - bars[i - 1].Low) * 0.6)
                {
                    dates.Add(bars[i].Date);
                }
            }
            return dates;
        }

        #endregion
    }
}
