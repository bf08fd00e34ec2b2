using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Xml.Serialization;
using LORRIRIA.Auto_Trading_System.BreakOut;
using LORRIRIA.BackTest;
using LORRIRIA.Helpers;
using LORRIRIA.Interfaces;
using LORRIRIA.TradeScript;
using NLog;

namespace LORRIRIA.Auto_Trading_System
{
    /// <summary>
    /// An automated trading system: its alerts (script and trading action), how often it enters,
    /// what it does with opposite signals, when it may trade (time, day and price ranges) and an
    /// optional day-breakout strategy. Started on a chart it trades on the broker; started for a
    /// backtest it trades on a simulated broker. The scripts are run on every new bar (Candle) or
    /// also on every quote (Rate).
    /// </summary>
    [Serializable]
    public class ATSSystem : IDeepClone<ATSSystem>
    {
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        [NonSerialized]
        private IAlertDataProvider _provider;
        [NonSerialized]
        private Trader _trader;
        [NonSerialized]
        private bool _live;
        [NonSerialized]
        private object _sync = new object();
        [NonSerialized]
        private Order _addToPositionOf;
        [NonSerialized]
        private double _addToPositionPrice;
        [NonSerialized]
        private DateTime _dayBreakCheckedOn;
        [NonSerialized]
        private Dictionary<AutoTradingAlert, DateTime> _alertedOn = new Dictionary<AutoTradingAlert, DateTime>();

        public event EventHandler<TradingAlertEventArgs> OnAlert;
        public event EventHandler<TradingActionEventArgs> TradingAction;
        public event EventHandler<AddToPositionEventArgs> AddToPositionStateChanged;
        public event Action<DateTime> CandleEncapsulation;

        public string Name { get; set; }

        public string Password { get; set; }

        public List<AutoTradingAlert> AlertsList { get; set; }

        public EntryFrequency EntryFrequency { get; set; }

        public SignalConflict SignalConflict { get; set; }

        public CalculationMode CalculationMode { get; set; }

        /// <summary>
        /// Trading around the clock: the ranges are not checked.
        /// </summary>
        public bool Is24 { get; set; }

        public List<ActivityRange> TimeFrequency { get; set; }

        public List<DaysRange> DaysFrequency { get; set; }

        public List<PriceRange> PriceFrequency { get; set; }

        public AddToPositionSettings AddToPositionSettings { get; set; }

        /// <summary>
        /// The day-breakout strategy, null when the system has none.
        /// </summary>
        public DayBreakItemVM DayBreak { get; set; }

        public ATSUserSettings UserSettings { get; set; }

        public ATSSystem()
        {
            Name = string.Empty;
            AlertsList = new List<AutoTradingAlert>();
            Is24 = true;
            TimeFrequency = new List<ActivityRange>();
            DaysFrequency = new List<DaysRange>();
            PriceFrequency = new List<PriceRange>();
            AddToPositionSettings = new AddToPositionSettings();
            UserSettings = new ATSUserSettings();
        }

        /// <summary>
        /// The chart indicators the scripts use, each once.
        /// </summary>
        [XmlIgnore]
        public List<IndicatorState> SystemIndicators
        {
            get { return AlertsList.Where(a => !string.IsNullOrWhiteSpace(a.Script)).SelectMany(a => TSHelper.GetIndicatorsFromScript(a.Script)).Distinct().ToList(); }
        }

        #region Start and stop

        /// <summary>
        /// Runs the system on the chart, trading on the current broker with the account and
        /// execution type of UserSettings.
        /// </summary>
        public void StartSystem(IChartDataProvider chart)
        {
            // An "[Auto]" order is set to the chart's symbol in the broker's format, as the preview
            // and the backtest do, so that the alert's handler finds it allowed.
            foreach (var open in AlertsList.Select(a => a.TradingAction).OfType<OpenOrderAction>())
            {
                if (open.Order != null && open.Order.Symbol == "[Auto]")
                    open.Order.Symbol = Core.GlobalCore.SymbolToBrokerFormat(chart.SourceSelection.Symbol);
            }
            StartSystem(chart, Core.GlobalCore.Broker.CurrentBroker);
        }

        internal void StartSystem(IAlertDataProvider provider, IBroker broker)
        {
            Start(provider, new LiveTrader(broker, UserSettings.TradableAccount), true);
        }

