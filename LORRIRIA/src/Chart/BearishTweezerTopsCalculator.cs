namespace LORRIRIA.Chart
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Media;

    using LORRIRIA.Interfaces;

    /// <summary>
    /// Flags two consecutive bars whose upper shadows each exceed 60% of their own range; the dates
    /// are those of the second bar.
    /// </summary>
    public class BearishTweezerTopsCalculator : ICandlestickCalculator
    {
        #region ICandlestickCalculator Interface

        public CandlestickType Type
        {
            get { return CandlestickType.BearishTweezerTops; }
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
                // The test is strict, so a zero-range bar never qualifies, since 0 > 0 is false.
                if(bars[i].High - Math.Max(bars[i].Open, bars[i].Close) > (bars[i].High - bars[i].Low) * 0.6
                    && bars[i - 1].High - Math.Max(bars[i - 1].Open, bars[i - 1].Close) > (bars[i - 1].High - bars[i - 1].Low) * 0.6)
                {
                    dates.Add(bars[i].Date);
                }
            }
            return dates;
        }

        #endregion
    }
}
