using System;

namespace LORRIRIA.Classes.Backtest
{
    /// <summary>
    /// A closed trade of the backtest.
    /// </summary>
    public class HistoryViewModel
    {
        public string Action { get; set; }
        public string Comment { get; set; }
        public double Lots { get; set; }
        public DateTime OpenDate { get; set; }
        public double OpenPrice { get; set; }
        public double SL { get; set; }
        public double TP { get; set; }
        public string Symbol { get; set; }
        public double Commission { get; set; }
        public double PipsProfit { get; set; }
        public double NetProfit { get; set; }
        public double Gain { get; set; }
        public DateTime CloseDate { get; set; }
        public double ClosePrice { get; set; }
        public string Duration { get; set; }
    }
}
