namespace LORRIRIA.Interfaces
{
  /// <summary>Lot limits and price precision of a symbol at a broker.</summary>
  public class OrderParams
  {
    public OrderParams(double minLot, double maxLot, double lotStep, int digits, double point)
    {
      MinLot = minLot;
      MaxLot = maxLot;
      LotStep = lotStep;
      Digits = digits;
      Point = point;
    }

    public double MinLot { get; private set; }

    public double MaxLot { get; private set; }

    public double LotStep { get; private set; }

    public int Digits { get; private set; }

    /// <summary>Gets the smallest price change, e.g. 0.00001.</summary>
    public double Point { get; private set; }
  }
}
