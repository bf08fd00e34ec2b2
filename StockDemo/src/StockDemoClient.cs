/*
 * Simulates a stock brokerage account in memory on top of a market data feed, keeping orders,
 * balance, margin and quotes only in this object. Feed ticks enter through FeedOnOnQuote, which
 * widens each quote with a random spread, caches it and hands it to ProcessPriceChanged. That step
 * fills or expires pending orders, reprices market positions, closes those whose stop loss or take
 * profit is hit, and recomputes the account figures that can trigger a margin call. Order calls
 * check against the cached quote and move each order's notional cost in and out of AccountBalance.
 * Every order change is raised through OnOrderUpdate and then re-sends the set of traded symbols
 * to the feed on a pool thread. Connect hooks the feed events, without which no ticks, fills or
 * history bars arrive; Disconnect unhooks them and wipes quotes and orders.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using LORRIRIA.Helpers;
using LORRIRIA.Interfaces;
using LORRIRIA.KiBotXignite;
using TradingAPI.MT4Server;
using Order = TradingAPI.MT4Server.Order;
using OrderUpdateEventArgs = TradingAPI.MT4Server.OrderUpdateEventArgs;
using SymbolInfo = LORRIRIA.Interfaces.SymbolInfo;

namespace StockDemo
{
    /// <summary>
    /// The main module that implements trading logic.
    /// </summary>
    public class StockDemoClient : IBrokerClient
    {
        /// <summary>
        /// Supplies quotes, history and pip sizes. Disconnect and UpdateStockSubscription cast it
        /// to KibotXigniteDataFeed, so with any other IDataFeed implementation those calls throw
        /// InvalidCastException.
        /// </summary>
        private readonly IDataFeed _dataFeed;

        private int _margin = 50;
        /// <summary>
        /// Identifier sent with every symbol list that Disconnect and UpdateStockSubscription pass
        /// to the feed; it is fixed for the life of this client.
        /// </summary>
        private string _id = System.Guid.NewGuid().ToString();
        /// <summary>
        /// Last quote per symbol. FeedOnOnQuote writes it with the synthetic spread, and GetQuote
        /// fills it on a miss; all access locks the dictionary itself.
        /// </summary>
        private readonly Dictionary<string, QuoteData> _quotecache = new Dictionary<string, QuoteData>();
        /// <summary>
        /// Holds open market positions and pending orders together, told apart by Type. Every
        /// access locks the list, and readers take copies so that events and loops run outside the
        /// lock.
        /// </summary>
        private readonly List<Order> _orders = new List<Order>();
        /// <summary>
        /// Holds closed positions, pending fills rejected for lack of money, and deposit records.
        /// Disconnect clears it, so history lasts for one connection only.
        /// </summary>
        private readonly List<Order> _ordersHistory = new List<Order>();
        /// <summary>
        /// Outstanding history requests, keyed by the id the feed returned, so that
        /// DataFeedOnOnBars answers only its own requests and can recover their symbol.
        /// </summary>
        private readonly Dictionary<Guid, ChartSelection> _requestst = new Dictionary<Guid, ChartSelection>();
        private int _unixBeginEpocheYear = 1970;
        
        public StockDemoClient(IDataFeed feed, string serverName, double accountBalance, string accountName, string user)
        {
            // Nothing is fetched or subscribed here; the feed's events are hooked only by Connect.
            _dataFeed = feed;
            ServerName = serverName;
            AccountBalance = accountBalance;
            AccountName = accountName;
            User = user;
            // The tradable list is fixed at construction from the feed's allowed symbols, and
            // OrderSend rejects any other name.
            Symbols = feed.AllowedSymbols.Select(p => p.Name).ToArray();
            // With no positions yet, equity and free margin equal the balance. AccountMargin and
            // AccountProfit start at zero and change only in UpdateAccountInfo; AccountCredit and
            // AccountLeverage are never set here.
            AccountEquity = AccountBalance;
            AccountFreeMargin = AccountBalance;
        }

        /// <summary>
        /// Gets the unix epocheTimeStart.
        /// </summary>
        /// <value>The unix epocheTimeStart.</value>
        public DateTime UnixBeginEpocheTime
        {
            get
            {
                // Midnight on 1 January 1970, with an unspecified DateTimeKind. OrderSend and
                // ProcessPriceChanged treat it, like DateTime.MinValue, as meaning no expiration.
                return new DateTime(_unixBeginEpocheYear, 1, 1);
            }
        }

        public event ConnectEventHandler OnConnect;
        public event DisconnectEventHandler OnDisconnect;
        public event QuoteEventHandler OnQuote;
        public event QuoteHistoryEventHandler OnQuoteHistory;
        public event OrderUpdateEventHandler OnOrderUpdate;

        /// <summary>
        /// Gets or sets temp files directory.
        /// </summary>
        /// <value>Temp files directory.</value>
        public string TempFilesDirectory { get; set; }

        /// <summary>
        /// Gets server name.
        /// </summary>
        /// <value>Server name.</value>
        public string ServerName
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets server time.
        /// </summary>
        /// <value>Server time.</value>
        public DateTime ServerTime
        {
            get
            {
                // Uses the local machine's UTC clock, the same clock behind all order times and
                // expiration checks.
                return DateTime.UtcNow;
            }
        }

        /// <summary>
        /// Gets account balance.
        /// </summary>
        /// <value>Account balance.</value>
        public double AccountBalance
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets account credit.
        /// </summary>
        /// <value>Account credit.</value>
        public double AccountCredit
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets account equity.
        /// </summary>
        /// <value>Account equity.</value>
        public double AccountEquity
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets account free margin.
        /// </summary>
        /// <value>Account free margin.</value>
        public double AccountFreeMargin
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets account leverage.
        /// </summary>
        /// <value>Account leverage.</value>
        public double AccountLeverage
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets account margin.
        /// </summary>
        /// <value>Account margin.</value>
        public double AccountMargin
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets account profit.
        /// </summary>
        /// <value>Account profit.</value>
        public double AccountProfit
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets account name.
        /// </summary>
        /// <value>Account name.</value>
        public string AccountName
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets account used buying power.
        /// </summary>
        /// <value>Account used buying power.</value>
        public double AccountUsedBuyingPower
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets a value indicating whether connected.
        /// </summary>
        /// <value>A value indicating whether connected.</value>
        public bool Connected
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets user.
        /// </summary>
        /// <value>User.</value>
        public string User
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets symbols.
        /// </summary>
        /// <value>Symbols.</value>
        public string[] Symbols
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the restrictions.
        /// </summary>
        /// <value>The restrictions.</value>
        public BrokerClientRestrictions Restrictions
        {
            get;
            private set;
        }

        /// <summary>
        /// Connect this instance.
        /// </summary>
        public void Connect()
        {
            // The handlers are added on each call, so a second Connect without a Disconnect in
            // between makes every tick and bar arrive twice.
            Connected = true;
            _dataFeed.OnQuote += FeedOnOnQuote;
            _dataFeed.OnBars += DataFeedOnOnBars;
            
            if (OnConnect != null)
            {
                OnConnect(this, new ConnectEventArgs());
            }
        }

        /// <summary>
        /// Disconnect this instance.
        /// </summary>
        public void Disconnect()
        {
            // Unhooks first so that no tick can refill the cache or touch orders while they are
            // cleared. The feed is then sent an empty symbol list for this client's id.
            _dataFeed.OnQuote -= FeedOnOnQuote;
            _dataFeed.OnBars -= DataFeedOnOnBars;

            ((KibotXigniteDataFeed)_dataFeed).SpecialForStockDemoTrading(_id, new List<string>());

            lock (_quotecache)
            {
                _quotecache.Clear();
            }

            lock (_orders)
            {
                _orders.Clear();
            }

            lock (_ordersHistory)
            {
                _ordersHistory.Clear();
            }

            // Open positions are dropped without being closed or credited, so AccountBalance keeps
            // any notional already deducted for them.
            Connected = false;

            if (OnDisconnect != null)
            {
                OnDisconnect(this, default(DisconnectEventArgs));
            }
        }

        /// <summary>
        /// Subscribe for symbol.
        /// </summary>
        /// <param name="symbol">Symbol</param>
        public void Subscribe(string symbol)
        {
        }

        /// <summary>
        /// Subscribe for symbols.
        /// </summary>
        /// <param name="symbols">Symbols</param>
        public void Subscribe(string[] symbols)
        {
        }

        /// <summary>
        /// Unsubscribe from symbol.
        /// </summary>
        /// <param name="symbol">Symbol</param>
        public void Unsubscribe(string symbol)
        {
        }

        /// <summary>
        /// Gets last quote for symbol.
        /// </summary>
        /// <param name="symbol">Symbol</param>
        /// <returns>Quote</returns>
        public TradingAPI.MT4Server.QuoteEventArgs GetQuote(string symbol)
        {
            // The cache is checked first, so a cached symbol never reaches the feed; ClearCache or
            // Disconnect makes the next call go to GetLastPrice.
            lock (_quotecache)
            {
                if (_quotecache.ContainsKey(symbol))
                {
                    return new TradingAPI.MT4Server.QuoteEventArgs()
                    {
                        Ask = _quotecache[symbol].AskPrice,
                        Bid = _quotecache[symbol].BidPrice,
                        Symbol = _quotecache[symbol].Symbol,
                        Time = _quotecache[symbol].Date
                    };
                }
            }

            // Called outside the lock, so the feed call does not hold up FeedOnOnQuote.
            var quote = _dataFeed.GetLastPrice(symbol);

            // A null from the feed is passed on as null. OrderSend and OrderModify turn it into a
            // "No actual price" exception.
            if (quote == null)
            {
                return null;
            }

            lock (_quotecache)
            {
                // Another thread may have cached the symbol between the two locks. In that case
                // the existing entry is kept, yet the caller still gets the feed's quote. A quote
                // cached here carries the feed's own ask, not the widened spread, until the next
                // tick replaces it.
                if (!_quotecache.ContainsKey(symbol))
                {
                    _quotecache.Add(symbol, quote);
                }
            }

            return new TradingAPI.MT4Server.QuoteEventArgs()
            {
                Ask = quote.AskPrice,
                Bid = quote.BidPrice,
                Symbol = quote.Symbol,
                Time = quote.Date,
            };
        }

        public void DownloadDayQuoteHistory(string symbol, short count)
        {
            // The lock is held across GetHistory so that the id is recorded before
            // DataFeedOnOnBars, which takes the same lock, can look it up. A repeated id makes
            // Dictionary.Add throw ArgumentException.
            lock (_requestst)
            {
                // Always asks for one-day bars with BarsAmount set to count, which is why
                // DataFeedOnOnBars labels every answer D1.
                var request = new ChartSelection()
                {
                    Symbol = symbol, Interval = 1, Periodicity = EPeriodicity.Day, BarsAmount = count,
                };

                var id = _dataFeed.GetHistory(request);

                _requestst.Add(id, request);    
            }
        }

        /// <summary>
        /// Drops the cached quotes.
        /// </summary>
        public void ClearCache()
        {
            lock (_quotecache)
            {
                _quotecache.Clear();
            }
        }

        /// <summary>
        /// Gets symbol info.
        /// </summary>
        /// <param name="symbol">Symbol</param>
        /// <returns>Symbol info</returns>
        public SymbolInfo GetSymbolInfo(string symbol)
        {
            // Example: a feed pip size of 0.01 gives Point 0.001. Then 1/0.001 is 1000, whose text
            // "1000" has four characters, so Digits is 3. A zero pip size makes the decimal
            // division throw DivideByZeroException.
            var pipSize = _dataFeed.GetPipSize(symbol)/10;
            var result = 1/(decimal)pipSize;

            // The quantity limits are the same for every symbol, and OrderSend rejects lots
            // outside 1 to 10000.
            return new SymbolInfo()
                {
                    Point = pipSize,
                    Digits = result.ToString(CultureInfo.InvariantCulture).Length - 1,
                    ContractSize = GetContractSize(symbol),
                    MaxQuantity = 10000,
                    MinQuantity = 1,
                    StepQuantity = 1
                };
        }

        /// <summary>
        /// Initialize client.
        /// </summary>
        /// <param name="user"></param>
        /// <param name="password"></param>
        /// <param name="host"></param>
        /// <param name="port"></param>
        public void Init(string user, string password, string host, int port)
        {
        }

        /// <summary>
        /// Gets opened and pending orders.
        /// </summary>
        /// <returns>Open and pending positions.</returns>
        public Order[] GetOpenedAndPendingOrders()
        {
            lock (_orders)
            {
                // Returns a copy, so callers can enumerate it while ticks change the list. The
                // Order objects themselves are shared and keep changing.
                return _orders.ToArray();
            }
        }

        /// <summary>
        /// Gets opened and pending order.
        /// </summary>
        /// <returns>Open or pending position.</returns>
        public Order GetOpenedOrPendingOrder(int ticket)
        {
            lock (_orders)
            {
                // Finds pending as well as market orders, and returns null when the ticket is not
                // in the book.
                return _orders.FirstOrDefault(p => p.Ticket == ticket);
            }
        }

        /// <summary>
        /// Download order history.
        /// </summary>
        /// <param name="from">From time</param>
        /// <param name="to">To time</param>
        /// <returns>Order history</returns>
        public Order[] DownloadOrderHistory(DateTime from, DateTime to)
        {
            lock (_ordersHistory)
            {
                // Returns every record held since the last Disconnect, including deposits and
                // pending fills rejected for lack of money.
                return _ordersHistory.ToArray();
            }
        }

        public Order OrderSend(string symbol, Op operation, double lots, double price, int slippage, double stoploss, double takeprofit, string comment, int magic, DateTime expiration)
        {
            // This symbol match is case-sensitive, while the hedge check and ProcessPriceChanged
            // compare symbols ignoring case.
            if (!Symbols.ToList().Contains(symbol))
            {
                throw new Exception("Invalid symbol.");
            }

            // A past expiration is rejected unless it is one of the two no-expiration sentinels.
            // Market orders accept an expiration too and simply store it.
            if (expiration < DateTime.UtcNow
                && expiration != UnixBeginEpocheTime
                && expiration != DateTime.MinValue)
            {
                throw new Exception("Invalid Expiration.");
            }
            
            var info = GetSymbolInfo(symbol);

            // Example: 0.5 lots or 20000 lots fail, while fractional sizes inside the range, such
            // as 2.5, pass.
            if (info.MinQuantity > lots || info.MaxQuantity < lots)
            {
                throw new Exception("Invalid lot size.");
            }

            var quote = GetQuote(symbol);
            var desiredPrice = price;

            if (quote == null)
            {
                throw new Exception("No actual price for " + symbol + " available.");
            }

            // Market orders ignore the price argument and open at the ask for a buy or the bid for
            // a sell. Pending orders keep the requested price.
            if (operation == Op.Buy || operation == Op.Sell)
            {
                desiredPrice = operation == Op.Buy ? quote.Ask : quote.Bid;
            }
            else
            {
                // Each pending type must sit on the correct side of the market: limits buy below
                // the ask or sell above the bid, and stops buy above the ask or sell below the
                // bid. Example: with the ask at 25.03, a BuyLimit at 25.03 is refused and one at
                // 25.00 is accepted.
                if (operation == Op.BuyLimit && price >= quote.Ask)
                {
                    throw new Exception("Invalid rate.");
                }

                if (operation == Op.SellStop && price >= quote.Bid)
                {
                    throw new Exception("Invalid rate.");
                }

                if (operation == Op.BuyStop && price <= quote.Ask)
                {
                    throw new Exception("Invalid rate.");
                }

                if (operation == Op.SellLimit && price <= quote.Bid)
                {
                    throw new Exception("Invalid rate.");
                }
            }

            // SL and TP are checked against the actual fill price for market orders and against
            // the requested price for pending ones.
            if (!ValidateSLTP(operation, desiredPrice, stoploss, takeprofit))
            {
                throw new Exception("Invalid SL or TP.");
            }

            // A buy is refused while a sell position on the same symbol is open, and the reverse.
            // Pending orders of either side do not block, and same-side positions may stack.
            if (operation == Op.Buy)
            {
                lock (_orders)
                {
                    if (_orders.Any(p => symbol.Equals(p.Symbol, StringComparison.InvariantCultureIgnoreCase) && p.Type == Op.Sell))
                    {
                        throw new Exception("Hedge is prohibited.");
                    }
                }
            }

            if (operation == Op.Sell)
            {
                lock (_orders)
                {
                    if (_orders.Any(p => symbol.Equals(p.Symbol, StringComparison.InvariantCultureIgnoreCase) && p.Type == Op.Buy))
                    {
                        throw new Exception("Hedge is prohibited.");
                    }
                }
            }

            // The order is built before the money checks because its cost and margin are computed
            // from its price and lots.
            Order order = CreateOrder(RandomGeneratorHelper.GetOrderTicket(), symbol, desiredPrice, DateTime.UtcNow, lots, stoploss, takeprofit, operation, comment, magic, expiration);

            // Cost is price times lots, with no contract size: 10 lots at 25.03 cost 250.30, and
            // the balance must exceed that strictly. Pending orders must pass this check now and
            // again when they fill.
            if (GetOrderCost(order) >= AccountBalance)
            {
                throw new Exception("Not enough money.");
            }

            // Margin is tested against the AccountMargin and AccountEquity left by the last
            // UpdateAccountInfo; these are not recomputed for this order.
            if (!CheckUsedMargin(order))
            {
                throw new Exception("Not enough money.");
            }

            // Added before the event fires, so handlers that query open orders already see it.
            lock (_orders)
            {
                _orders.Add(order);
            }

            if (operation == Op.Buy || operation == Op.Sell)
            {
                // The notional is deducted when a market order is placed; a pending order pays it
                // when it fills, so deleting one returns nothing. Closing gives it back with the
                // Profit.
                AccountBalance -= GetOrderCost(order);
                FireOnOrderUpdate(order, UpdateAction.PositionOpen);
            }
            else
            {
                FireOnOrderUpdate(order, UpdateAction.PendingOpen);
            }
            
            return order;
        }

        public void OrderModify(Op type, int ticket, double price, double stoploss, double takeprofit, DateTime expiration)
        {
            Order order;

            lock (_orders)
            {
                // The order's own Type, not the type argument, decides which checks follow.
                order = _orders.FirstOrDefault(p => p.Ticket == ticket);
            }

            if (order == null)
            {
                throw new Exception("Cant find order with #" + ticket);
            }

            var quote = GetQuote(order.Symbol);

            if (quote == null)
            {
                throw new Exception("No actual price for " + order.Symbol + " available.");
            }

            if (order.Type == Op.Buy || order.Type == Op.Sell)
            {
                var desiredPrice = price;

                // Open positions are checked against the price they would close at now: the bid
                // for a buy and the ask for a sell. Example: a buy with the bid at 25.00 accepts a
                // stop loss of 24.90 but not one of 25.00.
                if (order.Type == Op.Buy)
                {
                    desiredPrice = quote.Bid;
                }
                else
                {
                    desiredPrice = quote.Ask;
                }

                if (!ValidateSLTP(order.Type, desiredPrice, stoploss, takeprofit))
                {
                    throw new Exception("Invalid SL or TP.");
                }

                order.StopLoss = stoploss;
                order.TakeProfit = takeprofit;

                FireOnOrderUpdate(order, UpdateAction.PositionModify);
            }
            else
            {
                // Applies the same side-of-market rules as OrderSend, to the new price.
                if (order.Type == Op.BuyLimit && price >= quote.Ask)
                {
                    throw new Exception("Invalid rate.");
                }

                if (order.Type == Op.SellStop && price >= quote.Bid)
                {
                    throw new Exception("Invalid rate.");
                }

                if (order.Type == Op.BuyStop && price <= quote.Ask)
                {
                    throw new Exception("Invalid rate.");
                }

                if (order.Type == Op.SellLimit && price <= quote.Bid)
                {
                    throw new Exception("Invalid rate.");
                }

                // Checked against the new price, so moving a pending buy down can make its
                // existing stop loss invalid.
                if (!ValidateSLTP(order.Type, price, stoploss, takeprofit))
                {
                    throw new Exception("Invalid SL or TP.");
                }

                // The Order object is changed in place, so copies returned earlier by
                // GetOpenedAndPendingOrders hold the same object and see the change.
                order.StopLoss = stoploss;
                order.TakeProfit = takeprofit;
                order.OpenPrice = price;
                order.Expiration = expiration;
                
                FireOnOrderUpdate(order, UpdateAction.PendingModify);
            }
        }

        public Order OrderClose(string symbol, int ticket, double volume, double price, int slippage)
        {
            Order order;

            lock (_orders)
            {
                // Only market positions match; pending tickets must go through OrderDelete.
                order = _orders.FirstOrDefault(p => p.Ticket == ticket && (p.Type == Op.Buy || p.Type == Op.Sell));
            }

            if (order == null)
            {
                throw new Exception("Cant find market order with #" + ticket);
            }

            // The closed lots are closed at the last ClosePrice with their share of the Profit from
            // ProcessPriceChanged. The price, slippage and symbol arguments are not used.
            var left = ((decimal)order.Lots) - ((decimal)volume);
            // Profit is scaled before Lots is overwritten, and the cost below still uses the full
            // original lots. Example: closing 2 of 5 lots with Profit 10 at open price 20 gives
            // Profit 4 and credits 100. It records a 2-lot close, then reopens 3 lots and charges
            // 60, so the balance changes by 40 + 4.
            order.Profit = order.Profit * volume / order.Lots;
            // The whole position's notional comes back; a remainder reopened below pays its own.
            AccountBalance += GetOrderCost(order);
            order.Lots = volume;
            order.CloseTime = DateTime.UtcNow;

            lock (_orders)
            {
                _orders.Remove(order);
            }

            lock (_ordersHistory)
            {
                _ordersHistory.Add(order);
            }

            AccountBalance += order.Profit;

            FireOnOrderUpdate(order, UpdateAction.PositionClose);

            // The lots are subtracted in decimal to avoid a tiny double remainder. In double, 0.3
            // minus 0.1 gives 0.19999999999999998; here it gives exactly 0.2.
            if (left == 0)
            {
                return order;
            }

            // The remainder gets a new ticket and open time but keeps the original open price,
            // stops, magic number and expiration. Its comment names the source ticket.
            Order orderLeft = CreateOrder(RandomGeneratorHelper.GetOrderTicket(), order.Symbol, order.OpenPrice, DateTime.UtcNow, (double)left, order.StopLoss, order.TakeProfit, order.Type, "from #" + order.Ticket, order.MagicNumber, order.Expiration);

            lock (_orders)
            {
                _orders.Add(orderLeft);
            }

            AccountBalance -= GetOrderCost(orderLeft);

            FireOnOrderUpdate(orderLeft, UpdateAction.PositionOpen);

            // The returned order is the closed part, now in history.
            return order;
        }

        public void OrderDelete(int ticket, Op type, string symbol, double volume, double price)
        {
            Order order;

            lock (_orders)
            {
                // Only pending orders match; market tickets must go through OrderClose.
                order = _orders.FirstOrDefault(p => p.Ticket == ticket && p.Type != Op.Buy && p.Type != Op.Sell);
            }

            if (order == null)
            {
                throw new Exception("Cant find pending order with #" + ticket);
            }

            lock (_orders)
            {
                // A deleted pending order is not added to history, unlike a pending order rejected
                // at fill time.
                _orders.Remove(order);
            }

            FireOnOrderUpdate(order, UpdateAction.PendingDelete);
        }

        public Order[] GetOpenedOrders()
        {
            // Gives the same result as GetOpenedAndPendingOrders, pending orders included.
            return GetOpenedAndPendingOrders();
        }

        public Order GetOpenedOrder(int ticket)
        {
            return GetOpenedOrPendingOrder(ticket);
        }

        public void MakeADeposit(double value)
        {
            // The amount is added as given. UpdateAccountInfo is not called here, so equity and
            // free margin catch up on the next tick.
            AccountBalance += value;

            // Builds a Balance-type record with no symbol, zero lots and zero price, closed at its
            // open time. It goes straight to history and is announced as a closed position.
            var order = CreateOrder(RandomGeneratorHelper.GetOrderTicket(), "", 0, DateTime.UtcNow, 0, 0, 0, Op.Balance, "Deposit " + value, 0, DateTime.MinValue);
            order.CloseTime = order.OpenTime;

            lock (_ordersHistory)
            {
                _ordersHistory.Add(order);
            }

            FireOnOrderUpdate(order, UpdateAction.PositionClose);
        }

        private void DataFeedOnOnBars(object sender, BarsEventArgs args)
        {
            ChartSelection req;

            lock (_requestst)
            {
                // Bars answering requests this client did not make are ignored.
                if (!_requestst.ContainsKey(args.Id))
                {
                    return;
                }

                req = _requestst[args.Id];
                // The request is removed before the event is raised, so each one is answered once.
                // With no OnQuoteHistory subscriber, the bars are dropped.
                _requestst.Remove(args.Id);
            }

            if (OnQuoteHistory != null)
            {
                var result = new QuoteHistoryEventArgs()
                {
                    Timeframe = Timeframe.D1,
                    Symbol = req.Symbol,
                };

                // One Bar per feed bar, in the same order, with fields copied one to one.
                var bars = new TradingAPI.MT4Server.Bar[args.Bars.Count];
                for (int i = 0; i < args.Bars.Count; ++i)
                {
                    bars[i] = new TradingAPI.MT4Server.Bar()
                        {
                            Time = args.Bars[i].Date,
                            Open = args.Bars[i].Open,
                            High = args.Bars[i].High,
                            Low = args.Bars[i].Low,
                            Close = args.Bars[i].Close,
                            Volume = args.Bars[i].Volume
                        };
                }

                result.Bars = bars;

                OnQuoteHistory(this, result);
            }
        }

        private void FeedOnOnQuote(object sender, LORRIRIA.Interfaces.QuoteEventArgs args)
        {
            if (args.Quota == null)
            {
                return;
            }

            var min = 2.5;
            var max = 3.5;

            var random = new Random();
            // The spread is a uniform random value from 2.5 to 3.5 pips, added to the bid.
            // Example: bid 25.00, pip size 0.01 and spread 3.0 give ask 25.03.
            var spread = random.NextDouble() * (max - min) + min;

            // The quote is cloned so that the feed's own quote object keeps its original ask.
            var newQuote = args.Quota.Clone();
            newQuote.AskPrice = newQuote.BidPrice + newQuote.PipSize * spread;

            // The quote is cached before ProcessPriceChanged runs, so handlers of order events
            // read the new quote through GetQuote.
            lock (_quotecache)
            {
                if (_quotecache.ContainsKey(args.Quota.Symbol))
                {
                    _quotecache[args.Quota.Symbol] = newQuote;
                }
                else
                {
                    _quotecache.Add(args.Quota.Symbol, newQuote);
                }
            }

            // Orders are processed before OnQuote is raised, so subscribers see positions already
            // updated for this tick.
            ProcessPriceChanged(newQuote.Symbol, newQuote.BidPrice, newQuote.AskPrice);

            if (OnQuote != null)
            {
                OnQuote(this, new TradingAPI.MT4Server.QuoteEventArgs()
                    {
                        Ask = newQuote.AskPrice,
                        Bid = newQuote.BidPrice,
                        Symbol = newQuote.Symbol,
                        Time = newQuote.Date,
                    });
            }
        }

        private Order CreateOrder(int ticket, string symbol, double price, DateTime open, double lots, double sl, double tp, Op type, string comment, int magic, DateTime exp)
        {
            // ClosePrice, CloseTime and Profit stay at their defaults until ProcessPriceChanged or
            // a close sets them.
            return new Order()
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

        private void ProcessPriceChanged(string symbol, double bid, double ask)
        {
            List<Order> orders;

            lock (_orders)
            {
                // Takes a snapshot of this symbol's orders; the loops below work on it while
                // removing items from _orders.
                orders = _orders.Where(p => p.Symbol.Equals(symbol, StringComparison.InvariantCultureIgnoreCase)).ToList();
            }

            // With no orders on this symbol, only the account totals are refreshed, and
            // AccountUsedBuyingPower keeps its last value.
            if (orders.Count == 0)
            {
                UpdateAccountInfo();
                return;
            }

            // pending part    
            foreach (var order in orders.Where(p => p.Type != Op.Buy && p.Type != Op.Sell))
            {
                // For a pending order, ClosePrice holds the price it would enter at, which
                // CheckRateConditions compares with OpenPrice.
                order.ClosePrice = (order.Type == Op.BuyStop || order.Type == Op.BuyLimit) ? ask : bid;

                // Expired orders leave the book without a history record.
                if (order.Expiration < DateTime.UtcNow
                    && order.Expiration != UnixBeginEpocheTime
                    && order.Expiration != DateTime.MinValue)
                {
                    order.CloseTime = DateTime.UtcNow;

                    lock (_orders)
                    {
                        _orders.Remove(order);
                    }

                    FireOnOrderUpdate(order, UpdateAction.PendingDelete);
                }
                else if (CheckRateConditions(order))
                {
                    // Example: a BuyLimit at 24.50 fills when the ask falls to 24.48. It keeps
                    // OpenPrice 24.50 and pays 24.50 times lots.
                    order.OpenTime = DateTime.UtcNow;
                    double cost = GetOrderCost(order);

                    if (cost >= AccountBalance || !CheckUsedMargin(order))
                    {
                        // A fill that fails the money checks is cancelled and kept in history with
                        // this comment.
                        order.Comment = "Not enough money.";

                        lock (_orders)
                        {
                            _orders.Remove(order);
                        }

                        lock (_ordersHistory)
                        {
                            _ordersHistory.Add(order);
                        }

                        FireOnOrderUpdate(order, UpdateAction.PendingDelete);
                    }
                    else
                    {
                        // The same object becomes a market position. The market-part Where below
                        // is evaluated only when its loop starts, so this order is priced and
                        // checked against SL and TP in the same tick.
                        order.Type = (order.Type == Op.BuyStop || order.Type == Op.BuyLimit) ? Op.Buy : Op.Sell;

                        FireOnOrderUpdate(order, UpdateAction.PendingFill);

                        // The cost is deducted after the event fires, so handlers still see the
                        // balance from before the fill.
                        AccountBalance -= cost;
                    }
                }
            }

            // market part
            var sum = GetOpenedAndPendingOrders().Where(p => (p.Type == Op.Buy || p.Type == Op.Sell) && !orders.Contains(p)).Sum(p => p.ClosePrice * p.Lots);
            // The starting sum counts market orders on other symbols at their stored ClosePrice.
            // Orders in this snapshot are skipped there and added in the loop, so each is counted
            // once.
            foreach (var order in orders.Where(p => p.Type == Op.Buy || p.Type == Op.Sell))
            {
                order.ClosePrice = (order.Type == Op.Buy) ? bid : ask;
                // The contract size of 10 is cast to int and divided by 10 in integer arithmetic,
                // so the multiplier passed is 1.
                order.Profit = DemoTradingHelper.CalculateTotalProfit(order.Type == Op.Buy ? EOrderSide.Buy : EOrderSide.Sell, order.OpenPrice, order.ClosePrice, order.Lots, (int)GetContractSize(order.Symbol)/10);
                // Used buying power is the current exit-side price times lots, summed over market
                // orders; those on other symbols count at the exit price of their last quote.
                sum += (((order.Type == Op.Buy) ? bid : ask) * order.Lots);

                // A triggered position closes at the current bid or ask held in ClosePrice, not at
                // the stop or target level.
                if (CheckSLTPConditions(order, bid, ask))
                {
                    order.CloseTime = DateTime.UtcNow;

                    lock (_orders)
                    {
                        _orders.Remove(order);
                    }

                    lock (_ordersHistory)
                    {
                        _ordersHistory.Add(order);
                    }

                    // The notional and the profit come back together, as in OrderClose.
                    AccountBalance += order.Profit + GetOrderCost(order);

                    FireOnOrderUpdate(order, UpdateAction.PositionClose);
                }
            }

            AccountUsedBuyingPower = sum;

            // Runs after the closes, so a margin call decision uses the balance after this tick's
            // closes.
            UpdateAccountInfo();
        }

        private bool CheckSLTPConditions(Order order, double bid, double ask)
        {
            // Buys are tested on the bid and sells on the ask, the side each would close at.
            // Example: a buy with stop 24.00 closes once the bid is 24.00 or lower. A zero stop or
            // target is ignored.
            if (order.Type == Op.Buy)
            {
                // In the decimal cast, values too small for decimal count as zero, and values
                // beyond decimal's range throw OverflowException.
                if (((decimal) order.StopLoss) != 0 && order.StopLoss >= bid)
                {
                    return true;
                }

                if (((decimal) order.TakeProfit) != 0 && order.TakeProfit <= bid)
                {
                    return true;
                }
            }
            else if (order.Type == Op.Sell)
            {
                if (((decimal) order.StopLoss) != 0 && order.StopLoss <= ask)
                {
                    return true;
                }

                if (((decimal) order.TakeProfit) != 0 && order.TakeProfit >= ask)
                {
                    return true;
                }
            }

            return false;
        }

        private bool ValidateSLTP(Op operation, double price, double stoploss, double takeprofit)
        {
            // Zero means no level, so a request with neither level always passes.
            if (((decimal)stoploss) == 0 &&
                ((decimal)takeprofit) == 0)
            {
                return true;
            }

            switch (operation)
            {
                // For buy types the stop must be below the price and the target above it. Example
                // at price 25: SL 24 and TP 26 pass, and SL 25 fails.
                case Op.BuyLimit:
                case Op.Buy:
                case Op.BuyStop:
                    if (((decimal) stoploss) != 0 && stoploss >= price)
                    {
                        return false;
                    }

                    if (((decimal) takeprofit) != 0 && takeprofit <= price)
                    {
                        return false;
                    }
                    break;
                // Every other Op, the sell types included, needs the stop above the price and the
                // target below it.
                default:
                    if (((decimal) stoploss) != 0 && stoploss <= price)
                    {
                        return false;
                    }

                    if (((decimal) takeprofit) != 0 && takeprofit >= price)
                    {
                        return false;
                    }
                    break;
            }

            return true;
        }

        private bool CheckRateConditions(Order order)
        {
            // Relies on ClosePrice holding the current entry-side price, set just before in
            // ProcessPriceChanged. Equality counts as a fill.
            if (order.Type == Op.BuyLimit)
            {
                return (order.OpenPrice >= order.ClosePrice);
            }

            if (order.Type == Op.BuyStop)
            {
                return (order.OpenPrice <= order.ClosePrice);
            }

            if (order.Type == Op.SellLimit)
            {
                return (order.OpenPrice <= order.ClosePrice);
            }

            if (order.Type == Op.SellStop)
            {
                return (order.OpenPrice >= order.ClosePrice);
            }

            // Market and any other types never trigger a fill.
            return false;
        }

        private double GetOrderCost(Order order)
        {
            // Uses OpenPrice, so a position's cost is fixed at entry, and the same amount is
            // charged on open and returned on close.
            return order.OpenPrice * order.Lots;
        }

        private void UpdateAccountInfo()
        {
            var orders = new List<Order>();

            lock (_orders)
            {
                // Pending orders count toward neither profit nor margin.
                orders.AddRange(_orders.Where(p => p.Type == Op.Buy || p.Type == Op.Sell));
            }

            AccountProfit = orders.Sum(p => p.Profit);
            // Example: balance 1000, open profit -20 and 5 lots in total give equity 980, margin
            // 50 and free margin 930.
            AccountEquity = AccountBalance + AccountProfit;
            AccountMargin = orders.Sum(p => CalculateOrderMargin(p));
            AccountFreeMargin = AccountEquity - AccountMargin;

            // At zero or below, every market position is closed at once.
            if (AccountFreeMargin <= 0)
            {
                MarginCall();
            }
        }

        private double GetContractSize(string symbol)
        {
            // Every symbol has contract size 10. That value feeds SymbolInfo and, divided by 10,
            // the profit multiplier.
            return 10d;
        }

        private void FireOnOrderUpdate(Order order, UpdateAction action)
        {
            // Handlers run synchronously on the calling thread. That may be the feed's thread or,
            // during a margin call, one holding the _orders lock.
            if (OnOrderUpdate != null)
            {
                OnOrderUpdate(this, new OrderUpdateEventArgs()
                                        {
                                            Order = order,
                                            Action = action
                                        });
            }

            // The symbol list is rebuilt on a pool thread after every event. Each rebuild reads
            // _orders when it runs, so queued rebuilds send the set current at that moment.
            System.Threading.ThreadPool.QueueUserWorkItem(state => UpdateStockSubscription());
        }

        private void UpdateStockSubscription()
        {
            var stocks = new List<string>();

            lock (_orders)
            {
                // Collects the symbols of open and pending orders, distinct by exact text, as the
                // list the feed receives for this client's id.
                stocks.AddRange(_orders.Select(p => p.Symbol).Distinct());
            }

            ((KibotXigniteDataFeed)_dataFeed).SpecialForStockDemoTrading(_id, stocks);
        }

        // region for margin call operations
        #region marginCallStuff

        private double CalculateOrderMargin(Order order)
        {
            // Margin is a flat 10 per lot whatever the price, so 3 lots need 30.
            return order.Lots * 1 * 100 * 0.1;
        }

        private bool CheckUsedMargin(Order order)
        {
            // Example: equity 980 and margin 50 allow a new order of up to 93 lots.
            return CalculateOrderMargin(order) + AccountMargin <= AccountEquity;
        }

        private void MarginCall()
        {
            // The lock is held through the loop, so handlers of both events run inside it; ToList
            // lets positions be removed while iterating.
            lock (_orders)
            {
                foreach (var order in _orders.Where(p => p.Type == Op.Buy || p.Type == Op.Sell).ToList())
                {
                    // Each position is first announced as modified with the "Margin Call" comment,
                    // then as closed.
                    order.Comment = "Margin Call";
                    FireOnOrderUpdate(order, UpdateAction.PositionModify);

                    order.CloseTime = DateTime.UtcNow;
                    _orders.Remove(order);

                    lock (_ordersHistory)
                    {
                        _ordersHistory.Add(order);
                    }

                    // Each position closes at its last ClosePrice with its current Profit, as in
                    // ProcessPriceChanged. The equity and margin figures keep their pre-call
                    // values until the next UpdateAccountInfo.
                    AccountBalance += order.Profit + GetOrderCost(order);
                    FireOnOrderUpdate(order, UpdateAction.PositionClose);
                }   
            }
        }

        #endregion
    }
}
