using System;

namespace LORRIRIA.Interfaces
{
  /// <summary>A source of bars and quotes that alerts and indicators watch, such as a chart.</summary>
  public interface IAlertDataProvider
  {
    RangeObservableCollection<BarData> Bars { get; set; }

    ChartSelection SourceSelection { get; }

    DateTime LastQuoteTime { get; }

    double LastQuotePrice { get; }

    event EventHandler OnSourceElementChanged;

    event EventHandler OnSourceDisconnected;
  }
}
