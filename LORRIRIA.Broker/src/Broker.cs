/*
 * Connects one or more trading-server client sessions to the application's broker interface. Login
 * creates a client for each account, routes its quote, order-update and history events into this
 * class, and keeps one BrokerAccountContext per session in _activeWrappedClients. Incoming server
 * orders become the application's Order objects: their times are shifted by a per-account hour
 * value and the broker time zone, and they are kept in an open-order list guarded by _locker2 and
 * a history list locked on itself. Order commands look up a context by account id, undo those
 * shifts and call the client. A 5-second timer started by Login watches for dropped sessions,
 * clears their orders and tries to reconnect; the account flagged IsDefault alone decides
 * IsConnected, User and AllowedSymbols.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows.Controls;
using System.Timers;
using System.Threading;

using TradingAPI.MT4Server;

using LORRIRIA.Helpers;
using LORRIRIA.Interfaces;
using ForexDemo;
using StockDemo;
using NLog;
using Timer = System.Timers.Timer;
using Order = LORRIRIA.Interfaces.Order;
using OrderUpdateEventArgs = LORRIRIA.Interfaces.OrderUpdateEventArgs;
using SymbolInfo = LORRIRIA.Interfaces.SymbolInfo;
using QuoteEventArgs = TradingAPI.MT4Server.QuoteEventArgs;

namespace LORRIRIA.Broker
{
    /// <summary>
    /// Default implementation of the IBroker interface.
    /// </summary>
    public partial class Broker : IBroker, IConnector
    {
        #region Fields
        /// <summary>
        /// Broker-name strings compared with AccountParams.BrokerName in CreateClient and
        /// SymbolsUpdate to choose the client type and the pip-profit rule, so they must match the
        /// names stored on accounts exactly.
        /// </summary>
        public static string FXCM_API_BROKER = @"FXCM";
        public static string FXCM_API_REAL = @"FXCM Broker API (Real Account)";
        public static string FXCM_API_DEMO = @"FXCM Broker API (Demo Account)";
        public static string FOREX_DEMO_BROKER = @"Demo_Forex";
        public static string STOCKS_DEMO_BROKER = @"Demo_Stocks";
        private static Logger logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Timestamps in this year are treated as "no time set": CreateOrder, CorrectTimezone and
        /// the expiration handling leave them unshifted, and UnixBeginEpocheTime builds the 1
        /// January sentinel from it.
        /// </summary>
        private int _yearToOverrideAsBad = 1970;

        private List<AccountParams> accounts;

        /// <summary>
        /// Per-symbol trading parameters cached by GetOrderParams, keyed by the upper-cased symbol,
        /// so "eurusd" and "EURUSD" share one entry and the server is asked only once.
        /// </summary>
        private readonly Dictionary<string, OrderParams> _orderParams;
        /// <summary>
        /// History requests still waiting for bars, keyed by the account's symbol in upper case
        /// plus the timeframe text; OnHistoryDownload removes and invokes an entry, and
        /// ReloadOrderHistory drops every entry without calling it.
        /// </summary>
        private readonly Dictionary<string, LoadQuoteCallback> _quoteCallbacks;
        /// <summary>
        /// Downloaded bars under the same key as _quoteCallbacks; only the first download for a key
        /// is stored, and LoadQuoteHistory answers later requests from here without another
        /// download.
        /// </summary>
        private readonly Dictionary<string, List<BarData>> _cachedHistory;

        /// <summary>
        /// Held around OrderSend in PlaceOrder, so orders are sent one at a time and each result is
        /// converted before the next send starts.
        /// </summary>
        private readonly object _locker;
        /// <summary>
        /// Guards Orders; GetOrders, the order-update handler, the quote handler and the reload and
        /// clear methods take it before reading or changing the list.
        /// </summary>
        private readonly object _locker2;
        private readonly object _loginsLocker = new object();

        /// <summary>
        /// Polling timer for CheckConnectionsStatus; the handler stops it on entry and starts it
        /// again on exit, so two checks never overlap.
        /// </summary>
        private readonly Timer _timer;

        private bool _isDisposed;

        /// <summary>
        /// One context per logged-in session, also used as the lock for its own list; order
        /// commands, quotes and handlers all find their account here by AccountID, IsActive or
        /// IsDefault.
        /// </summary>
        private readonly List<BrokerAccountContext> _activeWrappedClients;
        /// <summary>
        /// Contexts that the timer has found disconnected since the last tick on which no client
        /// was down; only CheckConnectionsStatus reads or changes it, and it is emptied once every
        /// client reports connected again.
        /// </summary>
        private readonly List<BrokerAccountContext> _currentActiveConnetions = new List<BrokerAccountContext>();

        /// <summary>
        /// Time zone that order times are converted into; null until the TimeZone setter receives a
        /// value, and in that case CreateOrder skips the zone step.
        /// </summary>
        private TimeZoneInfo _broketTimeZone;

        private List<Order> _orders;
        private List<Order> _orders_history;
        /// <summary>
        /// Default context remembered by CheckConnectionsStatus when it is found disconnected, so
        /// that it is reconnected first on each tick; it is reset to null once no client is down.
        /// </summary>
        private BrokerAccountContext _wrapper;

        /// <summary>
        /// Data feeds passed to the demo clients when CreateClient builds them; SetFeeds must run
        /// before a demo account logs in, otherwise the client receives nulls.
        /// </summary>
        private IDataFeed _forexFeed;
        private IDataFeed _stockFeed;

        private string _name;
        #endregion

        /// <summary>
        /// Sets up the empty collections and a 5000 ms timer; the timer is only started by Login or
        /// Logout(account), so no connection checks run before the first successful login.
        /// </summary>
        public Broker()
        {
            _isDisposed = false;
            _activeWrappedClients = new List<BrokerAccountContext>();
            _orderParams = new Dictionary<string, OrderParams>();
            _cachedHistory = new Dictionary<string, List<BarData>>();
            _quoteCallbacks = new Dictionary<string, LoadQuoteCallback>();
            Accounts = new List<AccountParams>();
            _locker2 = new object();
            Orders = new List<Order>();
            _orders_history = new List<Order>();
            _locker = new object();
            _timer = new Timer();
            _timer.Interval = 5000;
            _timer.Elapsed += CheckConnectionsStatus;
        }

        #region Events
        /// <summary>
        /// Backing fields of the events below; the raise helpers and handlers read them directly
        /// and invoke them only when they are not null.
        /// </summary>
        private EventHandler<AccountInfoEventArgs> accountUpdateNededHandler;
        private EventHandler<SymbolUpdateNeadedEventArgs> symbolUpdateNededHandler;

        private EventHandler<OrderUpdateEventArgs> orderUpdateHandler;
        private EventHandler<ConnectionsChangedEventArgs> connectionsChangedHandler;
        private EventHandler<EventArgs> connectedHandler;
        private EventHandler<EventArgs> disconnectedHandler;
        private EventHandler<BrokerJournalEventArgs> journalHandler;
        private EventHandler<EventArgs> orderCollectionChangedHandler;

        /// <summary>
        /// This event will be fired when IAccountInfo data structure needs to be updated
        /// </summary>
        public event EventHandler<AccountInfoEventArgs> AccountUpdateNeaded
        {
            // Lock-free subscribe: combines the new handler with a snapshot of the field and
            // publishes the result with CompareExchange. If another thread changed the field in
            // between, the swap fails, returns the newer value, and the loop retries on it, so no
            // concurrent add or remove is lost. Every accessor in this region follows the same
            // pattern.
            add
            {
                EventHandler<AccountInfoEventArgs> original;
                EventHandler<AccountInfoEventArgs> assumed;
                original = accountUpdateNededHandler;
                do
                {
                    assumed = original;
                    EventHandler<AccountInfoEventArgs> newHandler = (EventHandler<AccountInfoEventArgs>)Delegate.Combine(assumed, value);
                    original = System.Threading.Interlocked.CompareExchange<EventHandler<AccountInfoEventArgs>>(ref accountUpdateNededHandler, newHandler, assumed);
                } while (original != assumed);
            }
            // Same retry loop as add, using Delegate.Remove; removing a handler that was never
            // added leaves the list as it was.
            remove
            {
                EventHandler<AccountInfoEventArgs> original;
                EventHandler<AccountInfoEventArgs> assumed;
                original = accountUpdateNededHandler;
                do
                {
                    assumed = original;
                    EventHandler<AccountInfoEventArgs> newHandler = (EventHandler<AccountInfoEventArgs>)Delegate.Remove(assumed, value);
                    original = System.Threading.Interlocked.CompareExchange<EventHandler<AccountInfoEventArgs>>(ref accountUpdateNededHandler, newHandler, assumed);
                } while (original != assumed);
            }
        }

        /// <summary>
        /// This event will be fired when SymbolInfo data structure needs to be updated
        /// </summary>
        public event EventHandler<SymbolUpdateNeadedEventArgs> SymbolUpdateNeeded
        {
            add
            {
                EventHandler<SymbolUpdateNeadedEventArgs> original;
                EventHandler<SymbolUpdateNeadedEventArgs> assumed;
                original = symbolUpdateNededHandler;
                do
                {
                    assumed = original;
                    EventHandler<SymbolUpdateNeadedEventArgs> newHandler = (EventHandler<SymbolUpdateNeadedEventArgs>)Delegate.Combine(assumed, value);
                    original = System.Threading.Interlocked.CompareExchange<EventHandler<SymbolUpdateNeadedEventArgs>>(ref symbolUpdateNededHandler, newHandler, assumed);
                } while (original != assumed);
            }
            remove
            {
                EventHandler<SymbolUpdateNeadedEventArgs> original;
                EventHandler<SymbolUpdateNeadedEventArgs> assumed;
                original = symbolUpdateNededHandler;
                do
                {
                    assumed = original;
                    EventHandler<SymbolUpdateNeadedEventArgs> newHandler = (EventHandler<SymbolUpdateNeadedEventArgs>)Delegate.Remove(assumed, value);
                    original = System.Threading.Interlocked.CompareExchange<EventHandler<SymbolUpdateNeadedEventArgs>>(ref symbolUpdateNededHandler, newHandler, assumed);
                } while (original != assumed);
            }
        }

        /// <summary>
        /// This event occurrs when order was updated
        /// </summary>
        public event EventHandler<OrderUpdateEventArgs> OrderUpdate
        {
            add
            {
                EventHandler<OrderUpdateEventArgs> original;
                EventHandler<OrderUpdateEventArgs> assumed;
                original = orderUpdateHandler;
                do
                {
                    assumed = original;
                    EventHandler<OrderUpdateEventArgs> newHandler = (EventHandler<OrderUpdateEventArgs>)Delegate.Combine(assumed, value);
                    original = System.Threading.Interlocked.CompareExchange<EventHandler<OrderUpdateEventArgs>>(ref orderUpdateHandler, newHandler, assumed);
                } while (original != assumed);
            }
            remove
            {
                EventHandler<OrderUpdateEventArgs> original;
                EventHandler<OrderUpdateEventArgs> assumed;
                original = orderUpdateHandler;
                do
                {
                    assumed = original;
                    EventHandler<OrderUpdateEventArgs> newHandler = (EventHandler<OrderUpdateEventArgs>)Delegate.Remove(assumed, value);
                    original = System.Threading.Interlocked.CompareExchange<EventHandler<OrderUpdateEventArgs>>(ref orderUpdateHandler, newHandler, assumed);
                } while (original != assumed);
            }
        }

        /// <summary>
        /// This event occurrs when connections collection was changed
        /// </summary>
        public event EventHandler<ConnectionsChangedEventArgs> ConnectionsCollectionChenged
        {
            add
            {
                EventHandler<ConnectionsChangedEventArgs> original;
                EventHandler<ConnectionsChangedEventArgs> assumed;
                original = connectionsChangedHandler;
                do
                {
                    assumed = original;
                    EventHandler<ConnectionsChangedEventArgs> newHandler = (EventHandler<ConnectionsChangedEventArgs>)Delegate.Combine(assumed, value);
                    original = System.Threading.Interlocked.CompareExchange<EventHandler<ConnectionsChangedEventArgs>>(ref connectionsChangedHandler, newHandler, assumed);
                } while (original != assumed);
            }
            remove
            {
                EventHandler<ConnectionsChangedEventArgs> original;
                EventHandler<ConnectionsChangedEventArgs> assumed;
                original = connectionsChangedHandler;
                do
                {
                    assumed = original;
                    EventHandler<ConnectionsChangedEventArgs> newHandler = (EventHandler<ConnectionsChangedEventArgs>)Delegate.Remove(assumed, value);
                    original = System.Threading.Interlocked.CompareExchange<EventHandler<ConnectionsChangedEventArgs>>(ref connectionsChangedHandler, newHandler, assumed);
                } while (original != assumed);
            }
        }

        /// <summary>
        /// This event occurrs when market data is connected
        /// </summary>
        public event EventHandler<EventArgs>  BrokerConnected
        {
            add
            {
                EventHandler<EventArgs> original;
                EventHandler<EventArgs> assumed;
                original = connectedHandler;
                do
                {
                    assumed = original;
                    EventHandler<EventArgs> newHandler = (EventHandler<EventArgs>)Delegate.Combine(assumed, value);
                    original = System.Threading.Interlocked.CompareExchange<EventHandler<EventArgs>>(ref connectedHandler, newHandler, assumed);
                } while (original != assumed);
            }
            remove
            {
                EventHandler<EventArgs> original;
                EventHandler<EventArgs> assumed;
                original = connectedHandler;
                do
                {
                    assumed = original;
                    EventHandler<EventArgs> newHandler = (EventHandler<EventArgs>)Delegate.Remove(assumed, value);
                    original = System.Threading.Interlocked.CompareExchange<EventHandler<EventArgs>>(ref connectedHandler, newHandler, assumed);
                } while (original != assumed);
            }
        }

        /// <summary>
        /// This event occurrs when market data has been disconnected
        /// </summary>
        public event EventHandler<EventArgs> BrokerDisconnected
        {
            add
            {
                EventHandler<EventArgs> original;
                EventHandler<EventArgs> assumed;
                original = disconnectedHandler;
                do
                {
                    assumed = original;
                    EventHandler<EventArgs> newHandler = (EventHandler<EventArgs>)Delegate.Combine(assumed, value);
                    original = System.Threading.Interlocked.CompareExchange<EventHandler<EventArgs>>(ref disconnectedHandler, newHandler, assumed);
                } while (original != assumed);
            }
            remove
            {
                EventHandler<EventArgs> original;
                EventHandler<EventArgs> assumed;
                original = disconnectedHandler;
                do
                {
                    assumed = original;
                    EventHandler<EventArgs> newHandler = (EventHandler<EventArgs>)Delegate.Remove(assumed, value);
                    original = System.Threading.Interlocked.CompareExchange<EventHandler<EventArgs>>(ref disconnectedHandler, newHandler, assumed);
                } while (original != assumed);
            }
        }

        /// <summary>
        /// This event occurrs in journaling purposes
        /// </summary>
        public event EventHandler<BrokerJournalEventArgs> BrokerJournal
        {
            add
            {
                EventHandler<BrokerJournalEventArgs> original;
                EventHandler<BrokerJournalEventArgs> assumed;
                original = journalHandler;
                do
                {
                    assumed = original;
                    EventHandler<BrokerJournalEventArgs> newHandler = (EventHandler<BrokerJournalEventArgs>)Delegate.Combine(assumed, value);
                    original = System.Threading.Interlocked.CompareExchange<EventHandler<BrokerJournalEventArgs>>(ref journalHandler, newHandler, assumed);
                } while (original != assumed);
            }
            remove
            {
                EventHandler<BrokerJournalEventArgs> original;
                EventHandler<BrokerJournalEventArgs> assumed;
                original = journalHandler;
                do
                {
                    assumed = original;
                    EventHandler<BrokerJournalEventArgs> newHandler = (EventHandler<BrokerJournalEventArgs>)Delegate.Remove(assumed, value);
                    original = System.Threading.Interlocked.CompareExchange<EventHandler<BrokerJournalEventArgs>>(ref journalHandler, newHandler, assumed);
                } while (original != assumed);
            }
        }

        /// <summary>
        /// This event occurrs when order collection was changed
        /// </summary>
        public event EventHandler<EventArgs> OrderCollectionChenged
        {
            add
            {
                EventHandler<EventArgs> original;
                EventHandler<EventArgs> assumed;
                original = orderCollectionChangedHandler;
                do
                {
                    assumed = original;
                    EventHandler<EventArgs> newHandler = (EventHandler<EventArgs>)Delegate.Combine(assumed, value);
                    original = System.Threading.Interlocked.CompareExchange<EventHandler<EventArgs>>(ref orderCollectionChangedHandler, newHandler, assumed);
                } while (original != assumed);
            }
            remove
            {
                EventHandler<EventArgs> original;
                EventHandler<EventArgs> assumed;
                original = orderCollectionChangedHandler;
                do
                {
                    assumed = original;
                    EventHandler<EventArgs> newHandler = (EventHandler<EventArgs>)Delegate.Remove(assumed, value);
                    original = System.Threading.Interlocked.CompareExchange<EventHandler<EventArgs>>(ref orderCollectionChangedHandler, newHandler, assumed);
                } while (original != assumed);
            }
        }
        #endregion

        /// <summary>
        /// Sentinel meaning "no expiration": PlaceOrder and ModifyOrder send it when the order has
        /// none, and OnAccountUpdate and CreateOrder compare server expirations against it and
        /// leave a matching value unshifted.
        /// </summary>
        public DateTime UnixBeginEpocheTime
        {
            get { return new DateTime(_yearToOverrideAsBad, 1, 1); }
        }
        /// <summary>
        /// Broker terminal is connected currently or not
        /// </summary>
        public bool IsConnected
        {
            // Reflects only the default context's client; other sessions may be up or down without
            // changing this value, and it is false whenever no context is flagged IsDefault.
            get
            {
                BrokerAccountContext wrapper = CurrentWrapper;
                return wrapper != null ? wrapper.GetBrokerClient().Connected : false;
            }
        }

        /// <summary>
        /// User id of current connection
        /// </summary>
        public string User
        {
            // Returns the text "-1" when there is no connected default account, the same marker
            // that PlaceOrder and the event handlers use for "no account".
            get
            {
                BrokerAccountContext wrapper = CurrentWrapper;
                return IsConnected && wrapper != null
                           ? wrapper.GetAccountParams().User
                           : (-1).ToString();
            }
        }

        /// <summary>
        /// Timezone of current connection
        /// </summary>
        public TimeZoneInfo TimeZone
        {
            get
            {
                return _broketTimeZone;
            }
            // A null value is ignored. When a zone was already set, every open and history order
            // has its stored times converted from the old zone to the new one before the field
            // changes, so times are never converted twice. The first assignment converts nothing.
            set
            {
                if (value == null)
                {
                    return;
                }
                if (_broketTimeZone != null)
                {
                    CorrectTimezone(_broketTimeZone, value);
                }
                _broketTimeZone = value;
            }
        }

        /// <summary>
        /// List of all active accounts
        /// </summary>
        public List<AccountParams> Accounts
        {
            get { return accounts; }
            private set { accounts = value; }
        }

        /// <summary>
        /// List of all allowed instruments by current connection
        /// </summary>
        public List<string> AllowedSymbols
        {
            // A copy of the default client's symbol list, or an empty list when not connected, so
            // callers may change it freely.
            get
            {
                BrokerAccountContext wrapper = CurrentWrapper;
                return IsConnected && wrapper != null
                           ? wrapper.GetBrokerClient().Symbols.ToList()
                           : new List<string>();
            }
        }

        /// <summary>
        /// List of orders of current connection
        /// </summary>
        public List<Order> Orders
        {
            // The live shared list; reading or enumerating it directly does not take _locker2,
            // while GetOrders filters under the lock and returns a separate list.
            get { return _orders; }
            private set { _orders = value; }
        }

        public string Name
        {
            get { return _name; }
            private set { _name = value; }
        }
        #region Public methods

        /// <summary>
        /// Must be called before logging in demo accounts, since CreateClient passes these feeds to
        /// the demo clients it constructs.
        /// </summary>
        public void SetFeeds(IDataFeed forexFeed,IDataFeed stockFeed)
        {
            _forexFeed = forexFeed;
            _stockFeed = stockFeed;
        }

        /// <summary>
        /// Returns list of orders by specified criteria
        /// </summary>
        /// <param name="predicate">Criteria for selecting</param>
        /// <returns>Selected orders</returns>
        public List<Order> GetOrders(Func<Order, bool> predicate)
        {
            List<Order> orders;
            lock (_locker2)
            {
                orders = Orders.Where(predicate).ToList();
            }
            return orders;
        }
        #endregion

        #region Private methods

        /// <summary>
        /// This method wait for being connected all wrapped clients and then observes them all for being connected
        /// </summary>
        private void CheckConnectionsStatus(object sender, ElapsedEventArgs e)
        {
            // Stopped on entry because reconnect attempts can outlast the 5-second interval; both
            // exit paths below restart it.
            _timer.Stop();
            List<BrokerAccountContext> disconectedConnections = new List<BrokerAccountContext>();
            lock (_activeWrappedClients)
            {
                disconectedConnections =
                    _activeWrappedClients.Where(item => item.GetBrokerClient() != null && !item.GetBrokerClient().Connected).ToList();
            }
           
            // No client is down, so the tracked set and the remembered default are cleared; a
            // later drop is then treated as new and its orders are cleared again.
            if (disconectedConnections.Count == 0)
            {
                _wrapper = null;
                _currentActiveConnetions.Clear();
                _timer.Start();
                return;
            }
            bool connectionsWhereChanged = false;
            foreach (BrokerAccountContext dConnection in disconectedConnections)
            {
                // A context already tracked from an earlier tick is skipped here, so its orders
                // and history are cleared once per outage, while reconnection below is still
                // retried on every tick.
                if (!_currentActiveConnetions.Contains(dConnection))
                {
                    dConnection.GetAccountParams().IsConnected = false;
                    _currentActiveConnetions.Add(dConnection);
                    ClearOrdersByAccountId(dConnection.GetAccountParams().AccountID);
                    ReloadOrderHistoryByWapper(dConnection);
                    connectionsWhereChanged = true;
                    if (dConnection.GetAccountParams().IsDefault)
                    {
                        _wrapper = dConnection;
                        // ReloadOrderHistory clears client caches, drops pending quote callbacks
                        // and raises BrokerDisconnected for the lost default connection.
                        ReloadOrderHistory();
                        dConnection.GetAccountParams().IsDefault = true;
                    }
                }
            }

            if (connectionsWhereChanged)
            {
                OnOrderCollectionChenged();
            }

            if (_wrapper != null)
            {
                // On success the server name is read again; a failure to read it is ignored, and
                // Name keeps its old value.
                if (ReopenWrapperIfNecesery(_wrapper))
                {
                    try
                    {
                        Name = _wrapper.GetBrokerClient().ServerName;
                    }
                    catch
                    {
                        ;
                    }
                    OnJournalEvent(new BrokerJournalEventArgs("Default connection turned on - " + _wrapper.GetAccountParams().Name,
                                                              null));
                }
                else
                {
                    OnJournalEvent(new BrokerJournalEventArgs("Default connection turned off - " + _wrapper.GetAccountParams().Name,
                                                              null));
                }
            }

            // Every tracked context is retried on each tick, even one reconnected earlier, until a
            // tick finds no client down and the set is cleared; the default was already tried
            // above and is skipped.
            foreach (BrokerAccountContext wrapper in _currentActiveConnetions)
            {
                if (wrapper == _wrapper)
                {
                    continue;
                }
                if (ReopenWrapperIfNecesery(wrapper))
                {
                    OnJournalEvent(new BrokerJournalEventArgs("Connection turned on - " + wrapper.GetAccountParams().Name, null));
                }
                else
                {
                    OnJournalEvent(new BrokerJournalEventArgs("Connection turned off - " + wrapper.GetAccountParams().Name, null));
                }
            }
            // The set cannot be empty here, because the dropped contexts were added above, so
            // BrokerConnected fires only when each of them has come back.
            if (_currentActiveConnetions.All(item => item.GetAccountParams().IsConnected) && connectedHandler != null)
            {
                connectedHandler(this, EventArgs.Empty);
            }
            _timer.Start();
        }

        /// <summary>
        /// Handles order events from any client. It matches the sender's User against AccountID
        /// (Login sets AccountID to client.User) and ignores events from unknown senders. It
        /// refreshes account info first, so balance and credit events, which map to None, still
        /// update the account. Then it adds, moves to history, edits or activates the matching
        /// order under _locker2, and finally journals the event and raises OrderCollectionChenged
        /// and OrderUpdate.
        /// </summary>
        private void OnAccountUpdate(object sender, TradingAPI.MT4Server.OrderUpdateEventArgs e)
        {
            IBrokerClient client = sender as IBrokerClient;
            string brokerId = client != null ? client.User : (-1).ToString();
            EUpdateAction action;

            //We are updating only those orders which are connected to one of our clientts. Other events just rejecting.
            BrokerAccountContext wrapper = null;
            lock (_activeWrappedClients)
            {
                wrapper = _activeWrappedClients.FirstOrDefault(item => item.GetAccountParams().AccountID == brokerId);
            }
            if (brokerId == (-1).ToString() || wrapper == null)
            {
                return;
            }

            //Updating account
            UpdateAccountInfo(brokerId);

            //Processing action
            action = ConvertToUpdateAction(e.Action);
            if (action == EUpdateAction.None || (e.Order == null))
            {
                return;
            }
            Order currentOrder = null;
            //We need to add this order
            if (action == EUpdateAction.Opened || action == EUpdateAction.Accepted)
            {
                //Checking do we already has this order or should add it
                currentOrder = CreateOrder(e.Order, brokerId);
                lock (_locker2)
                {
                    if (Orders.Any(item => item.Ticket == currentOrder.Ticket))
                    {
                        return;
                    }
                    Orders.Add(currentOrder);
                }
            }
            else if (action == EUpdateAction.Closed || action == EUpdateAction.Deleted)
            {
                //We need to find this order and move to history. We should to get close price for our order
                lock (_locker2)
                {
                    currentOrder = Orders.FirstOrDefault(item => item.Ticket == e.Order.Ticket);
                    if (currentOrder != null)
                    {
                        Orders.Remove(currentOrder);
                        Order o = CreateOrder(e.Order, brokerId);
                        currentOrder.CloseTime = o.CloseTime;
                        if (Math.Abs(currentOrder.ClosePrice) < Double.Epsilon)
                        {
                            currentOrder.ClosePrice = o.ClosePrice;
                        }
                        lock (_orders_history)
                        {
                            _orders_history.Add(currentOrder);
                        }
                    }
                }
            }
            else if (action == EUpdateAction.Changed || action == EUpdateAction.PendingOrderModified)
            {
                lock (_locker2)
                {
                    currentOrder = Orders.FirstOrDefault(item => item.Ticket == e.Order.Ticket);
                }
                if (currentOrder != null)
                {
                    currentOrder.SL = e.Order.StopLoss;
                    currentOrder.TP = e.Order.TakeProfit;
                    currentOrder.OpenPrice = e.Order.OpenPrice;
                    if (!String.IsNullOrEmpty(e.Order.Comment))
                    {
                        currentOrder.Comment = e.Order.Comment;
                    }
                    if (action == EUpdateAction.PendingOrderModified)
                    {
                        currentOrder.Rate = e.Order.OpenPrice;
                        // A sentinel expiration is kept as it is; any other value is shifted by
                        // the context's GetAccountIndex hours only, with no time-zone conversion
                        // here, unlike CreateOrder.
                        if (e.Order.Expiration == UnixBeginEpocheTime)
                        {
                            currentOrder.Expiration = e.Order.Expiration;
                        }
                        else
                        {
                            currentOrder.Expiration = e.Order.Expiration.AddHours(wrapper.GetAccountIndex());
                        }
                    }
                }
            }
            else if (action == EUpdateAction.Activated)
            {
                lock (_locker2)
                {
                    currentOrder = Orders.FirstOrDefault(item => item.Ticket == e.Order.Ticket);
                    if (currentOrder != null)
                    {
                        currentOrder.Type = EOrderType.Market;
                        Order updatedTypeOrder = CreateOrder(e.Order, currentOrder.BrokerID);
                        currentOrder.OpenTime = updatedTypeOrder.OpenTime;
                        Orders.Remove(currentOrder);
                        Orders.Add(currentOrder);
                    }
                }
            }
            // Restores PlacedBy from Magic on the updated order; a null order from an unmatched
            // ticket passes through unchanged.
            CorrectDiskTypeOrder(currentOrder);
            OnJournalEvent(new BrokerJournalEventArgs(BuildOrderJournalString(e), null));
            OnOrderCollectionChenged();
            // Subscribers receive the same Order instance that is stored in Orders or history, not
            // a copy, together with the action and the account id.
            if (orderUpdateHandler != null)
            {
                orderUpdateHandler(this, new OrderUpdateEventArgs(currentOrder, action, brokerId));
            }
        }

        /// <summary>
        /// We do not have any pre-known (such as TICKET) id of order here, that's why need to give some description by simply using different orders fields
        /// </summary>
        private string BuildOrderJournalString(TradingAPI.MT4Server.OrderUpdateEventArgs args)
        {
            StringBuilder result = new StringBuilder("Order update event arrived to terminal.");
            if (args.Order != null)
            {
                result.Append(" Ticket = ");
                result.Append(args.Order.Ticket);
                result.Append(";");
            }
            result.Append(" Action = ");
            result.Append(args.Action);
            result.Append(";");
            return result.ToString();
        }

        /// <summary>
        /// Helper method for converting type from lib-depended to our inner realization.
        /// </summary>
        private EOrderType GetOrderType(Op operation)
        {
            if (operation == Op.BuyLimit || operation == Op.SellLimit)
            {
                return EOrderType.Limit;
            }
            if (operation == Op.SellStop || operation == Op.BuyStop)
            {
                return EOrderType.Stop;
            }
            if (operation == Op.Buy || operation == Op.Sell)
            {
                return EOrderType.Market;
            }
            return EOrderType.None;
        }

        /// <summary>
        /// Helper method for converting type from lib-depended to our inner realization.
        /// </summary>
        private EOrderSide GetOrderSide(Op operation)
        {
            if (operation == Op.Buy || operation == Op.BuyLimit || operation == Op.BuyStop)
            {
                return EOrderSide.Buy;
            }
            if (operation == Op.Sell || operation == Op.SellLimit || operation == Op.SellStop)
            {
                return EOrderSide.Sell;
            }
            return EOrderSide.None;
        }

        /// <summary>
        /// Helper method for converting type from inner realization to lib-depended .
        /// </summary>
        private Op GetOpFromOrderType(EOrderType type, EOrderSide side)
        {
            if (side == EOrderSide.Buy)
            {
                if (type == EOrderType.Limit)
                {
                    return Op.BuyLimit;
                }
                if (type == EOrderType.Stop)
                {
                    return Op.BuyStop;
                }
                if (type == EOrderType.Market)
                {
                    return Op.Buy;
                }
            }
            if (side == EOrderSide.Sell)
            {
                if (type == EOrderType.Limit)
                {
                    return Op.SellLimit;
                }
                if (type == EOrderType.Stop)
                {
                    return Op.SellStop;
                }
                if (type == EOrderType.Market)
                {
                    return Op.Sell;
                }
            }
            throw new InvalidEnumArgumentException("Incorrect parameters for making operation.");
        }

        /// <summary>
        /// Helper method for converting type from lib-depended to our inner realization.
        /// </summary>
        private EUpdateAction ConvertToUpdateAction(UpdateAction action)
        {
            // Balance and credit changes map to None and are filtered out by OnAccountUpdate.
            // Pending fill maps to Activated, which turns the order into a market order.
            switch (action)
            {
                case UpdateAction.Balance:
                    return EUpdateAction.None;

                case UpdateAction.Credit:
                    return EUpdateAction.None;

                case UpdateAction.PendingClose:
                    return EUpdateAction.Deleted;

                case UpdateAction.PendingFill:
                    return EUpdateAction.Activated;

                case UpdateAction.PendingModify:
                    return EUpdateAction.PendingOrderModified;

                case UpdateAction.PendingOpen:
                    return EUpdateAction.Accepted;

                case UpdateAction.PositionClose:
                    return EUpdateAction.Closed;

                case UpdateAction.PositionModify:
                    return EUpdateAction.Changed;

                case UpdateAction.PositionOpen:
                    return EUpdateAction.Opened;

                default:
                    return EUpdateAction.None;
            }
        }

        /// <summary>
        /// Helper method for converting type from lib-depended to our inner realization.
        /// </summary>
        private Order CreateOrder(TradingAPI.MT4Server.Order order, string currentConnectionId)
        {
            Order _currentOrder;

            BrokerAccountContext _connection;
            lock (_activeWrappedClients)
            {
                _connection = _activeWrappedClients.FirstOrDefault(c => c.GetAccountParams().AccountID == currentConnectionId);
            }
            // adding some checks to avoid null refferences
            if (order == null || _connection == null)
            {
                return null;
            }
            var _openTime = order.OpenTime;
            var _closeTime = order.CloseTime;
            var _expiration = order.Expiration;
            // Times in the sentinel year or equal to DateTime.MinValue mean "not set" and skip the
            // hour shift; the same rule guards the zone step below.
            if (order.OpenTime.Year != _yearToOverrideAsBad && order.OpenTime != DateTime.MinValue)
            {
                _openTime = order.OpenTime.AddHours(_connection.GetAccountIndex());
            }
            if (order.CloseTime.Year != _yearToOverrideAsBad && order.CloseTime != DateTime.MinValue)
            {
                _closeTime = order.CloseTime.AddHours(_connection.GetAccountIndex());
            }
            if (order.Expiration.Year != _yearToOverrideAsBad && order.Expiration != DateTime.MinValue && order.Expiration!=UnixBeginEpocheTime)
            {
                _expiration = order.Expiration.AddHours(_connection.GetAccountIndex());
            }

            // PipSize falls back to 0 when no parameters can be found for the symbol;
            // SymbolsUpdate divides by it when computing Proximity.
            OrderParams prms = GetOrderParams(order.Symbol);
            _currentOrder = new Order
                {
                    Profit = order.Profit,
                    ClosePrice = order.ClosePrice,
                    Ticket = order.Ticket,
                    BrokerID = currentConnectionId,
                    Symbol = order.Symbol,
                    OpenPrice = order.OpenPrice,
                    SL = order.StopLoss,
                    TP = order.TakeProfit,
                    Commission = order.Commission,
                    Size = order.Lots,
                    Swap = order.Swap,
                    Comment = order.Comment,
                    CurrentPrice = 0,
                    PipProfit = 0,
                    Magic = order.MagicNumber,
                    Side = GetOrderSide(order.Type),
                    Type = GetOrderType(order.Type),
                    Slippage = Int32.MaxValue,
                    CloseTime = _closeTime,
                    OpenTime = _openTime,
                    PipSize = prms != null ? prms.Point : 0,
                    Expiration = _expiration,
                };

            
            // Pending orders carry their trigger price as Rate, which GetPriceForOrder and
            // PlaceOrder read back when sending or modifying.
            if ((_currentOrder.Type == EOrderType.Limit || _currentOrder.Type == EOrderType.Stop))
            {
                _currentOrder.Rate = _currentOrder.OpenPrice;
            }

            DateTime _time = _currentOrder.OpenTime;

            if (_time.Year != _yearToOverrideAsBad && TimeZone != null && _currentOrder.OpenTime != DateTime.MinValue)
            {
                // The kind is set to Unspecified because ConvertTimeFromUtc throws for values of
                // kind Local; the value is then read as UTC and moved into the broker zone.
                DateTime __unspecifiedTime = DateTime.SpecifyKind(_currentOrder.OpenTime, DateTimeKind.Unspecified);
                _currentOrder.OpenTime = TimeZoneInfo.ConvertTimeFromUtc(__unspecifiedTime, TimeZone);
            }

            _time = _currentOrder.CloseTime;
            if (_time.Year != _yearToOverrideAsBad && TimeZone != null && _currentOrder.CloseTime != DateTime.MinValue)
            {
                DateTime __unspecifiedTime = DateTime.SpecifyKind(_currentOrder.CloseTime, DateTimeKind.Unspecified);
                _currentOrder.CloseTime = TimeZoneInfo.ConvertTimeFromUtc(__unspecifiedTime, TimeZone);
            }
            _time = _currentOrder.Expiration;
            if (_time.Year != _yearToOverrideAsBad && TimeZone != null && _currentOrder.Expiration != DateTime.MinValue)
            {
                DateTime __unspecifiedTime = DateTime.SpecifyKind(_currentOrder.Expiration, DateTimeKind.Unspecified);
                _currentOrder.Expiration = TimeZoneInfo.ConvertTimeFromUtc(__unspecifiedTime, TimeZone);
            }

            // Restores PlacedBy from the server's magic number, the inverse of
            // CorrectDiskTypeMagic before sending.
            CorrectDiskTypeOrder(_currentOrder);

            return _currentOrder;
        }

        /// <summary>
        /// Update accounts info
        /// </summary>
        /// <param name="name"></param>
        private void UpdateAccountInfo(string name)
        {
            // Getting account by id
            BrokerAccountContext wraper = _activeWrappedClients.FirstOrDefault(c => c.GetAccountParams().AccountID == name);
            if (wraper == null)
            {
                return;
            }

            //RaiseAccountUpdaterequest
            wraper.GetAccountParams().AccountInfo.InvalidateData();
            
            if (accountUpdateNededHandler!=null)
            {
                accountUpdateNededHandler(this, new AccountInfoEventArgs(wraper.GetAccountParams().AccountInfo));
            }
        }

        /// <summary>
        /// Reloads opened orders of all connections
        /// </summary>
        private void UpdateOrderCollection()
        {
            if (!IsConnected)
            {
                OnJournalEvent(new BrokerJournalEventArgs("Invalid aacount update, broker not connected", null));
                return;
            }
            lock (_locker2)
            {
                Orders.Clear();
                lock (_activeWrappedClients)
                {
                    foreach (BrokerAccountContext wrapper in _activeWrappedClients.ToList())
                    {
                        try
                        {
                            if (wrapper.GetBrokerClient() == null || !wrapper.GetBrokerClient().Connected)
                            {
                                continue;
                            }
                            TradingAPI.MT4Server.Order[] currentOpenedOrders =
                                wrapper.GetBrokerClient().GetOpenedOrders();
                            Console.WriteLine("Downloaded orders list:");
                            Orders.AddRange(
                                from TradingAPI.MT4Server.Order n in currentOpenedOrders
                                select CreateOrder(n, wrapper.GetAccountParams().AccountID)
                                );
                        }
                        catch
                        {
                            ;
                        }
                    }
                }
            }

            OnOrderCollectionChenged();
        }

        /// <summary>
        /// Reloads opened orders of the specified connection
        /// </summary>
        /// <param name="id"></param>
        private void UpdateOrderCollection(string id)
        {
            lock (_locker2)
            {
                foreach (Order existing in Orders.Where(item => item.BrokerID == id).ToList())
                {
                    Orders.Remove(existing);
                }
                lock (_activeWrappedClients)
                {
                    BrokerAccountContext wrapper =
                        _activeWrappedClients.ToList().FirstOrDefault(item => item.GetAccountParams().AccountID == id);
                    try
                    {
                        if (wrapper.GetBrokerClient() == null || !wrapper.GetBrokerClient().Connected)
                        {
                            return;
                        }
                        TradingAPI.MT4Server.Order[] currentOpenedOrders =
                            wrapper.GetBrokerClient().GetOpenedOrders();
                        Console.WriteLine(StringResolver.ResolveString(-1512641541));
                        Orders.AddRange(
                            from TradingAPI.MT4Server.Order n in currentOpenedOrders
                            select CreateOrder(n, wrapper.GetAccountParams().AccountID)
                            );
                    }
                    catch
                    {
                        ;
                    }
                }
            }

            OnOrderCollectionChenged();
        }

        /// <summary>
        /// Removes orders of the specified account
        /// </summary>
        /// <param name="id"></param>
        private void ClearOrdersByAccountId(string id)
        {
            // Getting account by id
            lock (_locker2)
            {
                foreach (Order n in Orders.Where(n => n.BrokerID == id).ToList())
                {
                    Orders.Remove(n);
                }
            }

            OnOrderCollectionChenged();
        }

        /// <summary>
        /// Quote handler. It refreshes account info and then updates each open order of the sending
        /// account on the quoted symbol, compared case-insensitively: server values are copied,
        /// CurrentPrice comes from the quote, and pip profit and distance are computed. When no
        /// parameters exist for the symbol it returns before SymbolUpdateNeeded is raised.
        /// </summary>
        private void SymbolsUpdate(object sender, QuoteEventArgs e)
        {
            IBrokerClient system = sender as IBrokerClient;
            string id = system != null ? system.User : (-1).ToString();

            if (id == (-1).ToString() || system == null)
            {
                return;
            }

            UpdateAccountInfo(id);
            List<Order> orders;
            lock (_locker2)
            {
                orders = Orders.Where(item => item.BrokerID == id && item.Symbol.Equals(e.Symbol, StringComparison.InvariantCultureIgnoreCase)).ToList();
            }

            OrderParams prms = GetOrderParams(e.Symbol);
            if (prms == null)
            {
                return;
            }
            foreach (Order order in orders)
            {
                TradingAPI.MT4Server.Order apiOrder = system.GetOpenedOrder(order.Ticket);
                if (apiOrder != null)
                {
                    // Close price and current price are rounded to the symbol's Digits, which
                    // GetOrderParams caps at 5; AwayFromZero rounds 1.123455 to 1.12346 at 5
                    // digits.
                    order.ClosePrice = Math.Round(apiOrder.ClosePrice, prms.Digits, MidpointRounding.AwayFromZero);
                    order.OpenPrice = apiOrder.OpenPrice;
                    order.CloseTime = apiOrder.CloseTime;
                    order.SL = apiOrder.StopLoss;
                    order.TP = apiOrder.TakeProfit;
                    order.Profit = apiOrder.Profit;

                    double currentPrice;

                    // An open position is valued at the price it would close at, Bid for a buy and
                    // Ask for a sell; a pending order is compared with the price it would fill at,
                    // Ask for a buy and Bid for a sell.
                    if (order.Type == EOrderType.Market)
                    {
                        currentPrice = order.Side == EOrderSide.Buy ? e.Bid : e.Ask;
                    }
                    else
                    {
                        currentPrice = order.Side == EOrderSide.Buy ? e.Ask : e.Bid;
                    }
                    order.CurrentPrice = Math.Round(currentPrice, prms.Digits, MidpointRounding.AwayFromZero);
                    var accountParams = Accounts.FirstOrDefault(i => i.AccountID.Equals(id));
                    // Accounts on the stocks demo broker report no pip profit; any other account
                    // uses the helper with the order's open price, current price, pip size and
                    // side.
                    if (accountParams != null && accountParams.BrokerName.Equals(STOCKS_DEMO_BROKER))
                    {
                        order.PipProfit = 0;
                    }
                    else
                    {
                        order.PipProfit = DemoTradingHelper.CalculatePipPL(order.OpenPrice, order.CurrentPrice, order.PipSize, order.Side);
                    }
                    //This is a temporary fix for stocks, where normal pip_size would be 0.01
                     if(CurrencyHelper.StocksList.Contains(order.Symbol)){ 
                       order.PipProfit = order.PipProfit / 10;
                    }

                    // Distance from the open price in pips, rounded to whole pips; for example an
                    // open of 1.1000, a current price of 1.1025 and a pip size of 0.0001 give 25.
                    order.Proximity = (int)Math.Round((Math.Abs(apiOrder.OpenPrice - currentPrice)) / order.PipSize, 0);
                }
            }
            if (symbolUpdateNededHandler != null)
            {
                symbolUpdateNededHandler(this, new SymbolUpdateNeadedEventArgs(e.Symbol, e.Bid, e.Ask, e.Time, id));
            }
        }

        /// <summary>
        /// History handler. It builds bars from the downloaded quotes, stores them under the
        /// symbol-plus-timeframe key if nothing is cached yet, and then removes and invokes the
        /// waiting callback. The callback runs outside the lock, so it may call LoadQuoteHistory
        /// again without blocking. Timeframes with no mapping are dropped.
        /// </summary>
        private void OnHistoryDownload(object sender, QuoteHistoryEventArgs e)
        {
            TimeFrame tf = ConvertTimeFrame(e.Timeframe);
            if (tf == null)
            {
                return;
            }
            string tickers = e.Symbol.ToUpper() + tf;

            List<BarData> bdata = e.Bars.Select(t => new BarData
            {
                Close = t.Close,
                High = t.High,
                Low = t.Low,
                Open = t.Open,
                Date = t.Time,
                Volume = t.Volume
            }).ToList();

            lock (_cachedHistory)
            {
                // The first download for a key stays cached; later downloads of the same key are
                // delivered to their callbacks but do not replace the cache.
                if (!_cachedHistory.ContainsKey(tickers))
                {
                    _cachedHistory.Add(tickers, bdata);
                }
            }
            LoadQuoteCallback callback;
            lock (_quoteCallbacks)
            {
                if (!_quoteCallbacks.TryGetValue(tickers, out callback))
                {
                    return;
                }
                _quoteCallbacks.Remove(tickers);
            }
            // The callback may combine several requests for the same key, and each of them
            // receives the same bar list.
            callback(e.Symbol, bdata);
        }

        /// <summary>
        /// Only month, week and day at interval 1, hour at 1 or 4, and minute at 30, 15 or 5 are
        /// mapped; any other pair, such as 1 minute or 2 hours, gives null and LoadQuoteHistory
        /// returns without a request.
        /// </summary>
        private Timeframe? ConvertTimeFrame(TimeFrame timeFrame)
        {
            if (timeFrame.Periodicity == EPeriodicity.Month && timeFrame.Interval == 1)
            {
                return Timeframe.MN1;
            }
            if (timeFrame.Periodicity == EPeriodicity.Week && timeFrame.Interval == 1)
            {
                return Timeframe.W1;
            }
            if (timeFrame.Periodicity == EPeriodicity.Day && timeFrame.Interval == 1)
            {
                return Timeframe.D1;
            }
            if (timeFrame.Periodicity == EPeriodicity.Hour)
            {
                if (timeFrame.Interval == 1)
                {
                    return Timeframe.H1;
                }
                if (timeFrame.Interval == 4)
                {
                    return Timeframe.H4;
                }
            }
            if (timeFrame.Periodicity == EPeriodicity.Minute)
            {
                if (timeFrame.Interval == 30)
                {
                    return Timeframe.M30;
                }
                if (timeFrame.Interval == 15)
                {
                    return Timeframe.M15;
                }
                if (timeFrame.Interval == 5)
                {
                    return Timeframe.M5;
                }
            }
            return null;
        }

        /// <summary>
        /// Reverse mapping for incoming history; M1 maps to one minute here, and any unlisted value
        /// gives null, which OnHistoryDownload ignores.
        /// </summary>
        private TimeFrame ConvertTimeFrame(Timeframe timeFrame)
        {
            switch (timeFrame)
            {
                case Timeframe.D1:
                    return new TimeFrame(1, EPeriodicity.Day);
                case Timeframe.H1:
                    return new TimeFrame(1, EPeriodicity.Hour);
                case Timeframe.H4:
                    return new TimeFrame(4, EPeriodicity.Hour);
                case Timeframe.M1:
                    return new TimeFrame(1, EPeriodicity.Minute);
                case Timeframe.M5:
                    return new TimeFrame(5, EPeriodicity.Minute);
                case Timeframe.M15:
                    return new TimeFrame(15, EPeriodicity.Minute);
                case Timeframe.M30:
                    return new TimeFrame(30, EPeriodicity.Minute);
                case Timeframe.MN1:
                    return new TimeFrame(1, EPeriodicity.Month);
                case Timeframe.W1:
                    return new TimeFrame(1, EPeriodicity.Week);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Tries to reconnect one context. Connect errors are ignored and the result is judged only
        /// by the Connected flag. On success the account is marked active and connected, its open
        /// orders are reloaded, and a background history reload starts. Any exception in those
        /// steps returns false.
        /// </summary>
        private bool ReopenWrapperIfNecesery(BrokerAccountContext wrapper)
        {
            try
            {
                try
                {
                    wrapper.GetBrokerClient().Connect();
                }
                catch
                {
                    ;
                }
                if (!wrapper.GetBrokerClient().Connected)
                {
                    wrapper.GetAccountParams().IsConnected = false;
                    this.OnJournalEvent(new BrokerJournalEventArgs("Cannot open MT session - " + wrapper.GetAccountParams().Name, null));
                    return false;
                }
                wrapper.GetAccountParams().IsActive = true;
                UpdateOrderCollection(wrapper.GetAccountParams().AccountID);
                wrapper.GetAccountParams().IsConnected = true;
                ReloadOrderHistoryAsync(wrapper);
                return wrapper.GetAccountParams().IsActive;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Applies the zone change to both lists; called from the TimeZone setter without taking
        /// _locker2 or the history lock.
        /// </summary>
        private void CorrectTimezone(TimeZoneInfo oldTimezone, TimeZoneInfo newTimezone)
        {
            foreach (Order order in Orders)
            {
                CorrectTimezone(oldTimezone, newTimezone, order);
            }
            foreach (Order order in _orders_history)
            {
                CorrectTimezone(oldTimezone, newTimezone, order);
            }
        }

        /// <summary>
        /// The kind is set to Unspecified so that ConvertTime reads each time as a wall-clock time
        /// in the old zone; MinValue and sentinel-year times stay untouched.
        /// </summary>
        private void CorrectTimezone(TimeZoneInfo oldTimezone, TimeZoneInfo newTimezone, Order order)
        {
            if (order == null)
            {
                return;
            }
            if (order.OpenTime != DateTime.MinValue)
            {
                if (order.OpenTime.Year != _yearToOverrideAsBad)
                {
                    DateTime unspecifiedTime = DateTime.SpecifyKind(order.OpenTime, DateTimeKind.Unspecified);
                    order.OpenTime = TimeZoneInfo.ConvertTime(unspecifiedTime, oldTimezone, newTimezone);
                }
            }

            if (order.CloseTime != DateTime.MinValue)
            {
                if (order.CloseTime.Year != _yearToOverrideAsBad)
                {
                    DateTime unspecifiedTime = DateTime.SpecifyKind(order.CloseTime, DateTimeKind.Unspecified);
                    order.CloseTime = TimeZoneInfo.ConvertTime(unspecifiedTime, oldTimezone, newTimezone);
                }
            }

            if (order.Expiration != DateTime.MinValue)
            {
                if (order.Expiration.Year != _yearToOverrideAsBad)
                {
                    DateTime unspecifiedTime = DateTime.SpecifyKind(order.Expiration, DateTimeKind.Unspecified);
                    order.Expiration = TimeZoneInfo.ConvertTime(unspecifiedTime, oldTimezone, newTimezone);
                }
            }
        }

        /// <summary>
        /// Clears each client's cache, drops every pending quote-history callback without invoking
        /// it, and raises BrokerDisconnected; callers use it when the default connection goes away
        /// or changes.
        /// </summary>
        private void ReloadOrderHistory()
        {
            lock (_activeWrappedClients)
            {
                _activeWrappedClients.ForEach(item => item.GetBrokerClient().ClearCache());
            }
            lock (_quoteCallbacks)
            {
                _quoteCallbacks.Clear();
            }

            if (disconnectedHandler != null)
            {
                disconnectedHandler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The magic number carries the EPlaceBy value, so Magic 2 becomes the EPlaceBy member
        /// whose value is 2.
        /// </summary>
        private static void CorrectDiskTypeOrder(Order result)
        {
            if (result == null)
            {
                return;
            }
            result.PlacedBy = (EPlaceBy)result.Magic;
        }

        /// <summary>
        /// Inverse of CorrectDiskTypeOrder; it runs before each order command so the server stores
        /// the placement source in the magic number.
        /// </summary>
        private static void CorrectDiskTypeMagic(Order order)
        {
            if (order == null)
            {
                return;
            }
            order.Magic = (int)order.PlacedBy;
        }

        //In order to be used to verify account depend actions such as open/close
        private string RecognizeAccountDependSymbol(BrokerAccountContext wrapper, string symbol)
        {
            if (wrapper.GetBrokerClient().Symbols.ToList().Contains(symbol))
            {
                return symbol;
            }
            symbol = symbol.Replace("#", string.Empty);
            string result =
                wrapper.GetBrokerClient().Symbols.ToList().FirstOrDefault(
                    s =>
                    s.ToUpper().StartsWith(symbol.ToUpper(), StringComparison.InvariantCultureIgnoreCase) ||
                    symbol.ToUpper().StartsWith(s.ToUpper(), StringComparison.InvariantCultureIgnoreCase));

            return string.IsNullOrEmpty(result) ? symbol : result;
        }

        /// <summary>
        /// Reloads one account's closed-order history on a background thread. It returns at once
        /// when there is no connected default account. Under the history lock it removes that
        /// account's entries and appends the converted download, so readers never see a
        /// half-replaced set. All errors are swallowed.
        /// </summary>
        private void ReloadOrderHistoryAsync(BrokerAccountContext wrapper)
        {
            if (!IsConnected)
            {
                return;
            }
            Thread worker = new Thread(() =>
                                           {
                                               try
                                               {
                                                   lock (_orders_history)
                                                   {
                                                       if (_orders_history == null)
                                                       {
                                                           _orders_history = new List<Order>();
                                                       }
                                                       else
                                                       {
                                                           foreach (Order ord in _orders_history.Where(item => item.BrokerID == wrapper.GetAccountParams().AccountID).ToList())
                                                           {
                                                               _orders_history.Remove(ord);
                                                           }
                                                       }
                                                       TradingAPI.MT4Server.Order[] historyOrders =
                                                           DownloadActionHistorySecureMethode(wrapper);
                                                       if (historyOrders != null)
                                                       {
                                                           _orders_history.AddRange(from n in historyOrders
                                                                                    select
                                                                                        CreateOrder(n, wrapper.GetAccountParams().
                                                                                                          AccountID));
                                                       }
                                                   }
                                               }
                                               catch
                                               {
                                                   ;
                                               }
                                           }) {IsBackground = true};
            worker.Start();
        }

        /// <summary>
        /// Asks for the orders from seven days before now to seven days after now, retries once
        /// after a failure, and returns an empty array if both attempts fail, so callers get an
        /// array rather than an exception.
        /// </summary>
        private TradingAPI.MT4Server.Order[] DownloadActionHistorySecureMethode(BrokerAccountContext wrapper)
        {
            try
            {
                return wrapper.GetBrokerClient().DownloadOrderHistory(DateTime.Now.AddDays(-7), DateTime.Now.AddDays(7));
            }
            catch
            {
                ;
            }
            try
            {
                return wrapper.GetBrokerClient().DownloadOrderHistory(DateTime.Now.AddDays(-7), DateTime.Now.AddDays(7));
            }
            catch
            {
                ;
            }
            return new TradingAPI.MT4Server.Order[0];
        }

        /// <summary>
        /// Drops one account's closed orders from history without downloading new ones; used when a
        /// session is lost or logged out.
        /// </summary>
        private void ReloadOrderHistoryByWapper(BrokerAccountContext wrapper)
        {
            lock (_orders_history)
            {
                if (_orders_history != null)
                {
                    foreach (Order ord in _orders_history.Where(item => item.BrokerID == wrapper.GetAccountParams().AccountID).ToList())
                    {
                        _orders_history.Remove(ord);
                    }
                }
            }
        }

        /// <summary>
        /// Builds a QuoteData from the client's current quote, or returns null when it has none.
        /// PipSize is set only when the symbol-info lookup succeeded and gave something other than
        /// a default SymbolInfo; a failed lookup is journaled and the quote is returned without a
        /// pip size.
        /// </summary>
        private QuoteData GetCommonQuote(BrokerAccountContext wrapper, string symbol)
        {
            QuoteEventArgs eArgs = wrapper.GetBrokerClient().GetQuote(symbol);
            if (eArgs == null)
            {
                return null;
            }
            var quote = new QuoteData
                            {
                                BidPrice = eArgs.Bid,
                                AskPrice = eArgs.Ask,
                                Date = eArgs.Time,
                                Symbol = eArgs.Symbol,
                            };
            SymbolInfo symbolInfo = new SymbolInfo();
            try
            {
                symbolInfo = wrapper.GetBrokerClient().GetSymbolInfo(symbol);
            }
            catch (Exception ex)
            {
                OnJournalEvent(new BrokerJournalEventArgs("Error geting symbol info. Exception = " + ex.Message, ex));
            }
            if (!symbolInfo.Equals(new SymbolInfo()))
            {
                quote.PipSize = symbolInfo.Point;
            }

            return quote;
        }

        private void OnJournalEvent(BrokerJournalEventArgs args)
        {
            if (journalHandler != null)
            {
                journalHandler(this, args);
            }
        }

        private void OnOrderCollectionChenged()
        {
            if (orderCollectionChangedHandler != null)
            {
                orderCollectionChangedHandler(this, EventArgs.Empty);
            }
        }

        private void OnConnectionsCollectionChenged(string currentId, string removedId)
        {
            if (connectionsChangedHandler != null)
            {
                connectionsChangedHandler(this, new ConnectionsChangedEventArgs(currentId, removedId));
            }
        }

        /// <summary>
        /// The first context flagged IsDefault, or null; IsConnected, User and AllowedSymbols all
        /// go through it, so they reflect no account until SetDefaultConnection has been called.
        /// </summary>
        private BrokerAccountContext CurrentWrapper
        {
            get
            {
                lock (_activeWrappedClients)
                {
                    return _activeWrappedClients.FirstOrDefault(item => item.GetAccountParams().IsDefault);
                }
            }
        }
        #endregion

        #region IConnector members

        /// <summary>
        /// Not needed here
        /// </summary>
        /// <returns></returns>
        public string LoginMain()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Not needed here
        /// </summary>
        /// <returns></returns>
        public bool LoginAdditional(string credentials)
        {
            throw new NotSupportedException();
        }


        /// <summary>
        /// Established logoff process from trade server.
        /// </summary>
        public void Logout()
        {
            _timer.Stop();
            ReloadOrderHistory();
            List<BrokerAccountContext> activeCopy = new List<BrokerAccountContext>();
            lock (_activeWrappedClients)
            {
                foreach (BrokerAccountContext wrapper in _activeWrappedClients.ToList())
                {
                    if (wrapper != null)
                    {
                        activeCopy.Add(wrapper);
                    }
                }
                _activeWrappedClients.Clear();
            }
            foreach (BrokerAccountContext wrapper in activeCopy)
            {
                try
                {
                    wrapper.GetBrokerClient().OnOrderUpdate -= OnAccountUpdate;
                    wrapper.GetBrokerClient().OnQuote -= SymbolsUpdate;
                    wrapper.GetBrokerClient().OnQuoteHistory -= OnHistoryDownload;
                    ClearOrdersByAccountId(wrapper.GetAccountParams().AccountID);
                    if (wrapper.GetBrokerClient().Connected)
                    {
                        try
                        {
                            foreach (string symbol in wrapper.GetBrokerClient().Symbols.ToList())
                            {
                                wrapper.GetBrokerClient().Unsubscribe(symbol);
                            }
                        }
                        catch
                        {
                            ;
                        }
                    }
                    wrapper.GetAccountParams().IsConnected = false;
                    if (wrapper.GetBrokerClient() != null && wrapper.GetBrokerClient().Connected)
                    {
                        wrapper.GetBrokerClient().Disconnect();
                    }
                }
                catch
                {
                    ;
                }
                this.OnJournalEvent(new BrokerJournalEventArgs("Connection closed - " + wrapper.GetAccountParams().Name, null));
            }
            // Empty current and removed ids tell listeners that the whole collection changed.
            OnConnectionsCollectionChenged(string.Empty, string.Empty);
        }
        #endregion 


        #region IBrokerAdapter mebers
        /// <summary>
        /// Opens one session. A duplicate account Name is rejected. It creates and connects a
        /// client and, on failure, clears the account flags and returns false. Otherwise it
        /// registers the client handlers, subscribes to all symbols, measures the server's hour
        /// offset, stores a context, loads open orders and history, and starts the connection
        /// timer. The new account is not made default; IsConnected needs SetDefaultConnection.
        /// </summary>
        public bool Login(AccountParams account)
        {
            lock (_activeWrappedClients)
            {
                if (_activeWrappedClients.Any(item => item.GetAccountParams().Name == account.Name))
                {
                    this.OnJournalEvent(new BrokerJournalEventArgs("Connection already exsists - " + account.Name + ".", null));
                    return false;
                }
            }
            IBrokerClient client = null;
            try
            {
                client = CreateClient(account);
                client.TempFilesDirectory = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                client.Init(account.User, account.Password, account.Host, account.Port);
                client.Connect();
            }
            catch (Exception ex)
            {
                this.OnJournalEvent(new BrokerJournalEventArgs("Cannot Open Connection: " + account.Name + ". Exception=" + ex.Message, null));
                account.IsActive = false;
                account.IsDefault = false;
                account.IsConnected = false;
                return false;
            }

            if (!client.Connected)
            {
                account.IsActive = false;
                account.IsDefault = false;
                account.IsConnected = false;
                this.OnJournalEvent(new BrokerJournalEventArgs("Cannot Connect Connection: " + account.Name, null));
                return false;
            }

            account.IsActive = true;

            // The client's User becomes the account id, the key the order and quote handlers use
            // to find this context.
            account.AccountID = client.User;

            client.OnQuoteHistory += OnHistoryDownload;
            client.OnOrderUpdate += OnAccountUpdate;
            client.OnQuote += SymbolsUpdate;
            try
            {
                // Subscription failures are ignored; the session still counts as logged in, and
                // quotes may then not arrive.
                client.Subscribe(client.Symbols);
            }
            catch (Exception)
            {

            }

            //Wait for getting server time from client

            DateTime serverTime = client.ServerTime;
            int limit = 0;
            // Polls up to 10 times with 300 ms pauses, so about 3 seconds, for the client to
            // report a server time.
            while (serverTime == DateTime.MinValue && limit < 10)
            {
                serverTime = client.ServerTime;
                limit++;
                Thread.Sleep(300);
            }

            if (serverTime == DateTime.MinValue)
            {
                // With no server time, SendDefaultEvent is queued on the thread pool with the
                // client and account, and local UTC is used instead, which makes the offset below
                // (h - h + 36) % 24 - 12 = 0.
                ThreadPool.QueueUserWorkItem(SendDefaultEvent, new ClientCleanupParameter
                    {
                        Client = client,
                        Broker = this,
                        Account = account,
                        Descriptor = serverTime.ToShortDateString()
                    });
                serverTime = DateTime.UtcNow;
            }
            // The offset is whole hours between local UTC and the server clock. For example, at
            // 14:xx UTC with a server time of 16:xx it is 14 - 16 = -2. Only the hour fields are
            // compared; minutes are ignored.
            // The hour difference is wrapped into -12..11 so clocks on opposite sides of midnight
            // give the same offset.
            int timezoneDifference = ((DateTime.UtcNow.Hour - serverTime.Hour + 36) % 24) - 12;
            // As a traced example of the wrap, UTC hour 23 with server hour 1 gives (23 - 1 + 36)
            // % 24 - 12 = 58 % 24 - 12 = -2.
            var wrapper=new BrokerAccountContext(client, account, timezoneDifference);
            wrapper.GetAccountParams().AccountInfo = new AccountInfo(wrapper.GetBrokerClient());
            lock (_activeWrappedClients)
            {
                _activeWrappedClients.Add(wrapper);
            }
            // Orders are loaded only after the context is in the list, because CreateOrder looks
            // the context up by AccountID and returns null without it.
            UpdateOrderCollection(account.AccountID);
            ReloadOrderHistoryAsync(wrapper);
            
            account.IsConnected = true;
            OnConnectionsCollectionChenged(account.AccountID, string.Empty);
            if (account.IsActive)
            {
                _timer.Start();
            }

            return account.IsActive;
        }

        /// <summary>
        /// Makes an account the default. If a default was connected, BrokerDisconnected is raised
        /// and caches and pending quote callbacks are cleared first; this happens even when the
        /// account turns out to be null or unknown. Name is then taken from the server, and
        /// BrokerConnected is raised.
        /// </summary>
        public void SetDefaultConnection(AccountParams account)
        {
            if (IsConnected)
            {
                ReloadOrderHistory();
            }
            if (account==null)
            {
                return;
            }
            BrokerAccountContext wrapper = null;
            lock (_activeWrappedClients)
            {
                wrapper = _activeWrappedClients.FirstOrDefault(item => item.GetAccountParams().AccountID == account.AccountID);
            }
            if (wrapper == null)
            {
                return;
            }
            // Other accounts' IsDefault flags are cleared here, so CurrentWrapper finds only this
            // account.
            lock (_activeWrappedClients)
            {
                foreach (BrokerAccountContext other in _activeWrappedClients)
                {
                    other.GetAccountParams().IsDefault = false;
                }
            }
            account.IsDefault = true;
            try
            {
                Name = wrapper.GetBrokerClient().ServerName;
            }
            catch (Exception ex)
            {
                this.OnJournalEvent(new BrokerJournalEventArgs("Cannot Get Server Name Connection : " + ex.Message, ex));
            }
           
            if (connectedHandler != null)
            {
                connectedHandler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Closes one session. If it was the default, BrokerDisconnected is raised and the first
        /// remaining context is made the new default afterwards. The timer is stopped for the
        /// duration; when no context matches the account, the method returns before the timer is
        /// started again.
        /// </summary>
        public void Logout(AccountParams account)
        {
            _timer.Stop();

            bool order=false;
            if (account.IsDefault)
            {
                ReloadOrderHistory();
                order = true;
            }
            account.IsActive = false;

            BrokerAccountContext currentWrapper = null;
            lock (_activeWrappedClients)
            {
                currentWrapper = _activeWrappedClients.FirstOrDefault(item => item.GetAccountParams().AccountID == account.AccountID);
            }

            if (currentWrapper == null)
            {
                return;
            }

            currentWrapper.GetBrokerClient().OnOrderUpdate -= OnAccountUpdate;
            currentWrapper.GetBrokerClient().OnQuote -= SymbolsUpdate;
            currentWrapper.GetBrokerClient().OnQuoteHistory -= OnHistoryDownload;

            // Orders are cleared before disconnecting so that no view keeps showing positions of a
            // session that is going away.
            ClearOrdersByAccountId(currentWrapper.GetAccountParams().AccountID);

            if (currentWrapper.GetBrokerClient().Connected)
            {
                try
                {
                    foreach (string symbol in currentWrapper.GetBrokerClient().Symbols.ToList())
                    {
                        currentWrapper.GetBrokerClient().Unsubscribe(symbol);
                    }
                }
                catch
                {
                    ;
                }
            }
            currentWrapper.GetAccountParams().IsConnected = false;
            try
            {
                if (currentWrapper.GetBrokerClient() != null && currentWrapper.GetBrokerClient().Connected)
                {
                    currentWrapper.GetBrokerClient().Disconnect();
                }
            }
            catch
            {
                ;
            }

            lock (_activeWrappedClients)
            {
                _activeWrappedClients.Remove(currentWrapper);
            }
            ReloadOrderHistoryByWapper(currentWrapper);
            OnConnectionsCollectionChenged(string.Empty, account.AccountID);
            OnJournalEvent(new BrokerJournalEventArgs("Connection closed - " + account.User, null));

            AccountParams newAccount = null;

            lock (_activeWrappedClients)
            {
                // Only when the closed account was the default do the remaining contexts get
                // IsActive set and IsDefault cleared, before the first of them is promoted.
                if (order && _activeWrappedClients.Count > 0)
                {
                    foreach (BrokerAccountContext wrapper in _activeWrappedClients)
                    {
                        wrapper.GetAccountParams().IsActive = true;
                        wrapper.GetAccountParams().IsDefault = false;
                    }
                    newAccount = _activeWrappedClients.First().GetAccountParams();
                }
            }
            if (newAccount != null)
            {
                SetDefaultConnection(newAccount);
            }
            _timer.Start();
        }

        /// <summary>
        /// Returns control with UI element for account handling
        /// </summary>
        /// <returns></returns>
        public UserControl GetLoginControl()
        {
            return null;
        }
        #endregion

        #region IOrderBroker members

        /// <summary>
        /// Place an order
        /// </summary>
        /// <param name="order">Is filled for sending to the one of configured brokers.</param>
        /// <returns>Action result that contents result information</returns>
        public ActionResult PlaceOrder(Order order)
        {
            if (order.BrokerID == (-1).ToString())
            {    
                lock (_activeWrappedClients)
                {
                    BrokerAccountContext value = _activeWrappedClients.FirstOrDefault(c => c.GetAccountParams().IsDefault);
                    if (value != null)
                    {
                        order.BrokerID = value.GetAccountParams().AccountID;
                    }
                }
            }

            BrokerAccountContext wrapper;
            lock (_activeWrappedClients)
            {
                wrapper = _activeWrappedClients.FirstOrDefault(c => c.GetAccountParams().AccountID == order.BrokerID);
            }

            if (wrapper == null)
            {
                OnJournalEvent(new BrokerJournalEventArgs("Error placing order. Server with id not found.", null));
                return new ActionResult(order, "There is no server with this id", false, order.BrokerID);
            }

            CorrectDiskTypeMagic(order);
            order.NamePlacedBy = wrapper.GetAccountParams().Name;

            Order usedOrder = null;
            try
            {
                // The check passes when any server symbol appears inside the order symbol, so
                // "EURUSD" on the server accepts "EURUSD.x" as well as "EURUSD".
                if (!wrapper.GetBrokerClient().Symbols.Any(n => order.Symbol.Contains(n)))
                {
                    return new ActionResult(order, "Requested symbol was incorrect", false, wrapper.GetAccountParams().AccountID);
                }
                // Called for every order type so that a pending order with a zero Rate fails here;
                // for pending orders Rate then replaces the value.
                double? currentPrice = GetPriceForOrder(order, wrapper);
                if (!currentPrice.HasValue)
                {
                    OnJournalEvent(new BrokerJournalEventArgs("Error getting sending order. Incorrect price TradeServerWrapper", null));
                    return new ActionResult(order, "Error getting order price for placing", false, wrapper.GetAccountParams().AccountID);
                }
                if (order.Type != EOrderType.Market)
                {
                    currentPrice = order.Rate;
                }
                lock (_locker)
                {
                    // Reverses CreateOrder: the broker-zone time is converted to UTC and the
                    // account hour value is subtracted. If the conversion throws, for example
                    // because no broker zone is set, the order is sent with no expiration.
                    DateTime exp = UnixBeginEpocheTime;
                    try
                    {
                        if (order.Expiration != UnixBeginEpocheTime && order.Expiration != DateTime.MinValue)
                        {
                            exp = DateTime.SpecifyKind(order.Expiration, DateTimeKind.Unspecified);
                            exp = TimeZoneInfo.ConvertTimeToUtc(exp, _broketTimeZone);
                            exp = exp.AddHours(wrapper.GetAccountIndex() * (-1));
                        }
                    }
                    catch
                    {
                        exp = UnixBeginEpocheTime;
                    }
                    TradingAPI.MT4Server.Order brokerOrder = wrapper.GetBrokerClient().OrderSend(
                        order.Symbol,
                        GetOpFromOrderType(order.Type, order.Side),
                        order.Size,
                        currentPrice.Value,
                        Int32.MaxValue,
                        order.SL,
                        order.TP,
                        order.Comment,
                        order.Magic,
                        exp
                    );

                    usedOrder = CreateOrder(brokerOrder, wrapper.GetBrokerClient().User);
                }

            }
            catch (Exception ex)
            {
                // usedOrder is still null if the send itself failed, so the failed result then
                // carries no order.
                return new ActionResult(usedOrder, ex.Message, false, wrapper != null ? wrapper.GetAccountParams().AccountID : (-1).ToString());
            }
            OnJournalEvent(new BrokerJournalEventArgs("Order was sucessfully sent - " + order, null));
            return new ActionResult(usedOrder, string.Empty, true, wrapper != null ? wrapper.GetAccountParams().AccountID : (-1).ToString());
        }

        /// <summary>
        /// Modify order indicated
        /// </summary>
        /// <param name="order">Is filled for sending to the one of configured brokers.</param>
        /// <returns>Action result that contents result information</returns>
        public ActionResult ModifyOrder(Order order)
        {
            BrokerAccountContext wrapper = null;
            lock (_activeWrappedClients)
            {
                wrapper = _activeWrappedClients.FirstOrDefault(c => c.GetAccountParams().AccountID == order.BrokerID);
            }
            if (wrapper == null)
            {
                OnJournalEvent(new BrokerJournalEventArgs("Error modifying order id. Server with id not found.", null));
                return new ActionResult(order, "Server with id:" + order.BrokerID, false, order.BrokerID);
            }
            CorrectDiskTypeMagic(order);
            order.NamePlacedBy = wrapper.GetAccountParams().Name;
            double? currentPrice = GetPriceForOrder(order, wrapper);
            if (!currentPrice.HasValue)
            {
                OnJournalEvent(new BrokerJournalEventArgs("Error modify order. Incorrect price TradeServerWrapper.", null));
                return new ActionResult(order, "Incorrect price TradeServerWrapper", false, order.BrokerID);
            }
            ActionResult order_modify_result;
            DateTime exp = UnixBeginEpocheTime;
            try
            {
                if (order.Expiration != UnixBeginEpocheTime && order.Expiration != DateTime.MinValue)
                {
                    // As in PlaceOrder, the expiration is converted from the broker zone to UTC
                    // when a zone is set, then shifted back by the account offset.
                    exp = DateTime.SpecifyKind(order.Expiration, DateTimeKind.Unspecified);
                    if (_broketTimeZone != null)
                    {
                        exp = TimeZoneInfo.ConvertTimeToUtc(exp, _broketTimeZone);
                    }
                    exp = exp.AddHours(wrapper.GetAccountIndex() * (-1));
                }
            }
            catch
            {
                exp = UnixBeginEpocheTime;
            }
            try
            {
                OrderParams prms = GetOrderParams(order.Symbol);
                // Math.Round uses banker's rounding here, unlike the AwayFromZero rounding in
                // SymbolsUpdate, so 1.123455 at 5 digits becomes 1.12346 but 1.123445 becomes
                // 1.12344. If GetOrderParams returns null, the resulting exception is reported
                // through the catch below.
                double newSL = Math.Round(order.SL,prms.Digits);
                double newTP = Math.Round(order.TP, prms.Digits);
                double newOpenPrice = Math.Round(currentPrice.Value, prms.Digits);
                wrapper.GetBrokerClient().OrderModify(GetOpFromOrderType(order.Type, order.Side), order.Ticket, newOpenPrice,newSL, newTP, exp);
                OnJournalEvent(new BrokerJournalEventArgs("Order was sucessfully modified - " + order, null));
                order_modify_result = new ActionResult(order, string.Empty, true, wrapper.GetAccountParams().AccountID);
            }
            catch (Exception ex)
            {
                string message = ex.Message;
                // A server "unknown symbol" error is replaced by a plain message before it is
                // journaled and returned.
                if (message.IndexOf("unknown symbol", StringComparison.InvariantCultureIgnoreCase) != -1)
                {
                    message = "Sorry, modifying is not possible for this symbol";
                }
                OnJournalEvent(new BrokerJournalEventArgs("Error  modifying order. Exception=" + message, null));
                order_modify_result = new ActionResult(order, "Error  modifying order. Exception=" + message, false, order.BrokerID);
            }
            return order_modify_result;
        }

        /// <summary>
        /// Closes order indicated
        /// </summary>
        /// <param name="order">Is filled for sending to the one of configured brokers.</param>
        /// <returns>Action result that contents result information</returns>
        public ActionResult CloseOrder(Order order)
        {
            BrokerAccountContext wrapper = null;
            lock (_activeWrappedClients)
            {
                wrapper = _activeWrappedClients.FirstOrDefault(c => c.GetAccountParams().AccountID == order.BrokerID);
            }
            if (wrapper == null)
            {
                OnJournalEvent(new BrokerJournalEventArgs("Error closing order. Server with id not found.", null));
                return new ActionResult(null, "There is no server with this id", false, order.BrokerID);
            }
            CorrectDiskTypeMagic(order);
            order.NamePlacedBy = wrapper.GetAccountParams().Name;
            order.NameClosedBy = wrapper.GetAccountParams().Name;

            ActionResult order_close_result;
            try
            {

                // A buy is closed at bid and a sell at ask, so the opposite side's price is requested.
                double? currentPrice = GetPriceForCloseOrder(order.Side == EOrderSide.Buy ? EOrderSide.Sell : order.Side == EOrderSide.Sell ? EOrderSide.Buy : order.Side, order.Symbol, wrapper);

                if (!currentPrice.HasValue)
                {
                    OnJournalEvent(new BrokerJournalEventArgs("Error getting price for currency symbol: " + order.Symbol, null));
                    return new ActionResult(null, "Error getting price for currency symbol: ", false , order.BrokerID);
                }
                wrapper.GetBrokerClient().OrderClose(
                    order.Symbol,
                    order.Ticket,
                    order.Size,
                    currentPrice.Value,
                    Int32.MaxValue);
                OnJournalEvent(new BrokerJournalEventArgs(string.Format("Order {0} was sucessfully closed - {1}", order.Ticket, order), null));
                order_close_result = new ActionResult(order, string.Empty, true, wrapper.GetAccountParams().AccountID);
            }
            catch (Exception ex)
            {
                // Errors whose message contains "token" are reported with the shared
                // communication-error text instead of the raw message.
                if (ex.Message.Contains("token"))
                {
                    order_close_result = new ActionResult(order, StringTable.ComunicationError, false, wrapper.GetAccountParams().AccountID);
                }
                else
                {
                    order_close_result = new ActionResult(order, ex.Message, false, wrapper.GetAccountParams().AccountID);
                }
            }
            return order_close_result;
        }

        /// <summary>
        /// Deletes order indicated
        /// </summary>
        /// <param name="order">Is filled for sending to the one of configured brokers.</param>
        /// <returns>Action result that contents result information</returns>
        public ActionResult DeleteOrder(Order order)
        {
            BrokerAccountContext wrapper = null;
            lock (_activeWrappedClients)
            {
                wrapper = _activeWrappedClients.FirstOrDefault(c => c.GetAccountParams().AccountID == order.BrokerID);
            }
            if (wrapper == null)
            {
                OnJournalEvent(new BrokerJournalEventArgs("Error deleting order. Server with id not found!.", null));
                return new ActionResult(order, "Server with id:" + order.BrokerID, false, order.BrokerID);
            }
            CorrectDiskTypeMagic(order);

            order.NamePlacedBy = wrapper.GetAccountParams().Name;
            order.NameClosedBy = wrapper.GetAccountParams().Name;

            ActionResult order_delete_result;
            double? currentPrice = GetPriceForCloseOrder(order.Side, order.Symbol, wrapper);
            if (!currentPrice.HasValue)
            {
                OnJournalEvent(new BrokerJournalEventArgs("Error getting price for order: " + order, null));
                return new ActionResult(order, "Error getting price for order:",false, order.BrokerID);
            }
            try
            {
                wrapper.GetBrokerClient().OrderDelete(
                   order.Ticket,
                   GetOpFromOrderType(order.Type, order.Side),
                   order.Symbol,
                   order.Size,
                   currentPrice.Value);

                OnJournalEvent(new BrokerJournalEventArgs("Order was sucessfully delete - " + order, null));
                order_delete_result = new ActionResult(order, string.Empty, true, wrapper.GetAccountParams().AccountID);
            }
            catch (Exception ex)
            {
                string message = ex.Message;
                if (message.IndexOf("unknown symbol", StringComparison.InvariantCultureIgnoreCase) != -1)
                {
                    message = "Sorry, deleting is not possible for this symbol";
                }
                OnJournalEvent(new BrokerJournalEventArgs("Error deleting order. Exception=" + message, null));
                order_delete_result = new ActionResult(order, "Error deleting order. Exception=" + message, false, order.BrokerID);
            }
            return order_delete_result;
        }

        /// <summary>
        /// Full rebuild of open orders from all connected clients; it does nothing but journal an
        /// entry when there is no connected default account.
        /// </summary>
        public void ReloadOrders()
        {
            UpdateOrderCollection();
        }

        /// <summary>
        /// Empties closed-order history for all accounts; LoadOrdersHistory then downloads it again
        /// on its next call.
        /// </summary>
        public void ClearOrdersHistory()
        {
            lock (_orders_history)
            {
                _orders_history.Clear();
            }
        }

        /// <summary>
        /// Returns cached or download params for specified symbol
        /// </summary>
        /// <param name="symbol"></param>
        /// <returns></returns>
        public OrderParams GetOrderParams(string symbol)
        {
            if (string.IsNullOrEmpty(symbol))
            {
                return null;
            }
            try
            {
                lock (_orderParams)
                {
                    if (_orderParams.Keys.Contains(symbol.ToUpper()))
                    {
                        return _orderParams[symbol.ToUpper()];
                    }
                    //init client for getting info - we take the first connection which supports this symbol
                    BrokerAccountContext wrapper =
                        _activeWrappedClients.FirstOrDefault(
                            item => item.GetBrokerClient().Symbols.ToList().Exists(n => n.Equals(symbol, StringComparison.InvariantCultureIgnoreCase)));
                    if (wrapper == null)
                    {
                        return null;
                    }
                    SymbolInfo info = wrapper.GetBrokerClient().GetSymbolInfo(symbol);
                    OrderParams param = new OrderParams(info.MinQuantity, info.MaxQuantity, info.StepQuantity, Math.Min(info.Digits, 5), info.Point);
                    _orderParams.Add(symbol.ToUpper(), param);
                    return param;
                }
            }
            catch (Exception ex)
            {
                this.OnJournalEvent(new BrokerJournalEventArgs(String.Format("Error getting quote info for instrument {0}", symbol), ex));
                return null;
            }
        }

        /// <summary>
        /// Answers on a background thread with a copy of history, downloading all sessions first
        /// only when history is empty. The callback also receives a copy after an error. When there
        /// is no connected default account it returns without ever calling the callback.
        /// </summary>
        public void LoadOrdersHistory(LoadOrdersCallback callback)
        {
            if (!IsConnected)
            {
                return;
            }
            Thread worker = new Thread(() =>
                                           {
                                               try
                                               {
                                                   lock (_orders_history)
                                                   {
                                                       if (_orders_history == null || _orders_history.Count == 0)
                                                       {
                                                           foreach (BrokerAccountContext wrapper in _activeWrappedClients)
                                                           {
                                                               TradingAPI.MT4Server.Order[] currentOpenedOrders =
                                                                   DownloadActionHistorySecureMethode(wrapper);
                                                               if (currentOpenedOrders != null)
                                                               {
                                                                   if (_orders_history == null)
                                                                   {
                                                                       _orders_history = new List<Order>();
                                                                   }
                                                                   _orders_history.AddRange(from n in currentOpenedOrders
                                                                                            select
                                                                                                CreateOrder(n, wrapper.GetAccountParams().
                                                                                                                  AccountID));
                                                               }
                                                           }
                                                       }
                                                   }
                                                   callback(_orders_history.ToList());
                                               }
                                               catch
                                               {
                                                   callback(_orders_history.ToList());
                                               }

                                           }) {IsBackground = true};
            worker.Start();
        }

        /// <summary>
        /// Loads history of quotes for specified instrument and time frame
        /// If operation completed successfully then LoadQuoteCallback wil be called
        /// Download history can have a request limit and does not guarantee count
        /// </summary>
        /// <param name="symbol">name of instrument</param>
        /// <param name="timeFrame">Time frame in with quotes are downloaded</param>
        /// <param name="from">Date time from which is needed to download quotes</param>
        /// <param name="count">Count of need quotes, but should not guarantee this count</param>
        /// <param name="callback">Delegate for getting resul</param>
        public void LoadQuoteHistory(string symbol, TimeFrame timeFrame, DateTime from, short count, LoadQuoteCallback callback)
        {
            Timeframe? tf = ConvertTimeFrame(timeFrame);
            if (!tf.HasValue)
            {
                // An unsupported timeframe is only logged; the callback is never invoked.
                logger.Warn("Wrong timeframe.");
                return;
            }
            BrokerAccountContext wrapper = _activeWrappedClients.FirstOrDefault(item => item.GetAccountParams().IsActive);
            string accountSymbol = wrapper == null ? symbol : RecognizeAccountDependSymbol(wrapper, symbol);
            // The key must match OnHistoryDownload's key: the upper-cased symbol that the account's
            // server names plus the timeframe string.
            string tickers = accountSymbol.ToUpper() + timeFrame;
            // The caller is answered under the symbol it asked for.
            LoadQuoteCallback answer = (s, bars) => callback(symbol, bars);

            lock (_cachedHistory)
            {
                List<BarData> cachedHistory;
                if (_cachedHistory.TryGetValue(tickers, out cachedHistory))
                {
                    callback(symbol, cachedHistory);
                    return;
                }
            }

            lock (_quoteCallbacks)
            {
                if (!_quoteCallbacks.ContainsKey(tickers))
                {
                    _quoteCallbacks.Add(tickers, answer);
                }
                else
                {
                    // Adding to the stored multicast delegate means the later caller is answered
                    // by the download already requested, and each caller gets its own original
                    // symbol back.
                    _quoteCallbacks[tickers] += answer;
                }
            }

            if (wrapper != null)
            {
                // The count is passed on as given; the server may return fewer bars, and the date
                // argument is not sent with this request.
                wrapper.GetBrokerClient().DownloadDayQuoteHistory(accountSymbol, count);
            }
        }

        /// <summary>
        /// Returns cached or receives new for instrumen quote
        /// </summary>
        public QuoteData GetQuote(string symbol)
        {
            BrokerAccountContext wrapper;
            lock (_activeWrappedClients)
            {
                wrapper = _activeWrappedClients.FirstOrDefault(item => item.GetAccountParams().IsActive);
            }
            if (wrapper == null)
            {
                return null;
            }
            if (wrapper.GetBrokerClient().GetQuote(symbol) == null)
            {
                return null;
            }
            return GetCommonQuote(wrapper, symbol);
        }

        /// <summary>
        /// Same as GetQuote(symbol) but for a chosen account id, and without the early quote check,
        /// so GetCommonQuote alone decides whether the result is null.
        /// </summary>
        public QuoteData GetQuote(string symbol, string id)
        {
            BrokerAccountContext wrapper = null;
            lock (_activeWrappedClients)
            {
                wrapper = _activeWrappedClients.FirstOrDefault(item => item.GetAccountParams().AccountID == id);
            }
            if (wrapper == null)
            {
                return null;
            }
            return GetCommonQuote(wrapper, symbol);
        }

        /// <summary>
        /// Reads the contract size from the first active session's symbol info; lookup errors are
        /// journaled and give null.
        /// </summary>
        public double? GetContractSize(string symbol)
        {
            BrokerAccountContext wrapper;
            lock (_activeWrappedClients)
            {
                wrapper = _activeWrappedClients.FirstOrDefault(item => item.GetAccountParams().IsActive);
            }
            if (wrapper == null)
            {
                return null;
            }
            try
            {
                return wrapper.GetBrokerClient().GetSymbolInfo(symbol).ContractSize;
            }
            catch (Exception ex)
            {
                this.OnJournalEvent(new BrokerJournalEventArgs("Error client returns info for symbol. Exception=" + ex.Message, ex));
                return null;
            }
        }

        /// <summary>
        /// Only demo accounts whose client is one of the two demo client types accept deposits; any
        /// other account or unknown id is ignored without an error.
        /// </summary>
        public void MakeADeposit(double value, string id)
        {
            BrokerAccountContext wrapper;
            lock (_activeWrappedClients)
            {
                wrapper = _activeWrappedClients.FirstOrDefault(item => item.GetAccountParams().AccountID == id);
            }
            if (wrapper == null || !wrapper.GetAccountParams().IsDemo)
            {
                return;
            }
            if (wrapper.GetBrokerClient() is ForexDemoClient)
            {
                (wrapper.GetBrokerClient() as ForexDemoClient).MakeADeposit(value);
            }
            else if (wrapper.GetBrokerClient() is StockDemoClient)
            {
                (wrapper.GetBrokerClient() as StockDemoClient).MakeADeposit(value);
            }
            
        }

        #endregion
        /// <summary>
        /// Returns Ask for a Buy side and Bid for any other side, on the server's own symbol name.
        /// It gives null when the client is disconnected or the quote lookup throws, which includes
        /// the client returning no quote at all.
        /// </summary>
        private double? GetPriceForCloseOrder(EOrderSide side, string symbol, BrokerAccountContext wrapper)
        {
            if (!wrapper.GetBrokerClient().Connected)
            {
                return null;
            }
            try
            {
                QuoteEventArgs quote = wrapper.GetBrokerClient().GetQuote(RecognizeAccountDependSymbol(wrapper,symbol));
                return side == EOrderSide.Buy ?  quote.Ask : quote.Bid;
            }
            catch (Exception ex)
            {
                this.OnJournalEvent(new BrokerJournalEventArgs(String.Format("Error close order, because cannot get quote for currency symbol: [{0}]", symbol), ex));
                return null;
            }
        }

        /// <summary>
        /// Market orders take the live quote for their side, and pending orders take their Rate
        /// unless it is zero. Any other type gives null, which callers report as a price error; a
        /// null order throws ArgumentException.
        /// </summary>
        private double? GetPriceForOrder(Order order, BrokerAccountContext wrapper)
        {
            if (order==null)
            {
                throw  new ArgumentException();
            }
            if (order.Type==EOrderType.Market)
            {
                return GetPriceForCloseOrder(order.Side, order.Symbol, wrapper);
            }
            else if (order.Type==EOrderType.Limit || order.Type==EOrderType.Stop)
            {
                if (Math.Abs(order.Rate) < double.Epsilon)
                {
                    OnJournalEvent(new BrokerJournalEventArgs("Incorrect Rate for delayed order.", null));
                    return null;
                }
                return order.Rate;
            }
            return null;
        }

        /// <summary>
        /// Chooses the client from the account's broker name: the two demo names get demo clients
        /// built on the feeds from SetFeeds, and the API broker name gets its own client only when
        /// UseCurrentAPIImplementation is set. Every other account, including the API broker
        /// without that flag, gets an MT4BrokerClient for the account's host and port.
        /// </summary>
        private IBrokerClient CreateClient(AccountParams account)
        {
            if (account.BrokerName==FOREX_DEMO_BROKER)
            {
                return new ForexDemoClient(_forexFeed, account.ServerName, account.Balance, account.Name, account.User);
            }
            if (account.BrokerName==STOCKS_DEMO_BROKER)
            {
                return new StockDemo.StockDemoClient(_stockFeed,account.ServerName, account.Balance,account.Name,account.User);
            }
            if (account.BrokerName == FXCM_API_BROKER && account.UseCurrentAPIImplementation)
            {
                return new LORRIRIA.FXCM.FXCMBroker(account.User, account.Password, account.ServerName);
            }
            return new MT4BrokerClient(account.User, account.Password, account.Host, account.Port);
        }
    }
}
