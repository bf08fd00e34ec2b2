namespace LORRIRIA.Classes.Backtest
{
    /// <summary>
    /// How many of the trades were won.
    /// </summary>
    public class ProfitabilityViewModel
    {
        public int Trades { get; set; }
        public int Won { get; set; }
    }
}
