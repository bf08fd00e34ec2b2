namespace LORRIRIA.Classes.Backtest
{
    /// <summary>
    /// The trades closed within a period before now (today, this week...).
    /// </summary>
    public class PeriodsViewModel
    {
        public string Period { get; set; }
        public double Profit { get; set; }
        public double Pips { get; set; }
        public double Win { get; set; }
        public int Trades { get; set; }
        public double Lots { get; set; }
        public double Gain { get; set; }
    }
}
