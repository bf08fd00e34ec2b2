using System;

namespace LORRIRIA.TradeScript
{
    /// <summary>
    /// One bar the script engine reads: its time and its open, high, low, close and volume.
    /// </summary>
    public class DataRecord
    {
        public DateTime DateTime { get; set; }
        public double Open { get; set; }
        public double High { get; set; }
        public double Low { get; set; }
        public double Close { get; set; }
        public double Volume { get; set; }
    }
}
