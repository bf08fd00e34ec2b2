namespace LORRIRIA.Classes.Backtest
{
    /// <summary>
    /// The closed trades of one symbol, long and short.
    /// </summary>
    public class SummaryViewModel
    {
        public string Currency { get; set; }
        public int LongTrades { get; set; }
        public int ShortTrades { get; set; }
        public double LongProfit { get; set; }
        public double ShortProfit { get; set; }
        public int TotalTrades { get; set; }
        public double TotalProfit { get; set; }
        public int Lost { get; set; }
        public int Won { get; set; }
        public double LostPercent { get; set; }
        public double WonPercent { get; set; }
        public double LongPips { get; set; }
        public double ShortPips { get; set; }
        public double TotalPips { get; set; }
    }
}
