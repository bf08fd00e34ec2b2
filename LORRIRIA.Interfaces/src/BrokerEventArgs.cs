using System;

namespace LORRIRIA.Interfaces
{
  /// <summary>Raised when an account's figures need refreshing.</summary>
  public class AccountInfoEventArgs : EventArgs
  {
    public AccountInfoEventArgs(IAccountInfo accountInfo)
    {
      AccountInfo = accountInfo;
    }

    public IAccountInfo AccountInfo { get; private set; }
  }

  /// <summary>A new quote of a symbol on one broker account.</summary>
  public class SymbolUpdateNeadedEventArgs : EventArgs
  {
    public SymbolUpdateNeadedEventArgs(string symbol, double bid, double ask, DateTime time, string brokerAccount)
    {
      Symbol = symbol;
      Bid = bid;
      Ask = ask;
      Time = time;
      BrokerAccount = brokerAccount;
    }

    public string Symbol { get; private set; }

    public double Bid { get; private set; }

    public double Ask { get; private set; }

    public DateTime Time { get; private set; }

    /// <summary>Gets the AccountID of the account the quote came from.</summary>
    public string BrokerAccount { get; private set; }
  }

  /// <summary>Raised when the set of connected accounts changes.</summary>
  public class ConnectionsChangedEventArgs : EventArgs
  {
    public ConnectionsChangedEventArgs(string currentId, string removedId)
    {
      CurrentId = currentId;
      RemovedId = removedId;
    }

    public string CurrentId { get; private set; }

    public string RemovedId { get; private set; }
  }

  /// <summary>A message for the broker journal, with the exception behind it if any.</summary>
  public class BrokerJournalEventArgs : EventArgs
  {
    public BrokerJournalEventArgs(string msg, Exception exception)
    {
      Msg = msg;
      Exception = exception;
    }

    public string Msg { get; private set; }

    public Exception Exception { get; private set; }
  }

  /// <summary>A change of an order at the broker.</summary>
  public class OrderUpdateEventArgs : EventArgs
  {
    /// <summary>
    /// Every broker reports its order updates through this, so the order is marked with the
    /// update here, in one place, and its flags (IsPlaced, IsCanceled, IsClosed) follow it.
    /// </summary>
    public OrderUpdateEventArgs(Order order, EUpdateAction action, string accountId)
    {
      Order = order;
      Action = action;
      AccountID = accountId;
      if (order != null)
        order.LastUpdate = action;
    }

    public Order Order { get; private set; }

    public EUpdateAction Action { get; private set; }

    public string AccountID { get; private set; }
  }
}
