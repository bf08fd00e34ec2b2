namespace LORRIRIA.Interfaces
{
  /// <summary>The order that a smart fib level places.</summary>
  public class SmartFibTrade
  {
    /// <summary>Used by the XML serializer.</summary>
    public SmartFibTrade()
    {
    }

    public SmartFibTrade(string symbol, EOrderSide side)
    {
      Symbol = symbol;
      Side = side;
    }

    public string Symbol { get; set; }

    public EOrderSide Side { get; set; }

    public string Comments { get; set; }

    public double SL { get; set; }

    public double TP { get; set; }

    public double Size { get; set; }
  }
}