        /// <summary>
        /// Runs the system over the bars the backtest adds to the provider, trading on the simulated
        /// broker. Every alert's action is taken at once.
        /// </summary>
        public void StartBacktestSystem(IAlertDataProvider provider, SimulatedBroker broker)
        {
            Start(provider, new BacktestTrader(broker), false);
        }

        private void Start(IAlertDataProvider provider, Trader trader, bool live)
        {
            StopSystem();
            _provider = provider;
            _trader = trader;
            _live = live;
            _alertedOn.Clear();
            _dayBreakCheckedOn = DateTime.MinValue;
            foreach (var alert in AlertsList)
            {
                alert.TSName = Name;
                alert.System = this;
                alert.Start(provider.SourceSelection);
            }
            if (DayBreak != null)
                DayBreak.ResetState();
            provider.Bars.CollectionChanged += BarsOnCollectionChanged;
            if (live && CalculationMode == CalculationMode.Rate)
                provider.OnSourceElementChanged += ProviderOnSourceElementChanged;
        }

        public void StopSystem()
        {
            if (_provider == null)
                return;
            _provider.Bars.CollectionChanged -= BarsOnCollectionChanged;
            _provider.OnSourceElementChanged -= ProviderOnSourceElementChanged;
            _provider = null;
            _trader = null;
            foreach (var alert in AlertsList)
                alert.System = null;
            SetAddToPosition(null);
            if (CandleEncapsulation != null)
                CandleEncapsulation(DateTime.MinValue);
        }

        #endregion

        #region Running

