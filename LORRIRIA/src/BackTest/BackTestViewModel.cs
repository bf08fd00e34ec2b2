/*
 * Runs a bar-by-bar backtest of a saved trading system against historical data and passes the
 * outcome to a result view. Start validates the inputs, rewrites alert symbols and pending-order
 * prices, and gathers every symbol the system trades plus a USD cross for non-USD pairs. It then
 * queues AskHistory on the thread pool, and each history reply arrives in HistoryCallback. When
 * every symbol has replied, the series are aligned to a common start and trimmed to equal length.
 * BeginBackTest then runs on its own thread, replaying the main symbol's bars and feeding all
 * symbols' bars into the SimulatedBroker in date order. The trading system reads the current quote
 * back through this object's LastQuoteTime, LastQuotePrice and SourceSelection.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using JetBrains.Annotations;
using LORRIRIA.Auto_Trading_System;
using LORRIRIA.Classes.Backtest;
using LORRIRIA.DataManager;
using LORRIRIA.Indicators;
using LORRIRIA.Interfaces;
using LORRIRIA.MVVM;
using LORRIRIA.MwiWindows;
using LORRIRIA.SettingsManagers;
using LORRIRIA.Windows;
using NLog;

namespace LORRIRIA.BackTest
{
    /// <summary>
    /// Serves as the bindable model of the backtest window, as an MWI child, and as the data source
    /// that the trading system queries while bars are replayed.
    /// </summary>
    public class BackTestViewModel : INotifyPropertyChanged, IMwiChildContent, IAlertDataProvider
    {
        private string _symbol;
        private int _interval;
        private int _barsAmount;
        private string _processStatus;
        private int _progress;
        private EPeriodicity _periodicity;
        private ObservableCollection<string> _allowedAllowedSymbols;
        private IDataManager _dataManager;
        private ObservableCollection<EPeriodicity> _periodicities;
        private ATSSystem _atsSystem;
        private readonly object _lock;
        /// <summary>
        /// Symbols to request, held in data-feed format once Start has rebuilt the set;
        /// HistoryCallback waits until it holds data for exactly this set.
        /// </summary>
        private readonly HashSet<string> _symbols = new HashSet<string>();
        /// <summary>
        /// Received bars per symbol. HistoryCallback fills this dictionary and then clears and
        /// refills the same instance with aligned series, and BeginBackTest replays from it.
        /// </summary>
        private readonly Dictionary<string, List<BarData>> _symbol2bars = new Dictionary<string, List<BarData>>();
        private readonly SimulatedBroker _broker;
        private string _tradingSystem;
        private bool _isWorking;
        private ObservableCollection<string> _tradingSystems;
        private Core _core;
        private double _slippage;
        /// <summary>
        /// Periodicity, interval and bar count of the current run; HistoryCallback compares
        /// incoming replies with it and drops the ones that do not match.
        /// </summary>
        private ChartSelection _currentSelection = new ChartSelection();
        private DateTime _lastQuoteTime = DateTime.MinValue;
        /// <summary>
        /// Set by the first accepted history reply; AskHistory only shows its waiting status if no
        /// reply has arrived by the time all requests are sent.
        /// </summary>
        private bool _firstReceived;
        private double _lastQuotePrice;

        public event PropertyChangedEventHandler PropertyChanged;

        public wndBackTestView View { get; set; }
        public Window OwnerwhenDialog { get; set; }

        public bool IsWorking
        {
            get { return _isWorking; }
            set
            {
                if (value.Equals(_isWorking)) return;
                _isWorking = value;
                OnPropertyChanged("IsWorking");
            }
        }

        public string Symbol
        {
            get { return _symbol; }
            set
            {
                if (value == _symbol) return;
                _symbol = value;
                OnPropertyChanged("Symbol");
            }
        }

        /// <summary>
        /// Writing this also stores the value as the default slippage for later backtests; the same
        /// applies to BarsAmount and Balance.
        /// </summary>
        public double Slippage
        {
            get { return _slippage; }
            set
            {
                if (value.Equals(_slippage)) return;
                _slippage = value;
                Core.GlobalCore.GeneralSettingsManager.DefaultBacktestSlippage = value;
                OnPropertyChanged("Slippage");
            }
        }

        public int Interval
        {
            get { return _interval; }
            set
            {
                if (value == _interval) return;
                _interval = value;
                OnPropertyChanged("Interval");
            }
        }

        public int BarsAmount
        {
            get { return _barsAmount; }
            set
            {
                if (value == _barsAmount) return;
                _barsAmount = value;
                Core.GlobalCore.GeneralSettingsManager.DefaultBacktestBarsAmount = _barsAmount;
                OnPropertyChanged("BarsAmount");
            }
        }

        public EPeriodicity Periodicity
        {
            get { return _periodicity; }
            set
            {
                if (value == _periodicity) return;
                _periodicity = value;
                OnPropertyChanged("Periodicity");
            }
        }

        /// <summary>
        /// Reads and writes the simulated broker's balance directly, so the broker must exist
        /// before this setter runs; no change notification is raised.
        /// </summary>
        public double Balance
        {
            get { return _broker.Balance; }
            set
            {
                _broker.Balance = value;

                Core.GlobalCore.GeneralSettingsManager.DefaultBacktestBalance = value;
            }
        }

        public string ProcessStatus
        {
            get { return _processStatus; }
            set
            {
                if (value == _processStatus) return;
                _processStatus = value;
                OnPropertyChanged("ProcessStatus");
            }
        }

        public int Progress
        {
            get { return _progress; }
            set
            {
                if (value == _progress) return;
                _progress = value;
                OnPropertyChanged("Progress");
            }
        }

        public ObservableCollection<EPeriodicity> Periodicities
        {
            get { return _periodicities; }
            set { _periodicities = value; }
        }

        public ObservableCollection<string> AllowedSymbols
        {
            get { return _allowedAllowedSymbols; }
            set
            {
                if (Equals(value, _allowedAllowedSymbols)) return;
                _allowedAllowedSymbols = value;
                OnPropertyChanged("AllowedSymbols");
            }
        }

        public ICommand StartCommand { get; set; }
        public ICommand ShowTradingSystemCommand { get; set; }

        /// <summary>
        /// Setting a non-null data manager rebuilds AllowedSymbols as the alphabetically sorted
        /// names of its main symbols, and selects the first one only when no symbol is chosen yet.
        /// </summary>
        private IDataManager DataManager
        {
            get { return _dataManager; }
            set
            {
                _dataManager = value;
                if (_dataManager != null)
                {
                    AllowedSymbols = new ObservableCollection<string>(_dataManager.MainSymbols.Select(symbol => symbol.Name).OrderBy(s => s).Select(s => s));

                    if (string.IsNullOrEmpty(Symbol) && AllowedSymbols.Count > 0)
                    {
                        Symbol = AllowedSymbols[0];
                    }
                }
            }
        }

        public string TradingSystem
        {
            get { return _tradingSystem; }
            set
            {
                if (Equals(value, _tradingSystem)) return;
                _tradingSystem = value;
                OnPropertyChanged("TradingSystem");
            }
        }

        public ObservableCollection<string> TradingSystems
        {
            get { return _tradingSystems; }
            set
            {
                if (Equals(value, _tradingSystems)) return;
                _tradingSystems = value;
                OnPropertyChanged("TradingSystems");
            }
        }

        public BackTestSettings BackTestSettings
        {
            get { return Core.GlobalCore.BackTestSettingsManager.Settings; }
        }

        /// <summary>
        /// The order matters here: _broker is created before Balance is assigned, because the
        /// Balance setter writes to the broker.
        /// </summary>
        public BackTestViewModel()
        {
            ProcessStatus = "Asking History...";
            _core = Core.GlobalCore;
            _lock = new object();
            _broker = new SimulatedBroker();

            // Assigning through the property fills AllowedSymbols and may pick a default Symbol.
            DataManager = _core.DataManager;

            StartCommand = new DelegateCommand(delegate
            {
                Start();
            }, delegate
            {
                return true;
            });

            ShowTradingSystemCommand = new DelegateCommand(delegate
            {
                ShowTradingSystem();
            }, delegate
            {
                return true;
            });

            Periodicities = new ObservableCollection<EPeriodicity>();
            Periodicities.Add(EPeriodicity.Tick);
            Periodicities.Add(EPeriodicity.Minute);
            Periodicities.Add(EPeriodicity.Hour);
            Periodicities.Add(EPeriodicity.Day);
            Periodicities.Add(EPeriodicity.Week);
            Periodicities.Add(EPeriodicity.Month);

            Interval = 1;
            BarsAmount = _core.GeneralSettingsManager.DefaultBacktestBarsAmount;
            Slippage = Core.GlobalCore.GeneralSettingsManager.DefaultBacktestSlippage;
            Balance = _core.GeneralSettingsManager.DefaultBacktestBalance;
            // Gives the broker the dictionary that HistoryCallback fills. The later alignment
            // refills this same instance rather than replacing it.
            _broker.HistoryBars = _symbol2bars;

            Bars = new RangeObservableCollection<BarData>();

            TradingSystems = new ObservableCollection<string>(_core.TradingSystemsList);
            OwnerwhenDialog = null;
        }

        /// <summary>
        /// Checks all inputs first and reports every problem in one warning box. The trading system
        /// is loaded even while other errors are being collected, so its load failure or empty
        /// alert list is listed with them.
        /// </summary>
        private void Start()
        {
            var errors = new List<string>();

            if (string.IsNullOrEmpty(Symbol))
            {
                errors.Add("symbol is not selected");
            }

            if (string.IsNullOrEmpty(TradingSystem))
            {
                errors.Add("trading system isn`t selected");
            }

            _atsSystem = _core.LoadTradingSystem(TradingSystem, false);

            if (_atsSystem == null)
            {
                errors.Add("Failed to load ATS system: " + TradingSystem);
            }

            if (_atsSystem != null && _atsSystem.AlertsList.Count == 0)
            {
                errors.Add("trading system doesn`t contain any trading alert");
            }

            if (errors.Count > 0)
            {
                var msg = new StringBuilder("Please correct next errors: ");
                foreach (var error in errors)
                {
                    msg.Append(Environment.NewLine + " - " + error);
                }
                MessageBox.Show(_core.MainWindow, msg.ToString(), "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Past the error check _atsSystem is non-null; this line only guards the dereferences
            // below.
            if (_atsSystem == null) return;
            IsWorking = true;

            _atsSystem.InvalidateTimeZone();
            // Alert symbols are rewritten before they are collected below, so the order and basket
            // symbols added to _symbols are already in data-feed format.
            AdjustSymbolToFXCM(_atsSystem.AlertsList);

            _symbol2bars.Clear();
            _symbols.Clear();
            _symbols.Add(Symbol);

            // not main symbols
            foreach (var alert in _atsSystem.AlertsList)
            {
                if (alert.TradingAction is OpenOrderAction)
                {
                    var order = ((OpenOrderAction)alert.TradingAction).Order;
                    _symbols.Add(order.Symbol);
                }
                else if (alert.TradingAction is BasketOrderAction)
                {
                    var basketOrder = ((BasketOrderAction)alert.TradingAction).BasketOrder;
                    if (basketOrder == null) continue;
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

            // Recorded before any request goes out, so HistoryCallback can filter replies against
            // it.
            _currentSelection = new ChartSelection
            {
                Symbol = Symbol,
                Periodicity = Periodicity,
                Interval = Interval,
                BarsAmount = BarsAmount
            };

            // Rebuilds the set in data-feed format. For each pair without USD it also adds a USD
            // conversion pair when the data manager lists it; for example EUR/GBP adds EUR/USD.
            List<string> requestedSymbols = _symbols.ToList();
            _symbols.Clear();
            foreach (String original in requestedSymbols)
            {
                String feedSymbol = _core.SymbolToDataFeedFormat(original);
                _symbols.Add(feedSymbol);
                if (!feedSymbol.Contains("USD"))
                {
                    String[] split = feedSymbol.Split('/');
                    if (split.Length == 2)
                    {
                        // CAD/JPY and CHF/JPY take their rate from USD/CAD and USD/CHF, with USD
                        // first, instead of CAD/USD or CHF/USD.
                        bool usdQuotedFirst = feedSymbol.Equals("CAD/JPY", StringComparison.InvariantCultureIgnoreCase) || feedSymbol.Equals("CHF/JPY", StringComparison.InvariantCultureIgnoreCase);
                        String usdPair = usdQuotedFirst ? "USD/" + split[0] : split[0] + "/USD";
                        if (Core.GlobalCore.DataManager.MainSymbols.Any(symbol1 => symbol1.Name == usdPair))
                        {
                            _symbols.Add(usdPair);
                        }
                    }
                }
            }
            // History is requested on a thread-pool thread so that Start returns at once.
            ThreadPool.QueueUserWorkItem(o => AskHistory());
        }

        /// <summary>
        /// Sends one history request per symbol, each using the run's periodicity, interval and bar
        /// count. Replies go to HistoryCallback, possibly while requests are still being sent.
        /// </summary>
        private void AskHistory()
        {
            int i = 1;
            foreach (String symbolToAsk in _symbols)
            {
                ChartSelection selection = new ChartSelection
                {
                    Symbol = symbolToAsk,
                    Periodicity = Periodicity,
                    Interval = Interval,
                    BarsAmount = BarsAmount
                };
                ProcessStatus = string.Format("Ask history for '{0}', {1} of {2}.", selection.Symbol, i++, _symbols.Count);

                var request = new Request();
                request.Selection = selection;
                request.Callback = HistoryCallback;
                this.DataManager.GetHistory(request, false);
                // Waits half a second between consecutive requests; five symbols take about 2.5
                // seconds to request.
                Thread.Sleep(500);
            }

            if (!_firstReceived)
            {
                ProcessStatus = string.Format("Wait for history: {0}...", String.Join(", ", _symbols));
            }
        }

        /// <summary>
        /// Lets the user choose a system in a dialog and loads it into _atsSystem. Start reloads
        /// _atsSystem from the TradingSystem property, so this loaded instance is replaced when a
        /// run starts.
        /// </summary>
        private void ShowTradingSystem()
        {
            var wndManageTradingSystem = new wndManageTradingSystem(Core.GlobalCore);
            if (wndManageTradingSystem.ShowDialog() != true) return;
            _atsSystem = _core.LoadTradingSystem(wndManageTradingSystem.TradingSystemName, false);

            if (_atsSystem == null)
            {
                MessageBox.Show(_core.MainWindow, "Failed to load ATS system: " + TradingSystem, "Error", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        /// <summary>
        /// Collects replies until every requested symbol has bars. It then checks them, aligns
        /// their start times, trims them to a common length and launches BeginBackTest. Any reply
        /// that arrives before the set is complete returns early.
        /// </summary>
        private void HistoryCallback(Request request, List<BarData> bars)
        {
            var selection = request.Selection;

            // Only periodicity and interval are compared, because each request carries its own
            // symbol.
            if ((selection.Periodicity != _currentSelection.Periodicity) || (selection.Interval != _currentSelection.Interval))
            {
                return;
            }

            _firstReceived = true;

            // Each reply adds 20 divided by the symbol count, using integer division. With 3
            // symbols each reply adds 6, for 18 in total; with more than 20 symbols each adds 0.
            // The replay later adds roughly 80 more.
            Progress += 20 / _symbols.Count;
            lock (_symbol2bars)
            {
                View.Dispatcher.InvokeIfRequired(() =>
                {
                    ProcessStatus = string.Format("'{0}' history received...", selection.Symbol);
                }, DispatcherPriority.Normal);

                // A second reply for the same symbol overwrites the first one instead of being
                // counted twice.
                _symbol2bars[selection.Symbol] = bars;

                // Returns until the set is complete: the key count must match, and SetEquals also
                // rejects keys outside the requested set.
                if (_symbol2bars.Keys.Count != _symbols.Count) return;
                if (!_symbols.SetEquals(_symbol2bars.Keys)) return;

                // Lists the symbols that returned fewer bars than requested; the user can continue
                // anyway or stop and close the window.
                var receivedInNotFullAmount = _symbol2bars.Where(pair => pair.Value.Count < _currentSelection.BarsAmount).Select(pair => pair.Key).ToList();

                if (receivedInNotFullAmount.Count > 0)
                {
                    var msgBuilder = new StringBuilder("Failed to load history in full amount for next Trading System symbols: ");

                    for (int i = 0; i < receivedInNotFullAmount.Count; i++)
                    {
                        msgBuilder.Append(receivedInNotFullAmount[i]);
                        if (i != receivedInNotFullAmount.Count - 1)
                        {
                            msgBuilder.Append(", ");
                        }
                        else
                        {
                            msgBuilder.Append(".");
                        }
                    }
                    msgBuilder.Append("Dou you want to continue backtest?");

                    if (MessageBox.Show(msgBuilder.ToString(), "Warning", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                    {
                        IsWorking = false;
                        View.Dispatcher.InvokeIfRequired(() => View.Close(), DispatcherPriority.Normal);
                        return;
                    }
                }

                // Any series with no bars ends the run, because the alignment below reads each
                // series' first bar.
                if (_symbol2bars.Count == 0 || _symbol2bars.Any(p => p.Value.Count == 0))
                {
                    MessageBox.Show("Can`t finish backtest, empty history received.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                    IsWorking = false;
                    View.Dispatcher.InvokeIfRequired(() => View.Close(), DispatcherPriority.Normal);
                    return;
                }

                // The latest of the first-bar dates is the earliest moment at which every series
                // has data. For series starting at 09:00 and 09:30 this is 09:30, and no series'
                // first bar is later than it.
                var commonStartTime = _symbol2bars.Select(pair => pair.Value[0].Date).Max();
                var alignedBars = new Dictionary<string, List<BarData>>(); 

                // For each series, keep data from the last bar at or before commonStartTime, found
                // by testing consecutive pairs. With bars at 10:00, 10:05 and 10:10 and a common
                // start of 10:07, the series keeps 10:05 onward. Reaching the last index without a
                // match keeps only the last bar.
                foreach (var pair in _symbol2bars)
                {
                    for (int i = 0; i < pair.Value.Count; i++)
                    {
                        if (i == pair.Value.Count - 1)
                        {
                            alignedBars[pair.Key] = pair.Value.Skip(i).ToList();
                            break;
                        }

                        if (pair.Value[i].Date <= commonStartTime && pair.Value[i + 1].Date >= commonStartTime)
                        {
                            alignedBars[pair.Key] = pair.Value.Skip(i).ToList();
                            break;
                        }
                    }
                }

                _symbol2bars.Clear();
                foreach (var pair in alignedBars)
                {
                    _symbol2bars.Add(pair.Key, pair.Value);
                }
            }

            // Runs after the lock is released, on the aligned data.
            NormalizeBarsAmount();

            // The replay gets its own background thread at the highest priority, so it does not
            // keep the process alive.
            var thread = new Thread(BeginBackTest) { IsBackground = true, Priority = ThreadPriority.Highest };
            thread.Start();
        }

        /// <summary>
        /// Trims every series to its most recent minCount bars, but only when the shortest series
        /// is below BarsAmount. With BarsAmount 1000 and series of 1000 and 950 bars, both keep
        /// their last 950. When the shortest series already has at least BarsAmount bars, the
        /// lengths are left unchanged.
        /// </summary>
        private void NormalizeBarsAmount()
        {
            var minCount = _symbol2bars.Min(p => p.Value.Count);

            if (minCount < BarsAmount)
            {
                foreach (var pair in _symbol2bars)
                {
                    var bars = pair.Value.GetRange(pair.Value.Count - minCount, minCount);
                    pair.Value.Clear();
                    pair.Value.AddRange(bars);
                }
            }
        }

        private static Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Prepares the broker's pip and lot sizes, then steps through the main symbol's bars,
        /// feeding every symbol's bars to the broker in date order. Afterwards it builds the
        /// account summary and result view and closes the backtest window.
        /// </summary>
        private void BeginBackTest()
        {
            if (_atsSystem == null) return;

            var symbol2PipSize = new Dictionary<string, double>();
            _broker.Deposit = Balance;
            _broker.Slippage = Slippage;

            _core.GeneralSettingsManager.DefaultBacktestBarsAmount = BarsAmount;
            _core.GeneralSettingsManager.DefaultBacktestSlippage = Slippage;
            _core.GeneralSettingsManager.DefaultBacktestBalance = Balance;

            foreach (var symbol in _symbol2bars.Keys)
            {
                var brokerFormatSymbol = _core.SymbolToBrokerFormat(symbol);
                // The live broker's point size is used only while it is connected. Otherwise a
                // tenth of the data manager's pip size is used; for example, 0.0001 gives 0.00001.
                var orderParams = _core.Broker.CurrentBroker.IsConnected ? _core.Broker.CurrentBroker.GetOrderParams(brokerFormatSymbol) : null;

                if (orderParams == null)
                {
                    symbol2PipSize[symbol] = _core.DataManager.GetPipSize(symbol) / 10;
                }
                else
                {
                    symbol2PipSize[symbol] = orderParams.Point;
                }
            }

            _broker.Symbol2PipSize = symbol2PipSize;

            _broker.CalculateMainAndDependSymbols(Symbol);

            _broker.Symbol2LotSize = new Dictionary<string, double>();
            foreach (var symbol in _symbol2bars.Keys)
            {
                // A null contract size falls back to 100000 with a logged warning. This lookup is
                // made whether or not the broker is connected.
                var lotSize = _core.Broker.CurrentBroker.GetContractSize(Core.GlobalCore.SymbolToBrokerFormat(symbol));
                if (lotSize == null)
                {
                    _logger.Warn("Failed to get lot size for symbol {0}. Using default value 100 000", symbol);
                    _broker.Symbol2LotSize[symbol] = 100000;
                }
                else
                {
                    _broker.Symbol2LotSize[symbol] = lotSize.Value;
                }
            }


            var mainBars = _symbol2bars[Symbol];

            Bars.Clear();

            // Index of the next bar to feed for each symbol; each index only moves forward during
            // the replay.
            var symbol2Counter = _symbol2bars.Keys.ToDictionary(symbol => symbol, symbol => 0);

            // The step makes the replay add about 80 progress points. With 400 main bars, step is
            // 5, giving 80 increments. With fewer than 80 bars, step becomes 1 and each bar adds
            // one point.
            var step = mainBars.Count / 80;
            if (step == 0)
            {
                step = 1;
            }

            ProcessStatus = "Backtest in progress...";

            // The system receives this object as its quote source and the simulated broker for its
            // orders before the first bar is fed.
            _atsSystem.StartBacktestSystem(this, _broker);
            for (int i = 0; i < mainBars.Count; i++)
            {
                if (i % step == 0)
                {
                    Progress += 1;
                }

                BarData bar = mainBars[i];

                foreach (var symbol in _symbol2bars.Keys)
                {
                    var bars = _symbol2bars[symbol];
                    // Feeds every not-yet-fed bar of each symbol whose date is at or before the
                    // current main bar, including the main bar itself. With main bars at 10:00 and
                    // 10:05 and another symbol at 10:02 and 10:04, both of those are fed at 10:05.
                    // Bars dated after the last main bar are never fed.
                    while ((symbol2Counter[symbol] < bars.Count) && bars[symbol2Counter[symbol]].Date <= bar.Date)
                    {
                        // The bar's close is passed in both quote-price positions, followed by its
                        // low and high.
                        _broker.UpdateTick4Symbol(symbol, bars[symbol2Counter[symbol]].Date,
                            bars[symbol2Counter[symbol]].Close, bars[symbol2Counter[symbol]].Close,
                            bars[symbol2Counter[symbol]].Low, bars[symbol2Counter[symbol]].High, true);
                        symbol2Counter[symbol]++;
                    }
                }

                // Updated after the broker receives the bar, so LastQuoteTime and LastQuotePrice
                // reflect the main bar that was just fed.
                _lastQuoteTime = bar.Date;
                _lastQuotePrice = bar.Close;

                Bars.Add(bar);
            }

            var accountInfo = new AccountInfo
            {
                Balance = _broker.Balance,
                Deposit = _broker.Deposit,
                BrokerName = "BackTest"
            };

            // Copies the broker's equity history, keyed by date, into the account summary shown
            // with the result.
            foreach (var amountPerDate in _broker.EquityChanges)
            {
                accountInfo.EquityProgress.Add(new AmountPerDate(amountPerDate.Key, amountPerDate.Value));
            }

            var result = new BacktestResultViewModel(new BacktestResultInputParams
            {
                Symbol = Symbol,
                Interval = Interval,
                Periodicity = Enum.GetName(typeof(EPeriodicity), Periodicity),
                Amount = BarsAmount,
                TradingSystemName = _atsSystem.Name,
                Symbol2PipSize = symbol2PipSize,
                PendingOrders = _broker.PendingOrders,
                OpenOrders = _broker.OpenedOrders,
                CloseOrders = _broker.ClosedOrders,
                Info = accountInfo,
                Symbol2Bars = _broker.HistoryBars,
                Indicators = _atsSystem.SystemIndicators.ToList(),
                Symbol2LastTicks = _broker.LastTicks
            });

            // OwnerwhenDialog is null unless the caller sets it after construction.
            _core.MainWindow.ShowBackTestResult(result, OwnerwhenDialog);
            IsWorking = false;
            // The window is closed only if it is still visible when the replay finishes.
            View.Dispatcher.InvokeIfRequired(() => { if (View.IsVisible) View.Close(); }, DispatcherPriority.Normal);
        }

        /// <summary>
        /// The MWI child members keep no state: loading does nothing, saving returns null and
        /// closing is always allowed.
        /// </summary>
        public MwiChild ParentWindow { get; set; }
        public void LoadState(object state) { }
        public object SaveState() { return null; }
        public bool OnClosing() { return true; }
        public void OnParentDragging(bool isDragging) { }

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }

        public event EventHandler OnSourceElementChanged;

        public RangeObservableCollection<BarData> Bars { get; set; }

        /// <summary>
        /// Selection of data source element
        /// </summary>
        public ChartSelection SourceSelection
        {
            get
            {
                return new ChartSelection { 
                    Symbol = _symbol, 
                    BarsAmount = _barsAmount, 
                    Interval = _interval, 
                    Periodicity = _periodicity, 
                    SymbolObject = new Symbol {Name = _symbol} };
            }
        }

        /// <summary>
        /// Time of last quote received
        /// </summary>
        public DateTime LastQuoteTime
        {
            get { return _lastQuoteTime; }
        }


        /// <summary>
        /// Price of last quote received
        /// </summary>
        public double LastQuotePrice
        {
            get { return _lastQuotePrice; }
        }

        public event EventHandler OnSourceDisconnected;

        /// <summary>
        /// Just replace symbol of trading action to =symbols provider= symbol if 
        /// trading action`s symbol is 'auto'
        /// </summary>
        private void AdjustSymbolToFXCM(IEnumerable<AutoTradingAlert> alerts)
        {
            foreach (var alert in alerts)
            {
                if (alert.TradingAction is OpenOrderAction)
                {
                    var order = ((OpenOrderAction)alert.TradingAction).Order;
                    if (order.Symbol.Equals("[Auto]"))
                    {
                        order.Symbol = Symbol;
                    }
                    else
                    {
                        order.Symbol = _core.SymbolToDataFeedFormat(order.Symbol);
                    }

                    // For pending orders, Rate holds a distance and is turned into a price from
                    // the last quote of the order's symbol. A buy limit with Rate 50, pipSize
                    // 0.0001 and ask 1.2000 becomes 1.2000 - 50*0.0001/10 = 1.1995. Limits go
                    // below the ask for buys and above the bid for sells; stops do the opposite.
                    if (order.Type != EOrderType.Market)
                    {
                        // Blocks the thread running Start until ResendLastQuote calls the
                        // callback; no timeout is set.
                        var quote = new ManualResetEvent(false);
                        QuoteData resultQuote = null;
                        _core.DataManager.ResendLastQuote(
                            order.Symbol,
                            (o) =>
                            {
                                resultQuote = o;
                                quote.Set();
                            });
                        quote.WaitOne();
                        double pipSize = _core.DataManager.GetPipSize(order.Symbol);
                        if (order.Type == EOrderType.Limit)
                        {
                            if (order.Side == EOrderSide.Buy)
                            {
                                order.Rate = resultQuote.AskPrice - order.Rate * pipSize / 10d;
                            }
                            else
                            {
                                order.Rate = resultQuote.BidPrice + order.Rate * pipSize / 10d;
                            }
                        }
                        else
                        {
                            if (order.Side == EOrderSide.Buy)
                            {
                                order.Rate = resultQuote.AskPrice + order.Rate * pipSize / 10d;
                            }
                            else
                            {
                                order.Rate = resultQuote.BidPrice - order.Rate * pipSize / 10d;
                            }
                        }
                    }
                }
                else if (alert.TradingAction is BasketOrderAction)
                {
                    var basketAction = alert.TradingAction as BasketOrderAction;
                    if (basketAction.BasketOrder == null)
                    {
                        return;
                    }

                    // Basket symbols are converted to data-feed format so they match the keys of
                    // the requested history.
                    basketAction.BasketOrder.Buy = basketAction.BasketOrder.Buy.Select(_core.SymbolToDataFeedFormat).ToList();
                    basketAction.BasketOrder.Sell = basketAction.BasketOrder.Sell.Select(_core.SymbolToDataFeedFormat).ToList();
                }
            }
        }

        /// <summary>
        /// Selects the trading system by name; Start loads it from this name.
        /// </summary>
        public void SetATS(String system)
        {
            TradingSystem = system;
        }
    }
}
