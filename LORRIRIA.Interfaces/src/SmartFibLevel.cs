namespace LORRIRIA.Interfaces
{
  /// <summary>A level of a smart fib and its price.</summary>
  public class SmartFibLevel
  {
    /// <summary>Gets or sets the fib ratio, such as 0.382 or 1.618.</summary>
    public double Level { get; set; }

    public double Price { get; set; }
  }
}
