/*
 * Adapts a QuoteClient and an OrderClient to IBrokerClient. The constructor builds the quote
 * client and wires its events. The order client is created only inside Connect, once the quote
 * client reports connected, so order calls need a successful Connect first. Market data, account
 * values and order lists are read straight from the quote client, while sending, modifying,
 * closing and deleting orders go through the order client. A set of subscribed symbols, locked on
 * every use, decides both which Subscribe and Unsubscribe calls reach the quote client and which
 * incoming quotes are passed on.
 */
using System;
using System.Collections.Generic;
using LORRIRIA.Interfaces;
using TradingAPI.MT4Server;
using Order = TradingAPI.MT4Server.Order;
using OrderUpdateEventArgs = TradingAPI.MT4Server.OrderUpdateEventArgs;
using QuoteEventArgs = TradingAPI.MT4Server.QuoteEventArgs;
using SymbolInfo = LORRIRIA.Interfaces.SymbolInfo;

namespace LORRIRIA.Broker {
  public class MT4BrokerClient : IBrokerClient {
    public MT4BrokerClient(string user, string password, string host, int port) {
      // uint.Parse throws when the user is not a whole number that fits in 32 unsigned bits, so
      // construction fails before any quote client exists.
      uint uiUser = uint.Parse(user);
      M_Quoter = new QuoteClient(uiUser, password, host, port);
      M_Quoter.OnConnect += HandleOnConnect;
      M_Quoter.OnDisconnect += HandleOnDisconnect;
      M_Quoter.OnOrderUpdate += HandleOnOrderUpdate;
      M_Quoter.OnQuote += HandleOnQuote;
      M_Quoter.OnQuoteHistory += HandleOnQuoteHistory;
    }

    /// <summary>
    /// Null until Connect has seen the quote client connected; Connected is the only member here
    /// that checks for null before using it.
    /// </summary>
    private OrderClient M_Orderer {
      get { return M_OrdererField; }
    }

    private void M_Orderer_Set(OrderClient value) {
      M_OrdererField = value;
    }

    /// <summary>
    /// True only when the quote connection is up and an order client made by Connect is also
    /// connected.
    /// </summary>
    public bool Connected {
      get { return M_Quoter.Connected && M_Orderer != null && M_Orderer.Connected; }
    }

    public string User {
      get { return M_Quoter.User.ToString(); }
    }

    public string[] Symbols {
      get { return M_Quoter.Symbols; }
    }

    public void Connect() {
      // The directory is handed over on each Connect, so a change to TempFilesDirectory takes
      // effect at the next Connect.
      M_Quoter.PathForSavingSrv = TempFilesDirectory;
      M_Quoter.PathForSavingSym = TempFilesDirectory;
      M_Quoter.Connect();

      // Each successful Connect builds a new order client over the quote client; a failed quote
      // connect leaves any earlier order client in place.
      if (M_Quoter.Connected) {
        M_Orderer_Set(new OrderClient(M_Quoter));
        M_Orderer.Connect();
      }
    }

    public void Disconnect() {
      M_Quoter.Disconnect();
      M_Orderer.Disconnect();
    }

    public BrokerClientRestrictions Restrictions {
      get {
        // A null company takes the second branch. If the company name contains the resolved
        // string, only the four pending order kinds are listed; otherwise market Buy and Sell are
        // listed as well. Restrictions are suppressed when attaching in both cases.
        return M_Quoter.Account.company != null && M_Quoter.Account.company.Contains(StringResolver.ResolveString(-1512644347))
          ? new BrokerClientRestrictions(new HashSet<Op> { Op.BuyLimit, Op.SellLimit, Op.BuyStop, Op.SellStop },
            suppressRestrictionsWhenAttaching: true)
          : new BrokerClientRestrictions(
            new HashSet<Op> { Op.Buy, Op.Sell, Op.BuyLimit, Op.SellLimit, Op.BuyStop, Op.SellStop },
            suppressRestrictionsWhenAttaching: true);
      }
    }

