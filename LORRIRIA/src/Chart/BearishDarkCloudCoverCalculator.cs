namespace LORRIRIA.Chart
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Media;

    using LORRIRIA.Interfaces;

    /// <summary>
    /// Flags a bar closing back into a strong bullish bar's body, above its open but below 40% of
    /// the body.
    /// </summary>
    public class BearishDarkCloudCoverCalculator : ICandlestickCalculator
    {
        #region ICandlestickCalculator Interface

        public CandlestickType Type
        {
            get { return CandlestickType.BearishDarkCloudCover; }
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
                // For example, open 10 and close 20 give a bound of 14, so the second close must
                // lie strictly between 10 and 14.
                double lowerPriceBounds = bars[i - 1].Open + (bars[i - 1].Close - bars[i - 1].Open) * 0.4;
                if(
                       Math.Abs(bars[i - 1].Open - bars[i - 1].Close) >= (bars[i - 1].High - bars[i - 1].Low) * 0.6 &&
                       bars[i - 1].Open < bars[i - 1].Close && 
                       bars[i].Close < lowerPriceBounds && 
                       bars[i].Close > bars[i - 1].Open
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
