/*
 * Keeps the market watch grid of per-symbol rows in step with the watched symbol list held by the
 * shared market rates manager. Nothing happens until the view-loaded command captures the UI
 * synchronization context. Refresh then clears the rows, resubscribes every watched symbol and
 * feeds each one its last quote through OnQuote. OnQuote updates or creates a row. A new row
 * without open/high/low/close is parked in a locked pending list while ten daily bars are
 * requested, and OnHistoryBarsCallback fills those values and releases it. Row lookups and
 * additions run on the UI thread through Send and Post.
 */
using LORRIRIA.DataManager;
using LORRIRIA.Interfaces;
using LORRIRIA.Indicators;
using LORRIRIA.MVVM;
using LORRIRIA.SettingsManagers;
using LORRIRIA.Windows;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;

namespace LORRIRIA.Classes
{
    public class MarketWatchViewModel : ViewModelBase, IQuoteSubscriber
    {
        /// <summary>
        /// used to lock access to _historyMarketInfo
        /// </summary>
        private readonly List<MarketInfoViewModel> _historyMarketInfo = new List<MarketInfoViewModel>();

        private ICommand _showWatchingSymbols;


        private ICommand _viewLoaded;
        private ObservableCollection<MarketInfoViewModel> _items;
        /// <summary>
        /// UI thread context captured on view load; while it is null, Refresh and OnQuote return
        /// without doing anything.
        /// </summary>
        private System.Threading.SynchronizationContext _viewContext;
        private ICommand _loadChartCommand;
        private MarketRatesManager _manager;

        public MarketWatchViewModel()
        {
            Items = new ObservableCollection<MarketInfoViewModel>();
            ShowWatchingSymbols = new DelegateCommand(ShowWatchingSymbolsExecuteCallback, o => true);
            ViewLoaded = new DelegateCommand(ViewLoadedExecuted, o => true);
            LoadChartCommand = new DelegateCommand(LoadChartExecute, o => true);
            OpenWorkSpace = new DelegateCommand(OpenWorkspaceExecute, o => true);

            // Names of the main symbols, taken once here; OnQuote uses membership in this list to
            // choose the pip scaling and the divisor for change.
            forexSymbols = Core.GlobalCore.DataManager.MainSymbols.Select(a => a.Name).ToList();
            // Registering as a quote subscriber and hooking the list-changed event are both undone
            // in Cleanup.
            Core.GlobalCore.DataManager.AddSubscriber(this);
            _manager = Core.GlobalCore.MarketRatesManager;
            _manager.MarketWatchListChanged += GlobalCoreOnMarketWatchListChanged;
        }

        public ObservableCollection<MarketInfoViewModel> Items
        {
            get
            {
                return _items;
            }
            set
            {
                if (_items == value)
                    return;

                _items = value;
                OnPropertyChanged("Items");
            }
        }

        public ICommand ShowWatchingSymbols
        {
            get
            {
                return _showWatchingSymbols;
            }
            set
            {
                if (_showWatchingSymbols == value)
                    return;

                _showWatchingSymbols = value;
                OnPropertyChanged("ShowWatchingSymbols");
            }
        }

        public ICommand OpenWorkSpace { get; private set; }

        Core Core
        {
            get { return Core.GlobalCore; }
        }
        /// <summary>
        /// command that executes on MarketWatch window is loaded
        /// </summary>
        public ICommand ViewLoaded
        {
            get { return _viewLoaded; }
            set
            {
                if (_viewLoaded == value)
                    return;
                _viewLoaded = value;
                OnPropertyChanged("ViewLoaded");
            }
        }

        public ICommand LoadChartCommand
        {
            get { return _loadChartCommand; }
            private set
            {
                if (_loadChartCommand == value)
                    return;
                _loadChartCommand = value;
                OnPropertyChanged("LoadChart");
            }
        }

        void OpenWorkspaceExecute(object o)
        {
            Core.GlobalCore.MainWindow.LoadWorkspaceDialog();
        }

        /// <summary>
        /// executes when view is loaded
        /// </summary>
        /// <param name="o"></param>
        void ViewLoadedExecuted(object o)
        {
            // Must run on the UI thread, because Refresh and OnQuote later use this captured
            // context to reach Items.
            _viewContext = System.Threading.SynchronizationContext.Current;

            // Iterates a copy so that removing symbols unknown to the data manager does not alter
            // the list being enumerated.
            foreach (var symbol in _manager.MarketRateList.ToList())
            {
                if (Core.DataManager.AllSymbols.All(s => s.Name != symbol))
                {
                    _manager.MarketRateList.Remove(symbol);
                }
            }
            // With nothing left to watch, the symbol dialog is shown instead of a refresh.
            if (_manager.MarketRateList.Count == 0)
            {
                ShowMarketWatchSymbolsDialog();
                return;
            }
            Refresh();
        }

