/*
 * Simulates a broker for back-testing. Orders wait as pending, then open, are marked to market and
 * close against the last tick stored for their symbol. Each price update goes through
 * UpdateTick4Symbol into InvalidateOrders, which recalculates open profits, records equity,
 * force-closes positions when equity is too low, checks stop loss and take profit, and then fills
 * pending orders whose price was reached. PlaceOrder runs the same pass without the profit step,
 * so a market order fills at once against the current tick. GetBase converts profit using the
 * symbols set by CalculateMainAndDependSymbols, and each close adds the net profit to Balance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LORRIRIA.Auto_Trading_System;
using LORRIRIA.Helpers;
using LORRIRIA.Interfaces;
using static LORRIRIA.Core;
using NLog;

namespace LORRIRIA.BackTest
{
    /// <summary>
    /// A tick for a symbol must be stored through UpdateTick4Symbol before any order for it is
    /// placed. Every order path reads the stored tick with the dictionary indexer, which throws
    /// KeyNotFoundException when the tick is absent.
    /// </summary>
    public class SimulatedBroker
    {
        private static Logger _logger = LogManager.GetCurrentClassLogger();

        private string _mainSymbol;
        private string _dependSymbol;
        private string _pair1;
        private string _pair2;
        private bool _isJpy;
        private bool _isPredefinedBase;
        private bool _isPredefinedSymbol;
        /// <summary>
        /// Next ticket number. It starts at 1, and each accepted order takes it and increments it,
        /// so tickets are unique within one broker instance.
        /// </summary>
        private int _id;

        public Dictionary<string, List<BarData>> HistoryBars { get; set; }
        /// <summary>
        /// A filled order moves from PendingOrders to OpenedOrders, and a closed one moves on to
        /// ClosedOrders. Pending orders cancelled for lack of equity go straight to ClosedOrders.
        /// </summary>
        internal List<AtsOrder> PendingOrders { get; set; }
        internal List<AtsOrder> OpenedOrders { get; set; }
        internal List<AtsOrder> ClosedOrders { get; set; }

        public event EventHandler<EventArgs<AtsOrder>> OnOrderOpened;
        public event EventHandler<EventArgs<AtsOrder>> OnOrderClosed;

        #region Trading Infoemation

        internal double Balance { get; set; }
        internal double Deposit { get; set; }
        /// <summary>
        /// The open price moves by Slippage * pip size * 10 against the trader, and the same factor
        /// sets the commission in RecalculateOrderProfit.
        /// </summary>
        internal double Slippage { get; set; }

        /// <summary>
        /// Sums the Profit last stored on each open order. That value only changes when the order
        /// opens or closes or when its own symbol ticks with updateProfits set, so it can lag
        /// behind other symbols.
        /// </summary>
        private double TotalProfit
        {
            get
            {
                return OpenedOrders.ToList().Sum(order => order.Profit);
            }
        }

        private double Equity
        {
            get
            {
                return Balance + TotalProfit;
            }
        }

        /// <summary>
        /// Equity at or below this level (50 by default) makes InvalidateOrders close open orders
        /// and cancel every pending order.
        /// </summary>
        internal double AutoCloseBorder { get; set; }

        /// <summary>
        /// Equity curve that keeps one point per tick time. A tick with the same time as the last
        /// point replaces that point.
        /// </summary>
        internal List<KeyValuePair<DateTime, double>> EquityChanges { get; set; }

        #endregion

        internal Dictionary<string, double> Symbol2PipSize { get; set; }
        internal Dictionary<string, double> Symbol2LotSize { get; set; }

        /// <summary>
        /// Returns the live dictionary itself, so callers see later updates.
        /// </summary>
        internal Dictionary<string, TickData> LastTicks
        {
            get { return _symbol2LastTick; }
        }

        /// <summary>
        /// Holds one TickData per symbol, updated in place on every tick.
        /// </summary>
        readonly Dictionary<string, TickData> _symbol2LastTick = new Dictionary<string, TickData>();

        #region Init Type Functions


        /// <summary>
        /// Starts with a balance of 500000, no orders and an auto-close border of 50. The pip and
        /// lot size maps stay null until assigned, and order processing reads both.
        /// </summary>
        internal SimulatedBroker()
        {
            PendingOrders = new List<AtsOrder>();
            OpenedOrders = new List<AtsOrder>();
            ClosedOrders = new List<AtsOrder>();
            EquityChanges = new List<KeyValuePair<DateTime, double>>();

            AutoCloseBorder = 50;
            Balance = 500000;
            _id = 1;
        }

        /// <summary>
        /// Splits the data-feed form of the main symbol into its first three characters and the
        /// three starting at index 4, skipping the character at index 3. A name shorter than six
        /// characters clears every field, so GetBase falls back to the lookup through
        /// DemoTradingHelper. A USD quote currency marks the base as predefined, which gives
        /// GetBase a factor of 1.
        /// </summary>
        public void CalculateMainAndDependSymbols(string main)
        {
            _mainSymbol = GlobalCore.SymbolToDataFeedFormat(main);
            _pair1 = _mainSymbol.Length < 6 ? string.Empty : _mainSymbol.Substring(0, 3);
            _pair2 = _mainSymbol.Length < 6 ? string.Empty : _mainSymbol.Substring(4, 3);
            if(string.IsNullOrEmpty(_pair1) || string.IsNullOrEmpty(_pair2))
            {
                _mainSymbol = string.Empty;
                _pair1 = string.Empty;
                _pair2 = string.Empty;
                _isPredefinedBase = false;
                _isPredefinedSymbol = false;
                return;
            }
            _isPredefinedSymbol = true;
            if(_pair2.Equals("USD", StringComparison.InvariantCultureIgnoreCase))
            {
                _isPredefinedBase = true;
                return;
            }
            _isJpy = CurrencyHelper.AreSymbolsEqual("CADJPY", _mainSymbol) || CurrencyHelper.AreSymbolsEqual("CHFJPY", _mainSymbol);
            // Otherwise the depend symbol pairs the first currency with USD, with USD placed in
            // front for CADJPY and CHFJPY. For example, EURGBP gives EURUSD and CADJPY gives
            // USDCAD.
            _dependSymbol = _isJpy ? "USD" + _pair1 : _pair1 + "USD";
            _dependSymbol = GlobalCore.SymbolToDataFeedFormat(_dependSymbol);
        }

        #endregion

        #region Order Functions

        /// <summary>
        /// Fills PipSize from Symbol2PipSize, rejects an order with no type, no side or zero size,
        /// assigns the next ticket and queues the order as pending. The following InvalidateOrders
        /// pass skips profit and equity updates, so a market order opens at once against the stored
        /// tick, while limit and stop orders wait for their price.
        /// </summary>
        internal int PlaceOrder(AtsOrder order)
        {
            order.PipSize = Symbol2PipSize[order.Symbol];
            if(order.Type == EOrderType.None)
            {
                throw new ArgumentException();
            }
            if(order.Side == EOrderSide.None)
            {
                throw new ArgumentException();
            }
            if(Math.Abs(order.Size - 0) < double.Epsilon)
            {
                throw new ArgumentException();
            }
            order.Ticket = _id++;
            PendingOrders.Add(order);
            InvalidateOrders(order.Symbol, false);
            return order.Ticket;
        }

        /// <summary>
        /// Overwrites the stored tick for the symbol, creating it on first use. High and Low may be
        /// NaN, in which case the price checks fall back to Bid or Ask. With updateProfits false,
        /// only fills, closes and auto-close run, and open profits and the equity curve stay as
        /// they were.
        /// </summary>
        internal void UpdateTick4Symbol(string symbol, DateTime date, double bid, double ask, double low, double high, bool updateProfits = true)
        {
            TickData data;
            if(!_symbol2LastTick.TryGetValue(symbol, out data))
            {
                data = new TickData();
                _symbol2LastTick[symbol] = data;
            }
            data.DateTime = date;
            data.Bid = bid;
            data.Ask = ask;
            data.Low = low;
            data.High = high;
            InvalidateOrders(symbol, updateProfits);
        }

        private void InvalidateOrders(string symbol, bool onTick)
        {
            TickData tick = _symbol2LastTick[symbol];
            if(onTick)
            {
                foreach(AtsOrder order in OpenedOrders.ToList().Where(order => order.Symbol.Equals(symbol)))
                {
                    RecalculateOrderProfit(order);
                }
            }
            // Only the last point is compared. If two symbols tick at the same bar time, a single
            // point remains, holding the equity after the second tick.
            if(onTick)
            {
                if(EquityChanges.Count > 0)
                {
                    KeyValuePair<DateTime, double> last = EquityChanges.Last();
                    if(last.Key != tick.DateTime)
                    {
                        EquityChanges.Add(new KeyValuePair<DateTime, double>(tick.DateTime, Equity));
                    }
                    else
                    {
                        EquityChanges.RemoveAt(EquityChanges.Count - 1);
                        EquityChanges.Add(new KeyValuePair<DateTime, double>(tick.DateTime, Equity));
                    }
                }
                else
                {
                    EquityChanges.Add(new KeyValuePair<DateTime, double>(tick.DateTime, Equity));
                }
            }
            // Auto-close runs before the stop checks. It closes the oldest open order first, of
            // any symbol, at market price, and repeats until equity rises above the border or
            // nothing is left open.
            if(Equity <= AutoCloseBorder)
            {
                _logger.Trace("Equity {0} <= AutoCloseBorder {1}", Equity, AutoCloseBorder);
                while(Equity <= AutoCloseBorder && OpenedOrders.Count > 0)
                {
                    AtsOrder last = OpenedOrders.First();
                    last.Comment = "Auto closed, avoid negative balance";
                    ProcessOrderClosing(last, CloseOrderReason.None);
                }
            }
            // The list is copied because closing removes orders from OpenedOrders. A zero TP or SL
            // means the level is not set. TP is checked before SL, so a bar spanning both closes
            // at TP, and the close price is the level itself. For example, a buy with TP 1.1050
            // and a High of 1.1060 closes at 1.1050. Without a bar range, buys are tested against
            // Bid and sells against Ask.
            foreach(AtsOrder order in OpenedOrders.ToList().Where(order => order.Symbol.Equals(symbol)).ToList())
            {
                if(order.Side == EOrderSide.Buy)
                {
                    if(Math.Abs(order.TP - 0) > double.Epsilon && order.TP <= (double.IsNaN(tick.High) ? tick.Bid : tick.High))
                    {
                        ProcessOrderClosing(order, CloseOrderReason.TP);
                        continue;
                    }
                    if(Math.Abs(order.SL - 0) > double.Epsilon && order.SL >= (double.IsNaN(tick.Low) ? tick.Bid : tick.Low))
                    {
                        ProcessOrderClosing(order, CloseOrderReason.SL);
                        continue;
                    }
                }
                else
                {
                    if(Math.Abs(order.TP - 0) > double.Epsilon && order.TP >= (double.IsNaN(tick.Low) ? tick.Ask : tick.Low))
                    {
                        ProcessOrderClosing(order, CloseOrderReason.TP);
                        continue;
                    }
                    if(Math.Abs(order.SL - 0) > double.Epsilon && order.SL <= (double.IsNaN(tick.High) ? tick.Ask : tick.High))
                    {
                        ProcessOrderClosing(order, CloseOrderReason.SL);
                        continue;
                    }
                }
            }
            // Checked again after the stops. If equity is still at or below the border, pending
            // orders of every symbol move to ClosedOrders without opening.
            if(Equity <= AutoCloseBorder)
            {
                _logger.Trace("Clear all pending orders, Equity <= AutoCloseBorder");
                foreach(AtsOrder order in PendingOrders.ToList())
                {
                    order.Comment = "Canceled, not enough money";
                    PendingOrders.Remove(order);
                    ClosedOrders.Add(order);
                }
            }
            // Pending orders are filled last, against the same tick, so an order opened here is
            // first tested for TP and SL on the next pass.
            foreach(AtsOrder order in PendingOrders.ToList().Where(order => order.Symbol.Equals(symbol)).ToList())
            {
                switch(order.Type)
                {
                    case EOrderType.Market:
                        OpenGeneralOrder(order);
                        break;
                    case EOrderType.Limit:
                        ProcessPendingLimit(order);
                        break;
                    case EOrderType.Stop:
                        ProcessPendingStop(order);
                        break;
                }
            }
        }

        /// <summary>
        /// Opens at the Bid or Ask chosen by DemoTradingHelper, then shifts the price by slippage
        /// before computing profit, so the initial profit already includes the slippage. The tick
        /// prices, pip size, lot size and conversion base go to MTOp.SetRelativeTpAndSl before
        /// OnOrderOpened is raised.
        /// </summary>
        private void OpenGeneralOrder(AtsOrder order)
        {
            TickData tick = _symbol2LastTick[order.Symbol];
            order.OpenTime = tick.DateTime;
            order.OpenPrice = DemoTradingHelper.GetTickBasedOpenPrice(order.Side, tick.Bid, tick.Ask);
            PendingOrders.Remove(order);
            OpenedOrders.Add(order);
            OrderSetSlippage(order);
            RecalculateOrderProfit(order);
            double @base = GetBase(order);
            MTOp.SetRelativeTpAndSl(order, tick.Ask, tick.Bid, Symbol2PipSize[order.Symbol], Symbol2LotSize[order.Symbol], @base, true);
            if(OnOrderOpened != null)
            {
                OnOrderOpened.Invoke(this, new EventArgs<AtsOrder>(order));
            }
        }

        /// <summary>
        /// Buys open higher and sells open lower. For example, Slippage 2 with pip size 0.0001
        /// moves the price by 0.002.
        /// </summary>
        private void OrderSetSlippage(AtsOrder order)
        {
            if(!Symbol2PipSize.ContainsKey(order.Symbol))
            {
                return;
            }
            double point = Symbol2PipSize[order.Symbol];
            if(order.Side == EOrderSide.Buy)
            {
                order.OpenPrice = order.OpenPrice + (Slippage * point * 10);
            }
            else
            {
                order.OpenPrice = order.OpenPrice - (Slippage * point * 10);
            }
        }

        /// <summary>
        /// Closes with reason None (auto-close) or Manual take the market price, while SL and TP
        /// closes take the exact level with no gap past it. Profit is recalculated from that price
        /// before it is added to Balance, and the order moves to ClosedOrders before OnOrderClosed
        /// fires.
        /// </summary>
        private void ProcessOrderClosing(AtsOrder order, CloseOrderReason reason)
        {
            TickData tick = _symbol2LastTick[order.Symbol];

            order.CloseTime = tick.DateTime;
            switch(reason)
            {
                case CloseOrderReason.None:
                case CloseOrderReason.Manual:
                    order.ClosePrice = DemoTradingHelper.GetTickBasedClosePrice(order.Side, tick.Bid, tick.Ask);
                    break;
                case CloseOrderReason.SL:
                    order.ClosePrice = order.SL;
                    break;
                case CloseOrderReason.TP:
                    order.ClosePrice = order.TP;
                    break;
            }

            RecalculateOrderProfit(order, reason);
            Balance += order.Profit;
            OpenedOrders.Remove(order);
            ClosedOrders.Add(order);
            if(OnOrderClosed != null)
            {
                OnOrderClosed.Invoke(this, new EventArgs<AtsOrder>(order));
            }
        }

        /// <summary>
        /// Raw profit comes from the current tick for None, and from ClosePrice, TP or SL
        /// otherwise, with the lot size cast to int. It is scaled by GetBase and reduced by a
        /// commission of Size * Slippage * 10 * base, recomputed on each call rather than
        /// accumulated. For example, raw profit 100 with Size 1, Slippage 2 and base 1 gives
        /// commission 20 and profit 80.
        /// </summary>
        private void RecalculateOrderProfit(AtsOrder order, CloseOrderReason reason = CloseOrderReason.None)
        {
            switch(reason)
            {
                case CloseOrderReason.None:
                    TickData tick = _symbol2LastTick[order.Symbol];
                    order.Profit = DemoTradingHelper.CalculateTotalProfit(order.Side, order.OpenPrice, tick.Bid, tick.Ask, order.Size, (int) Symbol2LotSize[order.Symbol]);
                    break;
                case CloseOrderReason.Manual:
                    order.Profit = DemoTradingHelper.CalculateTotalProfit(order.Side, order.OpenPrice, order.ClosePrice, order.Size, (int)Symbol2LotSize[order.Symbol]);
                    break;
                case CloseOrderReason.TP:
                    order.Profit = DemoTradingHelper.CalculateTotalProfit(order.Side, order.OpenPrice, order.TP, order.Size, (int) Symbol2LotSize[order.Symbol]);
                    break;
                case CloseOrderReason.SL:
                    order.Profit = DemoTradingHelper.CalculateTotalProfit(order.Side, order.OpenPrice, order.SL, order.Size, (int) Symbol2LotSize[order.Symbol]);
                    break;
            }

            double @base = GetBase(order);
            order.Commission = order.Size * Slippage * 10 * @base;
            order.Profit = @base * order.Profit - order.Commission;
        }

        /// <summary>
        /// Returns the factor that turns quote-currency profit into USD, defaulting to 1. For a
        /// recognised pair it uses the ticks of the main and depend symbols rather than the order's
        /// own symbol, taking Ask for buys and Bid for sells, and stays 1 if either tick is
        /// missing. Otherwise DemoTradingHelper.CalculateProfit reads rates from the stored ticks
        /// and gets null for symbols without one.
        /// </summary>
        private double GetBase(Order order)
        {
            double profitCurrency = 1;
            if(!_isPredefinedBase)
            {
                if(!_isPredefinedSymbol)
                {
                    profitCurrency = DemoTradingHelper.CalculateProfit(1, order.Symbol, symbol =>
                    {
                        string swappedSymbol = GlobalCore.SymbolToDataFeedFormat(symbol);
                        return _symbol2LastTick.ContainsKey(GlobalCore.SymbolToDataFeedFormat(swappedSymbol)) ? (order.Side == EOrderSide.Buy ? _symbol2LastTick[swappedSymbol].Ask : _symbol2LastTick[swappedSymbol].Bid) : default(double?);
                    });
                }
                else if(_symbol2LastTick.ContainsKey(_dependSymbol) && _symbol2LastTick.ContainsKey(_mainSymbol))
                {
                    double mainRate = order.Side == EOrderSide.Buy ? _symbol2LastTick[_dependSymbol].Ask : _symbol2LastTick[_dependSymbol].Bid;
                    double mainPrice = order.Side == EOrderSide.Buy ? _symbol2LastTick[_mainSymbol].Ask : _symbol2LastTick[_mainSymbol].Bid;
                    if(_isJpy)
                    {
                        // For CADJPY with USDCAD at 1.35 and CADJPY at 110, the factor is 1 /
                        // 148.5, about 0.0067 USD per yen.
                        profitCurrency = 1 / (mainRate * mainPrice);
                    }
                    else
                    {
                        // For EURGBP with EURUSD at 1.10 and EURGBP at 0.85, the factor is about
                        // 1.294, the USD value of one pound.
                        profitCurrency = mainRate / mainPrice;
                    }
                }
            }
            return profitCurrency;
        }

        /// <summary>
        /// A buy limit fills when the bar Low, or Ask without a range, falls to the rate or below.
        /// A sell limit fills when the High, or Bid, reaches the rate or above. Any other order
        /// type throws.
        /// </summary>
        private void ProcessPendingLimit(AtsOrder order)
        {
            if(order.Type != EOrderType.Limit)
            {
                throw new ArgumentException();
            }
            TickData tick = _symbol2LastTick[order.Symbol];
            if(order.Side == EOrderSide.Buy)
            {
                if(order.Rate >= (double.IsNaN(tick.Low) ? tick.Ask : tick.Low))
                {
                    OpenGeneralOrder(order);
                }
            }
            else
            {
                if(order.Rate <= (double.IsNaN(tick.High) ? tick.Bid : tick.High))
                {
                    OpenGeneralOrder(order);
                }
            }
        }

        /// <summary>
        /// A buy stop fills once the High, or Ask, reaches the rate, and a sell stop once the Low,
        /// or Bid, drops to it. For example, a buy stop at 1.2000 fills on a bar with High 1.2003.
        /// </summary>
        private void ProcessPendingStop(AtsOrder order)
        {
            if(order.Type != EOrderType.Stop)
            {
                throw new ArgumentException();
            }
            TickData tick = _symbol2LastTick[order.Symbol];
            double low = double.IsNaN(tick.Low) ? tick.Bid : tick.Low;
            double high = double.IsNaN(tick.High) ? tick.Ask : tick.High;
            if(order.Side == EOrderSide.Buy)
            {
                if(order.Rate <= high)
                {
                    OpenGeneralOrder(order);
                }
            }
            else
            {
                if(order.Rate >= low)
                {
                    OpenGeneralOrder(order);
                }
            }
        }

        /// <summary>
        /// For a partial close, the open order with the same ticket shrinks by the requested size,
        /// computed in decimal so that 0.3 minus 0.1 gives exactly 0.2. A request not smaller than
        /// the open size leaves that order unchanged. The passed atsOrder is then closed at market
        /// with the Manual reason, and its profit is booked from its own Size.
        /// </summary>
        public void CloseOrder(AtsOrder atsOrder, bool isPartial = false)
        {
            if(isPartial)
            {
                AtsOrder order = OpenedOrders.ToList().FirstOrDefault(p => p.Ticket == atsOrder.Ticket);
                if(order != null && order.Size > atsOrder.Size)
                {
                    order.Size = (double) ((decimal) order.Size - (decimal) atsOrder.Size);
                }
            }
            ProcessOrderClosing(atsOrder, CloseOrderReason.Manual);
        }

        /// <summary>
        /// None serves both for marking open orders to market and for auto-closing, where the
        /// market price is used.
        /// </summary>
        private enum CloseOrderReason
        {
            None,
            SL,
            TP,
            Manual
        }

        #endregion
    }

    /// <summary>
    /// Last known prices for one symbol. NaN marks a value not yet set, and High and Low carry the
    /// bar range used by the stop, limit and TP/SL checks.
    /// </summary>
    public class TickData
    {
        public DateTime DateTime { get; set; }
        public double Ask { get; set; }
        public double Bid { get; set; }
        public double High { get; set; }
        public double Low { get; set; }

        public TickData()
        {
            DateTime = DateTime.MinValue;
            Ask = double.NaN;
            Bid = double.NaN;
            High = double.NaN;
            Low = double.NaN;
        }

        /// <summary>
        /// Shows only the time stamp.
        /// </summary>
        public override string ToString()
        {
            return DateTime.ToString();
        }
    }
}