    public void Subscribe(string symbol) {
      // Checking and adding under one lock means a symbol reaches the quote client once, even when
      // subscribed twice; the quote client call itself runs outside the lock.
      lock (M_Symbols) {
        if (M_Symbols.Contains(symbol))
          return;
        M_Symbols.Add(symbol);
      }

      M_Quoter.Subscribe(symbol);
    }

    public void Subscribe(string[] symbols) {
      foreach (string symbol in symbols)
        Subscribe(symbol);
    }

    public void Unsubscribe(string symbol) {
      lock (M_Symbols) {
        // Symbols this client never subscribed return early, so the quote client is only asked to
        // drop symbols it was asked to add.
        if (!M_Symbols.Contains(symbol))
          return;
        M_Symbols.Remove(symbol);
      }

      M_Quoter.Unsubscribe(symbol);
    }

    /// <summary>
    /// Explicit interface member that forwards to the public GetQuote below.
    /// </summary>
    QuoteEventArgs IBrokerClient.GetQuote(string symbol) {
      return GetQuote(symbol);
    }

    /// <summary>
    /// Quotes, orders and history are read from the quote client on every call, so this client
    /// keeps nothing to drop.
    /// </summary>
    public void ClearCache() {
    }

    public SymbolInfo GetSymbolInfo(string symbol) {
      var symInfo = M_Quoter.GetSymbolInfo(symbol);
      var groupParams = M_Quoter.GetSymbolGroupParams(symbol);

      // Lot limits from the symbol's group parameters are divided by 100, so a lot_min of 1
      // becomes 0.01 and a lot_step of 10 becomes 0.1.
      return new SymbolInfo {
        ContractSize = symInfo.ContractSize, Digits = symInfo.Digits, Point = symInfo.Point,
        MinQuantity = groupParams.lot_min / 100d, MaxQuantity = groupParams.lot_max / 100d, StepQuantity = groupParams.lot_step / 100d
      };
    }

    public QuoteEventArgs GetQuote(string symbol) {
      return M_Quoter.GetQuote(symbol);
    }

    public Order[] GetOpenedAndPendingOrders() {
      // Reads the same quote client list that GetOpenedOrders returns.
      return M_Quoter.GetOpenedOrders();
    }

    public Order GetOpenedOrPendingOrder(int ticket) {
      return M_Quoter.GetOpenedOrder(ticket);
    }

    public void DownloadDayQuoteHistory(string symbol, short count) {
      // The start is count days before server time once the quote client has one, and count days
      // before current UTC time otherwise; count 100 starts 100 days back.
      DateTime from = DateTime.UtcNow.AddDays(-1 * count);
      if (M_Quoter.ServerTime != DateTime.MinValue) {
        from = M_Quoter.ServerTime.AddDays(-1 * count);
      }

      // Bars are not returned here; they arrive later through the OnQuoteHistory event.
      M_Quoter.DownloadQuoteHistory(symbol, Timeframe.D1, from, count);
    }

    private void HandleOnConnect(object sender, ConnectEventArgs e) {
      // Nothing happens when no handler is attached; the same holds for the other re-raising
      // handlers.
      if (OnConnect != null)
        OnConnect(this, e);
    }

    private void HandleOnDisconnect(object sender, DisconnectEventArgs e) {
      if (OnDisconnect != null)
        OnDisconnect(this, e);
    }

    private void HandleOnOrderUpdate(object sender, OrderUpdateEventArgs e) {
      if (OnOrderUpdate != null)
        OnOrderUpdate(this, e);
    }

    private void HandleOnQuote(object sender, QuoteEventArgs e) {
      // Quotes for symbols outside the subscribed set are dropped, and the lock is released before
      // OnQuote is raised so handlers run without it.
      lock (M_Symbols) {
        if (!M_Symbols.Contains(e.Symbol))
          return;
      }

      if (OnQuote != null)
        OnQuote(this, e);
    }

    private void HandleOnQuoteHistory(object sender, QuoteHistoryEventArgs e) {
      if (OnQuoteHistory != null)
        OnQuoteHistory(this, e);
    }

