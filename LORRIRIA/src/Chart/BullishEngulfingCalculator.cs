/*
 * Marks the second bar of each adjacent pair where a down bar is followed by a bar that opens at
 * or below its close and closes at or above a chosen level of it. The dates of those bars are
 * returned for painting with Color. IncludeCandleWicks picks the level: the earlier bar's high, or
 * its open.
 */
namespace LORRIRIA.Chart
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Media;

    using LORRIRIA.Interfaces;

    public class BullishEngulfingCalculator : ICandlestickCalculator
    {
        #region ICandlestickCalculator Interface

        public CandlestickType Type
        {
            get { return CandlestickType.BullishEngulfing; }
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

            // Example: earlier bar open 12, close 10, high 13, then open 9.5, close 12.5. Without
            // wicks 12.5 >= 12 matches; with wicks 12.5 >= 13 does not. Fewer than two bars gives
            // an empty list.
            if(IncludeCandleWicks)
            {
                for(int i = 1; i < bars.Count; i++)
                {
                    if(bars[i - 1].Close < bars[i - 1].Open && bars[i].Open <= bars[i - 1].Close && bars[i].Close >= bars[i - 1].High)
                    {
                        dates.Add(bars[i].Date);
                    }
                }
            }
            else
            {
                for(int i = 1; i < bars.Count; i++)
                {
                    if(bars[i - 1].Close < bars[i - 1].Open && bars[i].Open <= bars[i - 1].Close && bars[i].Close >= bars[i - 1].Open)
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