        void LoadChartExecute(object o)
        {
            // Any parameter that is not a row is ignored.
            MarketInfoViewModel marketinfo = o as MarketInfoViewModel;
            if (marketinfo == null)
                return;

            var selection = new ChartSelection()
            {
                Symbol = marketinfo.Symbol,
                BarsAmount = 500,//show chart with this amount of bars (what was previously the default).
                Interval = 1,
                Periodicity = EPeriodicity.Day,
            };

            // Stops if the main window refuses one more chart.
            if (!Core.MainWindow.ValidateChartsCount(1)) return;

            var chart = new Chart.ucChart(Core, selection, null);

            Core.MainWindow.AddChart(chart, String.Format("{0} - {1} - {2}", selection.Symbol, selection.Interval, selection.Periodicity));
        }

        /// <summary>
        /// Show dialog with available symbols
        /// </summary>
        /// <param name="o"></param>
        void ShowWatchingSymbolsExecuteCallback(object o)
        {
            ShowMarketWatchSymbolsDialog();
        }

        private List<string> forexSymbols;

        /// <summary>
        /// show additional watching symbols
        /// </summary>
        public static void ShowMarketWatchSymbolsDialog()
        {
            MarketRatesManager manager = Core.GlobalCore.MarketRatesManager;
            var wnd = new wndSelectSymbols();
            var symbolsVm = (SelectSymbolsViewModel)wnd.DataContext;

            // Preselects only those watched symbols that the data manager knows and can resolve to
            // a Symbol.
            foreach (var symbol in manager.MarketRateList)
            {
                if (Core.GlobalCore.DataManager.AllSymbols.All(symbol1 => symbol1.Name != symbol)) continue;

                Symbol s = Core.GlobalCore.DataManager.ResolveSymbolByName(symbol);
                if (s != null)
                    symbolsVm.SelectedSymbolsCollection.Add(s);
            }

            bool? result = wnd.ShowDialog();
            // Closing or cancelling (false or null) leaves the watch list unchanged; only
            // confirmation replaces it with the selected names.
            if (result != true)
                return;

            manager.ResetMarketRatesWatch(symbolsVm.SelectedSymbolsCollection.Select(symbol => symbol.Name));
        }

        void GlobalCoreOnMarketWatchListChanged(object sender, EventArgs<List<string>> eventArgs)
        {
            // Any change to the watch list rebuilds all rows.
            Refresh();
        }

        public void Refresh()
        {
            var itemsToUnsubscribe = new List<string>();

            // Before the view is loaded there is no context through which to reach Items, so
            // nothing is rebuilt.
            if (_viewContext == null || Items == null)
                return;
            //clear all items
            _viewContext.Send(state =>
            {
                // Send blocks until the UI thread has collected the symbols and cleared Items, so
                // the unsubscribe loop below sees the full list.
                itemsToUnsubscribe.AddRange(
                    Items.Where(
                        p => p != null && 
                            !String.IsNullOrEmpty(p.Symbol)).Select(info => info.Symbol));
                Items.Clear();
            }, null);

            lock (_historyMarketInfo)
            {
                // Dropping pending rows makes any history callback still in flight find no match
                // and return without adding its row.
                _historyMarketInfo.Clear();
            }

            foreach (var symbol in itemsToUnsubscribe)
            {
                Core.DataManager.Unsubscribe(symbol);
            }

            //create new items

            if (_manager != null && _manager.MarketRateList != null)
            {
                // Each symbol is unsubscribed and then subscribed again. A symbol with no cached
                // quote gets a quote carrying only its name, so its row still appears, with zero
                // prices.
                foreach (var symbol in _manager.MarketRateList.ToList())
                {
                    Core.DataManager.Subscribe(symbol);
                    QuoteData lastQuote = Core.DataManager.TryGetLastQuote(symbol);
                    if (lastQuote != null)
                    {
                        OnQuote(lastQuote);
                    }
                    else
                    {
                        //add to symbol to fill it in market watch
                        OnQuote(new QuoteData { Symbol = symbol });
                    }
                }
            }
        }


        public void ViewLoadedExecute()
        {
            ViewLoadedExecuted(null);
        }

        public bool IsSymbolWatching(string symbol)
        {
            return _manager.MarketRateList.Contains(symbol);
        }

