/*
 * Flags the second bar of each adjacent pair when the first bar is an up bar whose body exceeds
 * 60% of its high-low range and the second bar has an upper wick of at least 60% of its own range.
 * The second bar's date is returned for painting with Color.
 */
namespace LORRIRIA.Chart
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Media;

    using LORRIRIA.Interfaces;

    public class BearishShootingStarCalculator : ICandlestickCalculator
    {
        #region ICandlestickCalculator Interface

        public CandlestickType Type
        {
            get { return CandlestickType.BearishShootingStar; }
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
                double open1 = bars[i - 1].Open;
                double close1 = bars[i - 1].Close;
                double range1 = bars[i - 1].High - bars[i - 1].Low;
                double high2 = bars[i].High;
                double open2 = bars[i].Open;
                double close2 = bars[i].Close;
                double range2 = bars[i].High - bars[i].Low;
                
                // The first test is strict, so a flat first bar (range 0) never matches. Example
                // for the second bar: high 20, open 15, close 14.5, low 14 gives a wick of 5
                // against 6 * 0.6 = 3.6, so it passes.
                if(
                    Math.Abs(open1 - close1) > range1 * 0.6
                    && open1 < close1
                    && high2 - Math.Max(open2, close2) >= range2 * 0.6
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
