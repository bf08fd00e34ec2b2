using System;

namespace LORRIRIA.Interfaces
{
  /// <summary>A quote of a symbol from a data feed or a broker.</summary>
  public class QuoteData
  {
    public string Symbol { get; set; }

    public DateTime Date { get; set; }

    public double BidPrice { get; set; }

    public double AskPrice { get; set; }

    public double PipSize { get; set; }

    /// <summary>Gets or sets the last traded price.</summary>
    public double Price { get; set; }

    public double Open { get; set; }

    public double High { get; set; }

    public double Low { get; set; }

    public double Close { get; set; }

    public double Change { get; set; }

    public double ChangePercent { get; set; }

    public long TotalVolume { get; set; }

    /// <summary>Gets or sets the volume of this trade.</summary>
    public long TradedVolume { get; set; }

    public string FeedName { get; set; }

    public QuoteData Clone()
    {
      return (QuoteData)MemberwiseClone();
    }
  }
}