        private void BarsOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action != NotifyCollectionChangedAction.Add)
                return;
            var provider = _provider;
            if (provider == null)
                return;
            // A chart adds a bar when the next one starts forming, so live the scripts see the
            // bars up to the one just completed; a backtest adds completed bars.
            var bars = provider.Bars.ToList();
            Evaluate(_live ? bars.Take(bars.Count - 1).ToList() : bars, bars);
        }

        private void ProviderOnSourceElementChanged(object sender, EventArgs e)
        {
            var provider = _provider;
            if (provider == null)
                return;
            var bars = provider.Bars.ToList();
            Evaluate(bars, bars);
        }

        /// <summary>
        /// Checks the ranges, the add to position and the day breakout on the bars, then runs every
        /// script on the closed ones and raises OnAlert for each "ALERT" (taking the action at once
        /// in a backtest). An alert is raised at most once on a bar, however many quotes it sees.
        /// OnAlert is raised once the lock is released: a handler may wait for the user, whose
        /// confirmation calls Execute.
        /// </summary>
        private void Evaluate(List<BarData> closed, List<BarData> bars)
        {
            if (closed.Count == 0)
                return;
            var alerted = new List<AutoTradingAlert>();
            lock (_sync)
            {
                if (_trader == null)
                    return;
                var last = bars.Last();
                bool needToClose = false, canTrade = true;
                if (!Is24)
                {
                    TSHelper.CheckRanges(TimeFrequency, DaysFrequency, PriceFrequency, last.Date.TimeOfDay, last.Date.DayOfWeek, last.Close, out needToClose, out canTrade);
                }
                if (needToClose)
                    Close(_trader.Positions().ToList());

                CheckAddToPosition(last.Close);
                if (DayBreak != null)
                    CheckDayBreak(bars, canTrade);
                if (!canTrade)
                    return;

                foreach (var alert in AlertsList.ToList())
                {
                    DateTime alertedOn;
                    if (_alertedOn.TryGetValue(alert, out alertedOn) && alertedOn == closed.Last().Date)
                        continue;
                    var result = alert.Check(closed);
                    if (result != TradeScript.Script.Alert)
                    {
                        if (!string.IsNullOrEmpty(result) && result != TradeScript.Script.NotEnoughData)
                            _logger.Warn("ATS {0}, alert {1}: {2}", Name, alert.AlertName, result);
                        continue;
                    }
                    _alertedOn[alert] = closed.Last().Date;
                    alerted.Add(alert);
                }
            }
            foreach (var alert in alerted)
            {
                var description = alert.TradingAction == null ? string.Empty : alert.TradingAction.ToString();
                if (OnAlert != null)
                    OnAlert(this, new TradingAlertEventArgs(alert, this, UserSettings.ExecutionType, description, "ATS alert triggered"));
                if (!_live)
                    Execute(alert);
            }
        }

        /// <summary>
        /// Takes an alert's trading action. An order meeting an open position of the other side
        /// first settles the conflict: Net closes that position instead of opening, Reverse closes
        /// it and opens, Continue opens beside it. Unless entries are Multiple, no order opens while
        /// the system holds a position in the symbol.
        /// </summary>
        internal void Execute(AutoTradingAlert alert)
        {
            lock (_sync)
            {
                var trader = _trader;
                if (trader == null || alert.TradingAction == null)
                    return;

                var open = alert.TradingAction as OpenOrderAction;
                if (open != null && open.Order != null)
                {
                    var order = ToAtsOrder(open.Order);
                    if (order.Symbol == "[Auto]" && alert.GetSelection() != null)
                        order.Symbol = alert.GetSelection().Symbol;

                    var positions = trader.Positions().Where(p => p.Symbol == order.Symbol).ToList();
                    var opposite = positions.Where(p => p.Side != order.Side).ToList();
                    if (opposite.Count > 0 && SignalConflict != SignalConflict.Continue)
                    {
                        Close(opposite);
                        if (SignalConflict == SignalConflict.Net)
                            return;
                        positions = positions.Except(opposite).ToList();
                    }
                    if (positions.Count > 0 && EntryFrequency != EntryFrequency.Multiple)
                        return;

                    var placed = trader.Open(order, false);
                    if (placed == null)
                        return;
                    RaiseTradingAction(true, new List<Order> { placed });
                    if (EntryFrequency == EntryFrequency.AddToPosition && placed.Type == EOrderType.Market)
                        SetAddToPosition(placed);
                    return;
                }

                var close = alert.TradingAction as ClosePositionAction;
                if (close != null)
                {
                    var side = close.AllBuys ? EOrderSide.Buy : EOrderSide.Sell;
                    Close(trader.Positions().Where(p => p.Side == side).ToList());
                    return;
                }

                var basket = alert.TradingAction as BasketOrderAction;
                if (basket != null && basket.BasketOrder != null)
                {
                    var orders = basket.BasketOrder.Buy.Select(s => new { Symbol = s, Side = EOrderSide.Buy })
                        .Concat(basket.BasketOrder.Sell.Select(s => new { Symbol = s, Side = EOrderSide.Sell }))
                        .Select(p => trader.Open(new AtsOrder { Symbol = p.Symbol, Side = p.Side, Size = basket.BasketOrder.Amount, Type = EOrderType.Market }, false))
                        .Where(o => o != null).ToList();
                    if (orders.Count > 0)
                        RaiseTradingAction(true, orders);
                }
            }
        }

        private void Close(List<Order> positions)
        {
            if (positions.Count == 0)
                return;
            foreach (var position in positions)
                _trader.Close(position);
            if (_addToPositionOf != null && positions.Contains(_addToPositionOf))
                SetAddToPosition(null);
            RaiseTradingAction(false, positions);
        }

        private void RaiseTradingAction(bool isOpen, IList<Order> orders)
        {
            if (TradingAction != null)
                TradingAction(this, new TradingActionEventArgs(Name, isOpen, orders));
        }

        /// <summary>
        /// Arms (or, with null, disarms) adding to a position once it has moved
        /// AddToPositionSettings.Distance pips its way.
        /// </summary>
        private void SetAddToPosition(Order position)
        {
            var wasArmed = _addToPositionOf != null;
            _addToPositionOf = position;
            if (position != null)
            {
                var distance = AddToPositionSettings.Distance * _trader.Point(position.Symbol) * 10;
                _addToPositionPrice = position.OpenPrice + (position.Side == EOrderSide.Buy ? distance : -distance);
            }
            else if (!wasArmed)
                return;
            if (AddToPositionStateChanged != null)
                AddToPositionStateChanged(this, new AddToPositionEventArgs { Add = position != null, Price = _addToPositionPrice, AtsName = Name });
        }

        private void CheckAddToPosition(double price)
        {
            var position = _addToPositionOf;
            if (position == null)
                return;
            if (!_trader.Positions().Contains(position))
            {
                SetAddToPosition(null);
                return;
            }
            if (position.Side == EOrderSide.Buy ? price < _addToPositionPrice : price > _addToPositionPrice)
                return;
            SetAddToPosition(null);
            var added = _trader.Open(new AtsOrder { Symbol = position.Symbol, Side = position.Side, Size = AddToPositionSettings.Size, Type = EOrderType.Market }, false);
            if (added != null)
                RaiseTradingAction(true, new List<Order> { added });
        }

        /// <summary>
        /// Closes the day's positions at the strategy's closing time, marks the breakout candle,
        /// places its pending order and adds to the position when the strategy says so.
        /// </summary>
        private void CheckDayBreak(List<BarData> bars, bool canTrade)
        {
            var symbol = _provider.SourceSelection.Symbol;
            if (DayBreak.CheckCloseOpenOders())
                Close(_trader.Positions().ToList());

            // The breakout is looked for once a bar, so quotes in Rate mode place no second order.
            DateTime? candle = null;
            AtsOrder order = null;
            if (bars.Last().Date != _dayBreakCheckedOn)
            {
                _dayBreakCheckedOn = bars.Last().Date;
                order = DayBreak.Check(bars, _trader.Point(symbol), _trader.Equity, out candle);
            }
            if (candle.HasValue && CandleEncapsulation != null)
                CandleEncapsulation(candle.Value);
            if (order != null && canTrade)
            {
                order.Symbol = symbol;
                var placed = _trader.Open(order, true);
                if (placed != null)
                    RaiseTradingAction(true, new List<Order> { placed });
                else
                    DayBreak.ResetState();
            }

            if (!DayBreak.AddToPositionAllowed)
                return;
            foreach (var position in _trader.Positions().ToList())
            {
                var add = DayBreak.CheckAddToPosition(position);
                if (add == null)
                    continue;
                // The position's stop and limit are prices already, also on a simulated position.
                var addOrder = ToAtsOrder(add);
                addOrder.TpPriceUnit = addOrder.SlPriceUnit = EPriceUnit.NotSet;
                var added = _trader.Open(addOrder, true);
                if (added != null)
                    RaiseTradingAction(true, new List<Order> { added });
                break;
            }
        }

        /// <summary>
        /// "Long" or "Short" for the net of the system's positions, "Flat" without one; null while
        /// the system is not running.
        /// </summary>
        public string GetPositionSide()
        {
            var trader = _trader;
            if (trader == null)
                return null;
            var net = trader.Positions().Sum(p => p.Side == EOrderSide.Buy ? p.Size : -p.Size);
            return (net > 0 ? PositionSide.Long : net < 0 ? PositionSide.Short : PositionSide.Flat).ToString();
        }

        #endregion

        #region Helpers

        private static AtsOrder ToAtsOrder(Order order)
        {
            var atsOrder = order as AtsOrder;
            if (atsOrder != null)
                return (AtsOrder)atsOrder.Clone();
            // A plain order carries its levels as prices.
            atsOrder = new AtsOrder { TpPriceUnit = EPriceUnit.NotSet, SlPriceUnit = EPriceUnit.NotSet };
            atsOrder.CopyValuesFrom(order);
            return atsOrder;
        }

        /// <summary>
        /// Makes an order from an alert or a system ready for the current broker (see the
        /// overload).
        /// </summary>
        public static bool PreProcessAtsOrder(AtsOrder order, bool rateIsPrice)
        {
            return PreProcessAtsOrder(Core.GlobalCore.Broker.CurrentBroker, order, rateIsPrice);
        }

        /// <summary>
        /// Turns the order's distances into prices from the broker's quote: a pending order's Rate
        /// (tenths of a pip below the ask for a buy limit, above it for a buy stop, the other way
        /// round from the bid for a sell) unless rateIsPrice, then SL and TP from the rate, or from
        /// the market for a market order. False when the broker has no quote for the symbol. The
        /// broker is asked under its own form of the symbol (an alert's order holds the chart's).
        /// </summary>
        internal static bool PreProcessAtsOrder(IBroker broker, AtsOrder order, bool rateIsPrice)
        {
            var symbol = broker.AllowedSymbols.Where(s => s.AreSymbolsEqual(order.Symbol)).OrderBy(s => s != order.Symbol).FirstOrDefault() ?? order.Symbol;
            var quote = broker.GetQuote(symbol);
            if (quote == null)
                return false;
            var orderParams = broker.GetOrderParams(symbol);
            var point = orderParams != null ? orderParams.Point : 0;
            if ((decimal)point == 0)
                point = order.Symbol.EndsWith("JPY", StringComparison.InvariantCultureIgnoreCase) ? 0.001d : 0.00001d;
            var lotSize = broker.GetContractSize(symbol) ?? 100000;

            if (order.Type == EOrderType.Market)
            {
                MTOp.SetRelativeTpAndSl(order, quote.AskPrice, quote.BidPrice, point, lotSize);
                return true;
            }
            if (!rateIsPrice)
            {
                // As the backtest and the preview take it, Rate * pipSize / 10: a point is a tenth
                // of a pip.
                var distance = order.Rate * point;
                var below = (order.Type == EOrderType.Limit) == (order.Side == EOrderSide.Buy);
                order.Rate = (order.Side == EOrderSide.Buy ? quote.AskPrice : quote.BidPrice) + (below ? -distance : distance);
            }
            order.OpenPrice = order.Rate;
            MTOp.SetRelativeTpAndSl(order, quote.AskPrice, quote.BidPrice, point, lotSize, 1, true);
            return true;
        }

        /// <summary>
        /// Hands a placed order's trailing stop to the trailing manager, for an alert's order and a
        /// system's: order as the alert or system holds it, orderCopy as it was placed, result the
        /// broker's answer.
        /// </summary>
        internal static void AddTrailing(AtsOrder order, AtsOrder orderCopy, ActionResult result)
        {
            var op = Core.GlobalCore.Broker.CurrentBroker.GetOrderParams(order.Symbol);
            Core.GlobalCore.TrailingManager.AddOrder(result.Obj.Clone(), new TrailingDescription
            {
                OrderSide = orderCopy.Side,
                PipSize = op != null ? (decimal)op.Point : 0.00001m,
                SLTrailingType = order.TrailingType,
                TPTrailingType = ETrailingType.None,
                SLMgn = (decimal)order.TrailingMargin
            });
        }

        /// <summary>
        /// The text shown for an order on the chart: "Buy 0.1 EUR/USD @ 1.10500" when it opens,
        /// "Close Buy 0.1 EUR/USD @ 1.10700, profit 20.00" when it closes.
        /// </summary>
        public static string GetOrderDesc(Order order, bool isOpen = true)
        {
            if (isOpen)
                return string.Format(CultureInfo.InvariantCulture, "{0} {1} {2} @ {3}", order.Side, order.Size, order.Symbol, order.OpenPrice);
            return string.Format(CultureInfo.InvariantCulture, "Close {0} {1} {2} @ {3}, profit {4:0.00}", order.Side, order.Size, order.Symbol, order.ClosePrice, order.Profit);
        }

        /// <summary>
        /// Moves the time ranges to the program's time zone.
        /// </summary>
        public void InvalidateTimeZone()
        {
            var zone = Core.GlobalCore.TimeZone;
            foreach (var range in TimeFrequency)
            {
                if (!string.IsNullOrEmpty(range.TimeZone) && range.TimeZone != zone.Id)
                {
                    var from = TimeZoneInfo.FindSystemTimeZoneById(range.TimeZone);
                    range.From = TimeZoneInfo.ConvertTime(DateTime.SpecifyKind(range.From, DateTimeKind.Unspecified), from, zone);
                    range.To = TimeZoneInfo.ConvertTime(DateTime.SpecifyKind(range.To, DateTimeKind.Unspecified), from, zone);
                }
                range.TimeZone = zone.Id;
            }
        }

        /// <summary>
        /// A stopped copy with copies of the alerts and range lists.
        /// </summary>
        public ATSSystem Clone()
        {
            var clone = (ATSSystem)MemberwiseClone();
            clone.OnAlert = null;
            clone.TradingAction = null;
            clone.AddToPositionStateChanged = null;
            clone.CandleEncapsulation = null;
            clone._provider = null;
            clone._trader = null;
            clone._sync = new object();
            clone._addToPositionOf = null;
            clone._alertedOn = new Dictionary<AutoTradingAlert, DateTime>();
            clone.AlertsList = AlertsList.Select(a => a.Clone()).ToList();
            clone.TimeFrequency = TimeFrequency.ToList();
            clone.DaysFrequency = DaysFrequency.ToList();
            clone.PriceFrequency = PriceFrequency.ToList();
            return clone;
        }

        #endregion

        #region Traders

        /// <summary>
        /// Where the system's orders go and what positions it holds there.
        /// </summary>
        private abstract class Trader
        {
            protected readonly HashSet<int> Tickets = new HashSet<int>();

            /// <summary>
            /// The placed order, or null when it was refused.
            /// </summary>
            public abstract Order Open(AtsOrder order, bool rateIsPrice);

            public abstract void Close(Order position);

            /// <summary>
            /// The system's open positions.
            /// </summary>
            public abstract IEnumerable<Order> Positions();

            /// <summary>
            /// The smallest price step of a symbol; a pip is ten.
            /// </summary>
            public abstract double Point(string symbol);

            public abstract double Equity { get; }
        }

        private class LiveTrader : Trader
        {
            private readonly IBroker _broker;
            private readonly string _account;

            public LiveTrader(IBroker broker, string account)
            {
                _broker = broker;
                _account = account;
            }

            public override Order Open(AtsOrder order, bool rateIsPrice)
            {
                order.BrokerID = string.IsNullOrEmpty(_account) ? "-1" : _account;
                order.PlacedBy = EPlaceBy.AutoTradingSystem;
                if (!PreProcessAtsOrder(_broker, order, rateIsPrice))
                {
                    _logger.Warn("ATS order on {0} not placed: no quote", order.Symbol);
                    return null;
                }
                var result = _broker.PlaceOrder(order);
                if (!result.State)
                {
                    _logger.Warn("ATS order on {0} not placed: {1}", order.Symbol, result.Msg);
                    return null;
                }
                Tickets.Add(result.Obj.Ticket);
                if (order.TrailingType != ETrailingType.None)
                    AddTrailing(order, order, result);
                return result.Obj;
            }

            public override void Close(Order position)
            {
                var result = _broker.CloseOrder(position);
                if (!result.State)
                    _logger.Warn("ATS position {0} not closed: {1}", position.Ticket, result.Msg);
            }

            public override IEnumerable<Order> Positions()
            {
                return _broker.Orders.ToList().Where(o => Tickets.Contains(o.Ticket) && o.State == EOrderState.Opened);
            }

            public override double Point(string symbol)
            {
                var orderParams = _broker.GetOrderParams(symbol);
                return orderParams != null ? orderParams.Point : 0.00001;
            }

            public override double Equity
            {
                get
                {
                    var account = _broker.Accounts.FirstOrDefault(a => string.IsNullOrEmpty(_account) ? a.IsDefault : a.AccountID == _account);
                    return account != null && account.AccountInfo != null ? account.AccountInfo.Equity : 0;
                }
            }
        }

        private class BacktestTrader : Trader
        {
            private readonly SimulatedBroker _broker;

            public BacktestTrader(SimulatedBroker broker)
            {
                _broker = broker;
            }

            /// <summary>
            /// The backtest has turned pending rates into prices already; the simulated broker
            /// works out SL and TP when the order fills.
            /// </summary>
            public override Order Open(AtsOrder order, bool rateIsPrice)
            {
                order.PlacedBy = EPlaceBy.AutoTradingSystem;
                try
                {
                    _broker.PlaceOrder(order);
                }
                catch (Exception e)
                {
                    _logger.Warn("Backtest order on {0} not placed: {1}", order.Symbol, e.Message);
                    return null;
                }
                Tickets.Add(order.Ticket);
                return order;
            }

            public override void Close(Order position)
            {
                _broker.CloseOrder((AtsOrder)position);
            }

            public override IEnumerable<Order> Positions()
            {
                return _broker.OpenedOrders.Where(o => Tickets.Contains(o.Ticket)).ToList();
            }

            public override double Point(string symbol)
            {
                double point;
                return _broker.Symbol2PipSize != null && _broker.Symbol2PipSize.TryGetValue(symbol, out point) ? point : 0.00001;
            }

            public override double Equity
            {
                get { return _broker.Balance; }
            }
        }

        #endregion
    }
}
