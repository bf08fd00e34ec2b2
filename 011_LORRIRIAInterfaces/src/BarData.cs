using System;

namespace LORRIRIA.Interfaces
{
  /// <summary>One OHLC bar.</summary>
  public class BarData
  {
    /// <summary>Gets or sets the opening time of the bar.</summary>
    public DateTime Date { get; set; }

    public double Open { get; set; }

    public double High { get; set; }

    public double Low { get; set; }

    public double Close { get; set; }

    public double Volume { get; set; }

    /// <summary>Gets or sets whether the bar lies outside a stock's regular session.</summary>
    public bool IsPostMarketData { get; set; }

    /// <summary>Takes a trade into the bar: it becomes the close, widens high or low, and adds its volume.</summary>
    public void UpdateBar(double price, double volume)
    {
      Close = price;
      if (price > High) High = price;
      if (price < Low) Low = price;
      Volume += volume;
    }
  }
}
