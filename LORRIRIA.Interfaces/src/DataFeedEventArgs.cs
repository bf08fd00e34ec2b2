using System;
using System.Collections.Generic;

namespace LORRIRIA.Interfaces
{
  /// <summary>A message for the data-feed journal, with the exception behind it if any.</summary>
  public class DataFeedJournalEventArgs : EventArgs
  {
    public DataFeedJournalEventArgs(string msg, Exception exception)
    {
      Msg = msg;
      Exception = exception;
    }

    public string Msg { get; private set; }

    public Exception Exception { get; private set; }
  }

  /// <summary>Raised when a data feed connects or disconnects.</summary>
  public class ConnectionStatusEventArgs : EventArgs
  {
    public ConnectionStatusEventArgs(bool isConnected)
    {
      IsConnected = isConnected;
    }

    public bool IsConnected { get; private set; }
  }

  /// <summary>The answer to IDataFeed.GetHistory.</summary>
  public class BarsEventArgs : EventArgs
  {
    public BarsEventArgs(Guid id, List<BarData> bars, string error)
    {
      Id = id;
      Bars = bars;
      Error = error;
    }

    /// <summary>Gets the id that GetHistory returned for the request.</summary>
    public Guid Id { get; private set; }

    public List<BarData> Bars { get; private set; }

    /// <summary>Gets the error text, or null when the request succeeded.</summary>
    public string Error { get; private set; }
  }

  /// <summary>A new quote from a data feed.</summary>
  public class QuoteEventArgs : EventArgs
  {
    public QuoteEventArgs(QuoteData quota)
    {
      Quota = quota;
    }

    public QuoteData Quota { get; private set; }
  }
}
