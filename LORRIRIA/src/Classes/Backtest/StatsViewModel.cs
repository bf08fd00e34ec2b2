namespace LORRIRIA.Classes.Backtest
{
    /// <summary>
    /// What was backtested and how it ended.
    /// </summary>
    public class StatsViewModel
    {
        public string Symbol { get; set; }
        public int Interval { get; set; }
        public string Periodicity { get; set; }
        public int Amount { get; set; }
        public string System { get; set; }
        public double Gain { get; set; }
        public double Balance { get; set; }
        public double Profit { get; set; }
        public double Equity { get; set; }
        public double Highest { get; set; }
    }
}
