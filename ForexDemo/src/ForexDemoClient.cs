/*
 * Simulates a broker account on top of an IDataFeed, keeping every order and balance change in
 * memory. Each feed quote with a non-null payload gets a random 2.5 to 3.5 pip spread and is
 * cached. It then drives ProcessPriceChanged, which triggers or expires pending orders, reprices
 * market orders, closes them on stop loss or take profit and recomputes equity and margin. Open
 * and pending orders sit in _orders until closed, then move to _ordersHistory; the balance is
 * debited OpenPrice × Lots when a position opens and credited its profit when it closes. Connect
 * must run before quotes or history bars arrive, because it attaches the feed handlers.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using LORRIRIA.Helpers;
using LORRIRIA.Interfaces;
using TradingAPI.MT4Server;
using Order = TradingAPI.MT4Server.Order;
using QuoteEventArgs = TradingAPI.MT4Server.QuoteEventArgs;
using OrderUpdateEventArgs = TradingAPI.MT4Server.OrderUpdateEventArgs;
using SymbolInfo = LORRIRIA.Interfaces.SymbolInfo;

namespace ForexDemo
{
    /// <summary>
    /// Implements IBrokerClient without a remote server: the Init and Subscribe members have empty
    /// bodies, and all trading state changes come from the order methods and the feed handlers
    /// below.
    /// </summary>
    public class ForexDemoClient : IBrokerClient
    {
        /// <summary>
        /// Supplies prices, pip sizes, the allowed symbol list and day bars; this client only reads
        /// from it and subscribes to its events.
        /// </summary>
        private readonly IDataFeed _dataFeed;

        public event ConnectEventHandler OnConnect;
        public event DisconnectEventHandler OnDisconnect;
        public event QuoteEventHandler OnQuote;
        public event QuoteHistoryEventHandler OnQuoteHistory;
        public event OrderUpdateEventHandler OnOrderUpdate;

        /// <summary>
        /// Built from _unixBeginEpocheYear, so it is midnight on 1 January 1970. Together with
        /// DateTime.MinValue it is one of the two expiration values that skip every expiry check.
        /// </summary>
        public DateTime UnixBeginEpocheTime
        {
            get { return new DateTime(_unixBeginEpocheYear, 1, 1); }
        }

        public string TempFilesDirectory { get; set; }

        public string ServerName
        {
            get; private set;
        }

        /// <summary>
        /// Reports the local UTC clock rather than any time carried by the feed's quotes.
        /// </summary>
        public DateTime ServerTime
        {
            get { return DateTime.UtcNow; }
        }

        public double AccountBalance
        {
            get; private set;
        }

        public double AccountCredit
        {
            get; private set;
        }

        public double AccountEquity
        {
            get; private set;
        }

        public double AccountFreeMargin
        {
            get; private set;
        }

        public double AccountLeverage
        {
            get; private set;
        }

        public double AccountMargin
        {
            get; private set;
        }

        public double AccountProfit
        {
            get; private set;
        }

        public string AccountName
        {
            get; private set;
        }

        public bool Connected
        {
            get; private set;
        }

        public string User
        {
            get; private set;
        }
        public string[] Symbols
        {
            get; private set;
        }

        public BrokerClientRestrictions Restrictions
        {
            get; private set;
        }

        /// <summary>
        /// Last quote per symbol. FeedOnOnQuote overwrites an entry on every tick, while GetQuote
        /// only adds a symbol that is missing; every access holds a lock on this dictionary.
        /// </summary>
        private readonly Dictionary<string, QuoteData> _quotecache = new Dictionary<string, QuoteData>();
        /// <summary>
        /// Open market orders and untriggered pending orders. Order types Buy and Sell mark market
        /// positions; any other type is treated as pending.
        /// </summary>
        private readonly List<Order> _orders = new List<Order>();
        /// <summary>
        /// Closed positions, deposit records and pending orders cancelled for lack of funds. Orders
        /// removed by OrderDelete or by expiry are not added here.
        /// </summary>
        private readonly List<Order> _ordersHistory = new List<Order>();
        /// <summary>
        /// Maps each id returned by the feed's GetHistory to the request that produced it, so
        /// DataFeedOnOnBars can tell which symbol a bars response belongs to.
        /// </summary>
        private readonly Dictionary<Guid, ChartSelection> _requestst = new Dictionary<Guid, ChartSelection>();
        private int _unixBeginEpocheYear = 1970;
        /// <summary>
        /// Per-symbol profit conversion factors, computed once by GetTransferRate and kept across
        /// Disconnect and ClearCache.
        /// </summary>
        private readonly Dictionary<string, double> _transferRate = new Dictionary<string, double>();
        /// <summary>
        /// Per-symbol margin conversion factors filled by GetMarginTransferRate; like
        /// _transferRate, nothing in this class clears it.
        /// </summary>
        private readonly Dictionary<string, decimal> _marginTransferRate = new Dictionary<string, decimal>();

        public ForexDemoClient(IDataFeed feed, string serverName, double accountBalance, string accountName, string user)
        {
            _dataFeed = feed;
            ServerName = serverName;
            AccountBalance = accountBalance;
            AccountName = accountName;
            User = user;
            // Symbols holds only the names the feed allows, and OrderSend rejects any symbol that
            // is not in this array.
            Symbols = feed.AllowedSymbols.Select(p => p.Name).ToArray();
            AccountEquity = AccountBalance; // Because we don't have active orders
            AccountFreeMargin = AccountBalance;
        }

        /// <summary>
        /// Sets Connected and attaches the two feed handlers before raising OnConnect, so a handler
        /// of OnConnect can already expect quotes to arrive.
        /// </summary>
        public void Connect()
        {
            Connected = true;
            _dataFeed.OnQuote += FeedOnOnQuote;
            _dataFeed.OnBars += DataFeedOnOnBars;
            if (OnConnect != null)
                OnConnect(this, new ConnectEventArgs());
        }

        /// <summary>
        /// Detaches from the feed first, so no quote can repopulate the cleared collections. It
        /// drops every open, pending and historical order but leaves AccountBalance and the rate
        /// caches as they are; OnDisconnect receives null event args.
        /// </summary>
        public void Disconnect()
        {
            _dataFeed.OnQuote -= FeedOnOnQuote;
            _dataFeed.OnBars -= DataFeedOnOnBars;
            lock (_quotecache)
                _quotecache.Clear();
            lock (_orders)
                _orders.Clear();
            lock (_ordersHistory)
                _ordersHistory.Clear();
            Connected = false;
            if (OnDisconnect != null)
                OnDisconnect(this, null);
        }

        public void Subscribe(string symbol)
        {
        }

        public void Subscribe(string[] symbols)
        {
        }

        public void Unsubscribe(string symbol)
        {
        }

        /// <summary>
        /// Serves from the cache when it can and otherwise asks the feed for its last price,
        /// returning null if the feed has none. A price fetched this way keeps the feed's own ask;
        /// only FeedOnOnQuote applies the synthetic spread.
        /// </summary>
        public QuoteEventArgs GetQuote(string symbol)
        {
            lock (_quotecache)
            {
                if (_quotecache.ContainsKey(symbol))
                    return new QuoteEventArgs
                    {
                        Ask = _quotecache[symbol].AskPrice,
                        Bid = _quotecache[symbol].BidPrice,
                        Symbol = _quotecache[symbol].Symbol,
                        Time = _quotecache[symbol].Date
                    };
            }

            // The feed call runs outside the lock, so another thread may cache the symbol in the
            // meantime; the second check keeps that entry and does not throw on a duplicate key.
            QuoteData q = _dataFeed.GetLastPrice(symbol);
            if (q == null)
                return null;
            lock (_quotecache)
            {
                if (!_quotecache.ContainsKey(symbol))
                {
                    _quotecache.Add(symbol, q);
                }
            }
            return new QuoteEventArgs
            {
                Ask = q.AskPrice,
                Bid = q.BidPrice,
                Symbol = q.Symbol,
                Time = q.Date
            };
        }

        /// <summary>
        /// The request is recorded in _requestst so the later OnBars event can be matched to this
        /// symbol; the bars arrive through OnQuoteHistory, not as a return value.
        /// </summary>
        public void DownloadDayQuoteHistory(string symbol, short count)
        {
            // Holding the lock across GetHistory and Add makes a bars event raised on another
            // thread wait until the id is registered. Dictionary.Add throws if the feed returns an
            // id that is already pending.
            lock (_requestst)
            {
                ChartSelection cs = new ChartSelection
                {
                    Symbol = symbol,
                    Interval = 1,
                    Periodicity =  EPeriodicity.Day,
                    BarsAmount = count
                };
                Guid id = _dataFeed.GetHistory(cs);
                _requestst.Add(id, cs);
            }
        }

        public void ClearCache()
        {
            lock (_quotecache)
                _quotecache.Clear();
        }

        /// <summary>
        /// Derives precision from the feed's pip size. A point is a tenth of a pip, and Digits is
        /// the digit count of 1/point minus one: a pip of 0.0001 gives a point of 0.00001, the
        /// inverse prints as 100000 and Digits is 5, while a pip of 0.01 gives Digits 3. Lot limits
        /// are fixed at 0.01 to 10000 in steps of 0.01.
        /// </summary>
        public SymbolInfo GetSymbolInfo(string symbol)
        {
            double pip = _dataFeed.GetPipSize(symbol);
            double point = pip / 10;
            decimal d = 1 / (decimal)point;
            return new SymbolInfo
            {
                Point = point,
                Digits = d.ToString(CultureInfo.InvariantCulture).Length - 1,
                ContractSize = GetContractSize(symbol),
                MaxQuantity = 10000,
                MinQuantity = 0.01,
                StepQuantity = 0.01
            };
        }

        public void Init(string user, string password, string host, int port)
        {
        }

        /// <summary>
        /// Returns a copy taken under the lock, so callers can enumerate it while quote processing
        /// adds or removes orders.
        /// </summary>
        public Order[] GetOpenedAndPendingOrders()
        {
            lock (_orders)
            {
                return _orders.ToArray();
            }
        }

        public Order GetOpenedOrPendingOrder(int ticket)
        {
            lock (_orders)
            {
                return _orders.FirstOrDefault(p => p.Ticket == ticket);
            }
        }

        /// <summary>
        /// Returns a copy of every history record kept since the last Disconnect, taken under the
        /// history lock.
        /// </summary>
        public Order[] DownloadOrderHistory(DateTime from, DateTime to)
        {
            lock (_ordersHistory)
            {
                return _ordersHistory.ToArray();
            }
        }

        /// <summary>
        /// Validates the request in order: symbol, expiration, lot range, current quote, pending
        /// price side, SL/TP, no hedge, cost and margin. Only then is the order stored and an event
        /// raised; any failed check throws before state changes.
        /// </summary>
        public Order OrderSend(string symbol, Op operation, double lots, double price, int slippage, double stoploss, double takeprofit,
                                  string comment, int magic, DateTime expiration)
        {
            if (!Symbols.ToList().Contains(symbol))
                throw new Exception("Invalid symbol.");

            // A past expiration is rejected unless it equals UnixBeginEpocheTime or
            // DateTime.MinValue, both of which pass here and in the expiry check of
            // ProcessPriceChanged.
            if(expiration < DateTime.UtcNow && expiration != UnixBeginEpocheTime && expiration != DateTime.MinValue)
                throw new Exception("Invalid Expiration.");

            SymbolInfo symbolInfo = GetSymbolInfo(symbol);
            if(symbolInfo.MinQuantity > lots || symbolInfo.MaxQuantity < lots)
                throw new Exception("Invalid lot size.");

            QuoteEventArgs quote = GetQuote(symbol);
            double rate = price;
            if (quote == null)
                throw new Exception("No actual price for " + symbol + " available.");
            // Market orders fill at the current quote, Ask for Buy and Bid for Sell, and the price
            // argument is discarded; pending orders keep the requested price as rate.
            if (operation == Op.Buy || operation == Op.Sell)
            {
                if (operation == Op.Buy)
                    rate = quote.Ask;
                else
                    rate = quote.Bid;
            }
            else
            {
                // Stops must sit beyond the market and limits inside it: BuyStop above Ask,
                // BuyLimit below Ask, SellStop below Bid, SellLimit above Bid. For example, with
                // Ask 1.1003 a BuyStop at 1.1003 is refused, while one at 1.1010 passes.
                if (operation == Op.BuyStop && price <= quote.Ask)
                    throw new Exception("Invalid rate.");
                if (operation == Op.BuyLimit && price >= quote.Ask)
                    throw new Exception("Invalid rate.");
                if (operation == Op.SellStop && price >= quote.Bid)
                    throw new Exception("Invalid rate.");
                if (operation == Op.SellLimit && price <= quote.Bid)
                    throw new Exception("Invalid rate.");
            }

            // For market orders SL/TP are checked against the fill price; for pending orders they
            // are checked against the requested entry price.
            if (!ValidateSLTP(operation, rate, stoploss, takeprofit))
                throw new Exception("Invalid SL or TP.");

            // A new market Buy is refused while any market Sell exists on the same symbol,
            // compared without regard to case, and vice versa. Pending orders take no part in this
            // check.
            if (operation == Op.Buy)
            {
                lock (_orders)
                {
                    if (_orders.Any(p => symbol.Equals(p.Symbol, StringComparison.InvariantCultureIgnoreCase)
                        && p.Type == Op.Sell))
                        throw new Exception("Hedge is prohibited.");
                }
            }
            if (operation == Op.Sell)
            {
                lock (_orders)
                {
                    if (_orders.Any(p => symbol.Equals(p.Symbol, StringComparison.InvariantCultureIgnoreCase)
                                    && p.Type == Op.Buy))
                        throw new Exception("Hedge is prohibited.");
                }
            }

            var order = CreateOrder(RandomGeneratorHelper.GetOrderTicket(), symbol, rate, DateTime.UtcNow, lots, stoploss, takeprofit, operation, comment,
                magic, expiration);

            // Cost is OpenPrice × Lots, e.g. 1.1003 × 2 lots = 2.2006, and it must be strictly
            // below the current balance.
            if (GetOrderCost(order) >= AccountBalance)
                throw new Exception("Not enough money.");

            // Margin is compared with AccountMargin and AccountEquity as last set by
            // UpdateAccountInfo, or by the constructor before any quote arrives.
            if (!CheckUsedMargin(order))
                throw new Exception("Not enough money.");

            lock (_orders)
                _orders.Add(order);

            if (operation == Op.Buy || operation == Op.Sell)
            {
                // A pending order is charged its cost only when it triggers.
                AccountBalance -= GetOrderCost(order);
                FireOnOrderUpdate(order, UpdateAction.Open);
            }
            else
            {
                FireOnOrderUpdate(order, UpdateAction.Pending);
            }
            return order;
        }

        /// <summary>
        /// Looks the ticket up among both market and pending orders. A market order may only change
        /// SL and TP, whereas a pending order also takes a new entry price and expiration.
        /// </summary>
        public void OrderModify(Op type, int ticket, double price, double stoploss, double takeprofit, DateTime expiration)
        {
            Order order;
            lock (_orders)
            {
                order = _orders.FirstOrDefault(p => p.Ticket == ticket);
            }
            if (order == null)
                throw new Exception("Cant find order with #" + ticket);

            QuoteEventArgs quote = GetQuote(order.Symbol);
            if (quote == null)
                throw new Exception("No actual price for " + order.Symbol + " available.");

            if (order.Type == Op.Buy || order.Type == Op.Sell)
            {
                double rate = price;
                // SL/TP of an open position are validated against its closing side, Bid for a Buy
                // and Ask for a Sell, and the price argument is not used in this branch.
                if (order.Type == Op.Buy)
                    rate = quote.Bid;
                else
                    rate = quote.Ask;
                if (!ValidateSLTP(order.Type, rate, stoploss, takeprofit))
                    throw new Exception("Invalid SL or TP.");
                order.StopLoss = stoploss;
                order.TakeProfit = takeprofit;
                FireOnOrderUpdate(order, UpdateAction.Modify);
            }
            else
            {
                // The new entry price passes the same stop and limit side checks as in OrderSend,
                // and SL/TP are then validated against that new price.
                double rate = price;
                if (order.Type == Op.BuyStop && price <= quote.Ask)
                    throw new Exception("Invalid rate.");
                if (order.Type == Op.BuyLimit && price >= quote.Ask)
                    throw new Exception("Invalid rate.");
                if (order.Type == Op.SellStop && price >= quote.Bid)
                    throw new Exception("Invalid rate.");
                if (order.Type == Op.SellLimit && price <= quote.Bid)
                    throw new Exception("Invalid rate.");
                if (!ValidateSLTP(order.Type, rate, stoploss, takeprofit))
                    throw new Exception("Invalid SL or TP.");
                order.StopLoss = stoploss;
                order.TakeProfit = takeprofit;
                order.OpenPrice = price;
                order.Expiration = expiration;
                FireOnOrderUpdate(order, UpdateAction.PendingModify);
            }
        }

        /// <summary>
        /// Only market orders can be closed here. The volume argument is the amount to close, and
        /// the closed part keeps the original ticket.
        /// </summary>
        public Order OrderClose(string symbol, int ticket, double volume, double price, int slippage)
        {
            Order order;

            lock (_orders)
            {
                order = _orders.FirstOrDefault(p => p.Ticket == ticket && (p.Type == Op.Buy || p.Type == Op.Sell));
            }
            if (order == null)
                throw new Exception("Cant find market order with #" + ticket);

            // The closed part moves to the history and its share of the last computed profit goes
            // to the balance before any partial remainder is reopened.
            decimal lots = (decimal)order.Lots - (decimal)volume;
            // Profit is scaled by the closed share of the lots: a profit of 50 on 1.0 lot closed
            // with volume 0.3 becomes 15, and that 15 is added to the balance.
            order.Profit = order.Profit * volume / order.Lots;
            order.Lots = volume;
            order.CloseTime = DateTime.UtcNow;
            lock (_orders)
                _orders.Remove(order);
            lock (_ordersHistory)
                _ordersHistory.Add(order);
            AccountBalance += order.Profit;

            FireOnOrderUpdate(order, UpdateAction.Close);

            // The remainder is computed in decimal so that a full close compares equal to zero
            // without double rounding residue.
            if (lots == 0m)
                return order;
            // A partial close reopens the rest as a new ticket at the original open price, e.g.
            // closing 0.3 of 1.0 leaves a 0.7 order with comment "from #ticket".
            var newOrder = CreateOrder(RandomGeneratorHelper.GetOrderTicket(), order.Symbol, order.OpenPrice, DateTime.UtcNow, (double)lots, order.StopLoss, order.TakeProfit,
                order.Type, "from #" + order.Ticket, order.MagicNumber, order.Expiration);
            lock (_orders)
                _orders.Add(newOrder);
            // The reopened remainder is debited its own cost at the original open price. Its
            // Profit stays at the default until the next quote for the symbol recalculates it.
            AccountBalance -= GetOrderCost(newOrder);
            FireOnOrderUpdate(newOrder, UpdateAction.Open);
            return order;
        }

        /// <summary>
        /// Matches only non-market orders. Because pending orders are not charged until they
        /// trigger, deleting one leaves the balance unchanged and writes no history record.
        /// </summary>
        public void OrderDelete(int ticket, Op type, string symbol, double volume, double price)
        {
            Order order;
            lock (_orders)
            {
                order = _orders.FirstOrDefault(p => p.Ticket == ticket && (p.Type != Op.Buy && p.Type != Op.Sell));
            }
            if (order == null)
                throw new Exception("Cant find pending order with #" + ticket);

            lock (_orders)
                _orders.Remove(order);

            FireOnOrderUpdate(order, UpdateAction.PendingDelete);
        }

        /// <summary>
        /// Pending orders are included too, since this and GetOpenedOrder just delegate to the
        /// opened-and-pending variants.
        /// </summary>
        public Order[] GetOpenedOrders()
        {
            return GetOpenedAndPendingOrders();
        }

        public Order GetOpenedOrder(int ticket)
        {
            return GetOpenedOrPendingOrder(ticket);
        }

        /// <summary>
        /// Credits the balance immediately and records the deposit as an already closed Balance
        /// order with no symbol, price or lots. Equity and free margin are refreshed only by the
        /// next UpdateAccountInfo.
        /// </summary>
        public void MakeADeposit(double value)
        {
            AccountBalance += value;
            var depositOrder = CreateOrder(RandomGeneratorHelper.GetOrderTicket(), "", 0, DateTime.UtcNow, 0, 0, 0, Op.Balance, "Deposit " + value, 0, DateTime.MinValue);
            depositOrder.CloseTime = depositOrder.OpenTime;
            lock (_ordersHistory)
            {
                _ordersHistory.Add(depositOrder);
            }
            FireOnOrderUpdate(depositOrder, UpdateAction.Close);
        }

        /// <summary>
        /// Handles bars for ids registered by DownloadDayQuoteHistory and ignores any other id.
        /// Removing the id means each request is answered at most once.
        /// </summary>
        private void DataFeedOnOnBars(object sender, BarsEventArgs args)
        {
            ChartSelection cs;
            lock (_requestst)
            {
                if (!_requestst.ContainsKey(args.Id))
                    return;
                cs = _requestst[args.Id];
                _requestst.Remove(args.Id);
            }
            if (OnQuoteHistory != null)
            {
                // Timeframe is D1 because day periodicity is the only kind of request this client
                // registers; each feed bar is copied field by field into a Bar.
                var argument = new QuoteHistoryEventArgs
                {
                    Timeframe = Timeframe.D1,
                    Symbol = cs.Symbol
                };
                var bars = new Bar[args.Bars.Count];
                for (int i = 0; i < args.Bars.Count; ++i)
                {
                    bars[i] = new Bar
                    {
                        Time = args.Bars[i].Date,
                        Open = args.Bars[i].Open,
                        High = args.Bars[i].High,
                        Low = args.Bars[i].Low,
                        Close = args.Bars[i].Close,
                        Volume = args.Bars[i].Volume
                    };
                }
                argument.Bars = bars;
                OnQuoteHistory(this, argument);
            }
        }

        /// <summary>
        /// Quotes with a null payload are dropped. For the rest, the bid is kept, the ask is
        /// rebuilt with a fresh spread, the quote is cached, orders are processed, and only then is
        /// OnQuote raised.
        /// </summary>
        private void FeedOnOnQuote(object sender, LORRIRIA.Interfaces.QuoteEventArgs args)
        {
            if (args.Quota == null)
                return;

            const double minSpread = 2.5;
            const double maxSpread = 3.5;

            // Draws a spread uniformly between 2.5 and 3.5 pips. With bid 1.1000, a pip size of
            // 0.0001 and a draw of 3.0, the ask becomes 1.1003.
            double spread = new Random().NextDouble() * (maxSpread - minSpread) + minSpread;

            QuoteData quote = args.Quota.Clone();
            quote.AskPrice = quote.BidPrice + quote.PipSize* spread;

            lock (_quotecache)
            {
                if (_quotecache.ContainsKey(args.Quota.Symbol))
                {
                    _quotecache[args.Quota.Symbol] = quote;
                }
                else
                {
                    _quotecache.Add(args.Quota.Symbol, quote);
                }
            }
            // Runs order processing before OnQuote, so subscribers see order and account events
            // for a tick before the tick itself.
            ProcessPriceChanged(quote.Symbol, quote.BidPrice, quote.AskPrice);
            if (OnQuote != null)
                OnQuote(this, new QuoteEventArgs
                    {
                        Ask = quote.AskPrice,
                        Bid = quote.BidPrice,
                        Symbol = quote.Symbol,
                        Time = quote.Date
                    });
        }

        private Order CreateOrder(int ticket, string symbol, double price, DateTime open, double lots, double sl, double tp, Op type, string comment, int magic, DateTime exp)
        {
            return new Order
            {
                Ticket = ticket,
                Symbol = symbol,
                OpenPrice = price,
                OpenTime = open,
                Lots = lots,
                TakeProfit = tp,
                StopLoss = sl,
                Type = type,
                Comment = comment,
                MagicNumber = magic,
                Expiration = exp
            };
        }

        /// <summary>
        /// Works on a snapshot of the symbol's orders taken under the lock, so it can remove orders
        /// from _orders while iterating. Pending orders are handled first, then market orders, and
        /// account figures are refreshed at the end.
        /// </summary>
        private void ProcessPriceChanged(string symbol, double bid, double ask)
        {
            List<Order> activeOrders;
            lock (_orders)
            {
                activeOrders = _orders.Where(p => p.Symbol.Equals(symbol, StringComparison.InvariantCultureIgnoreCase))
                    .ToList();
            }
            // Even with no orders on this symbol, account figures are recomputed, which can still
            // lead to a margin call driven by other symbols' profits.
            if (activeOrders.Count == 0)
            {
                UpdateAccountInfo();
                return;
            }

            #region Pending orders

            foreach (var order in activeOrders.Where(p => p.Type != Op.Buy && p.Type != Op.Sell))
            {
                // Sell-side pending orders watch the Bid and buy-side ones the Ask;
                // CheckRateConditions compares this ClosePrice with the entry price.
                order.ClosePrice = (order.Type == Op.SellStop || order.Type == Op.SellLimit) ? bid : ask;
                // Expired orders are removed and reported as PendingDelete without being written
                // to history; the two no-expiry values are exempt.
                if (order.Expiration < DateTime.UtcNow && order.Expiration != UnixBeginEpocheTime && order.Expiration != DateTime.MinValue)
                {
                    order.CloseTime = DateTime.UtcNow;
                    lock (_orders)
                        _orders.Remove(order);
                    FireOnOrderUpdate(order, UpdateAction.PendingDelete);
                    continue;
                }
                if (!CheckRateConditions(order))
                    continue;
                // A triggered order keeps its requested OpenPrice as the fill price, and its cost
                // is charged below only if funds and margin allow.
                order.OpenTime = DateTime.UtcNow;
                double cost = GetOrderCost(order);
                // When funds or margin fall short, the order keeps its pending type, moves to
                // history with that comment and is reported as PendingDelete.
                if (cost >= AccountBalance || !CheckUsedMargin(order))
                {
                    order.Comment = "Not enough money.";
                    lock (_orders)
                        _orders.Remove(order);
                    lock (_ordersHistory)
                        _ordersHistory.Add(order);
                    FireOnOrderUpdate(order, UpdateAction.PendingDelete);
                    continue;
                }

                // Converting the type makes the order a market position, so the market loop below,
                // whose Where runs only when that loop starts, reprices it in the same tick.
                order.Type = (order.Type == Op.SellStop || order.Type == Op.SellLimit) ? Op.Sell : Op.Buy;
                FireOnOrderUpdate(order, UpdateAction.PendingTrigger);
                AccountBalance -= cost;
            }

            #endregion

            // One conversion factor for the symbol is looked up, or computed and cached, and
            // applied to every position on it.
            double transferRate = GetTransferRate(symbol);
            foreach (var order in activeOrders.Where(p => p.Type == Op.Buy || p.Type == Op.Sell))
            {
                order.ClosePrice = (order.Type == Op.Buy) ? bid : ask;
                // A Buy is valued at the Bid and a Sell at the Ask, matching the side a closing
                // trade would hit. The helper's result is multiplied by the cached transfer rate,
                // with the contract size fixed at 100000.
                order.Profit = DemoTradingHelper.CalculateTotalProfit(
                    (order.Type == Op.Buy) ? EOrderSide.Buy : EOrderSide.Sell, order.OpenPrice, order.ClosePrice,
                    order.Lots, (int)GetContractSize(order.Symbol)) * transferRate;
                // On a stop-loss or take-profit hit, the position is closed at the ClosePrice and
                // Profit just computed, and that profit is added to the balance.
                if (CheckSLTPConditions(order, bid, ask))
                {
                    order.CloseTime = DateTime.UtcNow;
                    lock (_orders)
                        _orders.Remove(order);
                    lock (_ordersHistory)
                        _ordersHistory.Add(order);
                    AccountBalance += order.Profit;
                    FireOnOrderUpdate(order, UpdateAction.Close);

                }
            }

            UpdateAccountInfo();
        }

        /// <summary>
        /// A zero level means unset. A Buy's stop hits when Bid falls to or below it, e.g. SL
        /// 1.0950 with Bid 1.0949, and its target hits when Bid reaches it; a Sell mirrors this on
        /// the Ask.
        /// </summary>
        private bool CheckSLTPConditions(Order order, double bid, double ask)
        {
            if (order.Type == Op.Buy)
            {
                if ((decimal)order.StopLoss != 0m && order.StopLoss >= bid)
                    return true;
                if ((decimal)order.TakeProfit != 0m && order.TakeProfit <= bid)
                    return true;
            }
            else if (order.Type == Op.Sell)
            {
                if ((decimal)order.StopLoss != 0m && order.StopLoss <= ask)
                    return true;
                if ((decimal)order.TakeProfit != 0m && order.TakeProfit >= ask)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Returns true when both levels are zero. For buy types a set SL must be below the price
        /// and a set TP above it, e.g. a buy at 1.1003 with SL 1.1010 fails; sell types need the
        /// reverse.
        /// </summary>
        private bool ValidateSLTP(Op operation, double price, double stoploss, double takeprofit)
        {
            if ((decimal)stoploss == 0m && (decimal)takeprofit == 0m)
                return true;
            if (operation == Op.Buy || operation == Op.BuyLimit || operation == Op.BuyStop)
            {
                if ((decimal)stoploss != 0m && stoploss >= price)
                    return false;
                if ((decimal)takeprofit != 0m && takeprofit <= price)
                    return false;
            }
            else
            {
                if ((decimal)stoploss != 0m && stoploss <= price)
                    return false;
                if ((decimal)takeprofit != 0m && takeprofit >= price)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// BuyLimit fills once Ask falls to the entry price or below, BuyStop once Ask rises to it,
        /// SellLimit once Bid rises to it and SellStop once Bid falls to it; any other type returns
        /// false.
        /// </summary>
        private bool CheckRateConditions(Order order)
        {
            if (order.Type == Op.BuyLimit)
                return order.OpenPrice >= order.ClosePrice;
            if (order.Type == Op.BuyStop)
                return order.OpenPrice <= order.ClosePrice;
            if (order.Type == Op.SellLimit)
                return order.OpenPrice <= order.ClosePrice;
            if (order.Type == Op.SellStop)
                return order.OpenPrice >= order.ClosePrice;
            return false;
        }

        /// <summary>
        /// The cost is the price times lots, with no contract size or conversion applied, so 0.5
        /// lots at 1.1000 costs 0.55.
        /// </summary>
        private double GetOrderCost(Order order)
        {
            return order.OpenPrice * order.Lots;
        }

        /// <summary>
        /// Only market orders count. For example, a balance of 1000, profit of -600 and margin of
        /// 500 give equity 400 and free margin -100, so a margin call follows.
        /// </summary>
        private void UpdateAccountInfo()
        {
            var orders = new List<Order>();
            lock (_orders)
            {
                orders.AddRange(_orders.Where(p => p.Type == Op.Buy || p.Type == Op.Sell));
            }
            AccountProfit = orders.Sum(p => p.Profit);
            AccountEquity = AccountBalance + AccountProfit;
            AccountMargin = orders.Sum(p => CalculateOrderMargin(p));
            AccountFreeMargin = AccountEquity - AccountMargin;
            // MarginCall does not refresh these figures itself; they stay as computed here until
            // the next call of this method.
            if (AccountFreeMargin <= 0.0)
                MarginCall();
        }

        /// <summary>
        /// Cached per symbol after the first computation. The resolver passed to the helper maps a
        /// requested pair name to a listed symbol through CurrencyHelper.AreSymbolsEqual, falls
        /// back to the raw name, and returns the mid price or null when there is no quote.
        /// </summary>
        private double GetTransferRate(string symbol)
        {
            lock (_transferRate)
            {
                if (_transferRate.ContainsKey(symbol))
                    return _transferRate[symbol];
            }
            double rate = DemoTradingHelper.CalculateProfit(1, symbol, s =>
            {
                string realsymbol = Symbols.FirstOrDefault(p => CurrencyHelper.AreSymbolsEqual(p, s));
                if (string.IsNullOrEmpty(realsymbol)) realsymbol = s;
                var quote = GetQuote(realsymbol);
                if (quote == null)
                    return null;
                return (quote.Ask + quote.Bid) / 2;
            });
            // Two threads may compute the rate at once; the first to add wins, and each returns
            // the value it computed.
            lock (_transferRate)
            {
                if (!_transferRate.ContainsKey(symbol))
                {
                    _transferRate.Add(symbol, rate);
                }
            }
            return rate;
        }

        /// <summary>
        /// Returns 100000 for every symbol; profit and SymbolInfo both use it.
        /// </summary>
        private double GetContractSize(string symbol)
        {
            return 100000;
        }

        private void FireOnOrderUpdate(Order order, UpdateAction action)
        {
            if (OnOrderUpdate != null)
                OnOrderUpdate(this, new OrderUpdateEventArgs { Order = order, Action = action });
        }

        /// <summary>
        /// Mirrors GetTransferRate, but computes the margin factor with
        /// DemoTradingHelper.CalculateTransferRate in decimal and stores it in its own cache.
        /// </summary>
        private decimal GetMarginTransferRate(string symbol)
        {
            lock (_marginTransferRate)
            {
                if (_marginTransferRate.ContainsKey(symbol))
                    return _marginTransferRate[symbol];
            }
            decimal rate = DemoTradingHelper.CalculateTransferRate(symbol, s =>
            {
                string realsymbol = Symbols.FirstOrDefault(p => CurrencyHelper.AreSymbolsEqual(p, s));
                if (string.IsNullOrEmpty(realsymbol)) realsymbol = s;
                var quote = GetQuote(realsymbol);
                if (quote == null)
                    return null;
                return (quote.Ask + quote.Bid) / 2;
            });
            lock (_marginTransferRate)
            {
                if (!_marginTransferRate.ContainsKey(symbol))
                {
                    _marginTransferRate.Add(symbol, rate);
                }
            }

            return rate;
        }

        /// <summary>
        /// Margin for one order comes from the helper, using its symbol, its lots and the cached
        /// margin conversion factor.
        /// </summary>
        private double CalculateOrderMargin(Order order)
        {
            decimal transferRate = GetMarginTransferRate(order.Symbol);
            return DemoTradingHelper.CalculateMarginForOrder(order.Symbol, order.Lots, transferRate);
        }

        /// <summary>
        /// A new order fits if its own margin plus the margin already in use does not exceed
        /// equity, with both figures as last stored.
        /// </summary>
        private bool CheckUsedMargin(Order order)
        {
            return (CalculateOrderMargin(order) + AccountMargin) <= AccountEquity;
        }

        /// <summary>
        /// Closes every market position at its last computed profit, with all event handlers
        /// running while _orders stays locked. Each order is first reported as Modify with the
        /// comment set, then moved to history, credited to the balance and reported as Close.
        /// </summary>
        private void MarginCall()
        {
            lock (_orders)
            {
                var lstorders = _orders.Where(p => p.Type == Op.Buy || p.Type == Op.Sell).ToList();
                foreach (var order in lstorders)
                {
                    order.Comment = "Margin Call";
                    FireOnOrderUpdate(order, UpdateAction.Modify);
                    order.CloseTime = DateTime.UtcNow;
                    _orders.Remove(order);
                    lock (_ordersHistory)
                        _ordersHistory.Add(order);
                    AccountBalance += order.Profit;
                    FireOnOrderUpdate(order, UpdateAction.Close);
                }
            }
        }
    }
}