        public void OnQuote(QuoteData quote)
        {
            if (_viewContext == null)
                return;

            // Quotes for symbols no longer watched are dropped.
            if (!_manager.MarketRateList.Contains(quote.Symbol))
                return;

            // user already have market data for this symbol that was loaded from the history 
            lock (_historyMarketInfo)
            {
                // A row waiting for history takes no quotes; the history callback reads the latest
                // quote itself when the bars arrive.
                if (_historyMarketInfo.Any(info => info.Symbol == quote.Symbol)) return;
            }

            MarketInfoViewModel marketInfo = null;
            bool newItem = false;

            // Send is synchronous, so marketInfo and newItem are set before the code below reads
            // them; an existing row is then updated off the UI thread.
            _viewContext.Send(s =>
            {
                //сначала ищем этот символ в списке Items
                marketInfo = Items.SingleOrDefault(p => p.Symbol.Equals(quote.Symbol));
                if (marketInfo == null)
                {
                    //если не нашли, то создаем новый элемент MarketInfoViewModel
                    newItem = true;
                }
            }, null);

            if (newItem)
            {
                marketInfo = new MarketInfoViewModel(quote.Symbol,quote.PipSize);
            }

            if (marketInfo == null)
                return;

            marketInfo.Date = quote.Date;
            marketInfo.Volume = quote.TotalVolume;
            // Symbols outside the main list get ten times the quoted pip size; for example, a
            // quoted 0.01 is stored as 0.1.
            marketInfo.PipSize = !forexSymbols.Contains(quote.Symbol) ? quote.PipSize * 10.0 : quote.PipSize;
            marketInfo.LotSize = quote.PipSize;
            //сначала пробуем вычислить последнюю цену как среднее между bid и ask
            //если нет данных, переходим к последней сделке
            if (quote.AskPrice.NearEquals(0) && quote.BidPrice.NearEquals(0))
            {
                marketInfo.Last = quote.Price;
            }
            else
            {
                // Example: ask 1.1002 and bid 1.1000 give a last price of 1.1001.
                marketInfo.Last = (quote.AskPrice + quote.BidPrice)/2.0;
            }
            marketInfo.Ask = quote.AskPrice;
            marketInfo.Bid = quote.BidPrice;

            // Main-list symbols measure change in pips of the quoted size. Other symbols pass 1,
            // so their change is a raw price difference.
            CalculateChange(marketInfo, quote.Change, quote.ChangePercent, marketInfo.Last, forexSymbols.Contains(quote.Symbol) ? quote.PipSize : 1 );

            if (newItem)
            {
                // All four values at zero means the quote carries no daily bar, so one is fetched
                // from history.
                if (quote.Open.NearEquals(0) && quote.High.NearEquals(0) &&
                   quote.Low.NearEquals(0) && quote.Close.NearEquals(0))
                {
                    //значения OHLC прийдут с исторических данных.
                    //для этого надо сделать первичный запрос и забрать с него дату
                    var selection = new ChartSelection()
                    {
                        Symbol = quote.Symbol,
                        BarsAmount = 10,
                        Periodicity = EPeriodicity.Day,
                        Interval = 1
                    };
                    
                    // The row is parked before GetHistory is called so that a callback arriving on
                    // another thread can find it.
                    lock (_historyMarketInfo)
                    {
                        _historyMarketInfo.Add(marketInfo);
                    }

                    var request = new Request();
                    request.Selection = selection;
                    request.Callback = OnHistoryBarsCallback;
                    Core.DataManager.GetHistory(request, false);

                } else
                {
                    marketInfo.Open = quote.Open;
                    marketInfo.High = quote.High;
                    marketInfo.Low = quote.Low;
                    marketInfo.Close = quote.Close;
                    
                    // The quote's day of year is stored together with the bar values.
                    marketInfo.DayOfYear = quote.Date.DayOfYear;
                }
            

                // Post is asynchronous, so the row may be added before its history arrives; the
                // symbol check keeps a later quote or the history callback from adding the same
                // symbol twice.
                _viewContext.Post(state =>
                {
                    //check if we already have this item, for successfull symbol changing
                    if (Items.All(info => info.Symbol != marketInfo.Symbol))
                    {
                        Items.Add(marketInfo);
                    }
                }, null);
            }

        }

        private bool isStockOpeningTime(bool newItem, MarketInfoViewModel marketInfo, QuoteData quote)
        {
            if (!newItem)
            {
                if (marketInfo.DayOfYear != quote.Date.DayOfYear)
                {
                    return !forexSymbols.Contains(quote.Symbol);
                }
            }

            return false;
        }

