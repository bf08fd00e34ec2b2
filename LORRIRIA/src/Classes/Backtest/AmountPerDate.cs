/*
 * Pairs a timestamp with a numeric amount, so a value can be listed or shown against the moment it
 * belongs to.
 */
using System;
using JetBrains.Annotations;

namespace LORRIRIA.Classes.Backtest
{
    public class AmountPerDate
    {
        [UsedImplicitly]
        public DateTime Date { get; set; }

        public double Value { get; set; }

        /// <summary>
        /// Recomputed from Date on every read: month/day, a literal backtick before the two-digit
        /// year, then 24-hour time.
        /// </summary>
        [UsedImplicitly]
        public string Time { get { return Date.ToString("MM/dd `yy, HH:mm"); } }

        public AmountPerDate(DateTime date, double value)
        {
            Date = date;
            Value = value;
        }

        public override string ToString()
        {
            return string.Format("{0} - {1}", Date, Value);
        }
    }
}
