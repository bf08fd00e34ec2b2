/*
 * A serializable bar selection that is compared by value on periodicity, interval and bar count.
 */
using System;
using LORRIRIA.Interfaces;

namespace LORRIRIA.StockScanner.Models
{
    /// <summary>
    /// The bars every item of a scanner is run on.
    /// </summary>
    [Serializable]
    public class SelectionM
    {
        public EPeriodicity Periodicity { get; set; }
        public int Interval { get; set; }
        public int BarsAmount { get; set; }

        public override bool Equals(object obj)
        {
            var other = obj as SelectionM;
            return other != null && Periodicity == other.Periodicity && Interval == other.Interval && BarsAmount == other.BarsAmount;
        }

        public override int GetHashCode()
        {
            // The bar count alone is the hash; Equals compares it too, so equal selections always
            // hash equally.
            return BarsAmount;
        }
    }
}