    public event ConnectEventHandler OnConnect;
    public event DisconnectEventHandler OnDisconnect;
    public event OrderUpdateEventHandler OnOrderUpdate;
    public event QuoteEventHandler OnQuote;
    public event QuoteHistoryEventHandler OnQuoteHistory;

    public string TempFilesDirectory {
      get { return M_TempFilesDirectory; }
      set { M_TempFilesDirectory = value; }
    }

    public string ServerName {
      // Asks the quote client for server info on every read.
      get { return M_Quoter.GetServerInfo().name; }
    }

    public DateTime ServerTime {
      get { return M_Quoter.ServerTime; }
    }

    /// <summary>
    /// Re-initialises the same quote client instance, so wired events stay attached; the order
    /// client is left as it is.
    /// </summary>
    public void Init(string user, string password, string host, int port) {
      uint uiUser = uint.Parse(user);
      M_Quoter.Init(uiUser, password, host, port);
    }

    public double AccountBalance {
      get { return M_Quoter.AccountBalance; }
    }

    public double AccountCredit {
      get { return M_Quoter.AccountCredit; }
    }

    public double AccountEquity {
      get { return M_Quoter.AccountEquity; }
    }

    public double AccountFreeMargin {
      get { return M_Quoter.AccountFreeMargin; }
    }

    public double AccountLeverage {
      get { return M_Quoter.AccountLeverage; }
    }

    public double AccountMargin {
      get { return M_Quoter.AccountMargin; }
    }

    public double AccountProfit {
      get { return M_Quoter.AccountProfit; }
    }

    public string AccountName {
      get { return M_Quoter.AccountName; }
    }

    public Order OrderSend(string symbol, Op operation, double lots, double price, int slippage, double stoploss, double takeprofit, string comment, int magic, DateTime expiration) {
      // An expiration of DateTime.MaxValue is refused with an exception before any request reaches
      // the order client.
      if (expiration == DateTime.MaxValue) {
        throw new Exception(StringResolver.ResolveString(-1512644231));
      }

      return M_Orderer.OrderSend(symbol, operation, lots, price, slippage, stoploss, takeprofit, comment, magic, expiration);
    }

    public int OrderModifyAsync(Op type, int ticket, double price, double stoploss, double takeprofit, DateTime expiration) {
      // The Async variants return the int given by the order client instead of waiting for the
      // result.
      return M_Orderer.OrderModifyAsync(type, ticket, price, stoploss, takeprofit, expiration);
    }

    public void OrderModify(Op type, int ticket, double price, double stoploss, double takeprofit, DateTime expiration) {
      M_Orderer.OrderModify(type, ticket, price, stoploss, takeprofit, expiration);
    }

    public Order OrderClose(string symbol, int ticket, double volume, double price, int slippage) {
      return M_Orderer.OrderClose(symbol, ticket, volume, price, slippage);
    }

    public int OrderCloseAsync(string symbol, int ticket, double volume, double price, int slippage) {
      return M_Orderer.OrderCloseAsync(symbol, ticket, volume, price, slippage);
    }

    public int OrderDeleteAsync(int ticket, Op type, string symbol, double volume, double price) {
      return M_Orderer.OrderDeleteAsync(ticket, type, symbol, volume, price);
    }

    public void OrderDelete(int ticket, Op type, string symbol, double volume, double price) {
      M_Orderer.OrderDelete(ticket, type, symbol, volume, price);
    }

    public Order[] DownloadOrderHistory(DateTime from, DateTime to) {
      return M_Quoter.DownloadOrderHistory(from, to);
    }

    public Order[] GetOpenedOrders() {
      return M_Quoter.GetOpenedOrders();
    }

    public Order GetOpenedOrder(int ticket) {
      return M_Quoter.GetOpenedOrder(ticket);
    }

    /// <summary>
    /// Read and changed only under a lock on itself, in Subscribe, Unsubscribe and HandleOnQuote.
    /// </summary>
    private readonly HashSet<string> M_Symbols = new HashSet<string>();
    private readonly QuoteClient M_Quoter;
    private OrderClient M_OrdererField;
    private string M_TempFilesDirectory;
  }
}
