/*
 * Holds the plain data types for price history: one bid/ask OHLC bar with volume and value
 * equality, the event payload that carries a batch of bars with a request id and an error text,
 * and the time unit codes the history dispatcher matches when it works out a time frame's unit.
 */
using System;
using System.Collections.Generic;

namespace LORRIRIA.FXCM
{
    public class Bar
    {
        public DateTime Date { get; set; }

        public double Ask { get; set; }

        public double AskOpen { get; set; }

        public double AskHigh { get; set; }

        public double AskLow { get; set; }

        public double AskClose { get; set; }

        public double Bid { get; set; }

        public double BidOpen { get; set; }

        public double BidHigh { get; set; }

        public double BidLow { get; set; }

        public double BidClose { get; set; }

        public Int32 Volume { get; set; }

        public override string ToString()
        {
            return string.Format("Date: {0}, Ask {1}, Bid {2}", Date.ToString(), Ask, Bid);
        }

        /// <summary>
        /// Two bars are equal only when they are both Bar instances and all twelve fields match;
        /// null or any other type gives false.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            var bar = obj as Bar;
            if (bar == null)
            {
                return false;
            }

            // DateTime == compares ticks only, so a Local and a Utc time with the same ticks count
            // as equal. double.CompareTo returns 0 for two NaN values, so NaN fields still match,
            // unlike the == operator.
            if (Date == bar.Date)
            if (Ask.CompareTo(bar.Ask) == 0)
            if (AskOpen.CompareTo(bar.AskOpen) == 0)
            if (AskHigh.CompareTo(bar.AskHigh) == 0)
            if (AskLow.CompareTo(bar.AskLow) == 0)
            if (AskClose.CompareTo(bar.AskClose) == 0)
            if (Bid.CompareTo(bar.Bid) == 0)
            if (BidOpen.CompareTo(bar.BidOpen) == 0)
            if (BidHigh.CompareTo(bar.BidHigh) == 0)
            if (BidLow.CompareTo(bar.BidLow) == 0)
            if (BidClose.CompareTo(bar.BidClose) == 0)
            if (Volume == bar.Volume)
                
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Sums the hashes of the same twelve fields Equals compares, so equal bars always hash the
        /// same; Distinct in the history dispatcher relies on this to drop repeated bars.
        /// </summary>
        public override int GetHashCode()
        {
            return 17 + 23 * Date.GetHashCode() + 23*Ask.GetHashCode() + 23*AskOpen.GetHashCode() + 23*AskHigh.GetHashCode() + 23*AskLow.GetHashCode() +
                23*AskClose.GetHashCode() + 23*Bid.GetHashCode() + 23*BidOpen.GetHashCode() + 23*BidHigh.GetHashCode() + 23*BidLow.GetHashCode() + 23*BidClose.GetHashCode() +
                23*Volume.GetHashCode();
        }
    }

    /// <summary>
    /// Carries a whole batch of bars for one request, identified by its Guid, plus an error text.
    /// </summary>
    public class BarEventArgs : EventArgs
    {
        public Guid RequestId { get; set; }

        public List<Bar> Bars { get; set; }

        public string Error { get; set; }
    }

    /// <summary>
    /// Minutes "m" and Month "M" differ only by case, so any comparison of these codes must stay
    /// case-sensitive; CalculateFromDate uses string.Equals, which is ordinal.
    /// </summary>
    public class FXCMTimeUnits
    {
        public const string Minutes = "m";
        public const string Hour = "H";
        public const string Day = "D";
        public const string Week = "W";
        public const string Month = "M";
    };
}
