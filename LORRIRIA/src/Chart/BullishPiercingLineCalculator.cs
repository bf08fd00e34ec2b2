namespace LORRIRIA.Chart
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Media;

    using LORRIRIA.Interfaces;

    /// <summary>
    /// Flags a bar closing back into a bearish bar's body, below its open but above the 60% level.
    /// </summary>
    public class BullishPiercingLineCalculator : ICandlestickCalculator
    {
        #region ICandlestickCalculator Interface

        public CandlestickType Type
        {
            get { return CandlestickType.BullishPiercingLine; }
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
                // For example, open 20 and close 10 give 14, so the second close must lie strictly
                // between 14 and 20.
                double upperPriceBounds = bars[i - 1].Open - (bars[i - 1].Open - bars[i - 1].Close) * 0.6;
                // Here the first body only needs 40% of its range, looser than the dark cloud
                // test.
                if(
                       Math.Abs(bars[i - 1].Open - bars[i - 1].Close) >= (bars[i - 1].High - bars[i - 1].Low) * 0.4 && 
                       bars[i - 1].Open > bars[i - 1].Close &&
                       bars[i].Close > upperPriceBounds &&
                       bars[i].Close < bars[i - 1].Open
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
