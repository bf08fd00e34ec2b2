/*
 * Finds three-bar sequences: a strong down bar, then a small or lower-wicked middle bar, then a
 * third bar that closes high into the first bar's body. The third bar's dates are returned for
 * painting with Color. RequireDecisionCandle switches the middle-bar test between a small body
 * (under 40% of its range) and a long lower wick (at least 60% of its range).
 */
namespace LORRIRIA.Chart
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Media;

    using LORRIRIA.Interfaces;

    public class BullishMorningStarsCalculator : ICandlestickCalculator
    {
        #region ICandlestickCalculator Interface

        public CandlestickType Type
        {
            get { return CandlestickType.BullishMorningStars; }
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
            // Starting at 2 keeps i - 2 in range, so fewer than three bars gives an empty list.
            for(int i = 2; i < bars.Count; i++)
            {
                double secondRange = Math.Abs(bars[i - 1].Close - bars[i - 1].Open);
                double firtsRange = bars[i - 2].Open - bars[i - 2].Close;
                double firstTotalRange = bars[i - 2].High - bars[i - 2].Low;
                double secondTotalRange = bars[i - 1].High - bars[i - 1].Low;

                // This level sits 40% of the way down the first body from its open. Example: open
                // 15, close 10, high 15.5, low 9 gives body 5, which passes 5 >= 6.5 * 0.6 = 3.9.
                // The level is 13, so a third close of 13.2 matches and 12.8 does not.
                double upperPriceBounds = bars[i - 2].Open - firtsRange * 0.4;

                if (firtsRange >= firstTotalRange * 0.6 && 
                    bars[i - 2].Open > bars[i - 2].Close)
                {   
                    if(
                        ((RequireDecisionCandle) ? (Math.Min(bars[i - 1].Open, bars[i - 1].Close) - bars[i - 1].Low >= secondTotalRange * 0.6) : 
                                                   (secondRange < secondTotalRange * 0.4)) &&
                        bars[i].Close >= upperPriceBounds
                      )
                    {
                        dates.Add(bars[i].Date);
                    }
                }
            }
            return dates;
        }

        #endregion
    }
}
