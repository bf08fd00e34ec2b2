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

    /// <summary>Gets the midpoint of the bar's range, (high + low) / 2.</summary>
    public double MedianPrice { get { return (High + Low) / 2; } }

    /// <summary>Gets the median price of the bar.</summary>
    public double Median { get { return MedianPrice; } }

    /// <summary>Gets the mean of the bar's four prices, (open + high + low + close) / 4.</summary>
    public double Average { get { return (Open + High + Low + Close) / 4; } }

    /// <summary>Gets the bar's price: its last trade, the close.</summary>
    public double Price { get { return Close; } }

    /// <summary>Gets the price a line is based on: the close.</summary>
    public double Basis { get { return Close; } }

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
