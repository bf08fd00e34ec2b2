/*
 * Loads a chart into this control, either from a symbol selection or from a saved chart item, and
 * then restores its display settings. The selection path pauses comparison symbols and stops the
 * indicator alerts, keeping each alert with its running state. It then resubscribes quotes,
 * captures the current layout into a template, rebuilds the main panel with OHLC and volume
 * series, and requests history through a callback. The saved-item path loads the stored alerts,
 * rebuilds the same panel and hands the stored template to the template setter.
 * RestoreChartSettings sets scale precision and reloads if key parameters changed, then waits on a
 * pool thread until the chart is loaded before ApplyChartSettings runs on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using ModulusFE;
using ModulusFE.LineStudies;
using LORRIRIA.Indicators;
using LORRIRIA.Interfaces;
using LORRIRIA.DataManager;
using LORRIRIA.MwiWindows;
using LORRIRIA.Auto_Trading_System;
using Color = System.Windows.Media.Color;

namespace LORRIRIA.Chart
{
    /// <summary>
    /// Interaction logic for ucChart.xaml
    /// </summary>
    public partial class ucChart : UserControl, IQuoteSubscriber, IMwiChildContent, IChartDataProvider, IAlertDataProvider, INotifyPropertyChanged, IIdleConsumer, IBarsSource
    {
        #region public methods

        /// <summary>
        /// Switches the chart to a new selection. The try/finally resets _isLoadingChart on every
        /// exit, including the early returns for a blank symbol or an unloaded view, and when an
        /// exception propagates.
        /// </summary>
        private void LoadChart(ChartSelection selection, bool ignoreCahce = false)
        {
            try
            {
                // The comparison manager is paused for the rebuild; further down it is either
                // created for the first time or reloaded with the new selection.
                if (_compareSymbolsManager != null)
                    _compareSymbolsManager.Pause();

                // On any load after the first, each indicator alert is stopped and stored in
                // _alertsForAdding together with whether it was running before, and then the
                // container is emptied. On the first load the container is left alone.
                if (!_firstChartLoading)
                {
                    _alertsForAdding.Clear();
                    // Iterates over a copy because the container is cleared right after the loop.
                    foreach (var alert in _indicatorAlertContainer.Alerts.ToList())
                    {
                        bool alertIsStarted = !alert.IsStopped;
                        alert.Stop();
                        _alertsForAdding.Add(alert, alertIsStarted);
                    }

                    _indicatorAlertContainer.ClearAlerts();
                }

                // Drops the quote subscription of the outgoing symbol; the new symbol is
                // subscribed only after the unloaded-view check below.
                if (!string.IsNullOrEmpty(Symbol))
                    _dataManager.Unsubscribe(Symbol);

                //it can be if IB symbols didnt loaded yet. 
                //Will be selected as first symbol and reloaded as regular symbol
                if (string.IsNullOrWhiteSpace(selection.Symbol)) return;

                // Computed from Periodicity and Interval before they are overwritten from the
                // selection, so the DrawingTimeFrame stored in the template describes the outgoing
                // chart's timeframe.
                TimeSpan timeframe = Interfaces.Converters.TimeFrameToTimeSpan(Periodicity, Interval);
                _isLoadingData = true;
                _lastBarTime = DateTime.MaxValue; // next tick will cause new bar creation
                // Restarts the per-bar tick count together with the bar time reset above.
                _ticksInBar = 0;

                // When neither the chart view nor the chart is loaded yet, only the selection is
                // remembered in _chartSelection; the properties, subscription and series below are
                // not touched.
                if (!StockChartXView.IsLoaded && !IsChartLoaded) 
                {
                    _chartSelection = selection;
                    return;
                }

                ShowLoadingIcon();
                this.Periodicity = selection.Periodicity;
                this.Interval = selection.Interval;
                this.BarsAmount = selection.BarsAmount;
                this.IsGap = selection.IsGap;
                chartTimeZoneInfo = _core.TimeZone.ToSerializedString();
                _company = string.Empty;
                // The selection stores a regular-session flag, so pre/post-market display is its
                // inverse.
                ShowPrePostMarket = !selection.StockRegularSession;
                // The symbol is upper-cased before it is subscribed and given to the chart.
                _symbol = selection.Symbol.ToUpper();

                _dataManager.Subscribe(_symbol);
                StockChartX.Symbol = _symbol;
                
                _indManager.Symbol = _symbol;

                _indManager.Symbol = selection.Symbol;
                _indManager.DefaultPeriodicity = Periodicity;
                _indManager.DefaultInterval = Interval;

                this.UpdateComboBox();

                // On reloads, the current chart is captured into a fresh template: its indicators,
                // leaving out any whose name starts with ATSLive_, plus the display options listed
                // below. It is then applied with SetTemplateAndWait, so these carry over to the
                // new symbol.
                if(!_firstChartLoading)
                {
                    var template = new ChartTemplate();
                    template.GetStockChartTemplate(
                        _templateItemsLoadingChart,
                        this.StockChartX,
                        //remove ATSLive indicators
                        _indManager.Indicators.Where(p => !p.Name.StartsWith("ATSLive_")).ToList(),
                        new RestoreSettings
                        {
                            BarsAmount = BarsAmount,
                            UseBoxesMaxCount = SelectedChartType == EChartType.MPD,
                            IsGap = selection.IsGap,
                            ShowOrders = _showOrders,
                            ShowAlerts = _showAlerts,
                            ShowEventMarkers = _showEventMarkers,
                            ShowHistoricalEventMarkers = ShowHistoricalEventMarkers,
                            EventVolatilityFilter = _eventVolatilityFilter,
                            ToolsAutoSelect = _toolsAutoSelect,
                            UseWatermark = _useWatermark,
                            FontSize = (int)StockChartX.FontSize,
                            Watermark = _watermark,
                            ShowPostMarket = ShowPrePostMarket,
                            PostMarketColor = _postMarketColor,
                            ShowPendingOrders = _showPendingOrders,
                            ATSSymbols = new List<ATSSymbolsWrapper>(),
                            Id = this.Id,
                            TickSize = _tickSize,
                            DrawingTimeFrame = timeframe,
                            AnchoredObjects = _anchoredByDefault,
                            DailyEncapsulation = IsDailyEnabled,
                            WeeklyEncapsulation = IsWeeklyEnabled,
                            BearishEngulfing = IsBearishEngulfing,
                            BearishShootingStar = IsBearishShootingStar,
                            BearishDarkCloudCover = IsBearishDarkCloudCover,
                            BearishTweezerTops = IsBearishTweezerTops,
                            BearishEveningStars = IsBearishEveningStars,
                            BullishEngulfing = IsBullishEngulfing,
                            BullishShootingStar = IsBullishShootingStar,
                            BullishPiercingLine = IsBullishPiercingLine,
                            BullishTweezerBottoms = IsBullishTweezerBottoms,
                            BullishMorningStars = IsBullishMorningStars,
                            PriceStyleSettings = this.PriceStyleSettings != null ? this.PriceStyleSettings.Clone() : null,
                            ShowBarsOverlay = _timeframeOverlayBuilder != null ? _timeframeOverlayBuilder.IsStarted : false,
                            BarsOverlayInterval = _timeframeOverlayBuilder != null ? (_timeframeOverlayBuilder.UsedTF != null ? _timeframeOverlayBuilder.UsedTF.Interval : 0) : 0,
                            BarsOverlayPeriodicity = _timeframeOverlayBuilder != null ? (_timeframeOverlayBuilder.UsedTF != null ? _timeframeOverlayBuilder.UsedTF.Periodicity : EPeriodicity.Minute) : EPeriodicity.Minute,
                            BarsOverlayStyle = _timeframeOverlayBuilder != null ? (_timeframeOverlayBuilder.UsedBarStyle != null ? _timeframeOverlayBuilder.UsedBarStyle.Clone() : new TimeframeOverlay.OverlayBarStyle()) : new TimeframeOverlay.OverlayBarStyle()
                        }
                        );
                    
                    // The new template is passed together with LastTemplate to
                    // SaveNonChartTemplateSettings before it becomes _template.
                    SaveNonChartTemplateSettings(template, LastTemplate, true);
                    _template = template;
                    this.PriceStyleSettings = template.PriceStyleSettings.Clone();
                    _templateSetter.SetTemplateAndWait(template);
                    // _selection keeps the new selection; ApplyChartSettings later reads its
                    // symbol to set the pip value of auto support lines. It is only assigned here
                    // on reloads.
                    _selection = new ChartSelection
                    {
                        Symbol = selection.Symbol,
                        Periodicity = selection.Periodicity,
                        BarsAmount = selection.BarsAmount,
                        Interval = selection.Interval,
                        IsGap = selection.IsGap,
                        StockRegularSession = selection.StockRegularSession
                    };
                }

                // The overlay is stopped before ClearAll removes the series it draws on.
                if (_timeframeOverlayBuilder.IsStarted)
                    _timeframeOverlayBuilder.StopAndClear();

                // Everything is wiped and MaxRecords is capped at BarsAmount; indicators are
                // removed from the manager too, so only what the template setter recreates
                // remains.
                StockChartX.ClearAll();
                StockChartX.MaxRecords = BarsAmount;
                _indManager.RemoveAllIndicators();

                // A zero width or height only produces a log warning; loading goes on regardless.
                if (this.StockChartX.ActualHeight.CompareTo(0) == 0 || this.StockChartX.ActualWidth.CompareTo(0) == 0)
                {
                    _logger.Warn("When stockChartX actual height or width == 0 posible NullReferenceException when calling AddChartPanel.");
                }

                // A new main panel is created on every load, so the paint handler is attached to
                // that new panel each time.
                _chartPanel = StockChartX.AddChartPanel();
                //add new event handler for change y axes coordinates when scroll up/down in panel
                _chartPanel.BeforPanelPaintedEvent += _mainChartPanel_BeforPanelPaintedEvent;

                // create all series
                var series = StockChartX.AddOHLCSeries(this.Symbol, _chartPanel.Index);
                // AddOHLCSeries returns the open, high, low and close series in that order. None
                // of them can be selected, and only close shows the right-hand tick box and arrow
                // value.
                this._openSeries = series[0];
                this._openSeries.Selectable = false;
                this._highSeries = series[1];
                this._highSeries.Selectable = false;
                this._lowSeries = series[2];
                this._lowSeries.Selectable = false;
                this._closeSeries = series[3];
                this._closeSeries.Selectable = false;
                this._closeSeries.TickBox = TickBoxPosition.Right;
                this._closeSeries.ShowArrowValue = true;

                this._volumeSeries = StockChartX.AddVolumeSeries(this.Symbol, _chartPanel.Index);

                // The main panel gets 75% of the summed panel heights; for example, panels
                // totalling 800 give the main panel 600.
                var allheight = StockChartX.PanelsCollection.Sum(p => p.Height);
                StockChartX.SetPanelHeight(_chartPanel.Index, allheight * 0.75);

                this._templateSetter.CheckAllConditions();

                // The chart is redrawn once before history arrives, after the template setter's
                // conditions have been checked.
                this.RefreshChartForce();

                // The request is built from the properties just set from the selection, with the
                // pre/post flag turned back into a regular-session flag; the bars arrive in
                // OnHistoryCallBack.
                var request = new Request
                {
                    Selection = new ChartSelection
                    {
                        Symbol = this.Symbol,
                        Periodicity = this.Periodicity,
                        BarsAmount = this.BarsAmount,
                        Interval = this.Interval,
                        StockRegularSession = !this.ShowPrePostMarket,
                        IsGap = this.IsGap
                    },
                    Callback = OnHistoryCallBack
                };

                // The comparison manager is created once, bound to this chart and its first main
                // panel; later loads only call Reload with the new selection.
                if(_compareSymbolsManager == null)
                {
                    _compareSymbolsManager = new CompareSymbolsManager.CompareSymbolsManager(
                        this.PredefinedSymbols,
                        _dataManager,
                        StockChartX,
                        _chartPanel,
                        selection);
                }
                else
                {
                    _compareSymbolsManager.Reload(selection);
                }

                // Passes ignoreCahce on to the data manager together with the request.
                _dataManager.GetHistory(request, ignoreCahce);

                _core.AlertManager.AddAlertsOnChart(this);

                OnOrdersDataNeeded();
                this.ChangeViewTool(ViewTool.None);
                _undoRedoManager.Clear();
                // The chart type is reapplied to the rebuilt series, and the volume series is
                // hidden afterwards.
                this.SetChartType(this.SelectedChartType);
                _volumeSeries.Visible = false;
                OnSelectionChanged();

                // On reloads, every order and alert table is filtered to the new symbol and the
                // bar info panel is reset.
                if (!_firstChartLoading)
                {
                    _chartPanel.ResetBarInfoPanel();
                    ctrOrders.SymbolFilter(this.Symbol);
                    ctlClosedOrders.SetSymbolFilter(this.Symbol);
                    ctlPFActualOrders.SetSymbolFilter(this.Symbol);
                    ctlPFHistoricalOrders.SetSymbolFilter(this.Symbol);
                    ctlPendingOrders.SymbolFilter(this.Symbol);
                }

                UpdateAutoSRPToolsButtonState();

                //initialize bar colors container
                _AppliedBarColors = new Dictionary<DateTime, Color>();

            }
            finally
            {
                // Only _isLoadingChart is cleared here; _isLoadingData, which was set to true
                // above, is left as it is.
                _isLoadingChart = false;
            }
        }

        /// <summary>
        /// Loads chart settings
        /// </summary>
        internal void LoadChart(ChartSaveItem chartItem, bool showLoadingIcon = true)
        {
            //panel with icon is visible only until chart is loaded
            //it's the same way as in LoadChart with chartSelection
            if (showLoadingIcon)
            {
                // Shown before the loaded check, so the icon stays up while the item waits in
                // _savaItem.
                ShowLoadingIcon();
            }

            //whole control, and chartPanel too, is created only when control is loaded
            //otherwise lots of exceptions
            if (!StockChartX.IsLoaded)
            {
                // When the chart control is not loaded yet, the item is only stored in _savaItem
                // and nothing else happens.
                _savaItem = chartItem;
                return;
            }

            try
            {
                // Indicator alerts from the saved XML are queued as not started (false). A failure
                // here is logged and loading continues.
                _alertsForAdding.Clear();
                var dataFromDB = Core.GlobalCore.LoadChartIndicatorsAlerts(chartItem.ChartIndicatorsAlertsXML);
                if (dataFromDB != null)
                {
                    foreach (var alert in dataFromDB)
                        _alertsForAdding.Add(alert, false);
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Failed to load indicator alerts on chart after Chart loading.", ex);
            }

            try
            {
                // Only ObjectBaseAlert entries are attached to this chart and added to the
                // container; other entries are skipped. A failure is logged and loading continues.
                var foundAlerts = Core.GlobalCore.LoadChartObjectAlerts(chartItem.ChartObjectAlertsXML);
                if (foundAlerts != null)
                {
                    foreach (var alert in foundAlerts)
                    {
                        if (alert is LORRIRIA.Chart.Alerts.ObjectAlerts.ObjectBaseAlert objectAlert)
                        {
                            objectAlert.Chart = StockChartX;
                            _objectAlertContainer.AddAlert(objectAlert);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Failed to load object alerts on chart after Chart loading.", ex);
            }

            // The version check runs before any chart state is replaced, so its message box
            // appears before the rebuild.
            NotifyIfDifferentVersion(chartItem.Version, chartItem.Symbol);
            _company = string.Empty;

            _symbol = chartItem.Symbol;
            StockChartX.Symbol = _symbol;
            _indManager.Symbol = _symbol;

            // Clears the chart and the indicator manager before the new panel is built, in the
            // same order as the selection path.
            StockChartX.ClearAll();
            _indManager.RemoveAllIndicators();

            _chartPanel = this.StockChartX.AddChartPanel();
            //add new event handler for change y axes coordinates when scroll up/down in panel
            _chartPanel.BeforPanelPaintedEvent += _mainChartPanel_BeforPanelPaintedEvent;

            // create all series
            var series = StockChartX.AddOHLCSeries(this.Symbol, _chartPanel.Index);
            // Unlike the selection path, the series keep their default selectability and the close
            // series gets no arrow value.
            this._openSeries = series[0];
            this._highSeries = series[1];
            this._lowSeries = series[2];
            this._closeSeries = series[3];
            this._closeSeries.TickBox = TickBoxPosition.Right;

            this._volumeSeries = StockChartX.AddVolumeSeries(this.Symbol, _chartPanel.Index);
            _volumeSeries.Visible = false;


            // Periodicity and interval are set after the series exist and before the template
            // starts, so the indicator defaults match the saved timeframe.
            this.Periodicity = chartItem.Periodicity;
            this.Interval = chartItem.Interval;
            _indManager.DefaultPeriodicity = this.Periodicity;
            _indManager.DefaultInterval = this.Interval;

            this._template = chartItem.ChartTemplate;
            // The saved template is applied with SetTemplateAndStart, not SetTemplateAndWait as in
            // the selection path.
            this._templateSetter.SetTemplateAndStart(chartItem.ChartTemplate);

            ShowOrdersTable = chartItem.ShowOrdersInfo;
            ShowSpreadInfo = chartItem.ShowSpreadInfo;

            UpdateComboBox();
            // The chart type is set after the combo box update, and the final Update redraws the
            // rebuilt chart.
            SelectedChartType = chartItem.ChartType; 

            StockChartX.Update();
        }

        /// <summary>
        /// Compares the saved version with CurrentVersion and shows an exclamation box when they
        /// differ; equal versions show nothing.
        /// </summary>
        private static void NotifyIfDifferentVersion(Version version, string symbol)
        {
            if (version > CurrentVersion)
            {
                MessageBox.Show(
                    string.Format("This chart was saved using newer version of the application: {0} (Current Version: {1}). Some data might not be restored properly.", version, CurrentVersion),
                    "Old Version: " + symbol, MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
            else if (version < CurrentVersion)
            {
                // Picks the breaking-change entries whose version key lies between the saved
                // version and the current one, with both ends included. For example, with saved
                // 2.1, current 2.4 and keys 2.0, 2.2 and 2.4, the entries 2.2 and 2.4 are picked.
                var breakigChanges = ChartTemplate.BreakingChanges.Where(pair => pair.Key >= version).Where(pair => pair.Key <= CurrentVersion).ToList();
                // With no entries in that range, the plain older-version warning is shown instead
                // of a list.
                if (breakigChanges.Count == 0)
                {
                    MessageBox.Show(
                        string.Format("This chart was saved using older version of the application: {0} (Current Version: {1}). Some data might not be restored properly.", version, CurrentVersion),
                        "Old Version: " + symbol, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }

                // Newest first, each entry is formatted as its version and a colon, then one line
                // per change prefixed by a dash.
                var breakingChangesStrings = breakigChanges.OrderByDescending(pair => pair.Key).Select(pair => string.Format("{0}: {1} - {2}", pair.Key, Environment.NewLine, string.Join(Environment.NewLine + " - ", pair.Value))).ToList();
                var breaingChangesString = string.Join(Environment.NewLine, breakingChangesStrings);
                // The list is framed by a new line on each side, through the {3}{2}{3}
                // placeholders.
                MessageBox.Show(
                    string.Format("This chart was saved using older version of the application: {0} (Current Version: {1}). Some data might not be restored properly. Breaking changes:" +
                                  "{3}{2}{3}", version, CurrentVersion, breaingChangesString, Environment.NewLine),
                    "Old Version: " + symbol, MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }

        /// <summary>
        /// Compares bars saved with a chart against bars from the server and reports the first
        /// difference in their overlapping range. When there is a mismatch, it writes both lists to
        /// a log file.
        /// </summary>
        private static void NotifyIfDifferentHistory(List<BarData> savedBars, List<BarData> historyBars)
        {
            // The overlap starts at the first saved bar whose date also appears in the history.
            // SingleOrDefault throws when the history holds that date twice; the catch below logs
            // this and returns without a message.
            BarData firstCommonBar = null;
            int savedBarsStartIndex = int.MinValue;
            string message = string.Empty;
            try
            {
                //get search start index in savedBars
                for (int i = 0; i < savedBars.Count; i++)
                {
                    var cur = savedBars[i];
                    firstCommonBar = historyBars.SingleOrDefault(data => data.Date == cur.Date);
                    if (firstCommonBar != null)
                    {
                        savedBarsStartIndex = i;
                        break;
                    }
                }

                // When the lists share no date, nothing is reported.
                if (firstCommonBar == null) return;

                // FindIndex matches the same object reference that SingleOrDefault returned.
                var historyBarsStartIndex = historyBars.FindIndex(data => firstCommonBar == data);

                //check barsCount
                if (savedBars.Count - savedBarsStartIndex > historyBars.Count - historyBarsStartIndex)
                    message = "Saved chart contains more bars than server has returned";

                //comparing bar data
                if (string.IsNullOrWhiteSpace(message))
                {
                    // Both lists are walked in step from their overlap indexes. A date difference
                    // or any price difference larger than double.Epsilon, which in effect means
                    // any difference, stops the walk at the first mismatch.
                    for (int i = savedBarsStartIndex, j = historyBarsStartIndex; i < savedBars.Count && j < historyBars.Count; i++, j++)
                    {
                        var savedBar = savedBars[i];
                        var historyBar = historyBars[j];
                        if (savedBar.Date != historyBar.Date || Math.Abs(savedBar.Open - historyBar.Open) > double.Epsilon
                            || Math.Abs(savedBar.High - historyBar.High) > double.Epsilon || Math.Abs(savedBar.Low - historyBar.Low) > double.Epsilon
                            || Math.Abs(savedBar.Close - historyBar.Close) > double.Epsilon)
                        {
                            message = "Saved chart's history and received history mismatch: " + Environment.NewLine
                                      + savedBar + Environment.NewLine + historyBar;
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                //So may happen.
                _logger.ErrorException("", ex);
                return;
            }
            // No message means the histories agree, so no box and no file.
            if (string.IsNullOrWhiteSpace(message))
            {
                return;
            }

            MessageBox.Show(message, "History data mismatch:", MessageBoxButton.OK, MessageBoxImage.Exclamation);

            // The file holds all saved bars, then all server bars, one ToString line each.
            var sb = new StringBuilder();
            sb.AppendLine("====== TEMPLATE's HISTORY DATA ======");
            savedBars.ForEach(data => sb.AppendLine(data.ToString()));
            sb.AppendLine("====== SERVER's HISTORY DATA ======");
            historyBars.ForEach(data => sb.AppendLine(data.ToString()));

            // The "N" GUID format gives 32 hex digits without hyphens, so each mismatch gets its
            // own file name.
            var fileName = Path.Combine(Core.LogsDirectory, "HistoryMismatch_" + Guid.NewGuid().ToString("N"));
            try
            {
                File.WriteAllText(fileName, sb.ToString());
            }
            catch (Exception ex)
            {
                _logger.ErrorException("", ex);
                // A write failure is logged and shown, and the final information box is skipped.
                MessageBox.Show("Failed to save history mismatch file. Reason : " + ex.Message, "Error: ", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            MessageBox.Show(string.Format("History mismatch file is: {0}", Path.Combine(Core.LogsDirectory, fileName)), "History Mismatch File", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// Applies template settings to the control and reloads the chart if data-related settings
        /// changed. The remaining settings are then applied on the UI thread once loading has
        /// finished.
        /// </summary>
        private void RestoreChartSettings(RestoreSettings settings)
        {
            // Kept so the pre/post-market setting can be compared after it is overwritten below.
            bool oldShowPrePostMarket = ShowPrePostMarket;
            try
            {
                ToolAutoSelect = settings.ToolsAutoSelect;
                _watermark = settings.Watermark;
                _postMarketColor = settings.PostMarketColor;
                this.ShowPrePostMarket = settings.ShowPostMarket;
                _useWatermark = settings.UseWatermark;
                _anchoredByDefault = settings.AnchoredObjects;

                // A configured tick size sets both precision and pip size, with TensOfUnits forced
                // to 0 decimals. Otherwise the symbol's own pip size is used, with USDOLLAR forced
                // to 0 decimals. Any exception in this block is logged as a warning and the method
                // goes on.
                _tickSize = settings.TickSize;
                if (_tickSize != EConfigurablePipSize.Default)
                {
                    var precisionPipSize = GetTickSizeByEnum(_tickSize);
                    int precision = GlobalHelper.PipSize2Precision(precisionPipSize);
                    if (_tickSize == EConfigurablePipSize.TensOfUnits)
                        precision = 0;
                    this.SetScalePrecision(precision, precisionPipSize, true); 
                }
                else
                {
                    double pipSize = _core.DataManager.GetPipSize(Symbol);
                    int precision = GlobalHelper.PipSize2Precision(pipSize);
                    if (Symbol.Equals("USDOLLAR"))
                        precision = 0; 
                    this.SetScalePrecision(precision, pipSize, false);
                }
            }
            catch (Exception ex)
            {
                _logger.Warn("Set base parameters.", ex);
            }

            // An empty Id is replaced by a new GUID, so every chart ends up with one.
            Id = settings.Id;
            if (string.IsNullOrEmpty(Id))
                Id = Guid.NewGuid().ToString();

            // Evaluated before PriceStyleSettings is overwritten on the next line, because it
            // compares the incoming settings with the current ones.
            bool priceStyleShouldBeReloaded = settings.PriceStyleSettings.AreCurrentApplicableSettingsChanged(this.PriceStyleSettings, SelectedChartType);
            this.PriceStyleSettings = settings.PriceStyleSettings;

            bool isAdditionalSymbol = _core.DataManager.IsAdditionalSymbol(Symbol);
            //reload chart with new parameters, if it is different with current
            if (BarsAmount != settings.BarsAmount || IsGap != settings.IsGap ||
                oldShowPrePostMarket != ShowPrePostMarket && isAdditionalSymbol ||
                priceStyleShouldBeReloaded )
            {
                // _symbol is emptied while the reload runs and restored afterwards; the symbol
                // passed to LoadChart comes from the local copy.
                string symbol = Symbol;
                _company = string.Empty;
                _symbol = string.Empty;
                LoadChart(symbol, Periodicity, Interval, settings.BarsAmount, settings.IsGap, ShowPrePostMarket);
                _symbol = symbol;
            }
            // A pool thread polls IsChartLoaded once a second. It gives up whenever _symbol is
            // empty, and otherwise applies the settings on the UI thread. A null settings object
            // makes the type check fail and return immediately.
            System.Threading.ThreadPool.QueueUserWorkItem(p =>
            {
                try
                {
                    if (!(p is RestoreSettings))
                        return;

                    while (!IsChartLoaded)
                    {
                        if (string.IsNullOrEmpty(_symbol))
                            return;
                        Thread.Sleep(1000);
                    }

                    if (string.IsNullOrEmpty(_symbol))
                        return;

                    // When already on the UI thread the settings are applied directly; otherwise
                    // they are queued with BeginInvoke, so the pool thread does not wait for them.
                    if (Dispatcher.CheckAccess())
                    {
                        ApplyChartSettings(settings);
                    }
                    else
                    {
                        Dispatcher.BeginInvoke(new Action(() =>
                        {
                            ApplyChartSettings(settings);
                        }));
                    }
                }
                catch (Exception ex)
                {
                    _logger.Warn("Chart settings applying and waiting.", ex);
                }
            }, settings);
        }

        /// <summary>
        /// Maps the configured tick-size choice to a pip size; Symbol asks the data manager for the
        /// symbol's own pip size.
        /// </summary>
        private double GetTickSizeByEnum(EConfigurablePipSize size)
        {
            switch (size)
            {
                case EConfigurablePipSize.TensOfUnits:
                    return 10;
                case EConfigurablePipSize.Unit:
                    return 1;
                case EConfigurablePipSize.TenTenth:
                    return 0.1;
                case EConfigurablePipSize.Hundredth:
                    return 0.01;
                case EConfigurablePipSize.Thousandth:
                    return 0.001;
                case EConfigurablePipSize.TenMillionth:
                    return 0.0001;
                case EConfigurablePipSize.Symbol:
                    return _core.DataManager.GetPipSize(Symbol);
                // Default and any unlisted value throw. RestoreChartSettings only calls this for
                // non-Default values and catches exceptions around the call.
                default:
                    throw new InvalidEnumArgumentException("Invalid EConfigurablePipSize value");
            }
        }

        /// <summary>
        /// Each group of settings sits in its own try block, so a failure is logged and the
        /// remaining groups are still applied.
        /// </summary>
        private void ApplyChartSettings(RestoreSettings settings)
        {
            try
            {
                ColorPostMarketBars();
            }
            catch (Exception ex)
            {
                _logger.Warn("Failed to color post market bars.", ex);
            }

            try
            {
                if (_anchoredByDefault)
                    MarkAllObjectsAnchored();
            }
            catch (Exception ex)
            {
                _logger.Warn("MarkAllObjectsAchored.", ex);
            }

            //apply ATS
            try
            {
                // Orders, pending orders and alerts are revalidated only when their flag actually
                // changes.
                if (settings.ShowOrders != _showOrders)
                {
                    _showOrders = settings.ShowOrders;
                    ShowOrdersValidate();
                }

                if (settings.ShowPendingOrders != _showPendingOrders)
                {
                    _showPendingOrders = settings.ShowPendingOrders;
                    ShowPendingOrdersValidate();
                }

                if (settings.ShowAlerts != _showAlerts)
                {
                    _showAlerts = settings.ShowAlerts;
                    ShowAlertsValidate();
                }

                // Markers are revalidated when visibility stays the same but the volatility filter
                // differs, or when the historical-markers flag differs. All three values are
                // assigned afterwards either way.
                bool needValidateMarkers = false;
                if (ShowEventsMarkers == settings.ShowEventMarkers && EventVolatilityFilter != settings.EventVolatilityFilter)
                    needValidateMarkers = true;

                if (ShowHistoricalEventMarkers != settings.ShowHistoricalEventMarkers)
                    needValidateMarkers = true;

                ShowHistoricalEventMarkers = settings.ShowHistoricalEventMarkers;
                EventVolatilityFilter = settings.EventVolatilityFilter;
                ShowEventsMarkers = settings.ShowEventMarkers;

                if (needValidateMarkers)
                    ShowEventMarkersValidate();
            }
            catch (Exception ex)
            {
                _logger.Warn("Orders/Alerts.", ex);
            }

            //apply background
            try
            {
                this.RefreshChartForce();

                // Watermark and font are applied only once the main panel exists at index 0.
                if (StockChartX.GetPanelByIndex(0) != null)
                {
                    ApplyWatermark();

                    StockChartX.FontSize = settings.FontSize;
                    // The Y axis starts at 45 and grows by 4 per font point above 9; for example,
                    // font size 12 gives 45 + 3 × 4 = 57.
                    if (StockChartX.FontSize > 9)
                    {
                        StockChartX.YAxisWidth = (int)(45 + (StockChartX.FontSize - 9) * 4);
                    }
                    else
                    {
                        StockChartX.YAxisWidth = 45;
                    }
                }

                this.RefreshChartForce();
            }
            catch (Exception ex)
            {
                _logger.Warn("Failed to set watrmark or font size.", ex);
            }

            try
            {
                // _settingsApplied is false while the pattern and overlay flags are assigned and
                // becomes true only after all of them succeed. If an exception occurs it stays
                // false.
                _settingsApplied = false;
                IsWeeklyEnabled = settings.WeeklyEncapsulation;
                IsDailyEnabled = settings.DailyEncapsulation;
                IsBearishEngulfing = settings.BearishEngulfing;
                IsBearishShootingStar = settings.BearishShootingStar;
                IsBearishDarkCloudCover = settings.BearishDarkCloudCover;
                IsBearishTweezerTops = settings.BearishTweezerTops;
                IsBearishEveningStars = settings.BearishEveningStars;
                IsBullishEngulfing = settings.BullishEngulfing;
                IsBullishShootingStar = settings.BullishShootingStar;
                IsBullishPiercingLine = settings.BullishPiercingLine;
                IsBullishTweezerBottoms = settings.BullishTweezerBottoms;
                IsBullishMorningStars = settings.BullishMorningStars;
                
                ShowBarsOverlay = settings.ShowBarsOverlay;
                BarsOverlayInterval = settings.BarsOverlayInterval;
                BarsOverlayPeriodicity = settings.BarsOverlayPeriodicity;
                BarsOverlayStyle = settings.BarsOverlayStyle;

                // _skipCheckAll is raised around the assignment, which is true only when all ten
                // candlestick pattern flags are set.
                _skipCheckAll = true;
                IsAllcandlestickSelected = IsBearishEngulfing && IsBearishShootingStar &&
                                           IsBearishDarkCloudCover && IsBearishTweezerTops &&
                                           IsBearishEveningStars && IsBullishEngulfing && IsBullishShootingStar &&
                                           IsBullishPiercingLine && IsBullishTweezerBottoms &&
                                           IsBullishMorningStars;
                _skipCheckAll = false;
                _settingsApplied = true;

            }
            catch (Exception ex)
            {
                _logger.Warn("Failed to set encapsulation.", ex);
            }

            TryShowBarsOverlay();
            UpdateAutoSRPToolsButtonState();

            //Update AutoS&R tools
            var autoSupportLines = StockChartX.LineStudiesCollection.Where(ls => ls is ModulusFE.LineStudies.AutoSupportLine).ToList();

            // Each auto support line gets the pip size of the symbol in _selection; nothing is
            // updated when there are no such lines or _selection is null.
            if (autoSupportLines.Count > 0 && _selection != null)
            {
                var pipValue = Core.GlobalCore.DataManager.GetPipSize(_selection.Symbol);
                foreach (var ls in autoSupportLines)
                {
                    ((ModulusFE.LineStudies.AutoSupportLine) ls).PipValue = pipValue;
                }
            }

            //update samrt fibs
            UpdateSmartFibsTrades();
        }

        /// <summary>
        /// Paints every post-market bar in _postMarketColor, but only when pre/post-market display
        /// is on and no PVI or NVI indicator is on the chart.
        /// </summary>
        private void ColorPostMarketBars()
        {
            if (this.ShowPrePostMarket)
            {
                if (_indManager.Indicators.ToList().Any(p => p.IndicatorType == IndicatorType.PVI || p.IndicatorType == IndicatorType.NVI))
                {
                    //no indicator can be painted if bar painted as many colors
                    return;
                }

                foreach (var bar in Bars.ToList().Where(p => p.IsPostMarketData == true))
                {
                    StockChartX.BarBrush(bar.Date, new SolidColorBrush(this._postMarketColor));
                }
            }
        }

        #endregion
    }
}
