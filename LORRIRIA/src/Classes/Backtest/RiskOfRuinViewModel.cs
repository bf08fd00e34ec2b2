namespace LORRIRIA.Classes.Backtest
{
    /// <summary>
    /// The risk of ruin part of the backtest result; the result fills nothing in it yet.
    /// </summary>
    public class RiskOfRuinViewModel
    {
    }
}
