namespace LORRIRIA.Interfaces
{
  /// <summary>What a chart or a history request asks for: symbol, time frame and number of bars.</summary>
  public class ChartSelection
  {
    public string Symbol { get; set; }

    public EPeriodicity Periodicity { get; set; }

    public int Interval { get; set; }

    public int BarsAmount { get; set; }

    public bool IsGap { get; set; }

    /// <summary>Gets or sets whether only a stock's regular session is wanted, without pre- and post-market bars.</summary>
    public bool StockRegularSession { get; set; }

    public Symbol SymbolObject { get; set; }

    /// <summary>Gets or sets the chart's time zone in TimeZoneInfo.ToSerializedString form; null for the default zone.</summary>
    public string chartTimeZoneInfo { get; set; }
  }
}
