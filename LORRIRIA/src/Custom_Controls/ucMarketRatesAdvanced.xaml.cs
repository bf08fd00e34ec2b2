/*
 * Shows a tile for each watched symbol with live bid and ask, the open, high, low and close of the
 * last bar in its daily history, and buy and sell buttons that open market trade windows. The
 * watch list comes from the market rates manager. LoadData copies it and builds each tile on a
 * thread-pool thread once at most one workspace chart is still loading. It posts the tiles to the
 * UI thread, tagged with _loadVersion so that a newer watch list discards stale ones. Quote
 * updates and history callbacks then find tiles by case-insensitive symbol and fill in their
 * prices under _locker. Width changes spread spare pixels as equal tile margins, which the
 * drag-and-drop handlers nudge while reordering tiles, and a context menu re-sorts the tiles by
 * symbol, bid or ask.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using LORRIRIA.Chart;
using LORRIRIA.Classes;
using LORRIRIA.Interfaces;
using LORRIRIA.KiBotXignite;
using LORRIRIA.MwiWindows;
using LORRIRIA.Windows;

namespace LORRIRIA.Custom_Controls
{
    /// <summary>
    ///     Interaction logic for ucMarketRatesAdvanced.xaml
    /// </summary>
    public partial class ucMarketRatesAdvanced : IMwiChildContent
    {
        /// <summary>
        /// Guards Items and _symbols; it is taken around every read or change of them in the load,
        /// quote, history, watch-list and sort paths.
        /// </summary>
        private readonly object          _locker            = new object();
        /// <summary>
        /// Per-instance key passed to the additional stock feed, so the symbol list given for this
        /// control can be set on load and emptied on close.
        /// </summary>
        private readonly string          _id                = Guid.NewGuid().ToString();
        private readonly Core            _core;
        /// <summary>
        /// Current sort order chosen from the context menu; it starts as SymbolDescending, and
        /// picking a menu item with the same value does not resort.
        /// </summary>
        private SortDirection            _sortDirection;
        private bool                     _isDisconnected;
        private double                   _lastWidth;
        /// <summary>
        /// False while a load is running; quote updates are dropped until LoadData's worker has
        /// queued all tiles and requested history.
        /// </summary>
        private bool                     _isInitialized;
        /// <summary>
        /// Tiles per row from the last margin pass; the drag handlers use it to find a row's first
        /// tile, whose left gap is never shifted. It stays zero until margins have been set once.
        /// </summary>
        private int                      _itemsInRow;
        /// <summary>
        /// Bumped under _locker on every watch-list change; a load captures it and adds its tiles
        /// only if it still matches when the UI thread runs them.
        /// </summary>
        private int                      _loadVersion;
        /// <summary>
        /// The left gap grid whose neighbouring widths DragOver has already moved by one pixel; it
        /// stops repeated DragOver events from shifting again and lets DragLeave undo the shift
        /// exactly once.
        /// </summary>
        private Grid                     _shiftedGap;
        public ObservableCollection<MarketInfoViewModel> Items { get; set; }

        private SymbolLotsQuantityKeeper _lotsQuantityKeeper = new SymbolLotsQuantityKeeper();

        /// <summary>
        /// Symbols this control watches; replaced as a whole on watch-list changes, and copied
        /// rather than iterated in place by LoadData and SaveState.
        /// </summary>
        private List<string> _symbols = new List<string>();
        /// <summary>
        /// The watch list is taken only when connected and non-empty, so a control built offline
        /// starts with no symbols. Loaded is hooked before InitializeComponent, and Items is bound
        /// to cont last.
        /// </summary>
        public ucMarketRatesAdvanced(Core core)
        {

            _core = core;

            if (core.Broker.CurrentBroker.IsConnected&&core.MarketRatesManager.AdvancedRateList.Count>0)
            {
                _symbols.AddRange(core.MarketRatesManager.AdvancedRateList);
            }
            
            Items = new ObservableCollection<MarketInfoViewModel>();
            this.Loaded += OnLoaded;
            this.InitializeComponent();
            _sortDirection = SortDirection.SymbolDescending;
            this._core.Broker.BrokerDisconnected += this.BrokerOnBrokerDisconnected;
            this._core.Broker.SymbolUpdateNeeded += this.BrokerOnSymbolUpdateNeeded;

            _core.MarketRatesManager.AdvancedWatchListChanged += MarketRatesManagerOnAdvancedWatchListChanged;
            this.cont.ItemsSource = this.Items;
        }
        /// <summary>
        /// Applies a pushed quote to the tile with the same symbol, ignoring case. This only
        /// happens after a load has finished queuing, and only for the connected default account of
        /// the global broker. Quotes for symbols without a tile are ignored.
        /// </summary>
        private void BrokerOnSymbolUpdateNeeded(object sender, SymbolUpdateNeadedEventArgs args)
        {
            if (!_isInitialized)
            {
                return;
            }
            if (Core.GlobalCore.Broker==null)
            {
                return;
            }
            // ToList snapshots the accounts before searching; with no connected default account,
            // every update is dropped.
            var account = Core.GlobalCore.Broker.CurrentBroker.Accounts
                .ToList()
                .FirstOrDefault(p => p.IsConnected &&p.IsDefault);
            if (account == null)
            {
                return;
            }
            if (args.BrokerAccount != account.AccountID)
            {
                return;
            }
            
            // Updates from other threads are posted to the UI thread, because the tiles live in
            // the collection bound to cont; the same lookup then runs there.
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke((Action) (() =>
                {
                    lock (_locker)
                    {
                        var item = Items.ToList().FirstOrDefault(p => p.Symbol.Equals(args.Symbol, StringComparison.InvariantCultureIgnoreCase));
                        if (item != null)
                        {

                            item.Bid = args.Bid;
                            item.Ask = args.Ask;

                        }
                    }
                }));
                return;
            }
            lock (_locker)
            {
                var item = Items.ToList().FirstOrDefault(p => p.Symbol.Equals(args.Symbol, StringComparison.InvariantCultureIgnoreCase));
                if (item != null)
                {

                    item.Bid = args.Bid;
                    item.Ask = args.Ask;

                }
            }
            
        }

        /// <summary>
        /// Loads once the control is loaded while connected, then unhooks itself; if it loads while
        /// disconnected, the handler stays attached and tries again on the next Loaded event.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            if (_core.Broker.CurrentBroker.IsConnected)
            {
                this.Loaded -= OnLoaded;
                LoadData();
            }
        }

        /// <summary>
        /// Adds tiles for a snapshot of _symbols from a thread-pool thread; it never removes tiles,
        /// so the watch-list handler clears Items first. The captured version lets a later
        /// watch-list change discard tiles this run has not added yet.
        /// </summary>
        private void LoadData()
        {
            // Set false so that quote updates are ignored until this run has queued its tiles.
            _isInitialized = false;
            int version;
            List<string> symbols;
            lock (_locker)
            {
                version = _loadVersion;
                symbols = _symbols.ToList();
            }

            ThreadPool.QueueUserWorkItem(state =>
                {
                    // Polls once a second until no more than one workspace chart is still loading;
                    // with three unloaded charts it sleeps, with one it goes on. Each poll
                    // marshals to the UI thread.
                    while (GetNotLoadedChartCount() > 1)
                    {
                        Thread.Sleep(1000);
                    }

                    foreach (var contractParams in symbols)
                    {
                        // A symbol for which the broker returns no order parameters gets no tile,
                        // though its history is still requested below.
                        var symbolParams = this._core.Broker.CurrentBroker.GetOrderParams(contractParams);
                        if (symbolParams == null)
                        {
                            continue;
                        }

                        // A new tile starts with its lot size set to the symbol's minimum lot.
                        var item = new MarketInfoViewModel(contractParams, symbolParams.Point)
                        {
                            MinLot = symbolParams.MinLot,
                            MaxLot = symbolParams.MaxLot,
                            LotSize = symbolParams.MinLot
                        };
                        // The version check runs on the UI thread, where _loadVersion changes, so
                        // tiles from a superseded list are dropped; a load that captured version 2
                        // adds nothing once a change has made it 3.
                        this.Dispatcher.BeginInvoke((Action)(() =>
                        {
                            if (version == _loadVersion)
                            {
                                AddItem(item);
                            }
                        }));
                    }
                    // The margins are set here because items added after the last SizeChanged
                    // would otherwise keep zero-width gaps. This is posted after the item adds,
                    // so it runs once they are in the collection.
                    this.Dispatcher.BeginInvoke((Action)(() =>
                    {
                        if (this.ActualWidth != 0)
                        {
                            SetControlsMargin((int)this.ActualWidth);
                        }
                    }));
                
                    // Requests ten daily bars from ten days back for each symbol; the results
                    // arrive in HistoryCallback.
                    foreach (var smb in symbols)
                    {
                        this._core.Broker.CurrentBroker.LoadQuoteHistory(smb, new TimeFrame(1, EPeriodicity.Day), DateTime.Now.AddDays(-10), 10, HistoryCallback);
                    }

                    // Set after history is requested, not after it arrives, so quotes may update a
                    // tile before its daily bar is filled in.
                    _isInitialized = true;

                    // The symbol list, without duplicates, is handed to the additional feed under
                    // _id only when the broker is a stock broker and such a feed exists.
                    var additionalFeed = _core.DataManager.GetAdditionalFeed();
                    if (_core.Broker.IsStock && additionalFeed != null)
                    {
                        ((KibotXigniteDataFeed)additionalFeed).SpecialForStockDemoTrading(_id, symbols.Distinct().ToList());
                    }
                });
        }

        /// <summary>
        /// Counts workspace charts whose IsChartLoaded is false, reading them on the UI thread;
        /// from LoadData's worker it uses a blocking Invoke, so count is set before the method
        /// returns.
        /// </summary>
        private int GetNotLoadedChartCount()
        {
            int count = 0;
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.Invoke((Action)(() =>
                    {
                        count = _core.MainWindow.CurrentWspCharts.Count(p => !p.IsChartLoaded);
                    }));
            }
            else
            {
                count = _core.MainWindow.CurrentWspCharts.Count(p => !p.IsChartLoaded);
            }
            return count;
        }

        /// <summary>
        /// Copies the last bar of a history response into the tile for that symbol and sets the
        /// tile's quantity from the shared lot keeper's saved value. Empty responses are ignored
        /// and leave the tile's earlier values.
        /// </summary>
        private void HistoryCallback(string symbol, List<BarData> bars)
        {
            if (bars.Count == 0)
            {
                return;
            }
            // Callbacks from other threads are posted to the UI thread; the bars list is captured
            // and read there later.
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke((Action)(() =>
                                                     {
                                                         lock (_locker)
                                                         {
                                                             var item =
                                                                 Items.ToList()
                                                                     .FirstOrDefault(
                                                                         p => p.Symbol.Equals(symbol,
                                                                                              StringComparison.
                                                                                                  InvariantCultureIgnoreCase));
                                                             if (item != null)
                                                             {
                                                                 item.Open = bars.Last().Open;
                                                                 item.High = bars.Last().High;
                                                                 item.Low = bars.Last().Low;
                                                                 item.Close = bars.Last().Close;
                                                                 item.Qty = SymbolLotsQuantityKeeper.GInstance.GetSavedQty(item.Symbol);
                                                             }
                                                         }
                                                     }));
                return;
            }
            lock (_locker)
            {
                var item =
                                                                 Items.ToList()
                                                                     .FirstOrDefault(
                                                                         p => p.Symbol.Equals(symbol,
                                                                                              StringComparison.
                                                                                                  InvariantCultureIgnoreCase));
                    if (item != null)
                    {
                        item.Open = bars.Last().Open;
                        item.High = bars.Last().High;
                        item.Low = bars.Last().Low;
                        item.Close = bars.Last().Close;
                        item.Qty = SymbolLotsQuantityKeeper.GInstance.GetSavedQty(item.Symbol);
                    }
            }
        }

        /// <summary>
        /// Adds a tile on the UI thread; when called from another thread, it re-posts itself
        /// instead.
        /// </summary>
        private void AddItem(MarketInfoViewModel item)
        {
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke((Action)(() => AddItem(item)));
                return;
            }
            lock (_locker)
            {
                this.Items.Add(item);
            }
        }

        /// <summary>
        /// Invoke is synchronous, so _symbols already holds the new list when LoadData copies it.
        /// The update is ignored while disconnected.
        /// </summary>
        private void MarketRatesManagerOnAdvancedWatchListChanged(object sender, EventArgs<List<string>> eventArgs)
        {
            if (_core.Broker.CurrentBroker.IsConnected)
            {
                if (!this.Dispatcher.CheckAccess())
                {
                    this.Dispatcher.Invoke((Action)(() =>
                                                    {
                                                        lock (_locker)
                                                        {
                                                            // Clearing Items, replacing _symbols and bumping
                                                            // _loadVersion together under the lock makes any
                                                            // tile still queued by an older LoadData fail its
                                                            // version check.
                                                            Items.Clear();
                                                            _symbols.Clear();
                                                            _symbols.AddRange(eventArgs.Value);
                                                            _loadVersion++;
                                                        }
                                                    }));
                }
                else
                {
                    lock (_locker)
                    {
                        Items.Clear();
                        _symbols.Clear();
                        _symbols.AddRange(eventArgs.Value);
                        _loadVersion++;
                    }
                }
                // Reloads from the new list; a load that is already running keeps going, but its
                // tiles are discarded by the version check.
                LoadData();
                
            }
        }
        
        /// <summary>
        /// Empties the tiles when the broker disconnects; _symbols is kept, so SaveState still
        /// returns the watch list.
        /// </summary>
        private void BrokerOnBrokerDisconnected(object sender, EventArgs eventArgs)
        {
                if (!this.Dispatcher.CheckAccess())
                {
                    this.Dispatcher.Invoke((Action)(() =>
                                                    {
                                                        lock (_locker)
                                                        {
                                                            Items.Clear();
                                                        }
                                                    }));
                    return;
                }
                lock (_locker)
                {
                    Items.Clear();
                }
        }
        
        #region IMwiChildContent
        public MwiChild ParentWindow { get; set; }

        /// <summary>
        /// Restores nothing; the constructor takes the watch list from the market rates manager.
        /// </summary>
        public void LoadState(object state)
        {
        }

        /// <summary>
        /// Returns a copy of the watched symbols.
        /// </summary>
        public object SaveState()
        {
            return _symbols.ToList();
        }

        /// <summary>
        /// Gives the additional feed an empty list under _id whatever the broker type, then unhooks
        /// the three handlers the constructor attached; closing is never refused.
        /// </summary>
        public bool OnClosing()
        {
            var additionalFeed = _core.DataManager.GetAdditionalFeed();
            if (additionalFeed != null)
            {
                ((KibotXigniteDataFeed)additionalFeed).SpecialForStockDemoTrading(_id, new List<string>());
            }
            this._core.Broker.BrokerDisconnected -= this.BrokerOnBrokerDisconnected;

            this._core.Broker.SymbolUpdateNeeded -= this.BrokerOnSymbolUpdateNeeded;
            
            _core.MarketRatesManager.AdvancedWatchListChanged -= MarketRatesManagerOnAdvancedWatchListChanged;
            return true;
            
        }

        public void OnParentDragging(bool isDragging)
        {
        }

        #endregion

        /// <summary>
        /// Recomputes tile margins on every width change of the panel.
        /// </summary>
        private void PnlConteiner_OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            _lastWidth = e.NewSize.Width;
            SetControlsMargin((int)e.NewSize.Width);
        }
        
        #region Set margin
        /// <summary>
        /// Spreads the width left over after whole tiles evenly as margins on both sides of every
        /// tile; a tile takes 202 pixels (15+85+15+85+2). A 1000-pixel panel fits 4 tiles: with 4
        /// items each margin is (1000-808)/8 = 24, and with 3 items the row is clamped to 3 and
        /// each margin is (1000-606)/6 = 65 after integer division.
        /// </summary>
        private void SetControlsMargin(int panelWidth)
        {
            try
            {
                if (this.cont.Items.Count == 0)
                {
                    return;
                }
                int controlSize = 15 + 85 + 15 + 85 + 2;
                var itemsInRow = panelWidth / (controlSize);
                // A panel narrower than one tile keeps its current margins.
                if (itemsInRow == 0)
                { return; }
                if (itemsInRow > this.Items.Count)
                {
                    itemsInRow = this.Items.Count;
                }
                if (itemsInRow == 0)
                {
                    return;
                }
                var cm = (panelWidth - itemsInRow * controlSize) / (itemsInRow * 2);
                // Stored for the drag handlers, which need to know where rows start.
                _itemsInRow = itemsInRow;
                foreach (var item in this.Items.ToList())
                {
                    item.ControlMargin = cm;
                    item.LeftWidth = cm;
                    item.RightWidth = cm;
                }
            }
            catch (Exception)
            { }
        }

        #endregion
        
        private void UcMarketRatesAdvanced_OnLoaded(object sender, RoutedEventArgs e)
        {
        }
        /// <summary>
        /// Opens a market sell trade window for the tile's symbol with its saved quantity. Nothing
        /// happens when disconnected or when the clicked border has no tile as its Tag, and a
        /// symbol the broker does not allow (compared ignoring case) only shows a message.
        /// </summary>
        private void Sell_Click(object sender, MouseButtonEventArgs e)
        {
            var tag = ((System.Windows.Controls.Border)sender).Tag as MarketInfoViewModel;
            if (!(this._core.Broker.CurrentBroker.IsConnected) || tag == null)
            {
                return;
            }
            var symbol = tag.Symbol;
            
            if (!this._core.Broker.CurrentBroker.AllowedSymbols.Any(p => p.Equals(symbol, StringComparison.InvariantCultureIgnoreCase)))
            {
                MessageBox.Show(_core.MainWindow, "Broker doesn't contain symbol " + tag.Symbol);
                return;
            }
            
            Core.GlobalCore.MainWindow.AddTradeWindow(EOrderType.Market,
                                                      EOrderSide.Sell, symbol,qty:tag.Qty); 
        }

        /// <summary>
        /// Buy-side counterpart of Sell_Click, with the same connection, tag and allowed-symbol
        /// checks.
        /// </summary>
        private void Buy_Click(object sender, MouseButtonEventArgs e)
        {
            var tag = ((System.Windows.Controls.Border)sender).Tag as MarketInfoViewModel;
            if (!(this._core.Broker.CurrentBroker.IsConnected) || tag == null)
            {
                return;
            }
            var symbol = tag.Symbol;
            if (!this._core.Broker.CurrentBroker.AllowedSymbols.Any(p => p.Equals(symbol, StringComparison.InvariantCultureIgnoreCase)))
            {
                MessageBox.Show(_core.MainWindow, "Broker doesn't contain symbol " + tag.Symbol);
                return;
            }
            Core.GlobalCore.MainWindow.AddTradeWindow(EOrderType.Market,
                                                      EOrderSide.Buy, symbol, qty: tag.Qty); 
    
        }

        #region Sorts
        /// <summary>
        /// Sorts a copy of Items, then moves each entry into place so the bound collection reports
        /// moves instead of being rebuilt. Positions before i are already final, so each search
        /// finds the entry at i or later: sorting [C,A,B] to [A,B,C] moves A from 1 to 0, giving
        /// [A,C,B], then B from 2 to 1.
        /// </summary>
        private void Sort()
        {
            lock (_locker)
            {
                var lst = Items.ToList();

                switch (_sortDirection)
                {
                    // Symbols are compared with string.CompareTo, which uses the current culture;
                    // SymbolDescending puts A before B, and SymbolAscending does the reverse.
                    case SortDirection.SymbolDescending:
                        lst.Sort((a, b) => a.Symbol.CompareTo(b.Symbol));
                        break;
                    case SortDirection.SymbolAscending:
                        lst.Sort((a, b) => b.Symbol.CompareTo(a.Symbol));
                        break;
                    case SortDirection.BidAscending:
                        lst.Sort((a, b) => a.Bid.CompareTo(b.Bid));
                        break;
                    case SortDirection.BidDescending:
                        lst.Sort((a, b) => b.Bid.CompareTo(a.Bid));
                        break;
                    case SortDirection.AskAscending:
                        lst.Sort((a, b) => a.Ask.CompareTo(b.Ask));
                        break;
                    case SortDirection.AskDescending:
                        lst.Sort((a, b) => b.Ask.CompareTo(a.Ask));
                        break;
                }
                for (int i = 0; i < lst.Count; i++)
                {
                    var ind = Items.IndexOf(lst[i]);
                    if (ind != i)
                    {
                        Items.Move(ind, i);
                    }
                }
            }
        }

        /// <summary>
        /// Clears every check mark in the sort menu, including nested items, checks the clicked
        /// item, and resorts only when its Tag is a SortDirection that differs from the current
        /// one.
        /// </summary>
        private void CmnSort_Click(object sender, RoutedEventArgs e)
        {
            foreach (var item in this.cmnSortMenu.Items)
            {
                var menuItem = item as MenuItem;
                if (menuItem != null)
                {
                    menuItem.IsChecked = false;
                    UncheckMenuItems(menuItem);
                }
            }

            var changed = sender as MenuItem;
            if (changed == null)
            {
                return;
            }

            changed.IsChecked = true;

            if (changed.Tag is SortDirection && (SortDirection)changed.Tag != _sortDirection)
            {
                _sortDirection = (SortDirection)changed.Tag;
                Sort();
            }
        }

        /// <summary>
        /// Walks submenus depth-first and unchecks each MenuItem; entries that are not MenuItems
        /// are skipped.
        /// </summary>
        private void UncheckMenuItems(MenuItem item)
        {
            if (item == null || item.Items == null)
            {
                return;
            }
            foreach (var temp in item.Items)
            {
                var t = temp as MenuItem;
                if (t != null)
                {
                    t.IsChecked = false;
                    UncheckMenuItems(t);
                }

            }
        }
        #endregion Sorts

        /// <summary>
        /// Prefills the symbol picker with the watched symbols that the current broker allows. Only
        /// a dialog that returns true passes the selection to the market rates manager; cancelling
        /// leaves the watch list unchanged.
        /// </summary>
        private void SymbolsWatching_OnClick(object sender, RoutedEventArgs e)
        {
            var settings = Core.GlobalCore.MarketRatesManager;
            var diag= new wndSelectBrokerSymbols();
            var wnd = ((MVVM.SelectBrokerSymbolsViewModel)diag.DataContext);
            foreach (var item in settings.AdvancedRateList)
            {
                if (Core.GlobalCore.Broker.CurrentBroker.AllowedSymbols.Contains(item))
                {
                    wnd.SelectedSymbolsCollection.Add(item);
                    
                }
            }
            if (diag.ShowDialog()==true)
            {
                settings.ResetAdvancedRatesWatch(wnd.SelectedSymbolsCollection.ToList());   
            }
        
        }

        /// <summary>
        /// Shows the context menu only while connected and hides it otherwise; Visibility is
        /// written only when it differs.
        /// </summary>
        private void CmnSortMenu_OnOpened(object sender, RoutedEventArgs e)
        {
            var changed = sender as System.Windows.Controls.ContextMenu;
            if (changed == null)
            {
                return;
            }
            if (Core.GlobalCore.Broker.CurrentBroker.IsConnected && changed.Visibility != Visibility.Visible)
            {
                changed.Visibility = Visibility.Visible;
               
            }
            else if (!Core.GlobalCore.Broker.CurrentBroker.IsConnected && changed.Visibility != Visibility.Hidden)
            {
                changed.Visibility = Visibility.Hidden;
               
            }
            
        }

        /// <summary>
        /// A drag over a tile's left gap shifts one pixel from the previous tile's right margin to
        /// this tile's left margin and highlights the gap. The shift is skipped for a row's first
        /// tile: with 4 per row, the tile at index 4 has id 3 and (3+1)%4 is 0, so only its stroke
        /// changes.
        /// </summary>
        private void Grid_DragOver(object sender, DragEventArgs e)
        {
            var g = sender as Grid;
            if (g != null)
            {
                if (g.Children.Count > 0)
                {
                    var rec = g.Children[0] as System.Windows.Shapes.Rectangle;
                    if (rec != null)
                    {
                        if (g.Name == "Left")
                        {
                            if (g.Tag != null)
                            {
                                var symOver = g.Tag.ToString();
                                int id = -1;
                                lock (Items)
                                {
                                    var iOver =
                                        Items.Where(x => x.Symbol == symOver)
                                            .FirstOrDefault();
                                    if (iOver != null)
                                    {
                                        // id is the index of the tile before the hovered one; it
                                        // is -1 for the first tile, which has no left neighbour.
                                        id = Items.IndexOf(iOver) - 1;
                                        if (id >= 0)
                                        {
                                            if (_itemsInRow != 0 && _shiftedGap != g && (id + 1)%_itemsInRow != 0)
                                            {
                                                Items[id].RightWidth = Items[id].RightWidth - 1;
                                                Items[id+1].LeftWidth = Items[id+1].LeftWidth + 1;
                                                _shiftedGap = g;
                                            }
                                  
                                        }
                                    }
                                }
                            }
                        }
                        // The gap's rectangle gets a black stroke for any gap while it is dragged
                        // over, whether the gap is Left or Right.
                        rec.Stroke = new SolidColorBrush(Colors.Black);
                    }
                    }
                
            }
        }

        /// <summary>
        /// Undoes DragOver: it reverses the one-pixel shift only for the gap recorded in
        /// _shiftedGap, clears that field, and resets the rectangle to light grey (204,204,204).
        /// </summary>
        private void Grid_DragLeave(object sender, DragEventArgs e)
        {
            var g = sender as Grid;
            if (g != null)
            {
                if (g.Children.Count > 0)
                {
                    var rec = g.Children[0] as System.Windows.Shapes.Rectangle;
                    if (rec != null)
                    {
                        if (g.Name == "Left")
                        {
                            if (g.Tag != null)
                            {
                                var symOver = g.Tag.ToString();
                                int id = -1;
                                lock (Items)
                                {
                                    var iOver =
                                        Items.Where(x => x.Symbol == symOver)
                                            .FirstOrDefault();
                                    if (iOver != null)
                                    {
                                        id = Items.IndexOf(iOver) - 1;
                                        if (id >= 0)
                                        {
                                            if (_shiftedGap == g && (id + 1) % _itemsInRow != 0)
                                            {
                                                Items[id].RightWidth = Items[id].RightWidth + 1;
                                                Items[id + 1].LeftWidth = Items[id + 1].LeftWidth - 1;
                                                _shiftedGap = null;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        rec.Stroke = new SolidColorBrush(Color.FromArgb(255,204,204,204));
                    }
                }


            }
        }

        /// <summary>
        /// Starts a move drag that carries the tile's symbol as a string; DoDragDrop blocks until
        /// the drop completes or is cancelled.
        /// </summary>
        private void Header_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var g = sender as Grid;
            if (g != null)
            {
                if (g.DataContext != null)
                {
                    var mvm = g.DataContext as MarketInfoViewModel;
                    if (mvm != null)
                    {
                        var sym = mvm.Symbol;
                        DragDrop.DoDragDrop(g, sym, DragDropEffects.Move);
                        
                       
                    }
                }
            }
        }

        /// <summary>
        /// Moves the dragged tile next to the tile named by the gap's Tag: after it for a Right
        /// gap, before it for a Left gap. With [A,B,C,D], dropping D on B's left gap removes D to
        /// give [A,B,C]; B is then at 1, so D goes in at 1 for [A,D,B,C].
        /// </summary>
        private void Grid_Drop(object sender, DragEventArgs e)
        {
            var g = sender as Grid;
            if (g != null)
            {
                if (g.Tag != null && e.Data!= null && !String.IsNullOrWhiteSpace(e.Data.ToString()))
                {

                    // Undoes the gap shift and highlight first; the null event args are not read
                    // by Grid_DragLeave.
                    Grid_DragLeave(g, null);
                    
                    var smbNear = g.Tag.ToString();
                    var smbPaste = e.Data.GetData(DataFormats.StringFormat).ToString();
                
                    lock (Items)
                    {
                        var nearElem = Items.Where(x => x != null && x.Symbol == smbNear).FirstOrDefault();
                        var pasteElem = Items.Where(x => x != null && x.Symbol == smbPaste).FirstOrDefault();
                        // Dropping a tile onto its own gap, or a symbol with no tile, changes
                        // nothing.
                        if (nearElem != null && pasteElem!= null && nearElem != pasteElem)
                        {
                            // The neighbour's index is taken only after removal, because removing
                            // an earlier tile shifts it down by one: dropping A on C's right gap
                            // in [A,B,C,D] finds C at 1 and inserts A at 2, giving [B,C,A,D].
                            Items.Remove(pasteElem);
                            nearElem = Items.Where(x => x != null && x.Symbol == smbNear).FirstOrDefault();
                            if (nearElem != null)
                            {
                                var id = Items.IndexOf(nearElem);
                                if (g.Name == "Right")
                                {
                                    Items.Insert(id + 1, pasteElem);
                                }
                                else if (g.Name == "Left")
                                {
                                    Items.Insert(id, pasteElem);
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
