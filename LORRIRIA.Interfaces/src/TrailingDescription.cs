namespace LORRIRIA.Interfaces
{
  /// <summary>Trailing settings and state of one order's stop-loss and take-profit.</summary>
  public class TrailingDescription
  {
    public EOrderSide OrderSide { get; set; }

    public decimal PipSize { get; set; }

    /// <summary>Gets or sets how far, in units of PipSize * 10, the price must move before the stop-loss follows.</summary>
    public decimal SLMgn { get; set; }

    public decimal TPMgn { get; set; }

    public ETrailingType SLTrailingType { get; set; }

    public ETrailingType TPTrailingType { get; set; }

    /// <summary>Gets or sets the distance kept between price and stop-loss; NaN until measured.</summary>
    public double SLTrailingDif { get; set; }

    public double TPTrailingDif { get; set; }

    public double CurrentPrice { get; set; }

    /// <summary>Gets or sets what is left of SLMgn before the stop-loss moves.</summary>
    public decimal StopProximity { get; set; }

    public decimal LimitProximity { get; set; }
  }
}
