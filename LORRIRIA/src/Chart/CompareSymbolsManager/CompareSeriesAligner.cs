using System;
using System.Collections.Generic;
using LORRIRIA.Interfaces;

namespace LORRIRIA.CompareSymbolsManager
{
    /// <summary>
    /// Puts a compared symbol's closes on the main chart's dates and scale.
    /// </summary>
    public static class CompareSeriesAligner
    {
        /// <summary>
        /// One value per main date: the close of the last compared bar at or before that date
        /// (a date without a bar of its own keeps the previous close). The values are scaled so
        /// that the compared series starts where the main series starts: each close is multiplied
        /// by mainFirstClose and divided by the compared close at the main series' first date, or
        /// by the first compared close when the compared history starts later. Dates before the
        /// compared history starts get null. Both lists must be in date order.
        /// </summary>
        public static List<double?> Align(IList<DateTime> mainDates, double mainFirstClose, IList<BarData> compareBars)
        {
            var closes = new List<double?>(mainDates.Count);
            var next = 0;
            double? last = null;
            foreach (var date in mainDates)
            {
                while (next < compareBars.Count && compareBars[next].Date <= date)
                {
                    last = compareBars[next].Close;
                    next++;
                }
                closes.Add(last);
            }

            double? baseClose = null;
            foreach (var close in closes)
            {
                if (close.HasValue)
                {
                    baseClose = close;
                    break;
                }
            }

            if (!baseClose.HasValue || baseClose.Value == 0)
                return closes;

            var scale = mainFirstClose / baseClose.Value;
            for (var i = 0; i < closes.Count; i++)
            {
                if (closes[i].HasValue)
                    closes[i] = closes[i].Value * scale;
            }
            return closes;
        }
    }
}
