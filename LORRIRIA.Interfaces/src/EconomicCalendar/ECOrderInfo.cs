using System;

namespace LORRIRIA.Interfaces.EconomicCalendar
{
  /// <summary>The order details of an Economic Calendar trade. </summary>
  [Serializable]
  public class ECOrderInfo
  {
    /// <summary>Gets or sets the symbol of the order. </summary>
    public string Symbol { get; set; }

    /// <summary>Gets or sets the size of the order. </summary>
    public double Amount { get; set; }

    /// <summary>Gets or sets the stop-loss distance in pips; 0 means none. </summary>
    public double StopLoss { get; set; }

    /// <summary>Gets or sets the take-profit distance in pips; 0 means none. </summary>
    public double TakeProfit { get; set; }

    /// <summary>Gets or sets the trailing type of the stop-loss. </summary>
    public ETrailingType TrailingType { get; set; }

    /// <summary>Gets or sets the trailing margin of the stop-loss. </summary>
    public double TrailingMargin { get; set; }

    /// <summary>Gets or sets the widest spread, in pips, at which the order is placed; 0 means any. </summary>
    public double SpreadProtector { get; set; }

    /// <summary>Gets or sets how far, in pips, the price may move from the event start before the order is dropped; 0 means any. </summary>
    public double ZoneEntryProtector { get; set; }

    /// <summary>Gets or sets the creation time of the order in the application time zone. </summary>
    public DateTime CreateTime { get; set; }

    /// <summary>Gets or sets the UTC creation time of the order. </summary>
    public DateTime CreateTimeUTC { get; set; }

    /// <summary>Returns a copy of this object. </summary>
    public ECOrderInfo Clone()
    {
      return (ECOrderInfo)MemberwiseClone();
    }
  }
}
