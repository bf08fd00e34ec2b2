/*
 * Keeps fib-level trade descriptions per fib id, turns unplaced ones into broker pending orders,
 * and follows the resulting orders through broker events and incoming quotes. UpdateFiboTrades and
 * LoadSettings fill _trades and _ranges. PlacePendingsIfNeed queues PlaceOrder calls on the thread
 * pool and, on success, records each order in _ordersNEW under its fib id. Broker order events
 * prune or update both maps, matching orders by ticket or by a generated comment, while OnQuote
 * moves take-profits, cancels B-level pendings on crossings, applies range settings and places
 * pending descriptions for the quote's symbol. Listeners learn of changes through
 * OrdersUpdatedForFib, which carries the fib id, and _trades is saved as XML in the settings
 * directory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using LORRIRIA.Auto_Trading_System;
using LORRIRIA.DataManager;
using LORRIRIA.Helper;
using LORRIRIA.Interfaces;
using LORRIRIA.SettingsManagers;

namespace LORRIRIA.SmartToolsTrading
{
    /// <summary>
    /// Plays three roles: the fib trading API for callers, a quote subscriber registered with the
    /// data manager in the constructor, and a settings manager whose LoadSettings and SaveSettings
    /// persist _trades.
    /// </summary>
    public class SmartFibsTradingManager : ISmartFibsTradingManager, IQuoteSubscriber, ISettingsManager
    {
        private readonly IDataManager _dataManager;
        /// <summary>
        /// Events are attached to the CurrentBroker seen in the constructor, while every order call
        /// reads CurrentBroker anew when it runs.
        /// </summary>
        private readonly IBrokerContainer _broker;

        private const string SettingsFileName = "AutoFibAmountSettings.stt";
        /// <summary>
        /// Full path of the settings file, built from the directory passed to the constructor and
        /// the constant file name.
        /// </summary>
        private readonly string _settingsFullFileName;

        /// <summary>
        /// Set by the first OrderCollectionChenged event, so the reconciliation against the
        /// broker's pendings runs once per instance.
        /// </summary>
        private bool savedPendingsChecked;

        /// <summary>
        /// Per fib id, the level descriptions that are not yet filled or deleted. Entries leave
        /// when their pending is filled, deleted, or missing from the broker at startup. Its lock
        /// also covers _BLevels and shallowLevelPrices.
        /// </summary>
        private readonly Dictionary<string, List<SmartFibTradingLevelDescription>> _trades = new Dictionary<string, List<SmartFibTradingLevelDescription>>();
        /// <summary>
        /// Range settings per fib id, passed to TSHelper.CheckRanges on quotes; LoadSettings stores
        /// a default-constructed RangeSettings for each restored fib.
        /// </summary>
        private readonly Dictionary<string, RangeSettings> _ranges = new Dictionary<string, RangeSettings>();
        private readonly Dictionary<string, List<Order>> _orders = new Dictionary<string, List<Order>>();
        /// <summary>
        /// Last quote price per symbol. CheckLimits is the only writer.
        /// </summary>
        private readonly Dictionary<string, double> previousPrices = new Dictionary<string, double>();

        /// <summary>
        /// One B-level description per fib id, set when UpdateFiboTrades meets a description with
        /// isBLevel and removed by CheckBLevels once price crosses the fib's shallow level.
        /// </summary>
        private readonly Dictionary<string, SmartFibTradingLevelDescription> _BLevels = new Dictionary<string, SmartFibTradingLevelDescription>();
        /// <summary>
        /// Price of the 0.382 level per fib id, paired with _BLevels; CheckBLevels needs both
        /// entries before it tests a crossing.
        /// </summary>
        private readonly Dictionary<string, double> shallowLevelPrices = new Dictionary<string, double>();

        /// <summary>
        /// History per fib id. Only UpdateFiboTrades creates an id's list, and AddToFibLog drops
        /// items for ids without one.
        /// </summary>
        private readonly Dictionary<string, List<FibTradeHistoryItem>> _log = new Dictionary<string, List<FibTradeHistoryItem>>();

        private readonly List<SmartFibDescription> _fibsDescription = new List<SmartFibDescription>();
        
        /// <summary>
        /// Live broker orders per fib id, each with the fib level it came from. Filled from
        /// successful PlaceOrder results and from the startup reconciliation, pruned by close and
        /// delete events.
        /// </summary>
        private readonly Dictionary<string, List<OrderWrappedItem>> _ordersNEW = new Dictionary<string, List<OrderWrappedItem>>();
        /// <summary>
        /// Level sets per symbol, then per fib id, as given to SetFiboDescription. CheckLimits
        /// reads them for take-profit moves and PlacePendingsIfNeed reads the 1.18 level.
        /// </summary>
        private readonly Dictionary<string, Dictionary<string, SmartFibDescription>> _fibsDescriptionNEW = new Dictionary<string, Dictionary<string, SmartFibDescription>>();

        /// <summary>
        /// Prefix of every comment this class puts on an order; AreEqualsFiboComments requires it
        /// at the start of the first comment it compares.
        /// </summary>
        private readonly string _powerFibIdentifier = "Power fibs #";
        

        /// <summary>
        /// Subscribes to broker order events and to quotes before any fib state exists, so handlers
        /// see empty dictionaries until UpdateFiboTrades or LoadSettings runs.
        /// </summary>
        public SmartFibsTradingManager(IDataManager dataManager, IBrokerContainer broker, string settingsDirectory)
        {
            _settingsFullFileName = Path.Combine(settingsDirectory, SettingsFileName);
            _dataManager = dataManager;
            _broker = broker;

            _broker.CurrentBroker.OrderUpdate += CurrentBrokerOnOrderUpdate;
            _broker.CurrentBroker.OrderCollectionChenged += CurrentBroker_OrderCollectionChenged;

            _dataManager.AddSubscriber(this);
        }

        /// <summary>
        /// Reconciles loaded fib trades with the broker's order list on the first collection change
        /// only. Descriptions whose OrderID matches no broker Limit or Stop order are dropped, fib
        /// ids left empty are removed, and _ordersNEW is rebuilt from scratch from the broker
        /// orders that match the remaining descriptions. Example: a fib with tickets 11 and 12,
        /// where the broker only holds pending 11, keeps one description and one wrapped order, and
        /// its id is raised once.
        /// </summary>
        void CurrentBroker_OrderCollectionChenged(object sender, EventArgs e)
        {
            if (savedPendingsChecked) return;
            savedPendingsChecked = true;
            var brokerOrders = Core.GlobalCore.Broker.CurrentBroker.Orders.ToList();
            var brokerPendings = brokerOrders.Where(p => p.Type == EOrderType.Limit || p.Type == EOrderType.Stop).ToList();

            var forRefresh = new List<string>();
            var newOrders = new Dictionary<string, List<OrderWrappedItem>>();

            lock (_trades)
            {
                // Both loops enumerate copies made with ToList because their bodies remove items
                // from the inner list and from _trades itself.
                foreach (var fibTrades in _trades.ToList())
                {
                    foreach (var fibTrade in fibTrades.Value.ToList())
                    {
                        if (brokerPendings.FirstOrDefault(a => a.Ticket == fibTrade.OrderID) == null)
                        {
                            fibTrades.Value.Remove(fibTrade);
                            if (!forRefresh.Contains(fibTrades.Key))
                                forRefresh.Add(fibTrades.Key);
                        }
                    }

                    if (fibTrades.Value.Count == 0)
                    {
                        _trades.Remove(fibTrades.Key);
                        if (!forRefresh.Contains(fibTrades.Key))
                            forRefresh.Add(fibTrades.Key);
                    }

                }

                // Every description still here matched a broker pending above, so each one finds
                // its order again in brokerOrders and gets wrapped with its level number.
                foreach (var fibTrades in _trades)
                {
                    newOrders.Add(fibTrades.Key, new List<OrderWrappedItem>());
                    foreach (var fibTrade in fibTrades.Value)
                    {
                        var order = brokerOrders.FirstOrDefault(a => a.Ticket == fibTrade.OrderID);
                        if (order != null)
                            newOrders[fibTrades.Key].Add(new OrderWrappedItem { Order = order, FibLevel = (decimal)fibTrade.Level.Level});
                    }
                }
            }

            // _ordersNEW is replaced under its own lock after the _trades lock is released, so the
            // two locks are not held together in this handler.
            lock (_ordersNEW)
            {
                _ordersNEW.Clear();
                foreach (var brokerOrder in newOrders)
                {
                    _ordersNEW.Add(brokerOrder.Key, brokerOrder.Value);
                }
            }

            // Update events are raised after all locks are released.
            foreach (var key in forRefresh)
            {
                RaiseOrdersUpdatedForFib(key);
            }
        }

        /// <summary>
        /// Routes broker order events by action. Opened and Activated go to ProcessPendingFilled,
        /// Closed goes to ProcessOrderClosed, and Deleted goes to ProcessPendingClosed. Other
        /// actions are ignored.
        /// </summary>
        private void CurrentBrokerOnOrderUpdate(object sender, OrderUpdateEventArgs args)
        {
            if (args.Action == EUpdateAction.Opened || args.Action == EUpdateAction.Activated)
            {
                ProcessPendingFilled(args.Order);
            }
            else if (args.Action == EUpdateAction.Closed)
                ProcessOrderClosed(args.Order);
            else if (args.Action == EUpdateAction.Deleted)
                ProcessPendingClosed(args.Order);
            else if (args.Action == EUpdateAction.Closed)
                ProcessMarketClosed(args.Order);
        }

        private void processPendingOpen(Order argOrder)
        {
            var ticket = argOrder.Ticket;
            var forRefresh = new List<string>();
            lock (_trades)
            {
                var isFinded = false;
                foreach (var fibTrades in _trades.ToList())
                {
                    if (isFinded)
                        break;
                    foreach (var fibTrade in fibTrades.Value.ToList())
                    {
                        if (fibTrade.OrderID == ticket)
                        {
                            isFinded = true;

                            if (!forRefresh.Contains(fibTrades.Key))
                                forRefresh.Add(fibTrades.Key);
                        }
                    }
                }
            }

            foreach (var key in forRefresh)
            {
                RaiseOrdersUpdatedForFib(key);
            }
        }

        /// <summary>
        /// Handles a filled or activated pending. The matching description is found by comparing
        /// comments rather than tickets. It is logged as Opened and removed from _trades. The
        /// wrapped order in _ordersNEW with the same comment is swapped for the event's order, now
        /// typed Market. CheckLimits then includes that order in its take-profit checks, and
        /// GetFiboRatesLines stops listing it.
        /// </summary>
        private void ProcessPendingFilled(Order argOrder)
        {
            var forRefresh = new List<string>();
            Order order = argOrder;
            // The event's Order object is changed in place here, and that same object is what gets
            // stored in _ordersNEW below.
            order.Type = EOrderType.Market;
            //to market
            var id = string.Empty;

            lock (_trades)
            {
                // The outer loop stops after the first fib with a match, so one fib id is updated
                // per event. Inside that fib, the inner loop does not break, so every description
                // carrying the same comment is logged and removed.
                var isFinded = false;
                foreach (var fibTrades in _trades.ToList())
                {
                    if (isFinded)
                        break;
                    foreach (var fibTrade in fibTrades.Value.ToList())
                    {
                        if (AreEqualsFiboComments(fibTrade.Comment, order.Comment))
                        {
                            fibTrade.OrderID = order.Ticket;
                            id = fibTrades.Key;
                            AddToFibLog(fibTrades.Key, new FibTradeHistoryItem { Comment = order.Comment, TicketNumber = order.Ticket, Time = DateTime.UtcNow, Event = FibTradeEvent.Opened, Level = (decimal)fibTrade.Level.Level });
                            fibTrades.Value.Remove(fibTrade);
                            isFinded = true;
                            if (!forRefresh.Contains(fibTrades.Key))
                                forRefresh.Add(fibTrades.Key);
                        }
                    }
                }
            }

            // id holds the fib id found above. When nothing matched, it stays string.Empty.
            lock (_ordersNEW)
            {
                if (_ordersNEW.ContainsKey(id))
                {
                    foreach (var orderWrappedItem in _ordersNEW[id].ToList())
                    {
                        if (AreEqualsFiboComments(orderWrappedItem.Order.Comment, order.Comment))
                        {
                            orderWrappedItem.Order = order;
                        }
                    }
                }
            }

            foreach (var key in forRefresh)
            {
                RaiseOrdersUpdatedForFib(key);
            }
        }

        /// <summary>
        /// Handles a Closed event by ticket. The order is removed from every fib's list in
        /// _ordersNEW, ids left empty are dropped, and an update is raised for each touched id. No
        /// history is written and _trades is not touched. A null order is ignored.
        /// </summary>
        private void ProcessOrderClosed(Order argsOrder)
        {
            if (argsOrder == null)
                return;

            var ticket = argsOrder.Ticket;
            var forRefresh = new List<string>();
           
            lock (_ordersNEW)
            {
                foreach (var orderWrappedItems in _ordersNEW.ToList())
                {
                    foreach (var orderWrappedItem in orderWrappedItems.Value.ToList())
                    {
                        if (orderWrappedItem.Order.Ticket == ticket)
                        {
                            orderWrappedItems.Value.Remove(orderWrappedItem);
                            if (!forRefresh.Contains(orderWrappedItems.Key))
                                forRefresh.Add(orderWrappedItems.Key);
                        }
                    }
                    // An id whose list becomes empty is removed entirely, so GetFiboRatesLines
                    // returns nothing for it and ClearFiboTrades treats it as having no orders.
                    if (orderWrappedItems.Value.Count == 0)
                    {
                        _ordersNEW.Remove(orderWrappedItems.Key);
                        if (!forRefresh.Contains(orderWrappedItems.Key))
                            forRefresh.Add(orderWrappedItems.Key);
                    }
                }
            }

            foreach (var key in forRefresh)
            {
                RaiseOrdersUpdatedForFib(key);
            }

        }

        /// <summary>
        /// Handles a Deleted event by ticket. Descriptions with that ticket are removed from
        /// _trades. The wrapped order is removed from _ordersNEW, and each removal is logged as
        /// Closed with the wrapped order's level. Ids emptied in either map are dropped.
        /// </summary>
        private void ProcessPendingClosed(Order argsOrder)
        {
            var ticket = argsOrder.Ticket;
            var forRefresh = new List<string>();

            lock (_trades)
            {
                foreach (var fibTrades in _trades.ToList())
                {
                    foreach (var fibTrade in fibTrades.Value.ToList())
                    {
                        if (fibTrade.OrderID == ticket)
                        {
                            fibTrades.Value.Remove(fibTrade);
                            if (!forRefresh.Contains(fibTrades.Key))
                                forRefresh.Add(fibTrades.Key);
                        }
                    }
                    if (fibTrades.Value.Count == 0)
                    {
                        _trades.Remove(fibTrades.Key);
                        if (!forRefresh.Contains(fibTrades.Key))
                            forRefresh.Add(fibTrades.Key);
                    }
                }
            }

            // Collects the ids changed in _ordersNEW; these are the ids raised once the lock is
            // released.
            var newLogItems = new List<string>();

            lock (_ordersNEW)
            {
                foreach (var orderWrappedItems in _ordersNEW.ToList())
                {
                    foreach (var orderWrappedItem in orderWrappedItems.Value.ToList())
                    {
                        if (orderWrappedItem.Order.Ticket == ticket)
                        {
                            orderWrappedItems.Value.Remove(orderWrappedItem);
                            if (!newLogItems.Contains(orderWrappedItems.Key))
                                newLogItems.Add(orderWrappedItems.Key);
                            AddToFibLog(orderWrappedItems.Key, new FibTradeHistoryItem
                                                                   {
                                                                       Comment = orderWrappedItem.Order.Comment,
                                                                       Event = FibTradeEvent.Closed,
                                                                       TicketNumber = orderWrappedItem.Order.Ticket,
                                                                       Level = orderWrappedItem.FibLevel,
                                                                       Time = DateTime.UtcNow
                                                                   });
                        }
                    }
                    if (orderWrappedItems.Value.Count == 0)
                    {
                        _ordersNEW.Remove(orderWrappedItems.Key);
                        if (!newLogItems.Contains(orderWrappedItems.Key))
                            newLogItems.Add(orderWrappedItems.Key);
                    }
                }
            }

            foreach (var key in newLogItems)
            {
                RaiseOrdersUpdatedForFib(key);
            }
        }

        private void ProcessMarketClosed(Order argsOrder)
        {
                var comment = argsOrder.Comment;

                lock (_ordersNEW)
                {
                    foreach (var orderWrappedItems in _ordersNEW.ToList())
                    {
                        foreach (var orderWrappedItem in orderWrappedItems.Value.ToList())
                        {
                            if (AreEqualsFiboComments(orderWrappedItem.Order.Comment, comment))
                            {
                                AddToFibLog(orderWrappedItems.Key,
                                            new FibTradeHistoryItem
                                                {
                                                    Comment = orderWrappedItem.Order.Comment,
                                                    Event = FibTradeEvent.Closing,
                                                    TicketNumber = orderWrappedItem.Order.Ticket,
                                                    Level = orderWrappedItem.FibLevel,
                                                    Time = DateTime.UtcNow
                                                });
                                orderWrappedItems.Value.Remove(orderWrappedItem);
                                break;
                            }
                        }
                        if (orderWrappedItems.Value.Count == 0)
                            _ordersNEW.Remove(orderWrappedItems.Key);
                    }
                }
        }

        /// <summary>
        /// Raised with a fib id whenever that fib's descriptions, orders or placement state change.
        /// Handlers run on whichever thread raises it, including thread-pool work items queued by
        /// PlacePendingsIfNeed and CheckBLevels.
        /// </summary>
        public event EventHandler<EventArgs<string>> OrdersUpdatedForFib;

        /// <summary>
        /// Stores or replaces the level set for a fib id under its symbol. The list is copied, but
        /// the level objects are shared with the caller. A fib id later given under another symbol
        /// is added there, and its entry under the earlier symbol stays.
        /// </summary>
        public void SetFiboDescription(string smartFibId, string symbol,List<SmartFibLevel> description)
        {
            lock (_fibsDescriptionNEW)
            {
                var value = new SmartFibDescription {FibId = smartFibId, Symbol = symbol, Levels = description.ToList()};

                if (_fibsDescriptionNEW.ContainsKey(symbol))
                {
                    if (_fibsDescriptionNEW[symbol].ContainsKey(smartFibId))
                    {
                        _fibsDescriptionNEW[symbol][smartFibId] = value;
                    }
                    else
                    {
                        _fibsDescriptionNEW[symbol].Add(smartFibId, value);
                    }
                }
                else
                {
                    _fibsDescriptionNEW.Add(symbol, new Dictionary<string, SmartFibDescription>());
                    _fibsDescriptionNEW[symbol].Add(smartFibId, value);
                }
            }
        }

        /// <summary>
        /// Replaces a fib's trade descriptions and range settings, then may place pendings at once.
        /// First the fib's existing broker pendings are deleted. Then _trades and the B-level state
        /// are rewritten, the ranges are replaced and listeners are notified. Last, if a last quote
        /// exists for the first description's symbol and the ranges allow it, PlacePendingsIfNeed
        /// runs at that price.
        /// </summary>
        public void UpdateFiboTrades(List<SmartFibTradingLevelDescription> orders, List<SmartFibLevel> levels, string smartFibID, RangeSettings rangeSettings)
        {
            // Deletes are only queued here, and the fib's _ordersNEW entry stays in place.
            // ProcessPendingClosed removes those entries once the broker reports each order
            // deleted.
            ClearPendingsForFib(smartFibID);
            
            lock (_trades)
            {
                _trades.Remove(smartFibID);
                var newValue = new List<SmartFibTradingLevelDescription>();

                foreach (var tradeDesc in orders)
                {
                    // Only the last B-level description in the list remains in _BLevels for this
                    // fib. Like any other description, it is also added to newValue.
                    if (tradeDesc.isBLevel)
                    {
                        if (_BLevels.ContainsKey(smartFibID))
                            _BLevels[smartFibID] = tradeDesc;
                        else
                            _BLevels.Add(smartFibID, tradeDesc);
                        // levels is null when called from LoadSettings. Restored B-levels then get
                        // no shallow price, and CheckBLevels skips them until a call supplies
                        // levels.
                        if (levels != null)
                        {
                            // Converting the double to decimal keeps 15 significant digits, so a
                            // stored 0.382 becomes exactly 0.382m and compares equal to the
                            // literal.
                            var shallowLevel = levels.FirstOrDefault(a => (decimal) a.Level == 0.382m);

                            if (shallowLevel != null)
                            {
                                if (shallowLevelPrices.ContainsKey(smartFibID))
                                    shallowLevelPrices[smartFibID] = shallowLevel.Price;
                                else
                                    shallowLevelPrices.Add(smartFibID, shallowLevel.Price);
                            }
                        }
                    }
                    newValue.Add(tradeDesc);
                }

                _trades.Add(smartFibID, newValue);

                // Existing history is kept when a fib's trades are replaced; only a new fib id
                // gets an empty list.
                if (!_log.ContainsKey(smartFibID))
                    _log.Add(smartFibID, new List<FibTradeHistoryItem>());

            }

            // _ranges is written under its own lock after the _trades lock is released.
            lock (_ranges)
            {
                _ranges.Remove(smartFibID);
                _ranges.Add(smartFibID, rangeSettings);
            }
            
            RaiseOrdersUpdatedForFib(smartFibID);

            // The symbol and quote come from the first description. With an empty orders list,
            // processing ends here after the event has been raised.
            var one = orders.FirstOrDefault();
            if (one == null)
                return;

            var symbol = one.FibTrade.Symbol;
            var lastPrice = _dataManager.TryGetLastQuote(symbol);
            // Without a last quote, or with one lacking a symbol, nothing is placed now, and
            // placement waits for OnQuote.
            if (lastPrice == null || string.IsNullOrEmpty(lastPrice.Symbol))
                return;

            // With Is24 set, CheckRanges is skipped and allTimesAllowed stays true. Otherwise
            // CheckRanges decides from the time, day and price ranges, using the core's
            // timezone-adjusted clock rather than a quote time.
            var allTimesAllowed = true;
            if(!rangeSettings.Is24)
            {
                var forex = Core.GlobalCore.TimeNowAdjustedToTimezone;
                bool isCheckedTime;
                TSHelper.CheckRanges(rangeSettings.TimeFrequency.ToList(), rangeSettings.DaysFrequency.ToList(), rangeSettings.PriceFrequency.ToList(), forex.TimeOfDay, forex.DayOfWeek, lastPrice.Price, out isCheckedTime, out allTimesAllowed);
            }
            if(allTimesAllowed)
                PlacePendingsIfNeed(smartFibID, orders, lastPrice.Price, lastPrice.PipSize);
        }

        /// <summary>
        /// Returns (fib level, rate) pairs for the fib's wrapped orders that are still Limit or
        /// Stop. Orders retyped Market by ProcessPendingFilled drop out. The list is built under
        /// the _ordersNEW lock and returned as a new list.
        /// </summary>
        public List<KeyValuePair<decimal,double>> GetFiboRatesLines(string smartFibID)
        {
            lock (_ordersNEW)
            {
                var result = new List<KeyValuePair<decimal, double>>();
                if (!_ordersNEW.ContainsKey(smartFibID))
                    return result;

                foreach (var orderWrappedItem in _ordersNEW[smartFibID].ToList())
                {
                    if (orderWrappedItem.Order.Type == EOrderType.Limit || orderWrappedItem.Order.Type == EOrderType.Stop)
                    {
                        result.Add(new KeyValuePair<decimal, double>(orderWrappedItem.FibLevel, orderWrappedItem.Order.Rate));
                    }
                }
                return result;
            }
        }

        public List<KeyValuePair<decimal, double>> GetFiboMarketOrders(string smartFibID)
        {
            lock (_trades)
            {
                return new List<KeyValuePair<decimal, double>>();
            }
        }

        /// <summary>
        /// Returns a new list. The description objects in it are the live ones that placement and
        /// level updates change.
        /// </summary>
        public List<SmartFibTradingLevelDescription> GetFiboTrades(string smartFibID)
        {
            lock (_trades)
            {

                if (!_trades.ContainsKey(smartFibID))
                    return new List<SmartFibTradingLevelDescription>();
                return _trades[smartFibID].ToList();
            }
        }

        /// <summary>
        /// Removes the fib's descriptions and queues deletion of its pendings. Range settings are
        /// dropped only when the fib has no wrapped orders. A fib that still holds orders keeps its
        /// ranges, so the second pass in OnQuote can still close those orders.
        /// </summary>
        public void ClearFiboTrades(string smartFibID)
        {
            lock (_trades)
            {
                _trades.Remove(smartFibID);
            }

            ClearPendingsForFib(smartFibID);

            lock (_ranges)
            {
                // Locks are taken _ranges first, then _ordersNEW, the same order OnQuote uses in
                // its final block.
                lock (_ordersNEW)
                {
                    if(!_ordersNEW.ContainsKey(smartFibID))
                    {
                        _ranges.Remove(smartFibID);
                    }
                }
            }
            RaiseOrdersUpdatedForFib(smartFibID);
        }

        /// <summary>
        /// Teardown for a removed drawing. Pendings are queued for deletion, and the fib's entries
        /// in _ordersNEW, _ranges and _trades are dropped at once without waiting for broker
        /// events. _BLevels, shallowLevelPrices, the history and the level description are not
        /// touched here.
        /// </summary>
        public void FiboDrawingRemoved(string smartFibID)
        {
            ClearPendingsForFib(smartFibID);
            lock (_ordersNEW)
            {
                _ordersNEW.Remove(smartFibID);
            }
            lock (_ranges)
            {
                _ranges.Remove(smartFibID);
            }
            lock (_trades)
            {
                _trades.Remove(smartFibID);
            }
            RaiseOrdersUpdatedForFib(smartFibID);
        }

        /// <summary>
        /// True while the fib has an entry in _trades, even an empty list.
        /// </summary>
        public bool IsFiboTradesExist(string smartFibID)
        {
            lock (_trades)
            {
                return _trades.ContainsKey(smartFibID);
            }
        }

        /// <summary>
        /// Applies moved fib levels to the fib's descriptions, matching them by level number. For
        /// each description whose level price changed, the price, SL, TP and AB distance are
        /// recomputed from the new set. For a fib other than the current one, changed descriptions
        /// are marked unplaced with OrderID -1 so a later quote places them again, and only its
        /// pendings are deleted. For the current fib, everything is cleared with ClearFiboTrades.
        /// Returns whether any price changed.
        /// </summary>
        public bool UpdateFiboLevels(List<SmartFibLevel> newLevels, string smartFibID, double lastPriceForSecurity, bool isCurrentFib)
        {
            lock (_trades)
            {
                if (!_trades.ContainsKey(smartFibID))
                    return false;

                var fibTrades = _trades[smartFibID];

                var isRateUpdate = false;
                var isUpdeted = false;

                foreach (var order in fibTrades)
                {
                    // Both level numbers are cast to decimal so they compare at 15 significant
                    // digits. Prices are compared the same way just below, so differences beyond
                    // that precision count as unchanged.
                    var newLevel = newLevels.FirstOrDefault(p => (decimal)p.Level == (decimal)order.Level.Level);
                    if (newLevel != null && (decimal) newLevel.Price != (decimal) order.Level.Price)
                    {
                        isRateUpdate = true;
                        order.Level.Price = newLevel.Price;
                        order.FibTrade.SL = SmartFibTradingHelper.CalculateNewSL(newLevels, order.SLOffset);
                        order.FibTrade.TP = SmartFibTradingHelper.CalculateNewTP(newLevels, newLevel, order.TPOffset);
                        order.ABDistance = SmartFibTradingHelper.CalculateABDistance(newLevels);
                        if (!isCurrentFib)
                        {
                            order.Placed = false;
                            isUpdeted = true;
                            order.OrderID = -1;
                        }
                    }
                }
                // Listeners are notified while the _trades lock is still held.
                if (isUpdeted)
                {
                    RaiseOrdersUpdatedForFib(smartFibID);
                }
                if (isRateUpdate)
                {
                    // ClearFiboTrades takes the _trades lock again on this same thread. C# lock is
                    // re-entrant, so this does not block.
                    if(isCurrentFib)
                        ClearFiboTrades(smartFibID);
                    else
                        ClearPendingsForFib(smartFibID);
                }
                return isRateUpdate;
            }
        }


        /// <summary>
        /// Case-insensitive match against the symbol of any description in any fib.
        /// </summary>
        public bool IsSymbolWatching(string symbol)
        {
            lock (_trades)
            {
                return _trades.Any(p => p.Value.Any(q => q.FibTrade.Symbol.Equals(symbol, StringComparison.InvariantCultureIgnoreCase)));
            }
        }

        /// <summary>
        /// Per-quote processing for the quote's symbol: take-profit moves on filled orders, B-level
        /// crossings, range checks that can close a fib's orders, and placement of unplaced
        /// descriptions. A second pass covers fibs that have no matching descriptions but still
        /// hold orders and range settings.
        /// </summary>
        public void OnQuote(QuoteData quote)
        {
            // The previous price is read before CheckLimits runs; CheckLimits stores the new
            // price, and quotes for a new symbol are recorded on first sight.
            var previousPrice = 0.0;
            lock (previousPrices)
            {
                previousPrices.TryGetValue(quote.Symbol, out previousPrice);
            }
            CheckLimits(quote);
            var processedKeys = new List<string>();
            lock (_trades)
            {
               // _BLevels and shallowLevelPrices are changed under _trades in UpdateFiboTrades.
               CheckBLevels(previousPrice, quote);
               // A fib is selected when any of its descriptions uses the quote's symbol, so a fib
               // with an empty description list is never selected here.
               foreach (var fibTrades in _trades.Where(p => p.Value.Any(q => q.FibTrade.Symbol.Equals(quote.Symbol, StringComparison.InvariantCultureIgnoreCase))).ToList())
               {
                    processedKeys.Add(fibTrades.Key);
                    // With no range settings, or with Is24 set, isTimeAllowed stays false and
                    // allTimesAllowed stays true. Orders are then left alone and pendings may be
                    // placed.
                    var isTimeAllowed = false;
                    var allTimesAllowed = true;
                    RangeSettings rangeSettings = null;
                    // The _ranges lock is nested inside the _trades lock here.
                    lock (_ranges)
                    {
                        if (_ranges.ContainsKey(fibTrades.Key))
                            rangeSettings = _ranges[fibTrades.Key];
                    }
                    if (rangeSettings != null && !rangeSettings.Is24)
                    {

                        TSHelper.CheckRanges(rangeSettings.TimeFrequency.ToList(), rangeSettings.DaysFrequency.ToList(), rangeSettings.PriceFrequency.ToList(), quote.Date.TimeOfDay, quote.Date.DayOfWeek, quote.Price, out isTimeAllowed, out allTimesAllowed);
                    }
                    // When CheckRanges reports isTimeAllowed, all of the fib's orders are taken
                    // out of _ordersNEW together with its range settings. Market orders are then
                    // closed and the others deleted on the thread pool.
                    if(isTimeAllowed)
                    {
                        List<Order> orders;
                        lock (_ordersNEW)
                        {
                            if (!_ordersNEW.ContainsKey(fibTrades.Key))
                                orders = new List<Order>();
                            else
                            {
                                orders = _ordersNEW[fibTrades.Key].Select(a => a.Order).ToList();
                                _ordersNEW.Remove(fibTrades.Key);
                                _ranges.Remove(fibTrades.Key);
                            }
                        }
                        foreach (var order in orders)
                        {
                            // Each queued work item captures its own order.
                            var orderToClose = order;
                            // Broker calls are queued so the quote thread does not wait on them.
                            // Their results are not checked.
                            ThreadPool.QueueUserWorkItem(state =>
                            {
                                if (orderToClose.Type == EOrderType.Market)
                                    _broker.CurrentBroker.CloseOrder(OrderToOrderSymbolBrokerFormat(orderToClose));
                                else
                                    _broker.CurrentBroker.DeleteOrder(OrderToOrderSymbolBrokerFormat(orderToClose));
                            });
                        }

                    }
                    // The two outputs are tested separately, so one quote can both close a fib's
                    // orders and place new pendings for it.
                    if (allTimesAllowed)
                    {
                        // Passes the live description list; PlacePendingsIfNeed iterates a copy
                        // but sets Placed on the shared description objects.
                        PlacePendingsIfNeed(fibTrades.Key, fibTrades.Value, quote.Price, quote.PipSize);
                    }
               }
            }

            // Second pass for fibs of this symbol that the first loop did not handle, that have
            // range settings and still own orders, such as fibs cleared by ClearFiboTrades while
            // orders were live. Fibs with Is24 set are skipped.
            lock (_ranges)
            {
                lock (_ordersNEW)
                {
                    // Keys handled in the first pass are excluded, so no fib is range-checked
                    // twice for one quote.
                    var rangesForProcess = _ranges.Where(p => p.Value.Symbol.Equals(quote.Symbol, StringComparison.InvariantCultureIgnoreCase) && !processedKeys.Contains(p.Key) && _ordersNEW.ContainsKey(p.Key)).ToList();
                    if (rangesForProcess.Count != 0)
                    {
                        foreach (var rangeItem in rangesForProcess)
                        {
                            var rangeSettings = rangeItem.Value;
                            if (rangeSettings.Is24)
                                continue;
                            var isTimeAllowed = false;
                            var allTimesAllowed = true;

                            TSHelper.CheckRanges(rangeSettings.TimeFrequency.ToList(), rangeSettings.DaysFrequency.ToList(), rangeSettings.PriceFrequency.ToList(), quote.Date.TimeOfDay, quote.Date.DayOfWeek, quote.Price, out isTimeAllowed, out allTimesAllowed);
                            if (isTimeAllowed)
                            {
                                if (!_ordersNEW.ContainsKey(rangeItem.Key))
                                    return;

                                var orders = _ordersNEW[rangeItem.Key].Select(a => a.Order).ToList();
                                _ordersNEW.Remove(rangeItem.Key);
                                _ranges.Remove(rangeItem.Key);
                                foreach (var order in orders)
                                {
                                    var orderToClose = order;
                                    ThreadPool.QueueUserWorkItem(state =>
                                    {
                                        if (orderToClose.Type == EOrderType.Market)
                                            _broker.CurrentBroker.CloseOrder(OrderToOrderSymbolBrokerFormat(orderToClose));
                                        else
                                            _broker.CurrentBroker.DeleteOrder(OrderToOrderSymbolBrokerFormat(orderToClose));
                                    });
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Turns each unplaced description into one broker order per broker ID. For a B-level, the
        /// rate is the level price moved ten pips toward the 1.18 level, or left at the level price
        /// if the move would reach or pass that price. Otherwise,
        /// SmartFibTradingHelper.GetRateCondition computes it from the 5-percent flag, the last
        /// price, the level price and the AB distance. Each order is typed Limit or Stop from the
        /// last price, tagged with a new comment and placed on the thread pool. Placed is set at
        /// once, so later quotes skip the description while the request runs.
        /// </summary>
        public void PlacePendingsIfNeed(string fibID, List<SmartFibTradingLevelDescription> trades, double lastPrice, double pipSize)
        {
            var raiseUpdate = false;
            foreach (var tradeDesc in trades.ToList())
            {
                if (!tradeDesc.Placed)
                {
                    double rateCondition = default(double);
                    if (tradeDesc.isBLevel)
                    {
                        // diff is ten pip sizes; for example, a pipSize of 0.0001 gives a diff of
                        // 0.001.
                        var diff = pipSize*10;
                        double TPLevel = 0d;
                        // Searches every symbol's level sets for this fib id and takes the first
                        // one that has a 1.18 level. If none is found, TPLevel stays 0.
                        lock (_fibsDescriptionNEW)
                        {
                            var notfinded = true;
                            foreach (var fibsDescriptionValue in _fibsDescriptionNEW.Values.ToList())
                            {
                                if (notfinded)
                                {
                                    foreach (var keyValuePair in fibsDescriptionValue)
                                    {
                                        if (keyValuePair.Key == fibID)
                                        {
                                            var level = keyValuePair.Value.Levels.FirstOrDefault(a => (decimal)a.Level == 1.18m);
                                            if (level != null)
                                            {
                                                TPLevel = level.Price;
                                                notfinded = false;
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        var pending = tradeDesc.Level.Price;
                        var result = pending;
                        // Example: a buy at level price 1.2000 with diff 0.0010 and a 1.18 price
                        // of 1.2050 gives 1.2010 < 1.2050, so the rate is 1.2010. With a 1.18
                        // price of 1.2005 the rate stays 1.2000. With TPLevel left at 0, a buy is
                        // never moved, and a sell is moved whenever its level price exceeds diff.
                        if (SmartFibTradingHelper.GetOrderFromFibtrade(tradeDesc.FibTrade).Side == EOrderSide.Buy)
                        {
                            if (pending + diff < TPLevel)
                                result = pending + diff;
                        }
                        else
                        {
                            if (pending - diff > TPLevel)
                                result = pending - diff;
                        }
                        rateCondition = result;
                    }
                    else
                    {
                        rateCondition = SmartFibTradingHelper.GetRateCondition(
                            tradeDesc.Use5PercentRule ? 5 : 0, lastPrice,
                            tradeDesc.Level.Price, tradeDesc.ABDistance);
                    }

                    // With an empty BrokerIDs list no order is sent, but the description is still
                    // marked Placed below.
                    foreach (var brokerID in tradeDesc.BrokerIDs)
                    {
                        var order = SmartFibTradingHelper.GetOrderFromFibtrade(tradeDesc.FibTrade);
                        order.BrokerID = brokerID;
                        order.Rate = rateCondition;
                        // Example: a buy with last price 1.2050 and rate 1.2010 sits below the
                        // market, so it is a Limit; a rate of 1.2080 makes it a Stop. Sells mirror
                        // this. A rate equal to the last price becomes a Stop on either side.
                        if (order.Side == EOrderSide.Buy)
                            order.Type = lastPrice > order.Rate ? EOrderType.Limit : EOrderType.Stop;
                        else
                            order.Type = lastPrice < order.Rate ? EOrderType.Limit : EOrderType.Stop;
                        // The fresh comment ties the broker order back to this description. The
                        // success path below copies the broker's returned comment into the
                        // description, and ProcessPendingFilled then matches on it.
                        order.Comment = GetFiboComment();

                        // Logged as Placed before the request is sent; the outcome is logged later
                        // as Placing or Canceled.
                        AddToFibLog(fibID, new FibTradeHistoryItem {Comment = order.Comment,Time = DateTime.UtcNow,Event = FibTradeEvent.Placed, Level = (decimal)tradeDesc.Level.Level });

                        var currentTrade = tradeDesc;
                        // Runs on a thread-pool thread and captures order, fibID and currentTrade,
                        // so the result is applied to this exact description.
                        ThreadPool.QueueUserWorkItem(state =>
                                                         {
                                                             var result = _broker.CurrentBroker.PlaceOrder(OrderToOrderSymbolBrokerFormat(order));
                                                             // On failure, the description is removed only while
                                                             // its OrderID is -1. A description that already
                                                             // received a ticket through another broker ID's
                                                             // order is kept.
                                                             if (result.Obj == null || !result.State)
                                                             {
                                                                 lock (_trades)
                                                                 {
                                                                     if (_trades.ContainsKey(fibID) && currentTrade.OrderID == -1)
                                                                         _trades[fibID].Remove(currentTrade);
                                                                 }
                                                                 // A level number of 0 is reported and stored as
                                                                 // 0.236, both in the history and in the error text.
                                                                 var level = (decimal)currentTrade.Level.Level;
                                                                 if (level == default(decimal))
                                                                     level = 0.236m;

                                                                 AddToFibLog(fibID, new FibTradeHistoryItem { Comment = order.Comment, Time = DateTime.UtcNow, Event = FibTradeEvent.Canceled , Level = level});
                                                                 RaiseOrdersUpdatedForFib(fibID);

                                                                 // The error message shows the level to three
                                                                 // decimals together with the broker's message text.
                                                                 MessageBoxHelper.ShowError("Can't place Order on level " + level.ToString("N3")
                                                                                            + "; Message from broker " + result.Msg, "Error:");
                                                             }
                                                             else
                                                             {
                                                                 // The wrapped order, its Placing history item and
                                                                 // the description's new ticket and comment are all
                                                                 // written while the _ordersNEW lock is held.
                                                                 lock (_ordersNEW)
                                                                 {
                                                                     if (!_ordersNEW.ContainsKey(fibID))
                                                                         _ordersNEW.Add(fibID, new List<OrderWrappedItem>());
                                                                     _ordersNEW[fibID].Add(new OrderWrappedItem { Order = result.Obj, FibLevel = currentTrade.Level.Level == default(double) ? 0.236m : (decimal)currentTrade.Level.Level  });
                                                                     AddToFibLog(fibID, new FibTradeHistoryItem
                                                                                            {
                                                                                                Comment = order.Comment,
                                                                                                TicketNumber = result.Obj.Ticket,
                                                                                                Time = DateTime.UtcNow,
                                                                                                Event = FibTradeEvent.Placing,
                                                                                                Level = (decimal)currentTrade.Level.Level
                                                                                            });
                                                                     // The ticket lets ProcessPendingClosed find this
                                                                     // description on delete, and the comment lets
                                                                     // ProcessPendingFilled find it on fill.
                                                                     currentTrade.OrderID = result.Obj.Ticket;
                                                                     currentTrade.Comment = result.Obj.Comment;
                                                                     RaiseOrdersUpdatedForFib(fibID);
                                                                 }
                                                             }
                                                        });
                    }
                    raiseUpdate = true;
                    tradeDesc.Placed = true;
                }
            }

            // One notification after the loop covers every description marked Placed. The work
            // items send their own notifications when each result arrives.
            if (raiseUpdate)
                RaiseOrdersUpdatedForFib(fibID);
        }

        /// <summary>
        /// Returns a copy of the fib's history, or an empty list for an unknown id.
        /// </summary>
        public List<FibTradeHistoryItem> GetLog(string smartFibID)
        {
            lock (_log)
            {
                return _log.ContainsKey(smartFibID)? _log[smartFibID].ToList() : new List<FibTradeHistoryItem>();
            }
        }

        /// <summary>
        /// Queues deletion of the fib's non-market orders and logs every recorded order as Closed,
        /// market ones included. The fib's _ordersNEW entry is left in place, to be pruned by
        /// Deleted events or by the caller.
        /// </summary>
        private void ClearPendingsForFib(string smartFibID)
        {
            List<Order> orders;
            lock (_ordersNEW)
            {
                if (!_ordersNEW.ContainsKey(smartFibID))
                    orders = new List<Order>();
                else
                    orders = _ordersNEW[smartFibID].Select(a => a.Order).ToList();
            }
            foreach (var order in orders)
            {
                var orderToDelete = order;
                AddToFibLog(smartFibID, new FibTradeHistoryItem {Comment = orderToDelete.Comment, Event = FibTradeEvent.Closed, TicketNumber = orderToDelete.Ticket, Time = DateTime.UtcNow});
                ThreadPool.QueueUserWorkItem(state =>
                                {
                                    // Market orders are skipped here; only pendings are sent to
                                    // DeleteOrder.
                                    if(orderToDelete.Type != EOrderType.Market)
                                        _broker.CurrentBroker.DeleteOrder(OrderToOrderSymbolBrokerFormat(orderToDelete));
                                });
            }
        }

        /// <summary>
        /// Cancels a B-level pending when price crosses the fib's 0.382 price. For a buy, the
        /// previous price must be above it and the new price at or below it; for a sell, the
        /// reverse. Example: a buy with shallow price 1.1000, previous 1.1003 and new 1.0999
        /// triggers. A symbol's first quote never triggers, because OnQuote then passes 0. Runs
        /// under the _trades lock, which covers _BLevels and shallowLevelPrices.
        /// </summary>
        private void CheckBLevels(double prevPrice, QuoteData quote)
        {
            if (prevPrice > 0)
            {
                var bLevelsPending =
                    _BLevels.Where(q => q.Value.FibTrade.Symbol.Equals(quote.Symbol, StringComparison.InvariantCultureIgnoreCase)).ToList();
                var bordersForOpening = new List<SmartFibTradingLevelDescription>();
                foreach (var bLevel in bLevelsPending)
                {
                    var opened = false;
                    var keyValue = bLevel.Key;
                    var shallowPrice = 0d;
                    if(shallowLevelPrices.TryGetValue(keyValue, out shallowPrice))
                    {
                        if (bLevel.Value.FibTrade.Side == EOrderSide.Buy)
                        {
                            if (prevPrice > shallowPrice && quote.Price <= shallowPrice)
                                opened = true;
                        }
                        else if (bLevel.Value.FibTrade.Side == EOrderSide.Sell)
                        {
                            if (prevPrice < shallowPrice && quote.Price >= shallowPrice)
                                opened = true;
                        }
                        if (opened)
                        {
                            bordersForOpening.Add(bLevel.Value);
                        }
                    }
                }
                // A triggered fib's B-level and shallow price are removed before its order is
                // looked up, so each crossing fires once per B-level set by UpdateFiboTrades.
                lock(_ordersNEW)
                {
                    foreach (var fibTrade in bordersForOpening)
                    {
                        var currentTrade = fibTrade;
                        _BLevels.Remove(currentTrade.FibID);
                        shallowLevelPrices.Remove(currentTrade.FibID);
                        if (_ordersNEW.ContainsKey(currentTrade.FibID))
                        {
                            var orders = _ordersNEW[currentTrade.FibID].ToList();

                            var orderForRemove = orders.FirstOrDefault(a => a.Order.Ticket == currentTrade.OrderID);
                            if (orderForRemove != null)
                            {
                                orders.Remove(orderForRemove);
                                // The delete and the update event both run on the thread pool, and
                                // only when the order has not become Market by then.
                                ThreadPool.QueueUserWorkItem(state =>
                                {
                                    if (orderForRemove.Order.Type != EOrderType.Market)
                                    {
                                        _broker.CurrentBroker.DeleteOrder(OrderToOrderSymbolBrokerFormat(orderForRemove.Order));
                                        RaiseOrdersUpdatedForFib(currentTrade.FibID);
                                    }
                                });
                            }

                        }
                    }
                }
            }
        }

        /// <summary>
        /// Records the quote as the symbol's previous price and, from the second quote on, moves
        /// take-profits of filled fib orders. For each fib of the symbol that has market orders,
        /// isPiceCrossing is first tested with target 1.27 and the 0.786 price; if it holds and a
        /// 1.27 level exists, TP becomes the 1.27 price. Otherwise the 0.860 price is tested with
        /// target 1.18, and TP becomes the 1.18 price. Changed orders are sent with ModifyOrder on
        /// the thread pool.
        /// </summary>
        private void CheckLimits(QuoteData quote)
        {
            var previousPrice = 0.0;
            lock (previousPrices)
            {
                // A symbol's first quote only records the price, since there is nothing yet to
                // compare it with.
                if (!previousPrices.TryGetValue(quote.Symbol, out previousPrice))
                {
                    previousPrices.Add(quote.Symbol, quote.Price);
                    return;
                }
                else
                    previousPrices[quote.Symbol] = quote.Price;
            }

            Dictionary<string, SmartFibDescription> description = null;
            // Processing ends here for symbols without any level sets from SetFiboDescription.
            lock (_fibsDescriptionNEW)
            {
                if (!_fibsDescriptionNEW.ContainsKey(quote.Symbol))
                    return;
                description = _fibsDescriptionNEW[quote.Symbol];
            }
            

            var updateTP = new List<Order>();
            lock (_ordersNEW)
            {
                foreach (var fibBoards in description.ToList())
                {
                    if (_ordersNEW.ContainsKey(fibBoards.Key))
                    {
                        var fibDescription = fibBoards.Value;
                        foreach (var orderWrappedItem in _ordersNEW[fibBoards.Key].Where(a => a.Order != null && a.Order.Type == EOrderType.Market).ToList())
                        {
                            // Tried first. The 1.18 target with the 0.860 price is used whenever
                            // this test fails, including when the 0.786 level is missing.
                            decimal currentTPLevel = 1.270m;
                            var fibLevel786 = fibDescription.Levels.FirstOrDefault(a => (decimal)a.Level == 0.786m);
                            if (fibLevel786 != null && orderWrappedItem.isPiceCrossing(previousPrice, quote.Price, currentTPLevel, fibLevel786.Price))
                            {
                                var fibLevel127 = fibDescription.Levels.FirstOrDefault(a => (decimal)a.Level == currentTPLevel);
                                if (fibLevel127 != null)
                                {
                                    // The stored order object carries the new TP before the broker
                                    // confirms the modification.
                                    orderWrappedItem.Order.TP = fibLevel127.Price;
                                    updateTP.Add(orderWrappedItem.Order);
                                }
                            }
                            else
                            {
                                currentTPLevel = 1.180m;
                                var fibLevel860 = fibDescription.Levels.FirstOrDefault(a => (decimal) a.Level == 0.860m);
                                if (fibLevel860 != null &&
                                    orderWrappedItem.isPiceCrossing(previousPrice, quote.Price, currentTPLevel,
                                                                    fibLevel860.Price))
                                {
                                    var fibLevel118 = fibDescription.Levels.FirstOrDefault(a => (decimal) a.Level == currentTPLevel);
                                    if (fibLevel118 != null)
                                    {
                                        orderWrappedItem.Order.TP = fibLevel118.Price;
                                        updateTP.Add(orderWrappedItem.Order);
                                    }
                                }

                            }
                        }
                    }
                }
            }

            foreach (var order in updateTP)
            {
                var orderToModify = order;
                ThreadPool.QueueUserWorkItem(state =>
                                                 {
                                                     _broker.CurrentBroker.ModifyOrder(orderToModify);
                                                 });
            }
        }

        /// <summary>
        /// Appends under the _log lock, and only when the fib already has a history list.
        /// </summary>
        private void AddToFibLog(string smartFibID, FibTradeHistoryItem histItem)
        {
            lock (_log)
            {
                if(_log.ContainsKey(smartFibID))    
                    _log[smartFibID].Add(histItem);
            }
        }

        /// <summary>
        /// Rewrites the order's Symbol in place to the account's spelling and returns the same
        /// object, so any stored reference to that order also carries the broker-format symbol
        /// afterwards. Null passes through.
        /// </summary>
        private Order OrderToOrderSymbolBrokerFormat(Order order)
        {
            if (order == null)
                return null;

            order.Symbol = SymbolToBrokerFormat(order.Symbol);
            return order;
        }

        /// <summary>
        /// Uses the default account, or the first account if none is marked default. A symbol
        /// already in the account's allowed list is returned as it is. Otherwise the result is the
        /// first allowed symbol that CurrencyHelper.AreSymbolsEqual accepts, or null if there is
        /// none. With no account at all, the symbol is returned unchanged.
        /// </summary>
        private static string SymbolToBrokerFormat(string symbol)
        {
            var account = Core.GlobalCore.Broker.CurrentBroker.Accounts.FirstOrDefault(p => p.IsDefault);
            if (account == null)
                account = Core.GlobalCore.Broker.CurrentBroker.Accounts.FirstOrDefault();

            if (account != null && !account.AccountInfo.AllowedSymbols.Contains(symbol))
            {
                return account.AccountInfo.AllowedSymbols.FirstOrDefault(p => Helpers.CurrencyHelper.AreSymbolsEqual(p, symbol));
            }

            return symbol;
        }

        /// <summary>
        /// The delegate is copied before the null check, so a handler removed in between cannot
        /// lead to a call on null.
        /// </summary>
        private void RaiseOrdersUpdatedForFib(string e)
        {
            var handler = OrdersUpdatedForFib;
            if (handler != null)
                handler(this, new EventArgs<string>(e));
        }

        /// <summary>
        /// Each call returns the prefix followed by a new random id, so two orders placed together
        /// get different comments.
        /// </summary>
        private string GetFiboComment()
        {
            return _powerFibIdentifier + GenerateId();
        }

        /// <summary>
        /// The first 13 characters of a GUID string are 8 hex digits, a hyphen and 4 more hex
        /// digits; removing the hyphen leaves 12 hex digits.
        /// </summary>
        private string GenerateId()
        {
            return Guid.NewGuid().ToString().Substring(0, 13).Replace("-", string.Empty);
        }

        /// <summary>
        /// True only when both comments are non-empty, the first starts with the prefix, and the
        /// two are identical. The == comparison is ordinal and case-sensitive.
        /// </summary>
        private bool AreEqualsFiboComments(string comment1, string comment2)
        {
            if(string.IsNullOrEmpty(comment1) || string.IsNullOrEmpty(comment2))
                return false;

            return comment1.IndexOf(_powerFibIdentifier) == 0 && comment1 == comment2;
        }


        /// <summary>
        /// Restores saved descriptions by passing each saved fib through UpdateFiboTrades with no
        /// levels and a default RangeSettings. Placement may therefore run at once for unplaced
        /// descriptions when a last quote exists. Any exception, whether from reading, parsing or
        /// that processing, ends the loop silently and keeps the fibs restored so far.
        /// </summary>
        public void LoadSettings()
        {
            if (File.Exists(_settingsFullFileName))
            {
                try
                {
                    var values = SerializerHelper.XmlDeserialize<List<ValuesPairItem<string, List<SmartFibTradingLevelDescription>>>>(File.ReadAllText(_settingsFullFileName));
                    foreach (var stringFibItemse in values)
                    {
                        UpdateFiboTrades(stringFibItemse.Value, null, 
                            stringFibItemse.Key, new RangeSettings());
                    }
                }
                catch (Exception)
                {
                    
                }
            }
            
        }

        /// <summary>
        /// Serializes every fib's descriptions as key/value pairs and writes them to the settings
        /// file. Any exception from serializing or writing is caught and ignored.
        /// </summary>
        public void SaveSettings()
        {
            string result = string.Empty;
            try
            {
                var values = new List<ValuesPairItem<string, List<SmartFibTradingLevelDescription>>>();
                foreach (var keyValuePair in _trades)
                {
                    values.Add(new ValuesPairItem<string, List<SmartFibTradingLevelDescription>>
                                   {
                                       Key = keyValuePair.Key,
                                       Value = keyValuePair.Value
                                   });
                }
                result = SerializerHelper.XmlSerialize(values);
                File.WriteAllText(_settingsFullFileName, result);
            }
            catch(Exception)
            {}
        }
    }
}
