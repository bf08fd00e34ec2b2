using System;

namespace LORRIRIA.Classes.Backtest
{
    /// <summary>
    /// A pending order left when the backtest ended.
    /// </summary>
    public class OpenOrdersViewModel
    {
        public string Action { get; set; }
        public string Comment { get; set; }
        public double Lots { get; set; }
        public DateTime OpenDate { get; set; }
        public double OpenPrice { get; set; }
        public double SL { get; set; }
        public double TP { get; set; }
        public string Symbol { get; set; }
    }
}
