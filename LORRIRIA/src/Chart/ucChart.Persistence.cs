/*
 * Saves and restores a chart window's state, puts drawn objects back on their bars after a load,
 * switches order, alert and event-marker overlays on or off, and reports whether alerts or an ATS
 * are in use. LoadState takes a ChartWorkspace, queues or attaches its alerts, calls LoadChart and
 * hands the template to the template setter. When the line studies are loaded,
 * StockChartXOnLineStudiesLoad maps each object's saved dates to bar indexes, then a worker thread
 * waits for the chart to finish loading and reconnects object alerts on the UI thread. SaveState
 * and SaveChart go the other way, packing the selection, template and serialized alerts into save
 * objects.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Media;
using ModulusFE.LineStudies;
using LORRIRIA.Indicators;
using LORRIRIA.Interfaces;
using LORRIRIA.MwiWindows;
using NLog;

namespace LORRIRIA.Chart
{
    /// <summary>
    /// Interaction logic for ucChart.xaml
    /// </summary>
    /// <summary>
    /// Хост для стокчартикса
    /// </summary>
    public partial class ucChart : UserControl, DataManager.IQuoteSubscriber, IMwiChildContent, Auto_Trading_System.IChartDataProvider, Interfaces.IAlertDataProvider, INotifyPropertyChanged, IIdleConsumer, IBarsSource
    {
        #region мусор

        /// <summary>
        /// Runs after line studies load, in two passes. Anchored studies whose dates all map to
        /// bars get new X positions and are shown; otherwise they are hidden. Studies carrying the
        /// link tag are moved the same way or deleted. Anchoring, a forced refresh, the
        /// expert-workspace flag and the delayed alert rebinding follow.
        /// </summary>
        private void StockChartXOnLineStudiesLoad(object sender, EventArgs e)
        {
            foreach (var study in StockChartX.LineStudiesCollection.ToList().Where(study => study.IsAnchored))
            {
                if (study.AnchorDetails != null)
                {
                    // The date array is read from the chart as it is now, so bar positions follow
                    // whatever bars are loaded, not those present when the object was saved.
                    var dates = AnchorDetails.GetChartDates(StockChartX);

                    var v = study.AnchorDetails;

                    var tf = Interfaces.Converters.TimeFrameToTimeSpan(Periodicity, Interval);
                    // Each saved date becomes a nullable bar index. A date that lies outside the
                    // loaded bars yields null.
                    var d = v.X.Select(time => GetXValue(time, dates, tf)).ToArray();
                    // All or nothing: if even one point's date is missing from the chart, no point
                    // is moved and the study is hidden instead.
                    if (d.All(d1 => d1.HasValue))
                    {
                        var pp = study.PlotedPoints;
                        // If the number of stored dates differs from the number of plotted points,
                        // the study is left exactly as it is, neither moved nor hidden.
                        if (pp.Count == d.Length)
                        {
                            for (int i = 0; i < pp.Count; i++)
                            {
                                // Each point is read, changed and written back into the list. The
                                // list is then assigned to the study again, so the study receives
                                // the new positions.
                                var p = pp[i];
                                p.X = d[i].Value;
                                pp[i] = p;
                            }

                            study.PlotedPoints = pp;
                            study.isLineStudyHidden = false;
                            // A colour kept while the study was hidden is applied once and then
                            // cleared, so a later pass does not apply it again.
                            if (study.AnchorDetails.StrokeColor != null)
                            {
                                study.Stroke = new SolidColorBrush(study.AnchorDetails.StrokeColor.Value);
                                study.AnchorDetails.StrokeColor = null;
                            }
                        }
                    }
                    else
                    {
                        if (study.AnchorDetails.IsVisible)
                        {
                            // Only a visible study has its colour remembered, so it can be
                            // restored if a later load covers its dates.
                            study.AnchorDetails.StrokeColor = ((SolidColorBrush) study.Stroke).Color;
                        }
                        study.isLineStudyHidden = true;
                    }
                }
            }
            UpdateAutoSRPToolsButtonState();
            ApplySmartToolsSettings();
            // ToList takes a snapshot because RemoveObject below changes the collection during the
            // loop.
            foreach (var study in StockChartX.LineStudiesCollection.ToList().Where(study => study.SaveableTags.ContainsKey(LinkObjectTagKey)))
            {
                var dates = AnchorDetails.GetChartDates(StockChartX);

                // The tag's text is parsed as anchor details, giving the dates used in the same
                // date-to-index mapping as the first pass.
                var v = new AnchorDetails();
                v.FormattedDetails = study.SaveableTags[LinkObjectTagKey];
                // The tag is removed whatever the outcome, so the link data is used only once.
                study.SaveableTags.Remove(LinkObjectTagKey);
                var tf = Interfaces.Converters.TimeFrameToTimeSpan(Periodicity, Interval);
                var d = v.X.Select(time => GetXValue(time, dates, tf)).ToArray();
                if (d.All(d1 => d1.HasValue))
                {
                    var pp = study.PlotedPoints;
                    if (pp.Count == d.Length)
                    {
                        for (int i = 0; i < pp.Count; i++)
                        {
                            var p = pp[i];
                            p.X = d[i].Value;
                            pp[i] = p;
                        }
                        study.PlotedPoints = pp;
                        study.SaveableTags.Remove(LinkObjectTagKey);
                    }
                }
                else
                {
                    // Unlike anchored studies in the first pass, linked objects whose dates cannot
                    // all be found are deleted rather than hidden.
                    StockChartX.RemoveObject(study);
                }
            }
            // This runs after both passes, so linked studies are also marked anchored when
            // anchoring by default is on.
            MarkAllObjectsAnchored();
            RefreshChartForce();
            // In an expert workspace, every object on the chart gets the expert flag, including
            // the ones just moved.
            if (!IsRegularWsp)
            {
                foreach (var obj in StockChartX.LineStudiesCollection.ToList())
                {
                    obj.OnExpertWsp = true;
                }
            }
            // The wait runs on a pool thread so the UI thread is not blocked. It checks every two
            // seconds until the chart is loaded, and stops early if the symbol is cleared. After
            // loading it waits two more seconds and then posts the alert work to the dispatcher.
            ThreadPool.QueueUserWorkItem(state =>
            {
                try
                {
                    while (!IsChartLoaded)
                    {
                        if (string.IsNullOrEmpty(_symbol))
                            return;
                        Thread.Sleep(2000);
                    }
                    if (string.IsNullOrEmpty(_symbol))
                        return;

                    Thread.Sleep(2000);

                    Dispatcher.BeginInvoke((Action) (() =>
                    {
                        // Each object alert reattaches to its line study first. Then the container
                        // updates every study, the chart is redrawn, and only alerts flagged as
                        // previously running are started again.
                        foreach (var alert in _objectAlertContainer.Alerts.ToList())
                        {
                            (alert as Alerts.ObjectAlerts.ObjectBaseAlert)?.UpdateLineStudy();
                        }
                        _objectAlertContainer.UpdateAllLineStudy();
                        RefreshChartForce();
                        try
                        {
                            foreach (var alert in _objectAlertContainer.Alerts.ToList())
                            {
                                if (alert.WasRunning)
                                    alert.Start();
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }));
                }
                catch (Exception ex)
                {
                    // Only failures on the worker thread land here. The delegate passed to
                    // BeginInvoke runs later on the UI thread, outside this try.
                    _logger.Warn("Chart settings applying and waiting.", ex);
                }
            });
        }

        /// <summary>
        /// Does nothing unless anchoring by default is on. When it is on, every saveable study is
        /// marked anchored. A failure is logged and not rethrown.
        /// </summary>
        private void MarkAllObjectsAnchored()
        {
            if (_anchoredByDefault)
            {
                try
                {
                    foreach (var study in StockChartX.LineStudiesCollection.ToList().Where(study => study.IsSaveable))
                    {
                        study.IsAnchored = true;
                    }
                }
                catch (Exception)
                {
                    _logger.Error("Failed to anchore all objects");
                }
            }
        }
        /// <summary>
        /// Turns DateToIndex's result code into a nullable value: any result other than Success
        /// gives null, so callers can test HasValue.
        /// </summary>
        private static double? GetXValue(DateTime date, DateTime[] sourceDates, TimeSpan timeFrame)
        {
            double? index;
            if (AnchorDetails.DateToIndex(date, sourceDates, timeFrame, out index) != DateToIndexResults.Success)
            {
                return null;
            }
            return index;
        }
        /// <summary>
        /// When orders are shown, it requests order data. When they are hidden, it removes every
        /// study whose key starts with the orders or predefined-values prefix. ToList comes before
        /// removal because removal changes the collection.
        /// </summary>
        private void ShowOrdersValidate()
        {
            if (_showOrders)
            {
                OnOrdersDataNeeded();
            }
            else
            {
                foreach (var study in StockChartX.LineStudiesCollection.Where(study => study.Key.StartsWith(OrdersLineKeyPrefix) || study.Key.StartsWith(PredefinedValuesLineKeyPrefix)).ToList())
                {
                    StockChartX.RemoveObject(study.Key);
                }
            }
        }

        /// <summary>
        /// The same switch for pending orders. Hiding removes only studies with the pending-orders
        /// key prefix.
        /// </summary>
        private void ShowPendingOrdersValidate()
        {
            if (_showPendingOrders)
            {
                OnOrdersDataNeeded();
            }
            else
            {
                foreach (var study in StockChartX.LineStudiesCollection.Where(study => study.Key.StartsWith(PendingOrdersLineKeyPrefix)).ToList())
                {
                    StockChartX.RemoveObject(study.Key);
                }
            }
        }

        /// <summary>
        /// When alerts are shown, the alert manager adds them to this chart. Then each symbol
        /// series alert is stopped and started again if it had been running. When alerts are
        /// hidden, the alert lines are removed by key prefix.
        /// </summary>
        private void ShowAlertsValidate()
        {
            if (_showAlerts)
            {
                _core.AlertManager.AddAlertsOnChart(this);
                foreach (var alert in _indicatorAlertContainer.Alerts
                    .Where(a => a != null && a is Alerts.SeriesAlert && ((Alerts.SeriesAlert)a).IsSymbolAlert).ToList())
                {
                    // Running state is read before Stop, because Stop changes IsStopped.
                    bool wasRunning = !alert.IsStopped;
                    alert.Stop();
                    try
                    {
                        if (wasRunning)
                        {
                            alert.Start();
                        }
                    }
                    catch (Exception) { }
                }
            }
            else
            {
                foreach (var study in StockChartX.LineStudiesCollection.Where(study => study.Key.StartsWith(AlertsLineKeyPrefix)).ToList())
                {
                    StockChartX.RemoveObject(study.Key);
                }
            }
        }

        private void ShowEventMarkersValidate()
        {
            // Off the UI thread, the method calls itself again through the dispatcher and waits
            // for it to finish, so chart objects are touched only on the UI thread.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke((Action) ShowEventMarkersValidate);
                return;
            }
            // Markers are always cleared and the chart refreshed before they are added again, so
            // each switch rebuilds them from scratch.
            StockChartX.RemoveEconomicEvents();
            RefreshChartForce();
            if (_showEventMarkers)
            {
                AddEconomicEventOnChart();
            }
        }
        #endregion

        #region ViewModel
        void UpdateComboBox()
        {
            // The combo list is the main symbols when the current symbol is among them, and the
            // additional symbols otherwise. For example, a symbol found only in the additional
            // feed shows that list.
            if (_core.DataManager.MainSymbols.Any(symbol => symbol.Name == Symbol))
            {
                PredefinedSymbols = _core.DataManager.MainSymbols.ToList();
            }
            else
                PredefinedSymbols = _core.DataManager.AdditionalSymbols;
            // The flag marks this selection change as internal, so symbol-change handlers can tell
            // it apart from a user choice. The finally block makes sure it is reset even if the
            // assignment throws. When both feeds list the name, the main feed's symbol is taken.
            _internalSymbolChange = true;
            try
            {
                SelectedSymbol = _core.DataManager.AllSymbols.FirstOrDefault(symbol => symbol.Name == Symbol);
            }
            finally
            {
                _internalSymbolChange = false;
            }
            // The time frame selection is rebuilt from the chart's current Interval and
            // Periodicity.
            SelectedTimeFrame = new TimeFrame { Interval = Interval, Periodicity =Periodicity};
        }

        #endregion

        #region View

        /// <summary>
        /// Builds the chart's save object: identity, bar count, time zone, the running assembly's
        /// version, and both alert sets as XML. GetStockChartSettings then adds chart content,
        /// every indicator and the restore settings. Unlike SaveState, ATS indicators are not
        /// filtered out here.
        /// </summary>
        private ChartSaveItem SaveChart()
        {
            ChartSaveItem chartItem = new ChartSaveItem
            {
                Symbol = Symbol,
                Periodicity = Periodicity,
                Interval = Interval,
                BarsAmount = StockChartX.RecordCount,
                chartTimeZoneInfo = chartTimeZoneInfo,
                Version = Assembly.GetExecutingAssembly().GetName().Version,
                ChartIndicatorsAlertsXML = Core.GlobalCore.SaveChartIndicatorsAlerts(_indicatorAlertContainer.Alerts),
                ChartObjectAlertsXML = Core.GlobalCore.SaveChartObjectAlerts(_objectAlertContainer.Alerts),
                ShowOrdersInfo = ShowOrdersTable,
                ShowSpreadInfo = ShowSpreadInfo,
                ChartType = SelectedChartType,
            };
            chartItem.GetStockChartSettings(StockChartX, _indManager.Indicators.ToList(), GetChartRestoreSettings());
            SaveNonChartTemplateSettings(chartItem.ChartTemplate, LastTemplate, true);
            return chartItem;
        }

        /// <summary>
        /// Collects the chart's display options into one object. The ATS symbol list is always
        /// empty here. Price style settings are stored as a clone, not as the live object.
        /// </summary>
        private RestoreSettings GetChartRestoreSettings()
        {
            return new RestoreSettings
            { 
                BarsAmount = BarsAmount,
                ShowOrders = _showOrders,
                ShowAlerts = _showAlerts,
                ShowEventMarkers = _showEventMarkers,
                ShowHistoricalEventMarkers = ShowHistoricalEventMarkers,
                EventVolatilityFilter = _eventVolatilityFilter,
                ToolsAutoSelect = _toolsAutoSelect,
                FontSize = (int)StockChartX.FontSize,
                UseWatermark = _useWatermark,
                Watermark = _watermark,
                ShowPostMarket = ShowPrePostMarket,
                PostMarketColor = _postMarketColor,
                ShowPendingOrders = _showPendingOrders,
                ATSSymbols = new List<ATSSymbolsWrapper>(),
                Id = Id,
                IsGap = IsGap,
                TickSize = _tickSize,
                chartTimeZoneInfo = chartTimeZoneInfo,
                DrawingTimeFrame = Interfaces.Converters.TimeFrameToTimeSpan(Periodicity, Interval),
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
                PriceStyleSettings = PriceStyleSettings.Clone(),
                ShowBarsOverlay = _timeframeOverlayBuilder != null && _timeframeOverlayBuilder.IsStarted,
                BarsOverlayInterval = _timeframeOverlayBuilder != null && _timeframeOverlayBuilder.UsedTF != null ? _timeframeOverlayBuilder.UsedTF.Interval : 0,
                BarsOverlayPeriodicity = _timeframeOverlayBuilder != null && _timeframeOverlayBuilder.UsedTF != null ? _timeframeOverlayBuilder.UsedTF.Periodicity : Interfaces.EPeriodicity.Day,
                BarsOverlayStyle = (_timeframeOverlayBuilder != null && _timeframeOverlayBuilder.UsedBarStyle != null) ? _timeframeOverlayBuilder.UsedBarStyle.Clone() : new TimeframeOverlay.OverlayBarStyle()
            };
        }

        /// <summary>
        /// Moving the chart to another window first unhooks the old window's visibility handler and
        /// minimize callback, so the old window stops calling into this chart. Assigning the same
        /// window does nothing.
        /// </summary>
        public MwiChild ParentWindow
        {
            get { return _parentWindow; }
            set
            {
                if (Equals(_parentWindow, value)) return;
                if (_parentWindow != null)
                {
                    _parentWindow.IsVisibleChanged -= ParentWindowOnIsVisibleChanged;
                    _parentWindow.OnMinimized = null;
                }
                _parentWindow = value; if (_parentWindow != null)
                {
                    _parentWindow.IsVisibleChanged += ParentWindowOnIsVisibleChanged;
                    _parentWindow.OnMinimized = OnMinimized;
                    // The workspace kind is taken from the parent only when the window has one;
                    // otherwise IsRegularWsp keeps its previous value.
                    if(_parentWindow.MwiParent != null)
                    {
                        IsRegularWsp = !_parentWindow.MwiParent.IsExpertWorkspace;
                    }
                }
            }
        }


        /// <summary>
        /// The window calls this when it is minimized. The ATS confirmation result is returned as
        /// is. Only when it is true and an ATS is attached is the ATS stopped and removed.
        /// </summary>
        private bool OnMinimized()
        {
            var result = AtsConfirmation();
            if (result && AtsSystem != null)
            {
                StopAndRemoveATSSystem();
            }
            return result;
        }

        /// <summary>
        /// Ignores null and anything that is not a ChartWorkspace. Template, selection and view
        /// flags are stored first. Alerts are prepared before LoadChart, and the template is
        /// applied last.
        /// </summary>
        public void LoadState(object state)
        {
            if (state == null) return;
            var chartWorkspace = state as ChartWorkspace;
            if (chartWorkspace == null) return;
            _template = chartWorkspace.Template;
            _selection = chartWorkspace.Selection;
            SelectedMenuName = chartWorkspace.MenuTemplate;
            ShowOrdersTable = chartWorkspace.ShowOrdersInfo;
            ShowSpreadInfo = chartWorkspace.ShowSpreadInfo;
            SelectedChartType = chartWorkspace.ChartType;
            // With no saved symbol, the selection is recovered from a window title shaped like
            // symbol, bar size and unit separated by hyphens. For example, "eurusd - 15 - Minute"
            // gives EURUSD, 15 and Minute.
            if (string.IsNullOrEmpty(chartWorkspace.Selection.Symbol) &&
                ParentWindow != null && !string.IsNullOrEmpty(ParentWindow.Title))
            {
                string[] sym = ParentWindow.Title.Split('-');
                // Any title that does not split into exactly three parts is skipped, including a
                // symbol that itself contains a hyphen.
                if (sym.Length == 3)
                {
                    try
                    {
                        string sSymbol = sym[0].Trim().ToUpper();
                        int iBarSiz = int.Parse(sym[1].Trim());
                        Interfaces.EPeriodicity periodicity;
                        switch (sym[2].Trim().ToUpper())
                        {
                            case "MINUTE":
                                periodicity = Interfaces.EPeriodicity.Minute;
                                break;
                            case "HOUR":
                                periodicity = Interfaces.EPeriodicity.Hour;
                                break;
                            case "DAY":
                                periodicity = Interfaces.EPeriodicity.Day;
                                break;
                            case "WEEK":
                                periodicity = Interfaces.EPeriodicity.Week;
                                break;
                            case "MONTH":
                                periodicity = Interfaces.EPeriodicity.Month;
                                break;
                            case "YEAR":
                                periodicity = Interfaces.EPeriodicity.Year;
                                break;
                            default:
                                // An unknown unit throws here, as does a bar size that is not a
                                // number. The empty catch below then leaves the selection
                                // untouched.
                                throw new InvalidDataException();
                        }
                        // The symbol and time frame are written to both the workspace copy and the
                        // stored selection, and only when the bar size is positive and a symbol is
                        // present.
                        if (iBarSiz > 0 && !string.IsNullOrEmpty(sSymbol))
                        {
                            chartWorkspace.Selection.Symbol = sSymbol;
                            chartWorkspace.Selection.Interval = iBarSiz;
                            chartWorkspace.Selection.Periodicity = periodicity;
                            _selection.Symbol = sSymbol;
                            _selection.Interval = iBarSiz;
                            _selection.Periodicity = periodicity;
                        }
                        // A zero bar count is replaced by the template's bar count. This happens
                        // only when the title could be parsed.
                        if (chartWorkspace.Selection.BarsAmount == 0)
                        {
                            int barsAmount = chartWorkspace.Template.Bars;
                            chartWorkspace.Selection.BarsAmount = barsAmount;
                            _selection.BarsAmount = barsAmount;
                        }
                    }
                    catch { }
                }
            }

            // Indicator alerts are only queued here, each with false. Object alerts are bound to
            // the chart control and added to their container at once.
            _alertsForAdding.Clear();
            var indicatorsAlerts = Core.GlobalCore.LoadChartIndicatorsAlerts(chartWorkspace.ChartIndicatorsAlertsXML);
            if (indicatorsAlerts != null)
            {
                foreach (var alert in indicatorsAlerts)
                {
                    _alertsForAdding.Add(alert, false);
                }
            }
            var objectAlerts = Core.GlobalCore.LoadChartObjectAlerts(chartWorkspace.ChartObjectAlertsXML);
            if (objectAlerts != null)
            {
                foreach (var alert in objectAlerts)
                {
                    if (alert is Alerts.ObjectAlerts.ObjectBaseAlert baseAlert)
                    {
                        baseAlert.Chart = StockChartX;
                        _objectAlertContainer.AddAlert(baseAlert);
                    }
                }
            }
            var tpl = chartWorkspace.Template;
            LoadChart(chartWorkspace.Selection, false);

            // The template setter receives every template item and is started after LoadChart has
            // been called with the selection.
            _templateSetter.SetTemplateAndStart(ChartTemplateItems.All, tpl);
        }

        /// <summary>
        /// A plain stored value. SaveState takes the menu name from CommandsVM instead.
        /// </summary>
        public string SelectedMenuName
        {
            get { return _selectedMenuName; }
            set
            {
                _selectedMenuName = value;
            }
        }

        /// <summary>
        /// The template comes from the first source found: the optimized apply-all template, then
        /// the loaded-but-not-shown one, then the state described below. ATS indicators are
        /// excluded from a freshly built template.
        /// </summary>
        public object SaveState()
        {
            List<Indicators.CustomCalculatedIndicator> indicators = _indManager.Indicators.Where(p => !_atsIndicatorsList.Contains(p)).ToList();
            ChartTemplate chartState = new ChartTemplate();
            if (_applyAllOptimizedTemplate is null)
            {
                if (_applyAllLoadedNotShownTemplate is null)
                {
                    // Before the chart has loaded, the stored template is returned unchanged, so
                    // saving early keeps what was loaded.
                    if (!IsChartLoaded && _template is not null)
                    {
                        chartState = _template;
                    }
                    else if (_indicatorsRestored)
                    { 
                        chartState.GetStockChartTemplate(_templateSavingItems, StockChartX, indicators, GetChartRestoreSettings());
                        SaveNonChartTemplateSettings(chartState, LastTemplate, true);

                        // The new snapshot replaces the stored template only when the chart has
                        // loaded.
                        if (IsChartLoaded)
                        {
                            _template = chartState; //Keep snapshot of current state from gui
                        }
                    }
                    else
                    {
                        // If indicators have not been restored yet, the last stored template is
                        // returned rather than a chart state that is missing its indicators.
                        chartState = _template;
                    }
                }
                else
                    chartState = _applyAllLoadedNotShownTemplate;
            }
            else
                chartState = _applyAllOptimizedTemplate;

            // If no symbol has been set yet, the stored selection is copied into the chart's own
            // properties. The saved workspace then holds the loaded selection instead of defaults.
            // This changes the chart's fields as a side effect.
            if (String.IsNullOrEmpty(_symbol) && _selection != null)
            {
                _symbol = _selection.Symbol;
                Periodicity = _selection.Periodicity;
                Interval = _selection.Interval;
                BarsAmount = _selection.BarsAmount;
            }

            return new ChartWorkspace
                {
                    Selection = new Interfaces.ChartSelection
                        {
                            Symbol = Symbol,
                            Periodicity = Periodicity,
                            Interval = Interval,
                            BarsAmount = BarsAmount,
                            IsGap = IsGap,
                            chartTimeZoneInfo = chartTimeZoneInfo
                        },
                    Template = chartState,
                    ShowOrdersInfo = ShowOrdersTable,
                    ShowSpreadInfo = ShowSpreadInfo,
                    ChartType = SelectedChartType,
                    ChartIndicatorsAlertsXML = Core.GlobalCore.SaveChartIndicatorsAlerts(_indicatorAlertContainer.Alerts),
                    ChartObjectAlertsXML = Core.GlobalCore.SaveChartObjectAlerts(_objectAlertContainer.Alerts),
                    MenuTemplate = CommandsVM.SelectedMenuName
                };
        }

        public bool IsATSInUse()
        {
            return AtsSystem != null;
        }

        /// <summary>
        /// Returns false when either container is missing, even if the other one holds alerts.
        /// </summary>
        public bool IsAlertsContain()
        {
            if (_indicatorAlertContainer == null || _objectAlertContainer == null)
                return false;
            return _indicatorAlertContainer.Alerts.Count > 0 || _objectAlertContainer.Alerts.Count > 0;
        }

        /// <summary>
        /// True when at least one alert in either container is not stopped.
        /// </summary>
        public bool IsRunningAlertsContain()
        {
            if (_indicatorAlertContainer == null || _objectAlertContainer == null)
                return false;
            return _indicatorAlertContainer.Alerts.Any(p => !p.IsStopped)
                   || _objectAlertContainer.Alerts.Any(p => !p.IsStopped);
        }

        /// <summary>
        /// Compares names with the invariant culture and is case-sensitive. With no ATS attached,
        /// it returns false.
        /// </summary>
        public bool IsATSInUse(string name)
        {
            return AtsSystem != null && AtsSystem.Name.Equals(name, StringComparison.InvariantCulture);
        }
        #endregion
    }
}
