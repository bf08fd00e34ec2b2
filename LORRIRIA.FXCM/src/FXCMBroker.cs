/*
 * Connects to a trading server through the fxcore2 session library and exposes it as an
 * IBrokerClient. It mirrors the server's orders, trades, closed trades, accounts and offers, and
 * converts their rows into platform Order objects. OrderSend, OrderModify, OrderClose and
 * OrderDelete each build a request value map, register a waiter in one of the watch lists and send
 * the request under _tradingLocker. They then block outside the lock until table row events or
 * onRequestFailed complete the waiter, or the 20-second timeout passes. Row handlers also stamp
 * update times, complete waiters and raise OnOrderUpdate on the thread pool. Connect must succeed
 * before any other member is used, because nearly all of them read _session, the table manager or
 * _tradingAccount.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using fxcore2;
using LORRIRIA.Interfaces;
using NLog;
using TradingAPI.MT4Server;
using Order = TradingAPI.MT4Server.Order;
using OrderUpdateEventArgs = TradingAPI.MT4Server.OrderUpdateEventArgs;
using QuoteEventArgs = TradingAPI.MT4Server.QuoteEventArgs;
using SymbolInfo = LORRIRIA.Interfaces.SymbolInfo;

namespace LORRIRIA.FXCM
{
    /// <summary>
    /// Holds one session at a time. Connect creates and logs in a new session, and Disconnect logs
    /// it out, disposes it and sets it to null. Members that use the session or the cached account
    /// row therefore need a successful Connect first.
    /// </summary>
    public class FXCMBroker : IBrokerClient
    {
        /// <summary>
        /// Contingency type sent with TP and SL orders created for an existing trade or order.
        /// </summary>
        private const int ELSContingencyType = 3;
        /// <summary>
        /// Prefix of every exception CheckTradeForOperations throws when another request for the
        /// same ticket or order is still waiting for its reply.
        /// </summary>
        private const string OperationIsExecting = "Please wait, other command is executing. ";
        /// <summary>
        /// Format used to send ExpireDateTime in both OrderSend and OrderModify: date and 24-hour
        /// time to whole seconds, separated by a dash.
        /// </summary>
        private const string ExpiryFormat = "yyyyMMdd-HH:mm:ss";

        private readonly string _pwd;
        private readonly string _url;
        private readonly string _connectionType;

        /// <summary>
        /// Every order row removed from the Orders table during this instance's life. It is written
        /// in OrderTableOnRowDeleted and read in TradeTableOnRowAdded, both under _tradingLocker,
        /// so it needs no lock of its own.
        /// </summary>
        private readonly List<O2GOrderTableRow> _deletedOrders = new List<O2GOrderTableRow>();
        /// <summary>
        /// Closed trades seen through ClosedTradesTableOnRowAdded, with at most one entry per
        /// CloseOrderID. Connect and ClearCache empty it, and DownloadOrderHistory merges it with
        /// the live ClosedTrades table. Every access locks the list itself.
        /// </summary>
        private readonly List<O2GClosedTradeRow> _closedTradesHistory = new List<O2GClosedTradeRow>();
        
        /// <summary>
        /// Text from onLoginFailed. Connect sets it to null before logging in, so a non-empty value
        /// after the login wait means this attempt failed.
        /// </summary>
        private string _loginError;
        /// <summary>
        /// First row of the Accounts table, taken in Connect. AccountTableOnRowChanged swaps in
        /// newer rows for the same AccountID, so the Account* properties read the latest balances.
        /// Requests also take their AccountID from it.
        /// </summary>
        private O2GAccountTableRow _tradingAccount;
        /// <summary>
        /// Listener passed to subscribeSessionStatus and subscribeResponse. The same instance is
        /// needed to unsubscribe in Disconnect.
        /// </summary>
        private FXCMEvents _events;
        /// <summary>
        /// Null before the first Connect and after Disconnect. The response callbacks check for
        /// null under _changeSessionStatusLocker and return early.
        /// </summary>
        private O2GSession _session;

        /// <summary>
        /// Set only by onSessionStatusChanged, true just while the status is Connected, and cleared
        /// by Disconnect.
        /// </summary>
        public bool Connected { get; private set; }

        public string User { get; private set; }

        /// <summary>
        /// Returns a copy of the instrument names taken under the map's lock, so callers can
        /// enumerate it while UpdateSymbols rebuilds the map.
        /// </summary>
        public string[] Symbols
        {
            get
            {
                lock (_symbolsToInfo)
                {
                    return _symbolsToInfo.Keys.ToArray();
                }
            }
        }

        /// <summary>
        /// Fetched from the session on every access, so after Disconnect it cannot be used until
        /// Connect creates a new session.
        /// </summary>
        private O2GTableManager TableManager
        {
            get { return _session.getTableManager(); }
        }
        
        /// <summary>
        /// Serialises the table row handlers against request building in OrderSend, OrderModify,
        /// OrderClose and OrderDelete. A waiter is always added before its request is sent, and any
        /// row change caused by that request waits for this lock, so the change always finds the
        /// waiter.
        /// </summary>
        private readonly object _tradingLocker = new object();
        /// <summary>
        /// Held by onRequestCompleted, onRequestFailed and onTablesUpdates for their whole run, and
        /// by Disconnect while it logs out and sets _session to null. A callback therefore never
        /// sees the session disposed halfway through.
        /// </summary>
        private readonly object _changeSessionStatusLocker = new object();
        /// <summary>
        /// Waiters for pending entry orders from OrderSend. They are matched by request ID when the
        /// order row is added, and by order ID on later row changes to set the TP and SL flags.
        /// </summary>
        private readonly List<WaitOpenOrderResponse> _waitOpenOrders = new List<WaitOpenOrderResponse>();
        /// <summary>
        /// Waiters for market orders from OrderSend. A waiter gets its trade row when a trade with
        /// the same OpenOrderReqID is added, and is then found by TradeId on trade changes.
        /// </summary>
        private readonly List<WaitOpenTradeResponse> _waitOpenTrades = new List<WaitOpenTradeResponse>();
        /// <summary>
        /// Waiters from OrderClose. TradeTableOnRowDeleted finds them by trade ID and
        /// ClosedTradesTableOnRowAdded by close request ID, so each close gets both signals.
        /// </summary>
        private readonly List<WaitCloseTrade> _waitClosedTrades = new List<WaitCloseTrade>();
        /// <summary>
        /// Waiters from OrderModify, one per trade or main order. Each holds one ModifyUnit per
        /// rate, TP or SL change, and units are confirmed when a row change shows the requested
        /// value.
        /// </summary>
        private readonly List<WaitModifyOrderResponse> _modifyWatches = new List<WaitModifyOrderResponse>();
        /// <summary>
        /// Waiters from OrderDelete, completed when the order row with that OrderID leaves the
        /// Orders table.
        /// </summary>
        private readonly List<WaitDeletePendingOrder> _waitDeleteTrades = new List<WaitDeletePendingOrder>();
        /// <summary>
        /// Local UTC time of the last add, change or delete event seen for each order ID. Entries
        /// are never removed. GetActualTakeProfit and GetActualStopLoss compare it with the trade's
        /// time.
        /// </summary>
        private readonly Dictionary<string, DateTime> _orderIdToLastUpdate = new Dictionary<string, DateTime>();
        /// <summary>
        /// Local UTC time of the last add, change or delete event seen for each trade ID, compared
        /// against the TP or SL order's time to decide which row holds the current value.
        /// </summary>
        private readonly Dictionary<string, DateTime> _tradeToLastUpdate = new Dictionary<string, DateTime>();
        
        /// <summary>
        /// Symbol details keyed by the instrument name exactly as the server sends it.
        /// UpdateSymbols fills it during Connect, and it is locked on itself everywhere.
        /// </summary>
        private readonly Dictionary<string, FXCMSymbolInfo> _symbolsToInfo = new Dictionary<string, FXCMSymbolInfo>();
        /// <summary>
        /// Latest valid quote for every instrument in offer updates, subscribed or not.
        /// ConvertTradeRow seeds ClosePrice from it and GetQuote returns from it.
        /// </summary>
        private readonly Dictionary<string, QuoteEventArgs> _lastQuotes = new Dictionary<string, QuoteEventArgs>();
        /// <summary>
        /// Snapshot requests from DownloadDayQuoteHistory that are waiting for a reply.
        /// onRequestCompleted removes each one once its response arrives.
        /// </summary>
        private readonly List<HistoryRequest> _historyRequest = new List<HistoryRequest>();

        /// <summary>
        /// Auto-reset, so one Set by onSessionStatusChanged or onLoginFailed releases the single
        /// WaitOne in Connect and then clears itself.
        /// </summary>
        private readonly AutoResetEvent _loginResetEvent = new AutoResetEvent(false);
        /// <summary>
        /// Reset in Connect, then set either by EnsureTableIsLoaded directly or by onTablesUpdates
        /// on the first offers reader.
        /// </summary>
        private readonly AutoResetEvent _waitLoadOffersTable = new AutoResetEvent(false);
        private readonly AutoResetEvent _waitClosedTradesTable = new AutoResetEvent(false);

        /// <summary>
        /// Instruments passed to Subscribe and not yet removed by Unsubscribe. onTablesUpdates
        /// raises OnQuote only for these.
        /// </summary>
        private readonly HashSet<string> _subscribed = new HashSet<string>();

        /// <summary>
        /// Weak references to Orders returned for open trades. onTablesUpdates keeps their
        /// ClosePrice at the current bid or ask without keeping them alive. ConvertClosedTradeRow
        /// gives each its final close rate and stops tracking it.
        /// </summary>
        private readonly List<WeakReference<Order>> _openedOrders = new List<WeakReference<Order>>();
        
        /// <summary>
        /// Last PositionModify arguments fired per ticket. FilterAndFireOrderUpdate compares new
        /// ones against these to drop changes that only touch untracked fields such as profit.
        /// </summary>
        private readonly List<OrderUpdateEventArgs> _lastOrderStatus = new List<OrderUpdateEventArgs>();

        /// <summary>
        /// Both the contingent stop and limit codes and the entry codes. TradeTableOnRowAdded uses
        /// it to spot trades that came from a pending order, and OrderTableOnRowChanged uses it
        /// when matching contingent rows.
        /// </summary>
        private static readonly HashSet<string> AllPendingOrderTypes = new HashSet<string> { "S", "L", "LE", "SE" };
        /// <summary>
        /// Only the entry order codes. Main rows with these types are the pending orders reported
        /// through PendingOpen, PendingModify and PendingFill.
        /// </summary>
        private static readonly HashSet<string> PendingOrderTypes = new HashSet<string> { "LE", "SE" };

        /// <summary>
        /// Date the server uses to mean "no expiry".
        /// </summary>
        private static DateTime FXCMNoDate = new DateTime(1899, 12, 30);
        
        /// <summary>
        /// Upper bound for every request waiter in OrderSend, OrderModify, OrderClose and
        /// OrderDelete. When it passes, each method throws "Order request timeout" after removing
        /// its waiter.
        /// </summary>
        private static readonly TimeSpan _waitResponseTimeout = TimeSpan.FromSeconds(20);
        
        /// <summary>
        /// Tolerance for comparing rates. It is settable through Delta and shared by all instances.
        /// </summary>
        private static double _delta = 0.000001;
        
        /// <summary>
        /// Type codes of take-profit rows. GetActualTakeProfit, GetTpForTrade and
        /// CreateChangeTpOrSlRequestForTradeOrOrder use them to tell TP rows from SL rows.
        /// </summary>
        private static readonly HashSet<string> LimitGroup = new HashSet<string>() { "L", "LE" };
        /// <summary>
        /// Type codes of stop-loss rows, the counterpart of LimitGroup for the stop side.
        /// </summary>
        private static readonly HashSet<string> StopGroups = new HashSet<string>() { "S", "SE" };

        private NLog.Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Only stores the credentials and the connection type. No network activity happens until
        /// Connect.
        /// </summary>
        public FXCMBroker(string user, string pwd, string connectionType)
        {
            User = user;
            _pwd = pwd;
            _url = "http://www.fxcorporate.com/Hosts.jsp";
            _connectionType = connectionType;
        }

        /// <summary>
        /// Performs the full connect sequence: new session, login wait of at most 60 seconds, table
        /// load, handler wiring, account pick, offers load and symbol map, then OnConnect. Each
        /// failure throws InvalidOperationException, and the handlers wired up to that point stay
        /// attached.
        /// </summary>
        public void Connect()
        {
            _logger.Trace("Connecting");

            // The history is cleared before login, so closed trades from an earlier session on
            // this instance are not merged into the new one.
            lock (_closedTradesHistory)
            {
                _closedTradesHistory.Clear();
            }

            // Clearing the error and both events first means a result or signal left over from an
            // earlier attempt cannot satisfy this attempt's waits.
            _loginError = null;
            _waitLoadOffersTable.Reset();
            _waitClosedTradesTable.Reset();

            // The closed-trade history size must be set before the session is created.
            O2GTransport.setClosedHistorySize(1000);
            // Each Connect creates a fresh session, so this field is replaced even if it held a
            // session before.
            _session = O2GTransport.createSession();
            // Table manager mode makes the library keep local Orders, Trades, ClosedTrades and
            // Accounts tables, which all row handlers and O2GTableHelper read from.
            _session.useTableManager(O2GTableManagerMode.Yes, null);
            
            // Status and response callbacks are subscribed before login, so the Connected status
            // or login failure cannot be missed.
            _events = new FXCMEvents(this);
            _session.subscribeSessionStatus(_events);
            _session.subscribeResponse(_events);
            // login returns without waiting, and the outcome arrives through the listener
            // callbacks.
            _session.login(User, _pwd, _url, _connectionType);

            // The login event is set by onSessionStatusChanged(Connected) or by onLoginFailed. On
            // failure _loginError is non-empty, which is checked next.
            if (!_loginResetEvent.WaitOne(TimeSpan.FromSeconds(60)))
            {
                throw new InvalidOperationException("Login timeout");
            }
            if (!string.IsNullOrWhiteSpace(_loginError))
            {
                throw new InvalidOperationException("Login error: " + _loginError);
            }

            var tableManager = _session.getTableManager();
            
            var status = tableManager.getStatus();
            // Table events are only wired after loading finishes. Rows loaded before then raise no
            // Added events.
            while (status == O2GTableManagerStatus.TablesLoading)
            {
                Thread.Sleep(50);
                status = tableManager.getStatus();
            }
            if (status == O2GTableManagerStatus.TablesLoadFailed)
            {
                throw new InvalidOperationException("Login error: cannot refresh all tables of table manager");
            }

            // The three order handlers drive pending-order events and most request waiters. They
            // must be attached before any order request is sent.
            var orderTable = (O2GOrdersTable) tableManager.getTable(O2GTableType.Orders);
            orderTable.RowAdded += OrderTableOnRowAdded;
            orderTable.RowDeleted += OrderTableOnRowDeleted;
            orderTable.RowChanged += OrderTableOnRowChanged;

            // Only additions are watched on closed trades. Each one completes a close waiter and
            // raises PositionClose.
            var closedTradesTable = (O2GClosedTradesTable) TableManager.getTable(O2GTableType.ClosedTrades);
            closedTradesTable.RowAdded += ClosedTradesTableOnRowAdded;

            var tradesTable = (O2GTradesTable) TableManager.getTable(O2GTableType.Trades);
            tradesTable.RowAdded += TradeTableOnRowAdded;
            tradesTable.RowDeleted += TradeTableOnRowDeleted;
            tradesTable.RowChanged += TradeTableOnRowChanged;

            // Account changes keep _tradingAccount current, which the Account* properties and
            // every request's AccountID depend on.
            var accounts = (O2GAccountsTable) tableManager.getTable(O2GTableType.Accounts);
            accounts.RowChanged += AccountTableOnRowChanged;
            if (accounts.Count == 0)
            {
                throw new InvalidOperationException("Login error: there are no trading accounts attached to this FXCM trading account");
            }

            // Only the first account is used for all requests and balances.
            var tradingAccount = accounts.getRow(0);
            if (tradingAccount == null)
            {
                throw new InvalidOperationException("Login error: not trading accounts");
            }
            _tradingAccount = tradingAccount;

            // Waits up to 10 seconds. UpdateSymbols reads the offers snapshot, so the offers table
            // must be loaded first.
            if (!EnsureTableIsLoaded(_session, O2GTableType.Offers, _waitLoadOffersTable))
            {
                throw new InvalidOperationException("Login error: failed to load " + O2GTableType.Offers);
            }

            // Symbols must be loaded after _tradingAccount is set, because unit sizes are looked
            // up per account.
            UpdateSymbols();
            // Raised synchronously on the caller's thread, unlike order updates, which go through
            // the thread pool.
            OnOnConnect(new ConnectEventArgs());

            _logger.Trace("Connected");
        }

        /// <summary>
        /// Handles a new open trade. The handler stamps the trade's update time and logs the row.
        /// It raises PositionOpen unless a pending main order produced the trade, and gives the row
        /// to the market-order waiter whose request created it. For example, a market OrderSend
        /// with request ID R waits until a trade arrives whose OpenOrderReqID is R.
        /// </summary>
        private void TradeTableOnRowAdded(object sender, RowEventArgs rowEventArgs)
        {
            lock (_tradingLocker)
            {
                var row = (O2GTradeTableRow)rowEventArgs.RowData;

                lock (_tradeToLastUpdate)
                {
                    // The timestamp is written before the row is converted, so GetActualTakeProfit
                    // and GetActualStopLoss in this call already treat the trade row as the most
                    // recent update.
                    _tradeToLastUpdate[row.TradeID] = DateTime.UtcNow;
                }

                WriteOrderDebugInfo("@T ADDED", row);

                // _deletedOrders is included because the main entry order is often removed from
                // the Orders table before the trade row appears. Without it, a filled pending
                // order would also be reported as a fresh PositionOpen.
                var pendingMainConOrders = O2GTableHelper.Orders(TableManager).Union(_deletedOrders).Where(IsMain).Where(tableRow => AllPendingOrderTypes.Contains(tableRow.Type));

                // Trades that come from a pending main order are not announced as PositionOpen
                // here. The fill is reported as PendingFill from the order table instead.
                if (pendingMainConOrders.All(tableRow => tableRow.TradeID != row.TradeID))
                {
                    OnOnOrderUpdate(UpdateAction.PositionOpen, row);
                }

                lock (_waitOpenTrades)
                {
                    // The trade is matched to the waiting OrderSend by the request ID of its
                    // opening order.
                    var watch = _waitOpenTrades.SingleOrDefault(response => response.RequestId == row.OpenOrderReqID);
                    if (watch != null)
                    {
                        // The waiter now knows the trade. TradeTableOnRowChanged later looks it up
                        // by TradeId to set its TP and SL flags once the trade row shows them.
                        watch.SetResponse(row);
                    }
                }
            }
        }

        /// <summary>
        /// A deleted trade row only advances a close waiter here. The PositionClose event and the
        /// returned closed order come from the ClosedTrades table, which updates separately.
        /// </summary>
        private void TradeTableOnRowDeleted(object sender, RowEventArgs rowEventArgs)
        {
            lock (_tradingLocker)
            {
                var row = (O2GTradeTableRow)rowEventArgs.RowData;

                lock (_tradeToLastUpdate)
                {
                    _tradeToLastUpdate[row.TradeID] = DateTime.UtcNow;
                }

                WriteOrderDebugInfo("@T DELETED", row);

                lock (_waitClosedTrades)
                {
                    // Matched by trade ID because the deleted row comes from the Trades table,
                    // whereas the closed-trade row is matched by close request ID.
                    var watch = _waitClosedTrades.SingleOrDefault(trade => trade.TradeId == row.TradeID);
                    if (watch != null)
                    {
                        watch.SetDeleteFromTradesTable();
                    }
                }
            }
        }

        /// <summary>
        /// Runs on every change to an open trade, including plain profit updates. It raises
        /// PositionModify and then confirms pending modify units or open-trade TP and SL flags for
        /// this trade.
        /// </summary>
        private void TradeTableOnRowChanged(object sender, RowEventArgs e)
        {
            lock (_tradingLocker)
            {
                var row = (O2GTradeTableRow)e.RowData;

                lock (_tradeToLastUpdate)
                {
                    _tradeToLastUpdate[row.TradeID] = DateTime.UtcNow;
                }

                WriteOrderDebugInfo("@T CHANGED", row);

                // Raised for every change. FilterAndFireOrderUpdate drops it when comment, expiry,
                // lots, magic, open price, open time, SL and TP all equal the last one fired for
                // the ticket.
                OnOnOrderUpdate(UpdateAction.PositionModify, row);

                lock (_modifyWatches)
                {
                    var watch = _modifyWatches.SingleOrDefault(w => w.TradeId == row.TradeID);
                    if (watch != null)
                    {
                        // A TP unit is confirmed only when the effective take-profit is within
                        // _delta of the requested value. An intermediate change that does not
                        // match leaves the unit waiting.
                        var tpUnit = watch.ModifyUnits.SingleOrDefault(unit => unit.Item == ModifyItem.TP);
                        if (tpUnit != null)
                        {
                            // NewValue holds the requested double boxed by OrderModify. For
                            // example, with the requested 1.2345 and an effective 1.2345004, the
                            // difference 0.0000004 is under the default _delta of 0.000001, so the
                            // unit is confirmed.
                            var newTp = (double)tpUnit.NewValue;
                            if (Math.Abs(GetActualTakeProfit(row) - newTp) < _delta)
                            {
                                tpUnit.SetResponse();
                                _logger.Info(">Tp was modified to: " + newTp);
                            }
                        }

                        var slUnit = watch.ModifyUnits.SingleOrDefault(unit => unit.Item == ModifyItem.SL);
                        if (slUnit != null)
                        {
                            var newSl = (double)slUnit.NewValue;
                            if (Math.Abs(GetActualStopLoss(row) - newSl) < _delta)
                            {
                                slUnit.SetResponse();
                                _logger.Info(">Sl was modified to: " + newSl);
                            }
                        }
                        // While a modify is pending for this trade, open-trade watches are not
                        // updated from the same change.
                        return;
                    }
                }

                lock (_waitOpenTrades)
                {
                    // Only watches whose trade row has already arrived are considered. The TP and
                    // SL flags are set once the trade row shows non-zero Limit and Stop values.
                    var watch = _waitOpenTrades.Where(x => x.DoesMainOrderCome).SingleOrDefault(response => response.TradeId == row.TradeID);
                    if (watch != null)
                    {
                        // A positive Limit or Stop on the trade row is enough to set the flag. The
                        // value is not compared with the requested one.
                        if (row.Limit > 0)
                        {
                            watch.SetTp();
                        }
                        if (row.Stop > 0)
                        {
                            watch.SetSl();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Keeps the cached account row current for balances and request AccountIDs. Changes
        /// arriving before Connect has picked an account, and rows for any other account, are
        /// ignored.
        /// </summary>
        private void AccountTableOnRowChanged(object sender, RowEventArgs e)
        {
            var row = (O2GAccountTableRow) e.RowData;
            if (_tradingAccount == null)
            {
                return;
            }
            if (row.AccountID == _tradingAccount.AccountID)
            {
                _tradingAccount = row;
            }
        }

        /// <summary>
        /// Finds the main order that a TP or SL row is contingent on, by matching its OrderID to
        /// the row's ContingentOrderID. It returns null when no main row matches, and
        /// SingleOrDefault throws if more than one does.
        /// </summary>
        private O2GOrderTableRow GetMainOrderForTpOrSl(O2GOrderTableRow row)
        {
            return O2GTableHelper.Orders(TableManager)
                .Where(IsMain)
                .SingleOrDefault(tableRow => tableRow.OrderID == row.ContingentOrderID);
        }

        /// <summary>
        /// Looks only at contingent rows with a limit type that point at this trade by TradeID or
        /// by its opening order ID. It returns null when the trade has no TP order.
        /// </summary>
        private O2GOrderTableRow GetTpForTrade(O2GTradeRow row)
        {
            return O2GTableHelper.Orders(TableManager).Where(tableRow => !IsMain(tableRow))
                .SingleOrDefault(tableRow => DoesOrderTpOrSlForTrade(tableRow, row.TradeID, row.OpenOrderID, LimitGroup));
        }

        /// <summary>
        /// Same search as GetTpForTrade but over the stop codes, giving the trade's SL order or
        /// null.
        /// </summary>
        private O2GOrderTableRow GetSlForTrade(O2GTradeRow row)
        {
            return O2GTableHelper.Orders(TableManager).Where(tableRow => !IsMain(tableRow))
                .SingleOrDefault(tableRow => DoesOrderTpOrSlForTrade(tableRow, row.TradeID, row.OpenOrderID, StopGroups));
        }

        /// <summary>
        /// A main row is one not attached to another order. TP and SL rows carry the ID of the
        /// order they protect in ContingentOrderID.
        /// </summary>
        private static bool IsMain(O2GOrderRow row)
        {
            return string.IsNullOrWhiteSpace(row.ContingentOrderID);
        }

        /// <summary>
        /// Single-letter status codes compared against row.Status in the order handlers, OrderSend
        /// listing and CreateDeleteTradeRequest.
        /// </summary>
        private class OrderStatus
        {
            public const string Waiting = "W";
            public const string InProcess = "P";
            public const string Canceled = "C";
            public const string Executed = "F";
            public const string Executing = "E";
        }

        /// <summary>
        /// Stage codes of an order row. Only OpenPosition is tested, to tell a pending order
        /// filling into a new trade.
        /// </summary>
        private class OrderStage
        {
            public const string OpenPosition = "O";
            public const string ClosePosition = "C";
        }
        
        /// <summary>
        /// GTD goes with an explicit ExpireDateTime. GTC is sent by OrderModify when the caller
        /// passes NoDate.
        /// </summary>
        private class TimeInForce
        {
            public const string GTD = "GTD";
            public const string GTC = "GTC";
        }

        /// <summary>
        /// Writes one Trace line of order-row fields, with the request ID shortened by
        /// IBrokerClientHelper, so table events can be followed in the log.
        /// </summary>
        private void WriteOrderDebugInfo(string prefix, O2GOrderTableRow row)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("OrderID: " + row.OrderID + "; ");
            sb.Append("TradeID: " + row.TradeID + "; ");
            sb.Append("Amount: " + row.Amount + "; ");
            sb.Append("Status: " + row.Status + "; ");
            sb.Append("Stage: " + row.Stage + "; ");
            sb.Append("Rate: " + row.Rate + "; ");

            sb.Append("RequestID: " + IBrokerClientHelper.GetShortRequest(row.RequestID)+ "; ");
            sb.Append("PrimaryID: " + row.PrimaryID + "; ");
            sb.Append("ContingID: " + row.ContingentOrderID + "; ");
            sb.Append("ContingType: " + row.ContingencyType + "; ");

            sb.Append("LIMIT: " + row.Limit + "; ");
            sb.Append("STOP: " + row.Stop + "; ");

            _logger.Trace(prefix + " " + sb);
        }

        /// <summary>
        /// Trace line for a trade row, including the shortened request ID that links it to an
        /// OrderSend waiter.
        /// </summary>
        private void WriteOrderDebugInfo(string prefix, O2GTradeTableRow row)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("TradeID: " + row.TradeID + "; ");
            sb.Append("OpenOrderReqID: " + IBrokerClientHelper.GetShortRequest(row.OpenOrderReqID) + "; ");
            sb.Append("Amount: " + (row.Amount) + "; ");
            sb.Append("LIMIT: " + row.Limit + "; ");
            sb.Append("STOP: " + row.Stop + "; ");
            sb.Append("PL: " + (row.GrossPL) + "; ");
            _logger.Trace(prefix + " " + sb);
        }

        /// <summary>
        /// Trace line for a closed-trade row, limited to its trade ID and shortened opening request
        /// ID.
        /// </summary>
        private void WriteOrderDebugInfo(string prefix, O2GClosedTradeRow row)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("TradeID: " + row.TradeID + "; ");
            sb.Append("OpenOrderReqID: " + IBrokerClientHelper.GetShortRequest(row.OpenOrderReqID) + "; ");
            _logger.Trace(prefix + " " + sb);
        }

        /// <summary>
        /// Handles a new order row. PendingOpen is raised only for main entry orders that are
        /// Waiting or InProcess, so market and contingent rows raise nothing here. A main row
        /// created by a waiting OrderSend is then handed to its waiter.
        /// </summary>
        private void OrderTableOnRowAdded(object sender, RowEventArgs rowEventArgs)
        {
            lock (_tradingLocker)
            {
                var row = (O2GOrderTableRow) rowEventArgs.RowData;

                lock (_orderIdToLastUpdate)
                {
                    _orderIdToLastUpdate[row.OrderID] = DateTime.UtcNow;
                }

                WriteOrderDebugInfo("@O ADDED", row);

                // Market orders also appear as main rows but fail the entry-type test, so their
                // trades are reported from the Trades table instead.
                if (IsMain(row))
                {
                    if (PendingOrderTypes.Contains(row.Type))
                    {
                        if (row.Status == OrderStatus.Waiting || row.Status == OrderStatus.InProcess)
                        {
                            OnOnOrderUpdate(UpdateAction.PendingOpen, row);
                        }
                    }
                }

                lock (_waitOpenOrders)
                {
                    // Only rows without a PrimaryID are matched to a waiting OrderSend. Contingent
                    // TP or SL rows created by the same request are skipped.
                    if (string.IsNullOrEmpty(row.PrimaryID))
                    {
                        // The waiter Id is the request ID of the OrderSend request, which the
                        // server copies into the new row's RequestID.
                        var watch = _waitOpenOrders.SingleOrDefault(response => response.Id == row.RequestID);
                        if (watch != null)
                        {
                            watch.SetResponse(row);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handles an order leaving the table. The row is kept in _deletedOrders and the update
        /// time is stamped. PendingClose is raised only when a main order was canceled, and a
        /// delete waiter for this OrderID is completed whatever the reason for removal.
        /// </summary>
        private void OrderTableOnRowDeleted(object sender, RowEventArgs rowEventArgs)
        {
            lock (_tradingLocker)
            {
                var row = (O2GOrderTableRow)rowEventArgs.RowData;

                lock (_orderIdToLastUpdate)
                {
                    _orderIdToLastUpdate[row.OrderID] = DateTime.UtcNow;
                }

                // Deleted rows are kept for the rest of the session so TradeTableOnRowAdded can
                // still recognise trades from pending orders. The list is only cleared when the
                // object is dropped.
                _deletedOrders.Add(row);

                WriteOrderDebugInfo("@O DELETED", row);

                // A filled main order also disappears from the table, but its status is not
                // Canceled, so it raises no PendingClose. The fill was already reported as
                // PendingFill.
                if (IsMain(row))
                {
                    //Non-executed close pending order
                    if (row.Status == OrderStatus.Canceled)
                    {
                        OnOnOrderUpdate(UpdateAction.PendingClose, row);
                    }
                }

                lock (_waitDeleteTrades)
                {
                    // Completion is keyed on the row's removal, not on its status, so any removal
                    // of the watched order ends the wait.
                    var watch = _waitDeleteTrades.SingleOrDefault(r => r.OrderId == row.OrderID);
                    if (watch != null)
                    {
                        watch.SetResponse();
                    }
                }
            }
        }

        /// <summary>
        /// Processes an order row change in fixed steps: stamp the time, report pending
        /// modifications, report a fill, notify the owner of a contingent row, confirm modify
        /// units, then set TP and SL flags on open-order waiters. For example, editing the rate of
        /// a waiting buy limit raises PendingModify, and the rate unit is confirmed once row.Rate
        /// is within _delta of the new rate.
        /// </summary>
        private void OrderTableOnRowChanged(object sender, RowEventArgs e)
        {
            lock (_tradingLocker)
            {
                var row = (O2GOrderTableRow)e.RowData;

                lock (_orderIdToLastUpdate)
                {
                    _orderIdToLastUpdate[row.OrderID] = DateTime.UtcNow;
                }

                WriteOrderDebugInfo("@O CHANGED", row);

                if (IsMain(row))
                {
                    //Waiting pending order
                    if (PendingOrderTypes.Contains(row.Type) && row.Status == OrderStatus.Waiting)
                    {
                        OnOnOrderUpdate(UpdateAction.PendingModify, row);
                    }
                }
                else
                {
                    //Waiting TP or SL pending order
                    if (PendingOrderTypes.Contains(row.Type) && row.Status == OrderStatus.Waiting)
                    {
                        // The contingent row's own main order is looked up so listeners receive
                        // the pending order rather than its TP or SL leg.
                        var mainOrder = GetMainOrderForTpOrSl(row);
                        if (mainOrder == null)
                        {
                            // With no main row found, this change ends here. The fill,
                            // contingent-owner, modify-watch and open-order steps below are not
                            // run for it.
                            return;
                        }

                        OnOnOrderUpdate(UpdateAction.PendingModify, mainOrder);
                    }
                }

                if (IsMain(row))
                {
                    //Executed pending order
                    if (PendingOrderTypes.Contains(row.Type) && row.Status == OrderStatus.Executing &&
                        row.Stage == OrderStage.OpenPosition)
                    {
                        // Reported when a main entry order is executing at the open stage.
                        // TradeTableOnRowAdded then sees the same TradeID on a pending main order
                        // and does not also raise PositionOpen.
                        OnOnOrderUpdate(UpdateAction.PendingFill, row);
                    }
                }

                // Any contingent row change also notifies the owning pending order and open trade.
                // Together with the branch above, one change may raise more than one
                // PendingModify. FilterAndFireOrderUpdate only de-duplicates PositionModify.
                if (!string.IsNullOrWhiteSpace(row.ContingentOrderID))
                {
                    // The predicate tests the changed row against each table row's OrderID, so
                    // this finds the order the changed row is contingent on, provided the changed
                    // row has a pending type.
                    var order = O2GTableHelper.Orders(TableManager).SingleOrDefault(tableRow => DoesOrderTpOrSlForOrder(row, tableRow.OrderID, AllPendingOrderTypes));
                    if (order != null)
                    {
                        OnOnOrderUpdate(UpdateAction.PendingModify, order);
                    }
                    // Finds the open trade whose TradeID matches the changed row, or whose opening
                    // order is the one the row is contingent on.
                    var trade = O2GTableHelper.Trades(TableManager).SingleOrDefault(tableRow => DoesOrderTpOrSlForTrade(row, tableRow.TradeID, tableRow.OpenOrderID, AllPendingOrderTypes));
                    if (trade != null)
                    {
                        OnOnOrderUpdate(UpdateAction.PositionModify, trade);
                    }
                }

                lock (_modifyWatches)
                {
                    //check if we wait rate modification result
                    var watch = _modifyWatches.SingleOrDefault(w => w.MainOrderId == row.OrderID);
                    if (watch != null)
                    {
                        // Matched by MainOrderId, which is the pending order's ID or a trade's
                        // opening order ID, so only changes to that row are checked here. The TP
                        // and SL values are read from the attached contingent rows through
                        // GetActualTakeProfit and GetActualStopLoss.
                        var rateUnit = watch.ModifyUnits.SingleOrDefault(unit => unit.Item == ModifyItem.Rate);
                        if (rateUnit != null)
                        {
                            var newRate = (double)rateUnit.NewValue;
                            // The rate unit succeeds only once the order row shows the new rate
                            // within _delta.
                            if (Math.Abs(row.Rate - newRate) < _delta)
                            {
                                rateUnit.SetResponse();
                                _logger.Info(">Rate was modified to: " + newRate);
                            }
                        }

                        var tpUnit = watch.ModifyUnits.SingleOrDefault(unit => unit.Item == ModifyItem.TP);
                        if (tpUnit != null)
                        {
                            var newTp = (double)tpUnit.NewValue;
                            if (Math.Abs(GetActualTakeProfit(row) - newTp) < _delta)
                            {
                                tpUnit.SetResponse();
                                _logger.Info(">OTp was modified to: " + newTp);
                            }
                        }

                        var slUnit = watch.ModifyUnits.SingleOrDefault(unit => unit.Item == ModifyItem.SL);
                        if (slUnit != null)
                        {
                            var newSl = (double)slUnit.NewValue;
                            if (Math.Abs(GetActualStopLoss(row) - newSl) < _delta)
                            {
                                slUnit.SetResponse();
                                _logger.Info(">OSl was modified to: " + newSl);
                            }
                        }
                        // Returning here stops a pending modify from also completing TP and SL
                        // flags on an open-order watch for the same row.
                        return;
                    }
                }

                lock (_waitOpenOrders)
                {
                    // Only watches that have already received their main order row are matched, by
                    // order ID.
                    var watch = _waitOpenOrders.Where(x => x.Row != null).SingleOrDefault(response => response.OrderId == row.OrderID);
                    if (watch != null)
                    {
                        if (row.Limit > 0)
                        {
                            // The row is passed along with the flag so the waiter has the latest
                            // version of the order row.
                            watch.SetTp(row);
                        }
                        if (row.Stop > 0)
                        {
                            watch.SetSl(row);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs when a trade appears in the ClosedTrades table. The handler advances a matching
        /// close waiter, records the row in the session history and raises PositionClose. For
        /// example, OrderClose for ticket 123 sends a close request R, and the closed row with
        /// CloseOrderReqID R completes that waiter's closed-table step.
        /// </summary>
        private void ClosedTradesTableOnRowAdded(object sender, RowEventArgs e)
        {
            lock (_tradingLocker)
            {
                var closedTradeRow = (O2GClosedTradeRow)e.RowData;
                WriteOrderDebugInfo("@C ADDED", closedTradeRow);
                lock (_waitClosedTrades)
                {
                    // The close watch is matched by the close order's request ID, not by trade ID.
                    // The FIFO close sends a plain market order without a TradeID.
                    var watch = _waitClosedTrades.SingleOrDefault(trade => trade.CloseOrderRequestId == closedTradeRow.CloseOrderReqID);
                    if (watch != null)
                    {
                        watch.SetAddToClosedTradesTable();
                    }
                }

                lock (_closedTradesHistory)
                {
                    // Closed trades are deduplicated by CloseOrderID, so a repeated row-added
                    // event does not duplicate history.
                    if (_closedTradesHistory.All(r => r.CloseOrderID != closedTradeRow.CloseOrderID))
                    {
                        _closedTradesHistory.Add(closedTradeRow);
                    }
                }

                // PositionClose is raised for every added row, whether or not the history already
                // held it. The conversion also gives any tracked live Order for the ticket its
                // final close rate.
                OnOnOrderUpdate(UpdateAction.PositionClose, closedTradeRow);
            }
        }

        /// <summary>
        /// Makes sure one table has been loaded, returning false if the handle is not set within 10
        /// seconds. The handle is shared, so a signal from any offers update satisfies the wait.
        /// </summary>
        private static bool EnsureTableIsLoaded(O2GSession session, O2GTableType table, EventWaitHandle waitHandle)
        {
            // Tables the login rules do not load by default are requested explicitly. The handle
            // is then set by onTablesUpdates when an offers reader arrives. Otherwise it is set
            // right away, so the wait below returns at once.
            if (!session.getLoginRules().isTableLoadedByDefault(table))
            {
                var request = session.getRequestFactory().createRefreshTableRequest(table);
                session.sendRequest(request);
            }
            else
            {
                waitHandle.Set();
            }

            if (!waitHandle.WaitOne(TimeSpan.FromSeconds(10)))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Logs out and releases the session, then raises OnDisconnect synchronously. The session
        /// is disposed and nulled in the finally block even if logout throws, and Connected is left
        /// false either way.
        /// </summary>
        public void Disconnect()
        {
            // Unsubscribing first stops new callbacks. The lock then waits for any callback still
            // running inside _changeSessionStatusLocker before the session is nulled. Callbacks
            // check for a null _session under the same lock.
            _session.unsubscribeSessionStatus(_events);
            _session.unsubscribeResponse(_events);
            lock (_changeSessionStatusLocker)
            {
                try
                {
                    // Logout proceeds asynchronously, and the status polled below tells when it is
                    // done.
                    _session.logout();

                    // This polls until logout completes, with no timeout.
                    while (_session.getSessionStatus() != O2GSessionStatusCode.Disconnected)
                    {
                        Thread.Sleep(100);
                    }
                }
                finally
                {
                    _session.Dispose();
                    _session = null;
                    Connected = false;
                }
            }
            // Raised after the lock is released, so handlers run without
            // _changeSessionStatusLocker held.
            OnOnDisconnect(new DisconnectEventArgs());
        }

        /// <summary>
        /// Builds a new restrictions object on each read, naming the four pending order kinds. The
        /// meaning of the false flag is defined by BrokerClientRestrictions.
        /// </summary>
        public BrokerClientRestrictions Restrictions
        {
            get
            {
                return
                    new BrokerClientRestrictions(
                        new HashSet<Op>
                        {
                            Op.OP_BUYLIMIT,
                            Op.OP_SELLLIMIT,
                            Op.OP_BUYSTOP,
                            Op.OP_SELLSTOP,
                        }, false);
            }
        }

        /// <summary>
        /// Enables live prices for one instrument. The name must match a key of _symbolsToInfo
        /// exactly, because the dictionary uses the default case-sensitive comparer. The request is
        /// sent without waiting for a reply.
        /// </summary>
        public void Subscribe(string symbol)
        {
            FXCMSymbolInfo pair;
            lock (_symbolsToInfo)
            {
                if (!_symbolsToInfo.TryGetValue(symbol, out pair))
                {
                    throw new Exception("Invalid symbol: " + symbol);
                }
            }

            // _subscribed is checked in onTablesUpdates, so only these symbols raise OnQuote.
            // Quotes for every offer still fill _lastQuotes.
            _subscribed.Add(symbol);

            // The subscription command is sent as an order request whose value map names the
            // offer, with status "T".
            O2GValueMap v = _session.getRequestFactory().createValueMap();
            v.setString(O2GRequestParamsEnum.Command, "SetSubscriptionStatus");
            v.setString(O2GRequestParamsEnum.SubscriptionStatus, "T");
            v.setString(O2GRequestParamsEnum.OfferID, pair.OfferId);
            O2GRequest request = _session.getRequestFactory().createOrderRequest(v);
            _session.sendRequest(request);
            _logger.Info("=Subscribe : " + IBrokerClientHelper.GetShortRequest(request.RequestID));

        }

        /// <summary>
        /// Subscribes symbols one by one. An invalid name throws, and the symbols before it stay
        /// subscribed.
        /// </summary>
        public void Subscribe(string[] symbols)
        {
            foreach (var symbol in symbols)
            {
                Subscribe(symbol);
            }
        }

        /// <summary>
        /// Disables live prices for an instrument. An unknown name returns silently instead of
        /// throwing, and the request uses status "D" for the offer.
        /// </summary>
        public void Unsubscribe(string symbol)
        {
            FXCMSymbolInfo pair;
            lock (_symbolsToInfo)
            {
                // Unsubscribe looks up the upper-cased symbol, but removes the symbol as passed
                // from _subscribed.
                if (!_symbolsToInfo.TryGetValue(symbol.ToUpper(), out pair))
                {
                    return;
                }
            }

            // Removing the name from _subscribed stops OnQuote for it at once, whatever the server
            // does with the request.
            _subscribed.Remove(symbol);

            O2GValueMap v = _session.getRequestFactory().createValueMap();
            v.setString(O2GRequestParamsEnum.Command, "SetSubscriptionStatus");
            v.setString(O2GRequestParamsEnum.SubscriptionStatus, "D");
            v.setString(O2GRequestParamsEnum.OfferID, pair.OfferId);
            O2GRequest request = _session.getRequestFactory().createOrderRequest(v);
            _session.sendRequest(request);
            _logger.Info("=Unsubscribe : " + IBrokerClientHelper.GetShortRequest(request.RequestID));
        }

        /// <summary>
        /// Returns null when no valid quote has been received for the symbol since Connect or the
        /// last ClearCache. The returned object is the cached instance itself.
        /// </summary>
        public QuoteEventArgs GetQuote(string symbol)
        {
            lock (_lastQuotes)
            {
                QuoteEventArgs result;
                if (_lastQuotes.TryGetValue(symbol, out result))
                {
                    return result;
                }
            }
            return null;
        }

        /// <summary>
        /// Drops the last quotes and the closed trades kept from this session; both fill again
        /// from the server.
        /// </summary>
        public void ClearCache()
        {
            lock (_lastQuotes)
            {
                _lastQuotes.Clear();
            }
            lock (_closedTradesHistory)
            {
                _closedTradesHistory.Clear();
            }
        }

        /// <summary>
        /// Requests up to count daily bars for a symbol. The bars arrive later through
        /// onRequestCompleted and OnQuoteHistory. If the factory cannot build the request, the
        /// method returns without sending anything and no event follows.
        /// </summary>
        public void DownloadDayQuoteHistory(string symbol, short count)
        {
            var factory = _session.getRequestFactory();
            // The D1 timeframe matches Timeframe.D1, which onRequestCompleted puts on the
            // resulting event.
            O2GTimeframe timeframe = factory.Timeframes["D1"];
            O2GRequest request = factory.createMarketDataSnapshotRequestInstrument(symbol, timeframe, count);
            if (request == null)
                return;
            // The snapshot runs from ZERODATE up to local now, limited to count daily bars.
            factory.fillMarketDataSnapshotRequestTime(request, factory.ZERODATE, DateTime.Now, true);

            lock (_historyRequest)
            {
                // The request is registered before sending so onRequestCompleted can map the
                // response back to its symbol.
                _historyRequest.Add(new HistoryRequest { Id = request.RequestID, Symbol = symbol });
            }
            // Sent after the lock is released, since the response is routed only through the
            // registered request ID.
            _session.sendRequest(request);
            _logger.Info("=DownloadDayQuoteHistory : " + IBrokerClientHelper.GetShortRequest(request.RequestID));
        }

        /// <summary>
        /// Returns the shared FXCMSymbolInfo from the map as a SymbolInfo. It throws for names that
        /// are not exact keys.
        /// </summary>
        public SymbolInfo GetSymbolInfo(string symbol)
        {
            FXCMSymbolInfo pair;
            lock (_symbolsToInfo)
            {
                if (!_symbolsToInfo.TryGetValue(symbol, out pair))
                {
                    throw new Exception("Invalid symbol: " + symbol);
                }
            }
            return pair;
        }

        /// <summary>
        /// Reverse lookup from offer ID to symbol info. It returns null when no offer matches, and
        /// SingleOrDefault throws if two entries share the ID.
        /// </summary>
        private FXCMSymbolInfo GetSymbolInfoByOfferId(string offerId)
        {
            FXCMSymbolInfo result;
            lock (_symbolsToInfo)
            {
                result = _symbolsToInfo.Values.SingleOrDefault(info => info.OfferId == offerId);
            }
            return result;
        }

        /// <summary>
        /// Lists waiting main orders and open trades as Orders. Only Waiting main rows are taken,
        /// so orders still InProcess are not listed here. Each call reads the live tables again.
        /// </summary>
        public Order[] GetOpenedAndPendingOrders()
        {
            var pendingOrders = O2GTableHelper.Orders(TableManager).Where(IsMain).Where(row =>
                {
                    // Market orders created to close FIFO positions are tagged in their custom ID
                    // and are hidden from the pending list. Orders with no readable custom ID are
                    // kept.
                    var c = ComplexCustomId.FromJson(row.RequestTXT);
                    return c == null || !c.IsFifoCloseOrder;
                })
                .Where(row => row.Status == OrderStatus.Waiting).ToList();
            // Materialised once so the per-order check below does not enumerate the table
            // repeatedly.
            var trades = O2GTableHelper.Trades(TableManager).ToList();
            // A waiting order whose TradeID already has a trade row is dropped, so each ticket
            // appears once, as the trade.
            var rows = pendingOrders.Where(row => trades.All(tradeRow => tradeRow.TradeID != row.TradeID)).Select(ConvertOrderRow).Union(trades.Select(ConvertTradeRow));
            return rows.ToArray();
        }

        /// <summary>
        /// Builds a platform Order from an open trade row. TP and SL come from GetActualTakeProfit
        /// and GetActualStopLoss rather than the raw row. ClosePrice is seeded from the cached
        /// quote, and the result joins _openedOrders so quote updates keep moving it.
        /// </summary>
        private Order ConvertTradeRow(O2GTradeTableRow row)
        {
            Order result = new Order();
            var info = GetSymbolInfoByOfferId(row.OfferID);
            int ticket;
            // Tickets are the numeric TradeID. A non-numeric ID leaves the ticket as 0.
            int.TryParse(row.TradeID, out ticket);
            result.Ticket = ticket;
            result.Symbol = info.Symbol;
            result.OpenPrice = row.OpenRate;
            result.OpenTime = row.OpenTime;
            // Lots are the traded amount over ContractSize, so the unit sizes taken from the
            // account in UpdateSymbols decide the lot value.
            result.Lots = row.Amount/(info.ContractSize);
            result.TakeProfit = GetActualTakeProfit(row);
            result.StopLoss = GetActualStopLoss(row);
            if (row.BuySell == "B")
            {
                result.Type = Op.OP_BUY;
            }
            else if (row.BuySell == "S")
            {
                result.Type = Op.OP_SELL;
            }
            var customId = ComplexCustomId.FromJson(row.OpenOrderRequestTXT);
            if (customId != null)
            {
                result.Comment = customId.Comment;
                result.MagicNumber = customId.Magic;
            }
            result.Profit = row.GrossPL;
            // Open trades carry no expiry, so NoDate is always set.
            result.Expiration = IBrokerClientHelper.NoDate;
            
            lock (_lastQuotes)
            {
                QuoteEventArgs quote;
                if (_lastQuotes.TryGetValue(info.Symbol, out quote))
                {
                    SetCloseFromQuoteForOrder(result, quote);
                }
            }

            // Returned trade orders are tracked weakly so live quotes can keep ClosePrice current
            // while callers hold them. Dead references are removed on each add.
            lock (_openedOrders)
            {
                _openedOrders.Add(new WeakReference<Order>(result));
                foreach (var unalive in _openedOrders.ToList().Where(reference => !reference.IsAlive))
                {
                    _openedOrders.Remove(unalive);
                }
            }
            return result;
        }

        /// <summary>
        /// An Order that also carries the source table row, so listeners of order updates can reach
        /// raw server fields. ConvertTradeRow returns a plain Order without it.
        /// </summary>
        public class OrderContainer : Order
        {
            public O2GRow OriginalRow { get; set; }
        }

        /// <summary>
        /// Builds an Order from an order row. It returns null when the offer is not in the symbol
        /// map. Types other than the market codes "OM" and "CM" and the entry codes "LE" and "SE"
        /// throw NotSupportedException.
        /// </summary>
        private Order ConvertOrderRow(O2GOrderTableRow row)
        {
            OrderContainer result = new OrderContainer();
            FXCMSymbolInfo info;
            lock (_symbolsToInfo)
            {
                info = _symbolsToInfo.Values.SingleOrDefault(i => i.OfferId == row.OfferID);
                if (info == null)
                {
                    return null;
                }
            }
            
            int ticket;
            int.TryParse(row.TradeID, out ticket);
            result.Ticket = ticket;
            result.Symbol = info.Symbol;
            result.OpenPrice = row.Rate;
            // Order rows have no open time, so the time of the last status change is used.
            result.OpenTime = row.StatusTime;
            result.Lots = row.Amount/(info.ContractSize);
            result.TakeProfit = GetActualTakeProfit(row);
            result.StopLoss = GetActualStopLoss(row);
            // Both market codes give a plain buy or sell type; "LE" and "SE" give the limit and
            // stop types below.
            if (row.Type == "OM" || row.Type == "CM")
            {
                if (row.BuySell == "B")
                {
                    result.Type = Op.OP_BUY;
                }
                else if (row.BuySell == "S")
                {
                    result.Type = Op.OP_SELL;
                }
            }
            else if (row.Type == "LE")
            {
                if (row.BuySell == "B")
                {
                    result.Type = Op.OP_BUYLIMIT;
                }
                else if (row.BuySell == "S")
                {
                    result.Type = Op.OP_SELLLIMIT;
                }
            }
            else if (row.Type == "SE")
            {
                if (row.BuySell == "B")
                {
                    result.Type = Op.OP_BUYSTOP;
                }
                else if (row.BuySell == "S")
                {
                    result.Type = Op.OP_SELLSTOP;
                }
            }
            else
            {
                throw new NotSupportedException();
            }
            var customId = ComplexCustomId.FromJson(row.RequestTXT);
            if (customId != null)
            {
                result.Comment = customId.Comment;
                result.MagicNumber = customId.Magic;
            }
            // The no-expiry value from the broker is a fixed sentinel date. It is mapped to the
            // platform's NoDate.
            if (row.ExpireDate == FXCMNoDate)
            {
                result.Expiration = IBrokerClientHelper.NoDate;
            }
            else
            {
                result.Expiration = row.ExpireDate;
            }
            result.OriginalRow = row;
            return result;
        }

        /// <summary>
        /// Builds an Order from a closed-trade row, returning null when the offer is unknown. Any
        /// live Order handed out for the same ticket gets its ClosePrice fixed to the close rate
        /// and is then no longer tracked.
        /// </summary>
        private Order ConvertClosedTradeRow(O2GClosedTradeRow row)
        {
            OrderContainer result = new OrderContainer();
            FXCMSymbolInfo info;
            lock (_symbolsToInfo)
            {
                info = _symbolsToInfo.Values.SingleOrDefault(r => r.OfferId == row.OfferID);
                if (info == null)
                {
                    return null;
                }
            }

            int ticket;
            int.TryParse(row.TradeID, out ticket);
            result.Ticket = ticket;
            result.Symbol = info.Symbol;
            result.OpenPrice = row.OpenRate;
            result.OpenTime = row.OpenTime;
            // Close rate and time come from the closed row, so the result is a finished order, not
            // a live quote.
            result.ClosePrice = row.CloseRate;
            result.CloseTime = row.CloseTime;
            result.Lots = row.Amount/(info.ContractSize);

            if (row.BuySell == "B")
            {
                result.Type = Op.OP_BUY;
            }
            else if (row.BuySell == "S")
            {
                result.Type = Op.OP_SELL;
            }

            var customId = ComplexCustomId.FromJson(row.OpenOrderRequestTXT);
            if (customId != null)
            {
                result.Comment = customId.Comment;
                result.MagicNumber = customId.Magic;
            }
            result.Profit = row.GrossPL;
            result.OriginalRow = row;

            // Dead references found on the way are removed too, which keeps the list from growing
            // with collected orders.
            lock (_openedOrders)
            {
                foreach (var reference in _openedOrders.ToList())
                {
                    var order = reference.Target;
                    if (order == null)
                    {
                        _openedOrders.Remove(reference);
                    }
                    else
                    {
                        // When a trade closes, any live Order for that ticket gets its final close
                        // rate and stops receiving quote updates.
                        if (order.Ticket == ticket)
                        {
                            order.ClosePrice = (double)row.CloseRate;
                            _openedOrders.Remove(reference);
                        }
                    }
                }
                // The pass above has already removed every dead reference it met, so this second
                // sweep only catches references collected while the loop ran.
                foreach (var unalive in _openedOrders.ToList().Where(reference => !reference.IsAlive))
                {
                    _openedOrders.Remove(unalive);
                }
            }

            return result;
        }

        /// <summary>
        /// Effective take-profit of an order row. It returns the attached contingent limit order's
        /// rate when there is one, otherwise the row's own Limit field, which can be 0.
        /// </summary>
        private double GetActualTakeProfit(O2GOrderTableRow row)
        {
            // For an order, an attached contingent limit order takes precedence over the Limit
            // field on the order row itself.
            var order = O2GTableHelper.Orders(TableManager).SingleOrDefault(tableRow => DoesOrderTpOrSlForOrder(tableRow, row.OrderID, LimitGroup));
            if (order != null)
            {
                return order.Rate;
            }
            return (double)row.Limit;
        }

        private double GetActualStopLoss(O2GOrderTableRow row)
        {
            // An attached contingent stop order takes precedence over the Stop field on the order
            // row.
            var order = O2GTableHelper.Orders(TableManager).SingleOrDefault(tableRow => DoesOrderTpOrSlForOrder(tableRow, row.OrderID, StopGroups));
            if (order != null)
            {
                return order.Rate;
            }
            return (double)row.Stop;
        }

        /// <summary>
        /// Effective take-profit of a trade. It returns 0 when the trade has no TP order, otherwise
        /// the value from whichever of the trade row and the TP order was updated last.
        /// </summary>
        private double GetActualTakeProfit(O2GTradeTableRow row)
        {
            var tpOrder = GetTpForTrade(row);
            // With no TP order attached, the result is 0 even if row.Limit is non-zero. Callers
            // treat 0 as "no take-profit".
            if (tpOrder == null)
            {
                return default(double);
            }
            // For example, if the trade was last stamped 5 seconds after its TP order, row.Limit
            // is returned. If the TP order was stamped later, for instance right after an edit,
            // tpOrder.Rate is returned.
            DateTime tradeTime;
            lock (_tradeToLastUpdate)
            {
                _tradeToLastUpdate.TryGetValue(row.TradeID, out tradeTime);
            }
            DateTime tpTime;
            lock (_orderIdToLastUpdate)
            {
                _orderIdToLastUpdate.TryGetValue(tpOrder.OrderID, out tpTime);
            }
            // The trade row and its TP order row update at different times. Whichever table was
            // touched last holds the current TP. A trade with no recorded update time gets
            // DateTime.MinValue, so it loses to the order and the order's rate is used. The same
            // holds for an order missing from the map against a recorded trade.
            if (tradeTime > tpTime)
            {
                return row.Limit;
            }
            return tpOrder.Rate;
        }

        /// <summary>
        /// Effective stop-loss of a trade: 0 without an SL order, otherwise the value from the more
        /// recently updated of the trade row and its SL order.
        /// </summary>
        private double GetActualStopLoss(O2GTradeTableRow row)
        {
            var slOrder = GetSlForTrade(row);
            if (slOrder == null)
            {
                return default(double);
            }
            DateTime tradeTime;
            lock (_tradeToLastUpdate)
            {
                _tradeToLastUpdate.TryGetValue(row.TradeID, out tradeTime);
            }
            DateTime slTime;
            lock (_orderIdToLastUpdate)
            {
                _orderIdToLastUpdate.TryGetValue(slOrder.OrderID, out slTime);
            }
            // Same rule as the take-profit lookup: the more recently updated of the trade row and
            // the SL order wins.
            if (tradeTime > slTime)
            {
                return row.Stop;
            }
            return slOrder.Rate;
        }

        /// <summary>
        /// OnConnect and OnDisconnect are raised on the thread that calls Connect or Disconnect.
        /// </summary>
        public event ConnectEventHandler OnConnect;
        public event DisconnectEventHandler OnDisconnect;
        /// <summary>
        /// Raised on the thread pool through FireOnOrderUpdate, so a handler runs after the table
        /// lock it came from has been released.
        /// </summary>
        public event OrderUpdateEventHandler OnOrderUpdate;
        /// <summary>
        /// Raised on the library's callback thread while _changeSessionStatusLocker is held, and
        /// only for instruments in _subscribed.
        /// </summary>
        public event QuoteEventHandler OnQuote;
        public event QuoteHistoryEventHandler OnQuoteHistory;

        public string TempFilesDirectory { get; set; }

        public string ServerName
        {
            get { return "FXCM API"; }
        }

        /// <summary>
        /// Read from the session on each access, so it needs an open session.
        /// </summary>
        public DateTime ServerTime
        {
            get { return _session.getServerTime(); }
        }

        /// <summary>
        /// Does nothing here; the credentials and connection type come from the constructor.
        /// </summary>
        public void Init(string user, string password, string host, int port)
        {
        }

        /// <summary>
        /// All balance properties read the cached account row, so they need Connect first and
        /// reflect the last account change received.
        /// </summary>
        public double AccountBalance
        {
            get { return (double)_tradingAccount.Balance; }
        }

        /// <summary>
        /// Fixed at 0; no credit value is read from the account.
        /// </summary>
        public double AccountCredit
        {
            get { return 0; }
        }

        public double AccountEquity
        {
            get { return (double)_tradingAccount.Equity; }
        }

        public double AccountFreeMargin
        {
            get { return (double)_tradingAccount.UsableMargin; }
        }

        /// <summary>
        /// NaN stands for a leverage value that is not provided by this client.
        /// </summary>
        public double AccountLeverage
        {
            get { return Double.NaN; }
        }

        public double AccountMargin
        {
            get { return (double)_tradingAccount.UsedMargin; }
        }

        public double AccountProfit
        {
            get { return (double)_tradingAccount.GrossPL; }
        }

        public string AccountName
        {
            get { return _tradingAccount.AccountName; }
        }
        /// <summary>
        /// Static, so setting it changes the comparison tolerance for every broker instance at
        /// once, including modify waiters still in flight.
        /// </summary>
        public static double Delta
        {
            set { _delta = value; }
            get { return _delta; }
        }


        /// <summary>
        /// Rebuilds the full order list on each call and picks the entry with the ticket. It
        /// returns null when none matches, and SingleOrDefault throws if two entries share the
        /// ticket.
        /// </summary>
        public Order GetOpenedOrPendingOrder(int ticket)
        {
            var orders = GetOpenedAndPendingOrders();
            return orders.SingleOrDefault(order => order.Ticket == ticket);
        }

        /// <summary>
        /// Places a market or entry order and waits for the server to create it. For example, a buy
        /// limit of 0.1 lots at 1.1000 with TP 1.1100 and no SL sends "LE", side "B", Rate 1.1,
        /// RateLimit 1.11 and no RateStop. The waiter is created with hasTp true and hasSl false,
        /// and the call returns ConvertOrderRow of the new order row. Market orders instead return
        /// ConvertTradeRow of the new trade.
        /// </summary>
        public Order OrderSend(string symbol, Op operation, double lots, double price, int slippage, double stoploss, double takeprofit, string comment, int magic, DateTime expiration)
        {
            _logger.Info("=== ENTER ORDER SEND ===");
            // Declared outside the try so the request stays in scope for the whole call.
            O2GRequest request = null;
            try
            {
                IWaitResponse waiter;
                OrderType orderType;
                lock (_tradingLocker)
                {
                    // On FIFO symbols, a market order opposite to an existing position on the same
                    // symbol is refused, so no hedge is opened.
                    if (IsFifoSymbol(symbol) && IBrokerClientHelper.MarketOps.Contains(operation))
                    {
                        Op oppType;
                        switch (operation)
                        {
                            case Op.OP_BUY:
                                oppType = Op.OP_SELL;
                                break;
                            case Op.OP_SELL:
                                oppType = Op.OP_BUY;
                                break;
                            default:
                                throw new Exception("internal error");
                        }
                        // Converting each trade also registers its Order in _openedOrders, like
                        // any other ConvertTradeRow call. The symbol comparison here ignores case.
                        if (O2GTableHelper.Trades(TableManager).ToList().Select(ConvertTradeRow)
                            .Where(order => order.Symbol.Equals(symbol, StringComparison.InvariantCultureIgnoreCase))
                            .ToList()
                            .Any(row => row.Type == oppType))
                        {
                            throw new Exception("Hedge is prohibited");
                        }
                    }
                    
                    // All request building below happens under _tradingLocker, together with the
                    // waiter registration and the send.
                    var factory = _session.getRequestFactory();
                    string buyOrSell;
                    if (IBrokerClientHelper.BuyOps.Contains(operation))
                    {
                        buyOrSell = "B";
                    }
                    else if (IBrokerClientHelper.SellOps.Contains(operation))
                    {
                        buyOrSell = "S";
                    }
                    else
                    {
                        throw new NotSupportedException();
                    }
                    
                    // Runs before any waiter is created, so an invalid lot size throws without
                    // leaving anything registered.
                    int amount = ConvertLotsToAmount(symbol, lots);
                    
                    FXCMSymbolInfo info;
                    lock (_symbolsToInfo)
                    {
                        // Exact string equality is used here, unlike the case-insensitive
                        // comparison in the hedge check above.
                        info = _symbolsToInfo.Values.SingleOrDefault(pair => pair.Symbol == symbol);
                    }
                    if (info == null)
                    {
                        throw new Exception("Couldn't find symbol info");
                    }

                    // The Op groups from IBrokerClientHelper decide the order kind, and anything
                    // outside them throws before a request is made.
                    if (IBrokerClientHelper.MarketOps.Contains(operation))
                    {
                        orderType = OrderType.Market;
                    }
                    else if (IBrokerClientHelper.LimitOps.Contains(operation))
                    {
                        orderType = OrderType.EntryLimit;
                    }
                    else if (IBrokerClientHelper.StopOps.Contains(operation))
                    {
                        orderType = OrderType.EntryStop;
                    }
                    else
                    {
                        throw new NotSupportedException();
                    }

                    string type;
                    // Maps the order kind to the ForexConnect order type code: "OM" is open
                    // market, "LE" entry limit, "SE" entry stop. ConvertOrderRow maps these same
                    // codes back to Op values, so the two mappings must stay in step.
                    switch (orderType)
                    {
                        case OrderType.Market:
                            type = "OM";
                            break;
                        case OrderType.EntryLimit:
                            type = "LE";
                            break;
                        case OrderType.EntryStop:
                            type = "SE";
                            break;
                        default:
                            throw new NotSupportedException();
                    }

                    // Market orders send no Rate. The price argument is only used for entry
                    // orders.
                    double rate = 0;
                    if (orderType == OrderType.EntryLimit || orderType == OrderType.EntryStop)
                    {
                        rate = price;
                    }
                    
                    var valuesMap = factory.createValueMap();
                    valuesMap.setString(O2GRequestParamsEnum.Command, "CreateOrder");
                    valuesMap.setString(O2GRequestParamsEnum.OrderType, type);
                    // The order is always placed on the single cached trading account chosen in
                    // Connect.
                    valuesMap.setString(O2GRequestParamsEnum.AccountID, _tradingAccount.AccountID);
                    valuesMap.setString(O2GRequestParamsEnum.OfferID, info.OfferId);
                    valuesMap.setString(O2GRequestParamsEnum.BuySell, buyOrSell);

                    // Without an expiry, TimeInForce is left to the server default.
                    if (expiration != DateTime.MinValue && expiration != IBrokerClientHelper.NoDate)
                    {
                        valuesMap.setString(O2GRequestParamsEnum.TimeInForce, TimeInForce.GTD);
                        valuesMap.setString(O2GRequestParamsEnum.ExpireDateTime, expiration.ToString(ExpiryFormat));
                    }

                    // Comment and magic travel to the server as JSON in the CustomID field.
                    // ConvertOrderRow, ConvertTradeRow and ConvertClosedTradeRow read them back
                    // from the request text.
                    var complexId = new ComplexCustomId { Comment = comment, Magic = magic }.ToJson();
                    if (!string.IsNullOrWhiteSpace(complexId))
                    {
                        valuesMap.setString(O2GRequestParamsEnum.CustomID, complexId);
                    }

                    // Amount is in base units, as computed by ConvertLotsToAmount, not in lots.
                    valuesMap.setInt(O2GRequestParamsEnum.Amount, amount);
                    // A zero price, TP or SL means "not set" and the field is omitted from the
                    // request.
                    if (Math.Abs(rate) > Double.Epsilon)
                    {
                        valuesMap.setDouble(O2GRequestParamsEnum.Rate, rate);
                    }
                    
                    // hasTp and hasSl are passed to the waiter as well, so it knows which
                    // protective legs to expect.
                    var hasTp = Math.Abs(takeprofit) > Double.Epsilon;
                    if (hasTp)
                    {
                        valuesMap.setDouble(O2GRequestParamsEnum.RateLimit, takeprofit);
                    }

                    var hasSl = Math.Abs(stoploss) > Double.Epsilon;
                    if (hasSl)
                    {
                        valuesMap.setDouble(O2GRequestParamsEnum.RateStop, stoploss);
                    }

                    request = O2GTableHelper.createAndCheckOrderRequest(factory, valuesMap);

                    // The watch is registered before sending, inside the same lock as the table
                    // handlers, so a fast server reply cannot be missed.
                    switch (orderType)
                    {
                        case OrderType.Market:
                            // Market orders are waited on through the Trades table, because the
                            // result is a trade keyed by the order's request ID.
                            var marketWatch = new WaitOpenTradeResponse(request.RequestID, hasTp, hasSl);
                            waiter = marketWatch;
                            lock (_waitOpenTrades)
                            {
                                _waitOpenTrades.Add(marketWatch);
                            }
                            break;
                        case OrderType.EntryLimit:
                        case OrderType.EntryStop:
                            // Entry orders are waited on through the Orders table, because the
                            // result is a pending order row.
                            var limitOrStopWatch = new WaitOpenOrderResponse(request.RequestID, hasTp, hasSl);
                            waiter = limitOrStopWatch;
                            lock (_waitOpenOrders)
                            {
                                _waitOpenOrders.Add(limitOrStopWatch);
                            }
                            break;
                        default:
                            throw new NotSupportedException();
                    }
                    // Sending inside the lock means no table event caused by this request can run
                    // before the method leaves the lock.
                    _session.sendRequest(request);
                }
                try
                {
                    // The wait happens after the lock is released. The row handlers that complete
                    // the waiter need _tradingLocker, so waiting inside it would only end at the
                    // timeout.
                    if (!waiter.WaitResponse(_waitResponseTimeout))
                    {
                        throw new Exception("Order request timeout");
                    }
                }
                finally
                {
                    // The waiter is removed from both lists. Remove with null is a no-op for the
                    // list it doesn't belong to.
                    lock (_waitOpenOrders)
                    {
                        _waitOpenOrders.Remove(waiter as WaitOpenOrderResponse);
                    }
                    lock (_waitOpenTrades)
                    {
                        _waitOpenTrades.Remove(waiter as WaitOpenTradeResponse);
                    }
                    waiter.Cleanup();
                }
                // Error is filled by onRequestFailed when the server rejects the request ID.
                if (!string.IsNullOrEmpty(waiter.Error))
                {
                    throw new Exception("Server exception: " + waiter.Error);
                }
                Order result;
                switch (orderType)
                {
                    case OrderType.Market:
                        // The row type depends on the order kind: a trade row for market orders
                        // and an order row for entry orders.
                        result = ConvertTradeRow((O2GTradeTableRow) waiter.Row);
                        break;
                    case OrderType.EntryLimit:
                    case OrderType.EntryStop:
                        result = ConvertOrderRow((O2GOrderTableRow)waiter.Row);
                        break;
                    default:
                        throw new NotSupportedException();
                }
                return result;
            }
            finally
            {
                _logger.Trace("=== EXIT ORDER SEND ===");
            }
        }

        /// <summary>
        /// Converts lots to server amount units for the symbol on the cached account, and rejects
        /// amounts below the minimum quantity. For example, with a base unit of 1000 and a minimum
        /// of 1000, 0.001 lots gives 100 and throws "Invalid lot size".
        /// </summary>
        private int ConvertLotsToAmount(string symbol, double lots)
        {
            var settingsProvider = _session.getLoginRules().getTradingSettingsProvider();
            // Unit sizes are looked up per account, so _tradingAccount must be set.
            int baseUnitSize = settingsProvider.getBaseUnitSize(symbol, _tradingAccount);
            int minQuantity = settingsProvider.getMinQuantity(symbol, _tradingAccount);

            // The decimal arithmetic avoids binary rounding before the truncating int cast. For
            // example, a base unit of 1000 and 0.1 lots gives 1000 * 0.1 * 100 = 10000 exactly,
            // where double math could yield 9999.999... and truncate to 9999. Fractions smaller
            // than one unit are dropped, not rounded.
            int amount = (int)((decimal)baseUnitSize * (decimal)lots * 100m);

            if (amount < minQuantity)
            {
                throw new Exception("Invalid lot size");
            }
            return amount;
        }

        /// <summary>
        /// Changes the rate, expiry, TP or SL of a pending order, or the TP or SL of an open trade.
        /// The type must be a pending or a market Op. The method builds one request unit per
        /// changed item, registers a single waiter, sends the units from the thread pool and waits
        /// up to 20 seconds. When nothing differs from the current values it returns at once
        /// without contacting the server.
        /// </summary>
        public void OrderModify(Op type, int ticket, double price, double stoploss, double takeprofit, DateTime expiration)
        {
            try
            {
                WaitModifyOrderResponse result;
                lock (_tradingLocker)
                {
                    _logger.Trace("=== ENTER ORDER MODIFY ===");
                    var factory = _session.getRequestFactory();
                    // The ticket maps to the TradeID string that both order and trade rows carry.
                    string tradeId = ticket.ToString();

                    // Each unit pairs one request with the value a row must later show for that
                    // unit to count as done.
                    var units = new List<ModifyUnit>();

                    bool isExistingTrade;
                    string orderOrOpenOrderId;
                    string offerId;
                    int amount;
                    double actualTp;
                    double actualSl;
                    string buySell;

                    // A pending-order Op means the ticket names a waiting main order; a market Op
                    // means it names an open trade.
                    if (IBrokerClientHelper.LimitAndStops.Contains(type))
                    {
                        isExistingTrade = false;

                        // The main pending order is the one for this ticket without a PrimaryID.
                        // Its contingent TP and SL rows are excluded.
                        var order = O2GTableHelper.Orders(TableManager).SingleOrDefault(row => row.TradeID == tradeId && string.IsNullOrEmpty(row.PrimaryID));
                        if (order == null)
                        {
                            throw new Exception("Order not found: " + ticket);
                        }
                        // With a null trade ID, the conflict check focuses on modify and delete
                        // waiters tied to this order ID.
                        CheckTradeForOperations(null, order.OrderID);
                        
                        // For a pending order, the main order ID is both where TP and SL legs are
                        // looked up and the waiter's MainOrderId.
                        orderOrOpenOrderId = order.OrderID;
                        offerId = order.OfferID;
                        amount = order.Amount;
                        actualTp = GetActualTakeProfit(order);
                        actualSl = GetActualStopLoss(order);
                        buySell = order.BuySell;
                        // A rate or expiry change becomes an EditOrder unit. TP and SL changes are
                        // handled separately below.
                        if (Math.Abs(order.Rate - price) > _delta || order.ExpireDate != expiration)
                        {
                            var requestValues = factory.createValueMap();
                            requestValues.setString(O2GRequestParamsEnum.Command, "EditOrder");
                            requestValues.setString(O2GRequestParamsEnum.OrderID, orderOrOpenOrderId);
                            requestValues.setString(O2GRequestParamsEnum.AccountID, _tradingAccount.AccountID);
                            // The rate is sent even when only the expiry changed, so the edit
                            // always carries the caller's price.
                            requestValues.setDouble(O2GRequestParamsEnum.Rate, price);

                            if (expiration == IBrokerClientHelper.NoDate)
                            {
                                requestValues.setString(O2GRequestParamsEnum.TimeInForce, TimeInForce.GTC);
                            }
                            else
                            {
                                requestValues.setString(O2GRequestParamsEnum.TimeInForce, TimeInForce.GTD);
                                requestValues.setString(O2GRequestParamsEnum.ExpireDateTime, expiration.ToString(ExpiryFormat));
                            }

                            var request = O2GTableHelper.createAndCheckOrderRequest(factory, requestValues);
                            
                            // The unit is confirmed in OrderTableOnRowChanged when the order row's
                            // rate is within _delta of price.
                            units.Add(new ModifyUnit(ModifyItem.Rate, request, price));
                        }
                    }
                    else if (IBrokerClientHelper.MarketOps.Contains(type))
                    {
                        // A market Op means the ticket names an open trade, whose protective legs
                        // are edited while the trade itself stays as it is.
                        isExistingTrade = true;
                        
                        var trade = O2GTableHelper.Trades(TableManager).SingleOrDefault(row => row.TradeID == tradeId);
                        if (trade == null)
                        {
                            throw new Exception("Trade not found: " + ticket);
                        }
                        // With a trade ID, the check covers open, close and modify waiters for
                        // this ticket.
                        CheckTradeForOperations(tradeId, null);
                        
                        // For a trade, TP and SL rows may point at its opening order, so that ID
                        // is used for lookups and as the waiter's MainOrderId.
                        orderOrOpenOrderId = trade.OpenOrderID;
                        offerId = trade.OfferID;
                        amount = trade.Amount;
                        actualTp = GetActualTakeProfit(trade);
                        actualSl = GetActualStopLoss(trade);
                        buySell = trade.BuySell;
                    }
                    else
                    {
                        throw new ArgumentException("Invalid op type: " + type);
                    }
                    // Offer lookup failure throws before any request is built.
                    FXCMSymbolInfo info = GetSymbolInfoByOfferId(offerId);
                    if (info == null)
                    {
                        throw new Exception("Invalid offer id: " + offerId);
                    }
                    // Changes smaller than _delta are ignored. For example, an actual TP of 1.2000
                    // and a requested 1.2000005 differ by 0.0000005, which is not above 0.000001,
                    // so no TP unit is made.
                    bool hasTpChanged = Math.Abs(actualTp - takeprofit) > _delta;
                    bool hasSlChanged = Math.Abs(actualSl - stoploss) > _delta;
                    
                    // These flags mean a TP or SL goes from unset to set, which the FIFO rule
                    // below forbids for open trades.
                    bool isLimitSet = Math.Abs(actualTp) < _delta && Math.Abs(takeprofit) > _delta;
                    bool isSlSet = Math.Abs(actualSl) < _delta && Math.Abs(stoploss) > _delta;
                    // On FIFO accounts an open trade may keep or change existing TP and SL, but
                    // cannot add new ones.
                    if (isExistingTrade && IsFifoSymbol(info.Symbol) && (isLimitSet || isSlSet))
                    {
                        throw new Exception("Failed to modify open order: Cannot add TP or SL due to FIFO rules on the connected FXCM account.");    
                    }

                    // The helper returns null when both old and new values are effectively 0, so
                    // such a change adds no unit.
                    if (hasTpChanged)
                    {
                        var request = CreateChangeTpOrSlRequestForTradeOrOrder(true, isExistingTrade, actualTp, takeprofit,
                            orderOrOpenOrderId,
                            tradeId, offerId, buySell, amount);
                        if (request != null)
                        {
                            units.Add(new ModifyUnit(ModifyItem.TP, request, takeprofit));
                        }
                    }
                    if (hasSlChanged)
                    {
                        var request = CreateChangeTpOrSlRequestForTradeOrOrder(false, 
                            isExistingTrade, 
                            actualSl, stoploss, 
                            orderOrOpenOrderId,
                            tradeId, 
                            offerId, 
                            buySell, 
                            amount);
                        if (request != null)
                        {
                            units.Add(new ModifyUnit(ModifyItem.SL, request, stoploss));
                        }
                    }
                    // Nothing to send, so the method returns without registering a waiter or
                    // waiting.
                    if (units.Count == 0)
                    {
                        return;
                    }

                    // The waiter completes once every unit has a response or an error, according
                    // to WaitModifyOrderResponse.
                    result = new WaitModifyOrderResponse(units, orderOrOpenOrderId, tradeId);
                    
                    lock (_modifyWatches)
                    {
                        // Only one modify per trade or main order may be pending. A second one
                        // fails fast instead of racing the first.
                        if (_modifyWatches.Any(response => response.TradeId == result.TradeId || response.MainOrderId == result.MainOrderId))
                        {
                            throw new Exception("Previous order modification wasn't executed. Please try again later");
                        }

                        _modifyWatches.Add(result);
                    }
                    // Requests are sent off the caller's thread, after the watch is registered, so
                    // every table change they cause finds the watch.
                    ThreadPool.QueueUserWorkItem(state =>
                        {
                            foreach (var unit in result.ModifyUnits)
                            {
                                _session.sendRequest(unit.Request);
                            }
                        });
                }

                try
                {
                    // Waiting outside _tradingLocker lets the order and trade change handlers run
                    // and confirm the units.
                    if (!result.WaitResponse(_waitResponseTimeout))
                    {
                        throw new Exception("Order request timeout");
                    }
                }
                finally
                {
                    lock (_modifyWatches)
                    {
                        // The waiter is removed even on timeout, so a later modify for the same
                        // ticket is no longer blocked by it.
                        _modifyWatches.Remove(result);
                    }
                    result.Cleanup();
                }

                // Errors of all failed units are joined with ";", so two rejected units give one
                // message such as "a;b".
                var errors = result.ModifyUnits.Where(unit => !string.IsNullOrWhiteSpace(unit.Error))
                    .Select(unit => unit.Error).ToList();
                if (errors.Count != 0)
                {
                    throw new Exception("Server exception: " + string.Join(";", errors));
                }
            }
            finally
            {
                _logger.Info("=== EXIT ORDER MODIFY ===");
            }
        }

        /// <summary>
        /// Builds the single request that moves a trade's or order's TP or SL from oldValue to
        /// newValue, using the contingent row found for it. For example, old 0 and new 1.25 for a
        /// TP sends a CreateOrder of the first limit code at 1.25. Old 1.25 and new 0 sends a
        /// DeleteOrder for the existing row. Mismatches between the values and the presence of that
        /// row throw.
        /// </summary>
        private O2GRequest CreateChangeTpOrSlRequestForTradeOrOrder(bool isTp, bool isExistingTrade, double oldValue, double newValue, 
            string orderOrOpenOrderId, string tradeId, string offerId, string buySell, int amount)
        {
            //isTp == true - TP
            //isTp == false - SL
            var factory = _session.getRequestFactory();
            // Despite its name, this holds either the TP or the SL row, chosen by orderType.
            O2GOrderTableRow tpOrder = null;
            var orderType = isTp ? LimitGroup : StopGroups;
            if (isExistingTrade)
            {
                // For a trade, the protective row can be linked through the TradeID or through the
                // opening order ID.
                tpOrder = O2GTableHelper.Orders(TableManager).SingleOrDefault(row => DoesOrderTpOrSlForTrade(row, tradeId, orderOrOpenOrderId, orderType));
            }
            else
            {
                // For a pending order, the protective row must be contingent on the main order
                // itself.
                tpOrder = O2GTableHelper.Orders(TableManager).SingleOrDefault(row => DoesOrderTpOrSlForOrder(row, orderOrOpenOrderId, orderType));
            }

            O2GRequest request = null;
            // Old 0 and new non-zero creates a contingent order. Non-zero to 0 deletes it.
            // Non-zero to non-zero edits its rate. 0 to 0 produces no request.
            if (Math.Abs(oldValue) < _delta && Math.Abs(newValue) > _delta)
            {
                if (tpOrder != null)
                {
                    throw new Exception("Internal error: tpOrder must not exists if tp is not set");
                }
                // The first entry of the group is used: "L" for a take-profit, "S" for a
                // stop-loss.
                var valuesMap = CreateTpOrSlValueMap(tradeId, orderOrOpenOrderId, offerId, buySell, amount, orderType.First(), newValue);
                // The request is only built here. OrderModify sends it later, after the waiter is
                // registered.
                request = O2GTableHelper.createAndCheckOrderRequest(factory, valuesMap);
            }
            else if (Math.Abs(oldValue) > _delta && Math.Abs(newValue) < _delta)
            {
                if (tpOrder == null)
                {
                    throw new Exception("Internal error: tpOrder must exists if tp is set");
                }
                // Deleting the contingent row removes the TP or SL entirely.
                var valuesMap = CreateDeleteOrderValueMap(tpOrder.OrderID);
                request = O2GTableHelper.createAndCheckOrderRequest(factory, valuesMap);
            }
            else if (Math.Abs(oldValue) > _delta && Math.Abs(newValue) > _delta)
            {
                if (tpOrder == null)
                {
                    throw new Exception("Internal error: tpOrder must exists if tp is set");
                }
                // Only the rate of the existing contingent row is changed, and its amount and side
                // stay as they were.
                var valuesMap = ModifyTpOrSlValueMap(tpOrder.OrderID, newValue);
                request = O2GTableHelper.createAndCheckOrderRequest(factory, valuesMap);
            }
            return request;
        }

        /// <summary>
        /// True for rows contingent on the given main order whose type is in the group, such as the
        /// TP or SL leg of a pending order.
        /// </summary>
        private static bool DoesOrderTpOrSlForOrder(O2GOrderTableRow row, string mainOrderId, HashSet<string> orderType)
        {
            return row.ContingentOrderID == mainOrderId && orderType.Contains(row.Type);
        }

        /// <summary>
        /// Used both to find a trade's TP or SL and, in OrderTableOnRowChanged, to find the trade
        /// that a changed contingent row belongs to.
        /// </summary>
        private static bool DoesOrderTpOrSlForTrade(O2GOrderTableRow row, string tradeId, string orderOrOpenOrderId, HashSet<string> orderType)
        {
            // A TP or SL belongs to a trade either through the TradeID or through being contingent
            // on the trade's opening order.
            return (row.TradeID == tradeId || row.ContingentOrderID == orderOrOpenOrderId) && orderType.Contains(row.Type);
        }

        /// <summary>
        /// Value map for a new protective order attached to a trade or a pending order. It carries
        /// the trade ID, the opposite side, the same amount, the contingent link to mainOrderId and
        /// ELSContingencyType.
        /// </summary>
        private O2GValueMap CreateTpOrSlValueMap(string tradeId, string mainOrderId, string offerId,
            string buySell, int amount, string orderType, double rate)
        {
            var valuesMap = _session.getRequestFactory().createValueMap();
            valuesMap.setString(O2GRequestParamsEnum.Command, "CreateOrder");
            valuesMap.setString(O2GRequestParamsEnum.OrderType, orderType);
            valuesMap.setString(O2GRequestParamsEnum.AccountID, _tradingAccount.AccountID);
            // The protective order's trigger price is the requested TP or SL value.
            valuesMap.setDouble(O2GRequestParamsEnum.Rate, rate);
            valuesMap.setString(O2GRequestParamsEnum.TradeID, tradeId);
            valuesMap.setString(O2GRequestParamsEnum.OfferID, offerId);
            // The protective order is on the opposite side of the position it closes.
            valuesMap.setString(O2GRequestParamsEnum.BuySell, OppositeOpTo(buySell));
            valuesMap.setInt(O2GRequestParamsEnum.Amount, amount);
            // The link to the main order lets DoesOrderTpOrSlForOrder and DoesOrderTpOrSlForTrade
            // find this row afterwards.
            valuesMap.setString(O2GRequestParamsEnum.ContingentOrderID, mainOrderId);
            valuesMap.setString(O2GRequestParamsEnum.ContingencyType, ELSContingencyType.ToString());
            return valuesMap;
        }

        /// <summary>
        /// Value map that edits only the rate of an existing order, used for TP and SL rows that
        /// already exist.
        /// </summary>
        private O2GValueMap ModifyTpOrSlValueMap(string orderId, double rate)
        {
            var valuesMap = _session.getRequestFactory().createValueMap();
            valuesMap.setString(O2GRequestParamsEnum.Command, "EditOrder");
            valuesMap.setString(O2GRequestParamsEnum.OrderID, orderId);
            valuesMap.setString(O2GRequestParamsEnum.AccountID, _tradingAccount.AccountID);
            valuesMap.setDouble(O2GRequestParamsEnum.Rate, rate);

            return valuesMap;
        }

        /// <summary>
        /// Closes an open trade and returns it as a closed Order. The call is rejected while other
        /// requests for the ticket are pending. It sends a close request and waits until the trade
        /// has both left the Trades table and appeared in ClosedTrades.
        /// </summary>
        public Order OrderClose(string symbol, int ticket, double volume, double price, int slippage)
        {
            _logger.Info("=== ENTER ORDER CLOSE ===");
            try
            {
                // A close is refused while another open, close, modify or delete is in flight for
                // the same ticket.
                CheckTradeForOperations(ticket.ToString(), null);

                // closedTradeRow is declared here but is only filled after the wait succeeds.
                O2GRequest request;
                O2GClosedTradeRow closedTradeRow;
                WaitCloseTrade closeTrade;
                lock (_tradingLocker)
                {
                    // Volume is in lots and goes through the same conversion and minimum check as
                    // OrderSend.
                    int amount = ConvertLotsToAmount(symbol, volume);
                    request = CreateCloseOrderRequest(symbol, ticket, amount, price, slippage);

                    // The waiter keeps both the trade ID and the close request ID, because the two
                    // table events that complete it use different keys.
                    closeTrade = new WaitCloseTrade(ticket.ToString(), request.RequestID);
                    lock (_waitClosedTrades)
                    {
                        _waitClosedTrades.Add(closeTrade);
                    }

                    // Sent inside the lock so the deletion and closed-row events cannot run before
                    // the waiter exists.
                    _session.sendRequest(request);
                    _logger.Info("Send order close request: " + IBrokerClientHelper.GetShortRequest(request.RequestID));
                }
                try
                {
                    // Waiting outside the lock lets the trade and closed-trade handlers run.
                    if (!closeTrade.WaitResponse(_waitResponseTimeout))
                    {
                        throw new Exception("Order request timeout");
                    }
                }
                finally
                {
                    lock (_waitClosedTrades)
                    {
                        _waitClosedTrades.Remove(closeTrade);
                    }
                    closeTrade.Cleanup();
                }
                // Error is set by onRequestFailed for the close request ID.
                if (!string.IsNullOrEmpty(closeTrade.Error))
                {
                    throw new Exception("Server exception: " + closeTrade.Error);
                }
                // Single throws if the closed trade is not in the table yet. Success is only
                // signalled after the closed row was added, so it is expected to be present.
                closedTradeRow = O2GTableHelper.ClosedTrades(TableManager).Single(row => row.TradeID == closeTrade.TradeId);
                // The conversion also fixes the final ClosePrice on any live Order still tracked
                // for this ticket.
                return ConvertClosedTradeRow(closedTradeRow);
            }
            finally
            {
                _logger.Info("=== EXIT ORDER CLOSE ===");
            }
        }

        /// <summary>
        /// Builds the close request for an open trade. It throws if the ticket is not open, or
        /// under FIFO if it is not the oldest trade on the symbol. The price and slippage arguments
        /// are not placed in the request.
        /// </summary>
        private O2GRequest CreateCloseOrderRequest(string symbol, int ticket, int volume, double price, int slippage)
        {
            // The ticket is compared as a string against TradeID.
            O2GTradeTableRow closableTrade = O2GTableHelper.Trades(TableManager).SingleOrDefault(row => row.TradeID == ticket.ToString());
            if (closableTrade == null)
            {
                throw new Exception("Order is not found");
            }
            // FIFO status is read from the login permissions, so it can differ per symbol.
            bool isFifoSymbol = IsFifoSymbol(symbol);
            if (isFifoSymbol)
            {
                // Under FIFO only the oldest trade on the symbol may be closed. Ties in open time
                // are broken by OpenOrderID.
                var current = O2GTableHelper.Trades(TableManager).ToList()
                    .OrderBy(row => row.OpenTime).ThenBy(row => row.OpenOrderID)
                    .Select(ConvertTradeRow)
                    .Where(order => order.Symbol.Equals(symbol, StringComparison.InvariantCultureIgnoreCase))
                    .ToList().First();
                // For example, if trades 10 and 11 are open on the symbol and 10 opened first,
                // closing 11 throws "Prohibited by FIFO rule".
                if (ticket != current.Ticket)
                {
                    throw new Exception("Prohibited by FIFO rule");
                }
            }
            // The request goes through the same CreateOrder command in both cases, and only the
            // order type and TradeID differ.
            var factory = _session.getRequestFactory();
            var valuesMap = factory.createValueMap();
            valuesMap.setString(O2GRequestParamsEnum.Command, "CreateOrder");

            // FIFO accounts cannot send close-market orders, so an opposite open-market order
            // without a TradeID is sent instead. The server nets it against the oldest position.
            if (isFifoSymbol)
            {
                // An open-market order with no TradeID, so the server decides which position it
                // offsets.
                valuesMap.setString(O2GRequestParamsEnum.OrderType, "OM");
            }
            else
            {
                // A close-market order names the exact trade to close through its TradeID.
                valuesMap.setString(O2GRequestParamsEnum.OrderType, "CM");
                valuesMap.setString(O2GRequestParamsEnum.TradeID, closableTrade.TradeID);
            }
            
            // The account comes from the trade row itself rather than from the cached trading
            // account.
            valuesMap.setString(O2GRequestParamsEnum.AccountID, closableTrade.AccountID);
            valuesMap.setString(O2GRequestParamsEnum.OfferID, closableTrade.OfferID);
            // The close goes on the opposite side of the trade: a buy trade is closed with a sell.
            valuesMap.setString(O2GRequestParamsEnum.BuySell, closableTrade.BuySell.Equals("B")
                ? "S"
                : "B");
            // volume here is already the server amount from ConvertLotsToAmount.
            valuesMap.setInt(O2GRequestParamsEnum.Amount, volume);

            // The close order keeps the opening comment and magic, and is flagged so it is hidden
            // from pending orders.
            var complexId = ComplexCustomId.FromJson(closableTrade.OpenOrderRequestTXT) ?? new ComplexCustomId();
            if (isFifoSymbol)
            {
                complexId.IsFifoCloseOrder = true;
                valuesMap.setString(O2GRequestParamsEnum.CustomID, complexId.ToJson());
            }
            // The request is returned unsent; OrderClose registers the waiter before sending it.
            var request = O2GTableHelper.createAndCheckOrderRequest(factory, valuesMap);

            return request;
        }
        
        /// <summary>
        /// Serialisable payload stored in an order's CustomID, so comment, magic and the FIFO close
        /// flag survive the round trip through the server.
        /// </summary>
        [DataContract]
        public class ComplexCustomId
        {
            /// <summary>
            /// DataMember marks which properties DataContractJsonSerializer writes and reads;
            /// properties without it are left out.
            /// </summary>
            [DataMember]
            public string Comment { get; set; }
            [DataMember]
            public int Magic { get; set; }
            [DataMember]
            public bool IsFifoCloseOrder { get; set; }

            /// <summary>
            /// Unreadable or empty text yields null instead of throwing. Callers treat null as "no
            /// custom ID".
            /// </summary>
            public static ComplexCustomId FromJson(string json)
            {
                if (string.IsNullOrWhiteSpace(json))
                {
                    return null;
                }
                // Any deserialisation failure, such as text written by another program, falls
                // through to the null return below.
                try
                {
                    // The same Encoding.Default is used for reading and writing, so round trips on
                    // one machine match.
                    using (MemoryStream stream1 = new MemoryStream(Encoding.Default.GetBytes(json)))
                    {
                        return ((ComplexCustomId) LazySerializer.Value.ReadObject(stream1));
                    }
                }
                catch
                {
                }
                // Reached for unreadable text, so callers cannot tell a parse failure from an
                // absent ID.
                return null;
            }

            /// <summary>
            /// Serialises this object to JSON text for the CustomID request field.
            /// </summary>
            public string ToJson()
            {
                using (MemoryStream stream = new MemoryStream())
                {
                    LazySerializer.Value.WriteObject(stream, this);
                    // The bytes are decoded with the same Encoding.Default that FromJson uses to
                    // encode.
                    return Encoding.Default.GetString(stream.ToArray());
                }
            }

            /// <summary>
            /// The serializer is built once on first use and reused by every FromJson and ToJson
            /// call.
            /// </summary>
            private static readonly Lazy<DataContractJsonSerializer> LazySerializer =
                new Lazy<DataContractJsonSerializer>(() => new DataContractJsonSerializer(typeof(ComplexCustomId)));
        }

        /// <summary>
        /// Symbol info extended with the instrument name and the server offer ID. The offer ID
        /// links offer-based rows back to symbol names.
        /// </summary>
        private class FXCMSymbolInfo : SymbolInfo
        {
            public string Symbol { get; set; }
            public string OfferId { get; set; }
        }

        /// <summary>
        /// Links a snapshot request ID to the symbol asked for, because the response itself is only
        /// identified by request ID.
        /// </summary>
        private class HistoryRequest
        {
            public string Id { get; set; }
            public string Symbol { get; set; }
        }

        /// <summary>
        /// Listener object registered with the session. Each callback forwards directly to the
        /// matching public method of the broker, so all handling lives in FXCMBroker.
        /// </summary>
        private class FXCMEvents : IO2GSessionStatus, IO2GResponseListener
        {
            private readonly FXCMBroker _broker;

            public FXCMEvents(FXCMBroker broker)
            {
                _broker = broker;
            }

            /// <summary>
            /// Session status changes arrive here on the library's thread, including the Connected
            /// status that Connect is waiting for.
            /// </summary>
            public void onSessionStatusChanged(O2GSessionStatusCode status)
            {
                _broker.onSessionStatusChanged(status);
            }

            public void onLoginFailed(string error)
            {
                _broker.onLoginFailed(error);
            }

            /// <summary>
            /// Request completions, including market data snapshots, are passed on unchanged.
            /// </summary>
            public void onRequestCompleted(string requestId, O2GResponse response)
            {
                _broker.onRequestCompleted(requestId, response);
            }

            public void onRequestFailed(string requestId, string error)
            {
                _broker.onRequestFailed(requestId, error);
            }

            /// <summary>
            /// Table and offer updates are passed on unchanged.
            /// </summary>
            public void onTablesUpdates(O2GResponse data)
            {
                _broker.onTablesUpdates(data);
            }
        }

        /// <summary>
        /// Internal order kind chosen in OrderSend from the Op, and used there to pick the type
        /// code and the waiter kind.
        /// </summary>
        private enum OrderType
        {
            Market = 0,
            EntryLimit = 1,
            EntryStop = 2,
        }

        /// <summary>
        /// Queried from the login rules on every call, so it reflects the permissions of the
        /// current session.
        /// </summary>
        private bool IsFifoSymbol(string symbol)
        {
            // A symbol counts as FIFO whenever closing by market close order is not enabled for
            // it.
            return _session.getLoginRules().getPermissionChecker().canCreateMarketCloseOrder(symbol) !=
                   O2GPermissionStatus.PermissionEnabled;
        }

        /// <summary>
        /// Builds the delete request for a waiting main order with this ticket, and returns it
        /// together with that order row so OrderDelete can register its waiter by OrderID.
        /// Contingent rows and orders in other states are not eligible, and the method throws
        /// "Invalid ticket id" for them.
        /// </summary>
        private Tuple<O2GRequest, O2GOrderTableRow> CreateDeleteTradeRequest(int ticket)
        {
            string tradeId = ticket.ToString();

            // Only a main order in Waiting status for this ticket can be deleted.
            var tpOrder = O2GTableHelper.Orders(TableManager).Where(IsMain).SingleOrDefault(r => r.TradeID == tradeId && r.Status == OrderStatus.Waiting);
            if (tpOrder == null)
            {
                throw new Exception("Delete Pending: Invalid ticket id");
            }

            // Despite its name, tpOrder here holds the main pending order being deleted.
            var valuesMap = CreateDeleteOrderValueMap(tpOrder.OrderID);
            var factory = _session.getRequestFactory();
            if (factory == null)
            {
                throw new Exception("Cannot create request factory");
            }
            var request = O2GTableHelper.createAndCheckOrderRequest(factory, valuesMap);

            // The request is returned unsent, together with the row it targets.
            return new Tuple<O2GRequest, O2GOrderTableRow>(request, tpOrder);
        }

        /// <summary>
        /// Value map that removes one order by ID on the cached trading account. OrderDelete and
        /// the TP or SL removal in CreateChangeTpOrSlRequestForTradeOrOrder both use it.
        /// </summary>
        private O2GValueMap CreateDeleteOrderValueMap(string orderId)
        {
            var factory = _session.getRequestFactory();
            if (factory == null)
            {
                throw new Exception("Cannot create request factory");
            }
            var valuesMap = factory.createValueMap();
            valuesMap.setString(O2GRequestParamsEnum.Command, "DeleteOrder");
            valuesMap.setString(O2GRequestParamsEnum.AccountID, _tradingAccount.AccountID);
            valuesMap.setString(O2GRequestParamsEnum.OrderID, orderId);
            return valuesMap;
        }

        /// <summary>
        /// Cancels a waiting pending order by ticket and waits until its row leaves the Orders
        /// table. Only the ticket decides which order is cancelled; type, symbol, volume and price
        /// are not read.
        /// </summary>
        public void OrderDelete(int ticket, Op type, string symbol, double volume, double price)
        {
            _logger.Info("=== ENTER ORDER DELETE ===");
            try
            {
                // Runs before the lock, so a conflicting request for the same ticket fails fast
                // without building anything.
                CheckTradeForOperations(ticket.ToString(), null);

                WaitDeletePendingOrder result;
                lock (_tradingLocker)
                {
                    // Throws when no waiting main order exists for the ticket, before any waiter
                    // is registered.
                    var deleteRequestAndOrderRow = CreateDeleteTradeRequest(ticket);

                    // The waiter keeps the request ID for onRequestFailed and the order ID for
                    // OrderTableOnRowDeleted.
                    result = new WaitDeletePendingOrder(deleteRequestAndOrderRow.Item1.RequestID, deleteRequestAndOrderRow.Item2.OrderID);

                    lock (_waitDeleteTrades)
                    {
                        _waitDeleteTrades.Add(result);
                    }
                    _logger.Trace("=OrderDelete {2} tradeId: {0}; orderId: {1}"
                        , ticket 
                        , deleteRequestAndOrderRow.Item2.OrderID
                        , IBrokerClientHelper.GetShortRequest(deleteRequestAndOrderRow.Item1.RequestID));
                    // Sent inside the lock, so the row deletion cannot be handled before the
                    // waiter is in the list.
                    _session.sendRequest(deleteRequestAndOrderRow.Item1);
                }
                try
                {
                    // Waiting outside the lock lets OrderTableOnRowDeleted run and complete the
                    // waiter.
                    if (!result.WaitResponse(_waitResponseTimeout))
                    {
                        throw new Exception("Order request timeout");
                    }
                }
                finally
                {
                    lock (_waitDeleteTrades)
                    {
                        _waitDeleteTrades.Remove(result);
                    }
                    result.Cleanup();
                }
                // Error is set by onRequestFailed if the server rejects the delete request.
                if (!string.IsNullOrEmpty(result.Error))
                {
                    throw new Exception("Server exception: " + result.Error);
                }
            }
            finally
            {
                _logger.Info("=== EXIT ORDER DELETE ===");
            }
        }

        /// <summary>
        /// Returns pending orders as well as trades, the same list as GetOpenedAndPendingOrders.
        /// </summary>
        public Order[] GetOpenedOrders()
        {
            return GetOpenedAndPendingOrders();
        }

        /// <summary>
        /// Also searches pending orders, the same as GetOpenedOrPendingOrder.
        /// </summary>
        public Order GetOpenedOrder(int ticket)
        {
            return GetOpenedOrPendingOrder(ticket);
        }

        /// <summary>
        /// Returns closed trades whose close time lies in [from, to], taken from the live table and
        /// the session history. The history lock is held for the whole build, including the
        /// conversions. For example, a trade present in both sources appears once.
        /// </summary>
        public Order[] DownloadOrderHistory(DateTime from, DateTime to)
        {
            lock (_closedTradesHistory)
            {
                // The live table can hold fewer rows than the session history, which is why both
                // are merged.
                var closedTrades = O2GTableHelper.ClosedTrades(TableManager);
                // Rows still in the table are merged with those captured during the session.
                // Duplicates by close order are removed, and the window is inclusive at both ends.
                var result =
                    closedTrades.Union(_closedTradesHistory)
                        .Distinct(CloseTradeByOrderIdEqualityComparer.Default)
                        .Where(row => from <= row.CloseTime && row.CloseTime <= to)
                        .Select(ConvertClosedTradeRow);
                return result.ToArray();
            }
        }

        /// <summary>
        /// Updates Connected on each status change and releases Connect's login wait when the
        /// status becomes Connected. It runs without _changeSessionStatusLocker and does nothing
        /// once the session has been set to null.
        /// </summary>
        public void onSessionStatusChanged(O2GSessionStatusCode status)
        {
            if (_session == null)
            {
                return;
            }
            // Any status other than Connected, including intermediate ones, sets Connected to
            // false.
            Connected = status == O2GSessionStatusCode.Connected;
            if (status == O2GSessionStatusCode.Connected)
            {
                _loginResetEvent.Set();
            }
        }

        /// <summary>
        /// Stores the failure text before releasing the wait, so Connect reads it as soon as
        /// WaitOne returns.
        /// </summary>
        public void onLoginFailed(string error)
        {
            if (_session == null)
            {
                return;
            }
            _loginError = error;
            _loginResetEvent.Set();
        }

        /// <summary>
        /// Handles only market data snapshot replies. Other completed requests are ignored, because
        /// order requests finish through table events instead. The work runs under
        /// _changeSessionStatusLocker so the session cannot be disposed while the reply is read.
        /// </summary>
        public void onRequestCompleted(string requestId, O2GResponse response)
        {
            lock (_changeSessionStatusLocker)
            {
                if (_session == null)
                {
                    return;
                }
                // Other response types fall through the switch and are not processed.
                var type = response.Type;
                switch (type)
                {
                    case O2GResponseType.MarketDataSnapshot:
                        HistoryRequest hr;
                        lock (_historyRequest)
                        {
                            // At most one pending entry is expected per request ID, because each
                            // DownloadDayQuoteHistory call registers a fresh request.
                            hr = _historyRequest.SingleOrDefault(r => r.Id == requestId);
                            // The request is removed whether or not it matched. Unknown snapshot
                            // responses are ignored.
                            _historyRequest.Remove(hr);
                        }
                        if (hr == null)
                            return;
                        // Readers come from the live session, which the lock keeps from being
                        // disposed meanwhile.
                        var readerFactory = _session.getResponseReaderFactory();
                        var reader = readerFactory.createMarketDataSnapshotReader(response);

                        var args = new QuoteHistoryEventArgs { Timeframe = Timeframe.D1, Symbol = hr.Symbol };
                        // Bars use the ask open, high, low and close. Bar i is the reader's row i,
                        // so bar order follows the server's reply.
                        TradingAPI.MT4Server.Bar[] bars = new TradingAPI.MT4Server.Bar[reader.Count];
                        for (int i = 0; i < reader.Count; i++)
                        {
                            TradingAPI.MT4Server.Bar bar = new TradingAPI.MT4Server.Bar
                            {
                                Time = reader.getDate(i),
                                Open = reader.getAskOpen(i),
                                High = reader.getAskHigh(i),
                                Low = reader.getAskLow(i),
                                Close = reader.getAskClose(i),
                                Volume = reader.getVolume(i)
                            };
                            bars[i] = bar;
                        }
                        args.Bars = bars;

                        // Raised on the callback thread while _changeSessionStatusLocker is still
                        // held.
                        OnOnQuoteHistory(args);
                        break;
                }
            }
        }

        /// <summary>
        /// Passes a rejected request's error to any waiter that holds its request ID: open order,
        /// open trade, delete, close and every modify unit. The failure is logged before the lock
        /// so it is recorded even after Disconnect.
        /// </summary>
        public void onRequestFailed(string requestId, string error)
        {
            // The request ID is shortened by IBrokerClientHelper for the log line.
            _logger.Error("@OnRequestFAILED: {0} {1}", IBrokerClientHelper.GetShortRequest(requestId), error);
            lock (_changeSessionStatusLocker)
            {
                if (_session == null)
                {
                    return;
                }
                // Each list is searched separately under its own lock, since a request ID belongs
                // to at most one kind of waiter.
                lock (_waitOpenOrders)
                {
                    var order = _waitOpenOrders.SingleOrDefault(request => request.Id == requestId);
                    if (order != null)
                    {
                        order.SetError(error);
                    }
                }
                lock (_waitOpenTrades)
                {
                    var trade = _waitOpenTrades.SingleOrDefault(request => request.RequestId == requestId);
                    if (trade != null)
                    {
                        trade.SetError(error);
                    }
                }
                lock (_waitDeleteTrades)
                {
                    var delete = _waitDeleteTrades.SingleOrDefault(request => request.Id == requestId);
                    if (delete != null)
                    {
                        delete.SetError(error);
                    }
                }
                lock (_waitClosedTrades)
                {
                    var close = _waitClosedTrades.SingleOrDefault(request => request.CloseOrderRequestId == requestId);
                    if (close != null)
                    {
                        close.SetError(error);
                    }
                }
                lock (_modifyWatches)
                {
                    // Only the unit that sent this request gets the error. The other units of the
                    // same modify still wait for their own outcome.
                    foreach (var unit in _modifyWatches.SelectMany(response => response.ModifyUnits).Where(unit => unit.Request.RequestID == requestId))
                    {
                        unit.SetError(error);
                    }
                }
            }
        }

        /// <summary>
        /// Processes offer updates. Each valid row refreshes the cached quote, raises OnQuote for
        /// subscribed instruments, and moves ClosePrice on live tracked Orders of that instrument.
        /// Any offers reader also releases EnsureTableIsLoaded.
        /// </summary>
        public void onTablesUpdates(O2GResponse data)
        {
            lock (_changeSessionStatusLocker)
            {
                if (_session == null)
                {
                    return;
                }
                // Offers data can arrive both as regular table updates and as the reply to an
                // offers refresh request.
                if (data.Type == O2GResponseType.TablesUpdates || data.Type == O2GResponseType.GetOffers)
                {
                    var factory = _session.getResponseReaderFactory();
                    if (factory == null)
                    {
                        return;
                    }
                    // A reader is produced only when the response holds offer data. Otherwise this
                    // branch does nothing.
                    O2GOffersTableResponseReader offersTableReader = factory.createOffersTableReader(data);
                    if (offersTableReader != null)
                    {
                        // Any offers reader, including a regular update, releases the wait in
                        // EnsureTableIsLoaded.
                        _waitLoadOffersTable.Set();
                        for (int i = 0; i < offersTableReader.Count; i++)
                        {
                            O2GOfferRow offerRow = offersTableReader.getRow(i);
                            // Rows with an invalid ask, bid or time are skipped entirely. Cached
                            // quotes and tracked orders keep their older values.
                            if (offerRow.isAskValid && offerRow.isBidValid && offerRow.isTimeValid)
                            {
                                // A new quote object is built per update, so earlier quotes held
                                // by listeners or GetQuote callers stay unchanged.
                                var quote = new QuoteEventArgs();
                                quote.Ask = (double) offerRow.Ask;
                                quote.Bid = (double) offerRow.Bid;
                                quote.Symbol = offerRow.Instrument;
                                quote.Time = offerRow.Time;

                                lock (_lastQuotes)
                                {
                                    _lastQuotes[quote.Symbol] = quote;
                                }

                                // Unsubscribed instruments still update the cache, so GetQuote and
                                // new trade Orders get current prices.
                                if (_subscribed.Contains(offerRow.Instrument))
                                {
                                    OnOnQuote(quote);
                                }

                                // Live Orders get buy or sell close prices from this quote through
                                // SetCloseFromQuoteForOrder.
                                lock (_openedOrders)
                                {
                                    foreach (var reference in _openedOrders)
                                    {
                                        var order = reference.Target;
                                        if (order != null && string.Equals(quote.Symbol, order.Symbol))
                                        {
                                            SetCloseFromQuoteForOrder(order, quote);
                                        }
                                    }
                                    // Collected Orders are swept after the update, so each quote
                                    // also trims the tracking list.
                                    foreach (var unalive in _openedOrders.ToList().Where(reference => !reference.IsAlive))
                                    {
                                        _openedOrders.Remove(unalive);
                                    }
                                }
                            }
                        }
                    }
                }

                if (data.Type == O2GResponseType.GetClosedTrades || data.Type == O2GResponseType.TablesUpdates)
                {
                    var reader = _session.getResponseReaderFactory().createClosedTradesTableReader(data);
                    if (reader != null)
                    {
                        var closedTradesTable = (O2GOrdersTable)_session.getTableManager().getTable(O2GTableType.Orders);
                    }
                }
            }
        }

        /// <summary>
        /// Sets ClosePrice to the price at which the order would exit now. For example, a buy with
        /// bid 1.1000 and ask 1.1002 gets 1.1000. Orders of any other type are left unchanged.
        /// </summary>
        private static void SetCloseFromQuoteForOrder(Order order, QuoteEventArgs args)
        {
            // A buy is closed at the bid and a sell at the ask.
            if (IBrokerClientHelper.BuyOps.Contains(order.Type))
            {
                order.ClosePrice = args.Bid;
            }
            else if (IBrokerClientHelper.SellOps.Contains(order.Type))
            {
                order.ClosePrice = args.Ask;
            }
        }

        /// <summary>
        /// Each event raiser below checks for subscribers and invokes them synchronously on the
        /// current thread.
        /// </summary>
        private void OnOnConnect(ConnectEventArgs args)
        {
            if (OnConnect != null)
            {
                OnConnect(this, args);
            }
        }

        private void OnOnDisconnect(DisconnectEventArgs args)
        {
            if (OnDisconnect != null)
            {
                OnDisconnect(this, args);
            }
        }

        /// <summary>
        /// Called from onTablesUpdates, so subscribers run while _changeSessionStatusLocker is
        /// held.
        /// </summary>
        private void OnOnQuote(QuoteEventArgs args)
        {
            if (OnQuote != null)
            {
                OnQuote(this, args);
            }
        }

        private void OnOnQuoteHistory(QuoteHistoryEventArgs args)
        {
            if (OnQuoteHistory != null)
            {
                OnQuoteHistory(this, args);
            }
        }

        /// <summary>
        /// Each overload converts its row kind with the matching Convert method and sends the
        /// result through FilterAndFireOrderUpdate.
        /// </summary>
        private void OnOnOrderUpdate(UpdateAction action, O2GClosedTradeRow row)
        {
            OrderUpdateEventArgs args = new OrderUpdateEventArgs();
            args.Order = ConvertClosedTradeRow(row);
            args.Action = action;
            FilterAndFireOrderUpdate(args);
        }

        /// <summary>
        /// ConvertOrderRow can return null for an unknown offer, and the event args then carry a
        /// null Order.
        /// </summary>
        private void OnOnOrderUpdate(UpdateAction action, O2GOrderTableRow row)
        {
            OrderUpdateEventArgs args = new OrderUpdateEventArgs();
            args.Order = ConvertOrderRow(row);
            args.Action = action;
            FilterAndFireOrderUpdate(args);
        }

        private void OnOnOrderUpdate(UpdateAction action, O2GTradeTableRow row)
        {
            OrderUpdateEventArgs args = new OrderUpdateEventArgs();
            args.Order = ConvertTradeRow(row);
            args.Action = action;
            FilterAndFireOrderUpdate(args);
        }

        /// <summary>
        /// Fires every action except PositionModify right away. PositionModify fires only for the
        /// first update of a ticket, or when a tracked field differs from the last fired one. For
        /// example, a trade change that only moves GrossPL is dropped, while a new TP is fired and
        /// stored.
        /// </summary>
        private void FilterAndFireOrderUpdate(OrderUpdateEventArgs args)
        {
            // -1 marks a missing Order in the log lines.
            int ticket = -1;
            if (args.Order != null)
            {
                ticket = args.Order.Ticket;
            }
            _logger.Info("!OrderUpdate START CHECK {0} {1}", args.Action.ToString(), ticket);
            try
            {
                switch (args.Action)
                {
                    case UpdateAction.PositionModify:
                        {
                            OrderUpdateEventArgs lastStatus = new OrderUpdateEventArgs();
                            lock (_lastOrderStatus)
                            {
                                // SingleOrDefault returns null when no status is stored yet for
                                // the ticket. The first modify for a ticket is
                                // stored and always fired. Later ones fire only if a tracked field
                                // changed.
                                lastStatus = _lastOrderStatus.SingleOrDefault(a => a.Order.Ticket == args.Order.Ticket);
                            }
                
                            // The first modify seen for a ticket is stored and fired.
                            if (lastStatus == null)
                            {
                                lock (_lastOrderStatus)
                                {
                                    _lastOrderStatus.Add(args);
                                }
                                FireOnOrderUpdate(args);
                            }
                            else if (!DoesOrdersModifyValuesAreSame(lastStatus.Order, args.Order))
                            {
                                // Replacing the stored entry means the next comparison is made
                                // against the update just fired.
                                lock (_lastOrderStatus)
                                {
                                    _lastOrderStatus.Remove(lastStatus);
                                    _lastOrderStatus.Add(args);
                                }
                                FireOnOrderUpdate(args);
                            }
                        }
                        break;

                    default:
                        // Open, close, fill and pending events are never compared or stored.
                        FireOnOrderUpdate(args);
                        break;
                }
            }
            finally
            {
                _logger.Info("!OnOrderUpdate END CHECK {0} {1}", args.Action.ToString(), ticket);
            }
        }

        /// <summary>
        /// Queues the event to the thread pool. The check for subscribers happens when the task
        /// runs, not when the event is queued.
        /// </summary>
        private void FireOnOrderUpdate(OrderUpdateEventArgs args)
        {
            // Events are raised on the thread pool so handlers never run inside the trading and
            // table locks. Their order is therefore not guaranteed.
            Task.Factory.StartNew(() =>
                {
                    int ticket = -1;
                    if (args.Order != null)
                    {
                        ticket = args.Order.Ticket;
                    }
                    // Logged on the pool thread just before subscribers are invoked.
                    _logger.Info("!OrderUpdate Sending: {0} {1}", args.Action.ToString(), ticket);
                    if (OnOrderUpdate != null)
                    {
                        OnOrderUpdate(this, args);
                    }
                });
        }

        /// <summary>
        /// ClosePrice and Profit are deliberately left out, so quote-driven changes never count as
        /// a modify.
        /// </summary>
        private static bool DoesOrdersModifyValuesAreSame(Order order1, Order order2)
        {
            // Prices, lots and times are compared exactly, without _delta, so even a tiny rate
            // difference counts as a modification.
            if (order1.Comment != order2.Comment)
            {
                return false;
            }
            if (order1.Expiration != order2.Expiration)
            {
                return false;
            }
            if (order1.Lots != order2.Lots)
            {
                return false;
            }
            if (order1.MagicNumber != order2.MagicNumber)
            {
                return false;
            }
            if (order1.OpenPrice != order2.OpenPrice)
            {
                return false;
            }
            if (order1.OpenTime != order2.OpenTime)
            {
                return false;
            }
            if (order1.StopLoss != order2.StopLoss)
            {
                return false;
            }
            if (order1.TakeProfit != order2.TakeProfit)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Builds the symbol map from the offers snapshot received at login, not from later offer
        /// updates. Instruments that appear after login are not added until this runs again.
        /// </summary>
        private void UpdateSymbols()
        {
            // The refresh response comes from the login rules, so the offers table must have been
            // loaded by EnsureTableIsLoaded before this call.
            O2GOffersTableResponseReader offers =
                _session.getResponseReaderFactory()
                    .createOffersTableReader(
                        _session.getLoginRules().getTableRefreshResponse(O2GTableType.Offers));
            var rules = _session.getLoginRules();
            var provider = rules.getTradingSettingsProvider();

            lock (_symbolsToInfo)
            {
                // The map is rebuilt from the login offers snapshot. Instruments are keyed exactly
                // as the server names them.
                _symbolsToInfo.Clear();
                for (int i = 0; i < offers.Count; i++)
                {
                    O2GOfferRow offerRow = offers.getRow(i);
                    FXCMSymbolInfo pair = new FXCMSymbolInfo();
                    pair.OfferId = offerRow.OfferID;
                    pair.Symbol = offerRow.Instrument;
                    // Digits are taken straight from the offer.
                    pair.Digits = offerRow.Digits;
                    // Point is a tenth of the offer's PointSize. For example, a PointSize of
                    // 0.0001 gives a Point of 0.00001.
                    pair.Point = offerRow.PointSize/10d;
                    // ContractSize is the base unit size times 100, so Lots = Amount /
                    // ContractSize. ConvertLotsToAmount multiplies by the same factor. For
                    // example, with a base unit of 1000, ContractSize is 100000, and an amount of
                    // 25000 gives 0.25 lots.
                    pair.ContractSize = provider.getBaseUnitSize(offerRow.Instrument, _tradingAccount)*100;
                    // Min and max quantity are divided by a fixed 100000 rather than by
                    // ContractSize, so these lot limits only match Lots when the base unit size is
                    // 1000.
                    pair.MinQuantity = provider.getMinQuantity(offerRow.Instrument, _tradingAccount)/100000d;
                    pair.MaxQuantity = provider.getMaxQuantity(offerRow.Instrument, _tradingAccount)/100000d;
                    // The lot step is fixed at 0.01 for every instrument.
                    pair.StepQuantity = 0.01;

                    // Dictionary.Add throws if the snapshot lists an instrument twice, so each
                    // instrument key is unique in the map.
                    _symbolsToInfo.Add(offerRow.Instrument, pair);
                }
            }
        }

        /// <summary>
        /// Returns the other side for "B" or "S" and throws ArgumentException for anything else.
        /// </summary>
        private static string OppositeOpTo(string buyOrSell)
        {
            if (buyOrSell != "B" && buyOrSell != "S")
            {
                throw new ArgumentException();
            }
            switch (buyOrSell)
            {
                case "B":
                    return "S";
                default:
                    return "B";
            }
        }

        /// <summary>
        /// Throws with the OperationIsExecting prefix at the first waiter that conflicts with the
        /// given trade or order ID. The lists are checked in this order: open trades, closes,
        /// modifies, deletes. For example, OrderClose for ticket 42 while an OrderModify for 42 is
        /// still waiting finds the modify waiter with TradeId "42" and throws.
        /// </summary>
        private void CheckTradeForOperations(string tradeId, string orderId)
        {

            lock (_waitOpenOrders)
            {
                // This checks _waitOpenTrades while holding the _waitOpenOrders lock, and the next
                // block checks the same list again.
                var requestOrder = _waitOpenTrades.SingleOrDefault(response => response.TradeId == tradeId);
                if (requestOrder != null)
                {
                    throw new Exception(OperationIsExecting + "Open order request for trade id: " + requestOrder.TradeId);
                }
            }

            lock (_waitOpenTrades)
            {
                // Open-trade waiters get their TradeId only once their trade row has arrived, so a
                // ticket is only blocked after that point.
                var trade = _waitOpenTrades.SingleOrDefault(response => response.TradeId == tradeId);
                if (trade != null)
                {
                    throw new Exception(OperationIsExecting + "Open trade request for trade id: " + trade.TradeId);
                }
            }

            lock (_waitClosedTrades)
            {
                // Blocks any second operation on a ticket that is already being closed.
                var closeRequest = _waitClosedTrades.SingleOrDefault(response => response.TradeId == tradeId);
                if (closeRequest != null)
                {
                    throw new Exception(OperationIsExecting + "Close trade request for trade id: " + closeRequest.TradeId);
                }
            }

            lock (_modifyWatches)
            {
                // With a null orderId, any watch whose MainOrderId is null also matches.
                var modifyRequest = _modifyWatches.SingleOrDefault(response => response.TradeId == tradeId || response.MainOrderId == orderId);
                if (modifyRequest != null)
                {
                    throw new Exception(OperationIsExecting + "Modify order trade request for trade id: " +
                                        modifyRequest.TradeId + "; order id: " + orderId);
                }
            }

            lock (_waitDeleteTrades)
            {
                // Matched by order ID only, so a pending delete blocks operations that pass this
                // order's ID.
                var deleteRequest = _waitDeleteTrades.SingleOrDefault(response => response.OrderId == orderId);
                if (deleteRequest != null)
                {
                    throw new Exception(OperationIsExecting + "Delete order trade request for order id: " +
                                        deleteRequest.OrderId);
                }
            }
        }
    }
}
