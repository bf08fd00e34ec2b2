namespace LORRIRIA.Classes.Backtest
{
    /// <summary>
    /// The account the backtest traded on.
    /// </summary>
    public class GeneralViewModel
    {
        public string Broker { get; set; }
        public double Leverage { get; set; }
        public double Deposit { get; set; }
    }
}
