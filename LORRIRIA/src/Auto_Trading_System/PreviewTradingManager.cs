/*
 * Replays chart history through a SimulatedBroker so an automated trading system's alerts can be
 * previewed against past bars, then keeps feeding the broker live chart updates. The constructor
 * prepares each alert's order symbols and prices. StartAsync runs Start on a pool thread, which
 * gathers every symbol the alerts trade plus some USD pairs and requests history for each.
 * HistoryCallback collects the series; once every symbol has answered, it trims them to a common
 * start and runs BeginBackTest, which steps all series bar by bar into the broker and fills Bars.
 * Clear stops the replay and detaches from the chart.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading;
using LORRIRIA.BackTest;
using LORRIRIA.Chart;
using LORRIRIA.Indicators;
using LORRIRIA.Interfaces;
using NLog;

namespace LORRIRIA.Auto_Trading_System
{
    public class PreviewTradingManager : LORRIRIA.Interfaces.IAlertDataProvider
    {
        private static Logger _logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// The list itself is a copy, but the alert objects are shared with the system, so the
        /// order edits in the constructor change them too.
        /// </summary>
        List<AutoTradingAlert> _autoTradingAlerts;
        ATSSystem _ts;
        private readonly Core _core;
        private readonly SimulatedBroker _broker;
        private readonly ucChart _chart;
        private Action<int> reportProgress;
        private ChartSelection _currentSelection;
        private bool _stopped;
        /// <summary>
        /// Preview bars for the main symbol. BeginBackTest fills them one per replay step, and
        /// afterwards new chart bars and live updates extend them.
        /// </summary>
        public RangeObservableCollection<BarData> Bars { get; set; }

        public event System.EventHandler OnSourceElementChanged;
        public event System.EventHandler OnSourceDisconnected;

        public ChartSelection SourceSelection
        {
            get { return _currentSelection; }
        }

        public DateTime LastQuoteTime
        {
            get { return _lastQuoteTime; }
        }

        public double LastQuotePrice
        {
            get { return _lastQuotePrice; }
        }

        public bool IsCompleted { get; private set; }
        public event EventHandler<PreviewATSEventArgs> OnCompleted;
        public event EventHandler<EventArgs<AtsOrder>> OnOrderOpened;
        public event EventHandler<EventArgs<AtsOrder>> OnOrderClosed;

        protected virtual void RaiseOnCompleted(PreviewATSEventArgs e)
        {
            if (OnCompleted != null)
                OnCompleted(this, e);
        }

        /// <summary>
        /// For each alert with an open-order action, resolves an "[Auto]" symbol and turns a
        /// relative rate into a price. It then starts each alert on the chart's selection and
        /// converts the alert's symbols to data-feed format. It blocks on a quote request for every
        /// non-market order.
        /// </summary>
        public PreviewTradingManager(ucChart chart, ATSSystem ts, SimulatedBroker sb, EntryFrequency frequency, SignalConflict signalConflict, CalculationMode calculation, ATSUserSettings userSettings, bool is24, List<ActivityRange> range)
        {
            Bars = new RangeObservableCollection<BarData>();
            _core = Core.GlobalCore;
            _broker = sb;
            _ts = ts;
            _chart = chart;
            _autoTradingAlerts = ts.AlertsList.ToList();
            foreach (var autoTradingAlert in _autoTradingAlerts)
            {
                var openOrderAction = autoTradingAlert.TradingAction as OpenOrderAction;
                if (openOrderAction != null)
                {
                    var order = openOrderAction.Order;
                    // "[Auto]" takes the symbol from the chart. With a connected broker it ends up
                    // in broker format; otherwise the chart symbol is used as is.
                    if (order.Symbol.Equals("[Auto]"))
                    {
                        if (Core.GlobalCore.Broker.CurrentBroker.IsConnected)
                        {
                            var symbol = Core.GlobalCore.SymbolToBrokerFormat(chart.Symbol);
                            if (!Core.GlobalCore.Broker.CurrentBroker.AllowedSymbols.Contains(symbol))
                            {
                                // not our broker's symbol
                                order.Symbol = chart.Symbol;
                            }
                            order.Symbol = symbol;
                        }
                        else
                        {
                            order.Symbol = chart.Symbol;
                        }
                    }

                    if (order.Type != EOrderType.Market)
                    {
                        // The quote arrives through a callback, so the constructor blocks on this
                        // event until ResendLastQuote delivers it; the rate conversion below needs
                        // its bid and ask.
                        var ev = new ManualResetEvent(false);
                        QuoteData quote = null;
                        Core.GlobalCore.DataManager.ResendLastQuote(chart.Symbol, o =>
                        {
                            quote = o;
                            ev.Set();
                        });
                        ev.WaitOne();
                        var pipsize = Core.GlobalCore.DataManager.GetPipSize(chart.Symbol);
                        // For a non-market order, Rate is read as an offset and replaced by a
                        // price. For example, Rate 20 with pip size 0.0001 and ask 1.1000 gives a
                        // Buy Limit at 1.1000 - 20 * 0.0001 / 10 = 1.0998.
                        if (order.Type == EOrderType.Limit)
                        {
                            if (order.Side == EOrderSide.Buy)
                                order.Rate = quote.AskPrice - order.Rate * pipsize / 10;
                            else order.Rate = quote.BidPrice + order.Rate * pipsize / 10;
                        }
                        else
                        {
                            // Any other non-market type offsets the price in the opposite
                            // direction. For example, Rate 20 with pip size 0.0001 and ask 1.1000
                            // gives a Buy at 1.1000 + 0.0002 = 1.1002, and a Sell is placed at the
                            // bid minus the same offset.
                            if (order.Side == EOrderSide.Buy)
                                order.Rate = quote.AskPrice + order.Rate * pipsize / 10;
                            else order.Rate = quote.BidPrice - order.Rate * pipsize / 10;
                        }
                    }
                }

                autoTradingAlert.Start(chart.SourceSelection);
                // Runs after Start, so the alert is started with the symbols set above. Only then
                // are its order or basket symbols rewritten into data-feed format, the same form
                // Start uses when building the symbol set.
                AdjustSymbolToFXCM(autoTradingAlert);
            }

            // Only the chart's symbol, periodicity, interval and bar count are kept.
            // HistoryCallback drops any history reply whose periodicity or interval differs from
            // these.
            _currentSelection = new ChartSelection()
            {
                BarsAmount = chart.BarsAmount,
                Interval = chart.Interval,
                Periodicity = chart.Periodicity,
                Symbol = chart.Symbol
            };
            // _symbol2bars is a field initialized before this constructor body runs, so it is
            // non-null but still empty here. HistoryCallback later fills and rebuilds this same
            // dictionary in place rather than replacing it.
            _broker.HistoryBars = _symbol2bars;
        }

        DateTime _lastQuoteTime = DateTime.MinValue;
        private double _lastQuotePrice = 0.0;
        /// <summary>
        /// Every symbol the replay needs. HistoryCallback waits until _symbol2bars holds exactly
        /// this set.
        /// </summary>
        private readonly HashSet<string> _symbols = new HashSet<string>();
        /// <summary>
        /// Bars per symbol, written under a lock in HistoryCallback. After alignment, all series
        /// start at the same date.
        /// </summary>
        private readonly Dictionary<string, List<BarData>> _symbol2bars = new Dictionary<string, List<BarData>>();

        /// <summary>
        /// Returns at once; the work runs on a thread-pool thread. Progress is reported from that
        /// thread and from the history callbacks, rising to 100.
        /// </summary>
        public void StartAsync(Action<int> progress)
        {
            reportProgress = progress;
            ThreadPool.QueueUserWorkItem(o =>
                {
                    Start();
                }
                );
        }
        private void ReportProgress(int p)
        {
            if (reportProgress != null)
                reportProgress(p);
        }
        /// <summary>
        /// Builds the symbol set, then takes the chart symbol's bars straight from the chart and
        /// requests the rest from the data manager. Each reply arrives in HistoryCallback.
        /// </summary>
        private void Start()
        {
            IsCompleted = false;
            _symbols.Add(_currentSelection.Symbol);
            foreach (var autoTradingAlert in _autoTradingAlerts.ToList())
            {
                if (autoTradingAlert.TradingAction is OpenOrderAction)
                {
                    _symbols.Add((autoTradingAlert.TradingAction as OpenOrderAction).Order.Symbol);
                }
                else if
                    (autoTradingAlert.TradingAction is BasketOrderAction)
                {
                    var basketOrder = (autoTradingAlert.TradingAction as BasketOrderAction).BasketOrder;
                    foreach (var s in basketOrder.Buy)
                    {
                        _symbols.Add(s);
                    }
                    foreach (var s in basketOrder.Sell)
                    {
                        _symbols.Add(s);
                    }
                }
            }

            // The set is rebuilt so every entry is in data-feed format. The chart symbol is kept
            // exactly as the chart names it, so it still matches _chart.Symbol below.
            var list = _symbols.ToList();
            _symbols.Clear();
            foreach (var symbol in list)
            {
                var currentSymbol = symbol.Equals(_currentSelection.Symbol) ? _currentSelection.Symbol : Core.GlobalCore.SymbolToDataFeedFormat(symbol);
                _symbols.Add(currentSymbol);
                // For a pair without USD, a USD pair for its first currency is added when the data
                // manager lists it. "GBP/JPY" adds "GBP/USD", while "CAD/JPY" and "CHF/JPY" add
                // "USD/CAD" and "USD/CHF".
                if (!currentSymbol.Contains("USD"))
                {
                    var symbolArr = currentSymbol.Split('/');
                    if (symbolArr.Length == 2)
                    {
                        var isCadJpy = currentSymbol.Equals("CAD/JPY", StringComparison.InvariantCultureIgnoreCase) || currentSymbol.Equals("CHF/JPY", StringComparison.InvariantCultureIgnoreCase);
                        var dependentSymbol = isCadJpy ? "USD/" + symbolArr[0] : symbolArr[0] + "/USD";
                        if (Core.GlobalCore.DataManager.MainSymbols.Any((symbol1 => symbol1.Name == dependentSymbol)))
                        {
                            _symbols.Add(dependentSymbol);
                        }
                    }
                }
            }
            ReportProgress(1);
            var tempList = _symbols.ToList();
            // The chart's own series comes from its loaded bars instead of a request, and
            // HistoryCallback is called directly on this thread with it.
            if (_chart != null)
            {
                var lastChartSymbol = tempList.FirstOrDefault(p => p.Equals(_chart.Symbol));
                if (!string.IsNullOrEmpty(lastChartSymbol))
                {
                    tempList.Remove(lastChartSymbol);
                    var selection = new ChartSelection
                    {
                        Symbol = lastChartSymbol,
                        Periodicity = _currentSelection.Periodicity,
                        Interval = _currentSelection.Interval,
                        BarsAmount = _currentSelection.BarsAmount
                    };
                    HistoryCallback(new Request {Selection = selection, Callback = HistoryCallback}, _chart.Bars.ToList());
                }
            }
            foreach (var symbol in tempList)
            {
                var currentSymbol = symbol;
                var selection = new ChartSelection
                {
                    Symbol = currentSymbol,
                    Periodicity = _currentSelection.Periodicity,
                    Interval = _currentSelection.Interval,
                    BarsAmount = _currentSelection.BarsAmount
                };
                if (_chart != null)
                {
                    // For SSL and MPD chart types, three times the bar count is requested for the
                    // other symbols; the chart symbol keeps the chart's own bars.
                    if (_chart.SelectedChartType == EChartType.SSL || _chart.SelectedChartType == EChartType.MPD)
                    {
                        selection.BarsAmount *= 3;
                    }
                }
                _core.DataManager.GetHistory(new Request { Selection = selection, Callback = HistoryCallback }, false);
            }
        }

        /// <summary>
        /// Called once per symbol: from Start for the chart symbol and from the data manager for
        /// the others, possibly on different threads. Only the call that completes the set runs the
        /// replay, on its own thread, after leaving the lock.
        /// </summary>
        private void HistoryCallback(Request request, List<BarData> bars)
        {
            var selection = request.Selection;
            if (selection.Periodicity != _currentSelection.Periodicity || selection.Interval != _currentSelection.Interval)
                return;
            // Progress runs from 0 to 10 by the share of symbols already stored, counted before
            // this reply is added. With 4 symbols and 2 stored, it reports 5.
            ReportProgress((int)((double)_symbol2bars.Keys.Count / _symbols.Count * 10));
            lock (_symbol2bars)
            {
                _symbol2bars[selection.Symbol] = bars;
                if (_symbol2bars.Keys.Count != _symbols.Count)
                    return;
                // A matching count alone could come from a different set of symbols, so SetEquals
                // confirms the keys are exactly _symbols.
                if (!_symbols.SetEquals(_symbol2bars.Keys))
                    return;

                // The latest first-bar date becomes the common start. For example, with 5-minute
                // bars from 10:00 in one series and a start of 10:15, the first index where bar <=
                // 10:15 <= next bar is the 10:10 bar, so that series keeps bars from 10:10 on.
                var startDate = _symbol2bars.Select(pair => pair.Value[0].Date).Max();
                var tempSymbol2Bar = new Dictionary<string, List<BarData>>();
                foreach (var pair in _symbol2bars)
                {
                    for (int i = 0; i < pair.Value.Count; i++)
                    {
                        // A series whose scan reaches its second-to-last bar without finding the
                        // start becomes empty, so it feeds no ticks in the replay.
                        if (i == pair.Value.Count - 2)
                        {
                            tempSymbol2Bar[pair.Key] = new List<BarData>();
                            break;
                        }
                        if (pair.Value[i].Date <= startDate && pair.Value[i + 1].Date >= startDate)
                        {
                            tempSymbol2Bar[pair.Key] = pair.Value.Skip(i).ToList();
                            break;
                        }
                    }
                }
                // Cleared and refilled rather than replaced, so this stays the same object
                // assigned to the broker's HistoryBars.
                _symbol2bars.Clear();
                foreach (var symbol2bar in tempSymbol2Bar)
                {
                    _symbol2bars.Add(symbol2bar.Key, symbol2bar.Value);
                }
            }
            // Runs outside the lock. Live chart handlers are attached only after the replay, and
            // not at all once Clear has set _stopped.
            BeginBackTest();
            if (!_stopped)
            {
                _chart.OnSourceElementChanged += ChartOnOnSourceElementChanged;
                _chart.Bars.CollectionChanged += BarsOnCollectionChanged;
            }
        }

        /// <summary>
        /// Setting _stopped makes BeginBackTest return at its next check and keeps HistoryCallback
        /// from attaching handlers. Progress 100 is sent before the callback is dropped.
        /// </summary>
        public void Clear()
        {
            _stopped = true;
            ReportProgress(100);
            reportProgress = null;
            _chart.OnSourceElementChanged -= ChartOnOnSourceElementChanged;
            _chart.Bars.CollectionChanged -= BarsOnCollectionChanged;
        }

        /// <summary>
        /// Appends only bars newer than the last preview bar, so replayed bars are not added twice.
        /// Nothing is added until the replay has put at least one bar in Bars.
        /// </summary>
        private void BarsOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                if (Bars.Count <= 0) return;
                foreach (var newItem in e.NewItems)
                {
                    var newBar = newItem as BarData;
                    if (newBar != null)
                    {
                        if (Bars.Last().Date < newBar.Date)
                        {
                            Bars.Add(newBar);
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Sends the latest live quote to the broker with the last flag false, whereas the replay
        /// passes true. When the chart's forming bar has the same date as the preview's last bar,
        /// its High, Low and Close are copied over. A newer bar is added by BarsOnCollectionChanged
        /// instead.
        /// </summary>
        private void ChartOnOnSourceElementChanged(object sender, EventArgs e)
        {
            if (_chart.Bars.Count == 0)
            {
                return;
            }
            var quote = _core.DataManager.TryGetLastQuote(_chart.Symbol);
            if (quote == null)
            {
                return;
            }

            _lastQuoteTime = _chart.LastQuoteTime;
            _lastQuotePrice = _chart.LastQuotePrice;
            _broker.UpdateTick4Symbol(_chart.Symbol, quote.Date, quote.BidPrice, quote.AskPrice, double.NaN, double.NaN, false);
            var currentBar = _chart.Bars.Last();
            if (Bars.Last().Date == currentBar.Date)
            {
                Bars.Last().High = currentBar.High;
                Bars.Last().Low = currentBar.Low;
                Bars.Last().Close = currentBar.Close;
                if (OnSourceElementChanged != null)
                    OnSourceElementChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Gives the broker an unbounded balance and a pip size and lot size per symbol, then
        /// replays every series in date order.
        /// </summary>
        private void BeginBackTest()
        {
            var symbol2PipSize = new Dictionary<string, double>();
            _broker.Balance = Double.MaxValue;
            foreach (var symbol in _symbol2bars.Keys)
            {
                var brokerSymbol = _core.SymbolToBrokerFormat(symbol);
                var param = _core.Broker.CurrentBroker.IsConnected ? _core.Broker.CurrentBroker.GetOrderParams(brokerSymbol) : null;
                if (param == null)
                {
                    // Without broker order parameters, the pip size is a tenth of the data
                    // manager's, the same /10 used for order offsets in the constructor. For
                    // example, 0.0001 becomes 0.00001.
                    symbol2PipSize[symbol] = _core.DataManager.GetPipSize(symbol) / 10;
                }
                else
                {
                    symbol2PipSize[symbol] = param.Point;
                }
            }
            _broker.Symbol2PipSize = symbol2PipSize;
            _broker.CalculateMainAndDependSymbols(_chart.Symbol);
            _broker.Symbol2LotSize = new Dictionary<string, double>();
            foreach (var symbol in _symbol2bars.Keys)
            {
                // With no connected broker or no contract size, 100000 per lot is used and a
                // warning is logged.
                var lotSizeOrNull = _core.Broker.CurrentBroker.IsConnected ? _core.Broker.CurrentBroker.GetContractSize(_core.SymbolToBrokerFormat(symbol)) : null;
                if (!lotSizeOrNull.HasValue)
                {
                    _logger.Warn("Failed to get lot size for symbol {0}. Using default value 100 000", symbol);
                    _broker.Symbol2LotSize[symbol] = 100000.0;
                }
                else
                {
                    _broker.Symbol2LotSize[symbol] = lotSizeOrNull.Value;
                }
            }
            var originalBars = _symbol2bars[_currentSelection.Symbol];
            Bars.Clear();
            // One read position per symbol, so each series is walked once across the whole replay.
            var currentIndexes = _symbol2bars.Keys.ToDictionary(symbol => symbol, symbol => 0);
            ReportProgress(10);
            int progress = 1;
            // For each main-symbol bar, every series first sends the broker all its unsent bars
            // dated up to that bar, oldest first. Each is a tick with Close as bid and ask plus
            // Low and High. Only then is the bar added to Bars, so listeners see it after the
            // broker has processed it.
            foreach (var bar in originalBars)
            {
                foreach (var pair in _symbol2bars)
                {
                    if (_stopped) return;
                    var symbol = pair.Key;
                    var history = pair.Value;
                    while (currentIndexes[symbol] < history.Count && history[currentIndexes[symbol]].Date <= bar.Date)
                    {
                        _broker.UpdateTick4Symbol(symbol, history[currentIndexes[symbol]].Date, history[currentIndexes[symbol]].Close, history[currentIndexes[symbol]].Close, history[currentIndexes[symbol]].Low, history[currentIndexes[symbol]].High, true);
                        currentIndexes[symbol]++;
                    }
                }
                // Progress runs from 10 to 100 across the main bars. After 50 of 200 bars,
                // 50/200*90 truncates to 22, so it reports 32.
                ReportProgress(10 + (int)((double)progress++ / originalBars.Count * 90));
                _lastQuoteTime = bar.Date;
                _lastQuotePrice = bar.Close;
                Bars.Add(bar);
            }
            ReportProgress(100);
            IsCompleted = true;
            // Reached only when the replay ran to the end without being stopped. The event carries
            // the broker's opened, pending and closed order lists and the system.
            RaiseOnCompleted(new PreviewATSEventArgs(_broker.OpenedOrders, _broker.PendingOrders, _broker.ClosedOrders, _ts));
        }

        /// <summary>
        /// Rewrites the symbols of an open order, or of a basket's buy and sell lists, into
        /// data-feed format. Other action types and null orders are left alone.
        /// </summary>
        private void AdjustSymbolToFXCM(AutoTradingAlert alert)
        {
            if (alert.TradingAction == null) return;
            if (alert.TradingAction is OpenOrderAction)
            {
                var action = alert.TradingAction as OpenOrderAction;
                if (action.Order == null) return;
                action.Order.Symbol = Core.GlobalCore.SymbolToDataFeedFormat(action.Order.Symbol);
            }
            else if (alert.TradingAction is BasketOrderAction)
            {
                var action = alert.TradingAction as BasketOrderAction;
                if (action.BasketOrder == null) return;
                action.BasketOrder.Buy = action.BasketOrder.Buy.Select(Core.GlobalCore.SymbolToDataFeedFormat).ToList();
                action.BasketOrder.Sell = action.BasketOrder.Sell.Select(Core.GlobalCore.SymbolToDataFeedFormat).ToList();
            }
        }
    }
}
