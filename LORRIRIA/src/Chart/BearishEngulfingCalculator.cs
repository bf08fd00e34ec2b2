/*
 * Marks the second bar of each adjacent pair where an up bar is followed by a bar that opens at or
 * above its close and closes at or below a chosen level of it. The dates of those bars are
 * returned, and the caller paints them with Color. IncludeCandleWicks picks the level: the earlier
 * bar's low, or its open.
 */
namespace LORRIRIA.Chart
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Media;

    using LORRIRIA.Interfaces;

    public class BearishEngulfingCalculator : ICandlestickCalculator
    {
        #region ICandlestickCalculator Interface

        public CandlestickType Type
        {
            get { return CandlestickType.BearishEngulfing; }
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

            // Example: earlier bar open 10, close 12, low 9, then open 12.5, close 9.5. Without
            // wicks 9.5 <= 10 matches; with wicks 9.5 <= 9 does not. Fewer than two bars gives an
            // empty list.
            if(IncludeCandleWicks)
            {
                for(int i = 1; i < bars.Count; i++)
                {
                    if(bars[i - 1].Close > bars[i - 1].Open && bars[i].Open >= bars[i - 1].Close && bars[i].Close <= bars[i - 1].Low)
                    {
                        dates.Add(bars[i].Date);
                    }
                }
            }
            else
            {
                for(int i = 1; i < bars.Count; i++)
                {
                    if(bars[i - 1].Close > bars[i - 1].Open && bars[i].Open >= bars[i - 1].Close && bars[i].Close <= bars[i - 1].Open)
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
