/*
 * Declares what a broker offers: its accounts, allowed symbols, orders, connection state and time
 * zone. It also declares events for account, symbol, order, connection and journal changes, and
 * methods to log accounts in and out, choose a default connection and place, modify, close and
 * delete orders. Order and quote history is loaded through callbacks.
 */
using System;
using System.Collections.Generic;

namespace LORRIRIA.Interfaces
{
  /// <summary>A broker that trades on one or more accounts, each reached through its own connection.</summary>
  public interface IBroker
  {
    string ID { get; }

    List<AccountParams> Accounts { get; }

    List<string> AllowedSymbols { get; }

    List<Order> Orders { get; }

    bool IsConnected { get; }

    string User { get; }

    /// <summary>
    /// TimeZone is the only settable property here.
    /// </summary>
    TimeZoneInfo TimeZone { get; set; }

    DateTime UnixBeginEpocheTime { get; }

    event EventHandler<AccountInfoEventArgs> AccountUpdateNeaded;

    event EventHandler<SymbolUpdateNeadedEventArgs> SymbolUpdateNeeded;

    event EventHandler<OrderUpdateEventArgs> OrderUpdate;

    event EventHandler<EventArgs> OrderCollectionChenged;

    event EventHandler<ConnectionsChangedEventArgs> ConnectionsCollectionChenged;

    event EventHandler<BrokerJournalEventArgs> BrokerJournal;

    event EventHandler<EventArgs> BrokerConnected;

    event EventHandler<EventArgs> BrokerDisconnected;

    bool Login(AccountParams account);

    void Logout(AccountParams account);

    /// <summary>Logs every account out.</summary>
    void Logout();

    void SetDefaultConnection(AccountParams account);

    /// <summary>
    /// The four order methods return an ActionResult, while ClosePosition returns only a bool.
    /// </summary>
    ActionResult PlaceOrder(Order order);

    ActionResult ModifyOrder(Order order);

    ActionResult CloseOrder(Order order);

    ActionResult DeleteOrder(Order order);

    /// <summary>Closes the open position with the ticket; true when the broker accepted the close.</summary>
    bool ClosePosition(int ticket);

    void ReloadOrders();

    void ClearOrdersHistory();

    void MakeADeposit(double value, string id);

    OrderParams GetOrderParams(string symbol);

    void LoadOrdersHistory(LoadOrdersCallback callback);

    /// <summary>
    /// count is a short, so one call can ask for at most 32,767 entries.
    /// </summary>
    void LoadQuoteHistory(string symbol, TimeFrame timeFrame, DateTime from, short count, LoadQuoteCallback callback);

    QuoteData GetQuote(string symbol);

    QuoteData GetQuote(string symbol, string id);

    /// <summary>
    /// Returns a nullable double, so callers must handle null.
    /// </summary>
    double? GetContractSize(string symbol);

    List<Order> GetOrders(Func<Order, bool> predicate);
  }
}
