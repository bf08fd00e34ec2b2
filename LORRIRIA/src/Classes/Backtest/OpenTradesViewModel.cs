using System;

namespace LORRIRIA.Classes.Backtest
{
    /// <summary>
    /// A position still open when the backtest ended, valued at the last quote.
    /// </summary>
    public class OpenTradesViewModel
    {
        public string Action { get; set; }
        public string Comment { get; set; }
        public double Lots { get; set; }
        public DateTime OpenDate { get; set; }
        public double OpenPrice { get; set; }
        public double LastPrice { get; set; }
        public double SL { get; set; }
        public double TP { get; set; }
        public double Swap { get; set; }
        public double Commission { get; set; }
        public string Symbol { get; set; }
        public double PipsProfit { get; set; }
        public double NetProfit { get; set; }
        public double GrossProfit { get; set; }
        public double Gain { get; set; }
    }
}