        /// <summary>
        /// A nonzero supplied change or percent is used as given; a zero one is derived from last
        /// and the stored close. Example with change 0, close 1.1000, last 1.1050 and pipSize
        /// 0.0001: the change becomes 50 and the percent about 0.45. A zero close or a zero pipSize
        /// gives 0 instead of a division.
        /// </summary>
        private void CalculateChange(MarketInfoViewModel marketInfo, double change, double changePercent, double last, double pipSize)
        {
            if (change.NearEquals(0))
            {
                if (marketInfo.Close.NearEquals(0) || pipSize.NearEquals(0))
                {
                    marketInfo.Change = 0;
                }
                else
                {
                    marketInfo.Change = (last - marketInfo.Close) / pipSize;
                }


            }
            else
            {
                marketInfo.Change = change;
            }

            if (changePercent.NearEquals(0))
            {
                // A zero supplied percent is derived from last relative to the stored close.
                marketInfo.ChangePercent = marketInfo.Close.NearEquals(0) ? 0 : (last - marketInfo.Close) / marketInfo.Close * 100;
            }
            else
            {
                marketInfo.ChangePercent = changePercent;
            }
        }

        private bool isToday(DateTime datetime)
        {
            DateTime utcTime = DateTime.UtcNow;
            // Compares only the day of year against the current date in the Eastern Standard Time
            // zone.
            TimeZoneInfo easternZone = TimeZoneInfo.FindSystemTimeZoneById("Eastern Standard Time");

            DateTime estTime = TimeZoneInfo.ConvertTimeFromUtc(utcTime, easternZone);
            return datetime.DayOfYear == estTime.DayOfYear;
        }
        private void OnHistoryBarsCallback(Request request, List<BarData> bars)
        {
            MarketInfoViewModel marketInfo;
            var selection = request.Selection;
            //let OnBarData callback continue to work from another thread
            lock (_historyMarketInfo)
            {
                // Removing the row while holding the lock lets only one callback claim it; a
                // callback whose row was cleared by Refresh returns here.
                marketInfo = _historyMarketInfo.FirstOrDefault(info => info.Symbol.Equals(selection.Symbol));
                if (marketInfo == null)
                    return;

                _historyMarketInfo.Remove(marketInfo);
            }
            //fill bars

            if (bars.Count >= 2)
            {
                // The second-to-last bar supplies open/high/low/close, unless the last bar is not
                // dated today in Eastern time, in which case the last bar does. With bars for two
                // days where the later one is today, the earlier day's values are used; otherwise
                // the later day's.
                var prevBar = bars.ElementAt(bars.Count - 2);
                var currentBar = bars.ElementAt(bars.Count - 1);

                if (!isToday(currentBar.Date))
                {
                    prevBar = currentBar;
                }
                
                marketInfo.Open = prevBar.Open;
                marketInfo.High = prevBar.High;
                marketInfo.Low = prevBar.Low;
                marketInfo.Close = prevBar.Close;
                
                // Price fields come from the latest cached quote, since quotes for this symbol
                // were skipped while it was pending.
                var quote = Core.DataManager.TryGetLastQuote(selection.Symbol);
                if (quote != null)
                {
                    marketInfo.Date = quote.Date;
                    marketInfo.Volume = quote.TotalVolume;
                    if (quote.AskPrice.NearEquals(0) && quote.BidPrice.NearEquals(0))
                    {
                        marketInfo.Last = quote.Price;
                    }
                    else
                    {
                        marketInfo.Last = (quote.AskPrice + quote.BidPrice) / 2.0;
                    }
                    marketInfo.Ask = quote.AskPrice;
                    marketInfo.Bid = quote.BidPrice;
                }

            }
            // This also runs with fewer than two bars; Close is then still zero and both change
            // values become 0. Here the stored pip size is the divisor, whichever list the symbol
            // is in.
            CalculateChange(marketInfo, 0, 0, marketInfo.Last, marketInfo.PipSize);

            _viewContext.Post(state =>
            {
                //check if we already have this item, for successfull symbol changing
                if (Items.All(info => info.Symbol != marketInfo.Symbol))
                {
                    Items.Add(marketInfo);
                }
            }, null);

        }

        public override void Cleanup()
        {
            base.Cleanup();
            // Undoes the subscriptions made in the constructor and in Refresh.
            Core.GlobalCore.DataManager.RemoveSubscriber(this);
            
            if (_manager != null && _manager.MarketRateList != null)
            {
                foreach (var symbol in _manager.MarketRateList.ToList())
                {
                    Core.DataManager.Unsubscribe(symbol);
                }
            }
            _manager.MarketWatchListChanged -= GlobalCoreOnMarketWatchListChanged;
        }
    }
}
