/*
 * Hosts a chart control's candlestick-pattern switches and wires the chart into the rest of the
 * application. Each pattern property forwards to `_candlestickManager`, records undo history and
 * analytics, and keeps a master "all patterns" flag in step with the single switches. The
 * constructors subscribe to the data manager, apply a template, and build the indicator manager,
 * the daily and weekly encapsulations, the candlestick manager and two alert containers, which
 * they register with the global alert manager. Refreshes are throttled and moved onto the
 * dispatcher thread. Quotes are filtered by symbol, then processed, queued or dropped depending on
 * the loading and real-time flags.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using LORRIRIA.Auto_Trading_System;
using LORRIRIA.Chart.Alerts;
using LORRIRIA.Chart.Alerts.ObjectAlerts;
using LORRIRIA.Chart.Encapsulation;
using LORRIRIA.Classes.AppColors;
using LORRIRIA.DataManager;
using LORRIRIA.Helpers;
using LORRIRIA.Indicators;
using LORRIRIA.Indicators.Encapsulations;
using LORRIRIA.Interfaces;
using LORRIRIA.MwiWindows;
using NLog;
using ModulusFE;
using ModulusFE.Bars;
using ModulusFE.LineStudies;
using ChartSelection = LORRIRIA.Interfaces.ChartSelection;


namespace LORRIRIA.Chart
{
    public partial class ucChart : IQuoteSubscriber, INotifyPropertyChanged, IIdleConsumer, LORRIRIA.Indicators.IBarsSource, IAlertDataProvider, IChartDataProvider, MwiWindows.IMwiChildContent
    {
        #region Properties

        /// <summary>
        /// Reads false while `_candlestickManager` is null. The setter does nothing when the
        /// manager is null or the value is unchanged, so repeated assignments raise no notification
        /// and record no undo entry. Undo tracking is skipped while `_fromUndoRedo` is set, so
        /// replaying history does not record itself again.
        /// </summary>
        public bool IsBullishShootingStar
        {
            get
            {
                if (_candlestickManager != null)
                {
                    return _candlestickManager.BullishShootingStar;
                }
                return false;
            }
            set
            {
                if (_candlestickManager != null && !value.Equals(_candlestickManager.BullishShootingStar))
                {
                    _candlestickManager.BullishShootingStar = value;
                    if (!_fromUndoRedo)
                    {
                        TrackBoolableProperties("IsBullishShootingStar", value);
                    }
                    OnPropertyChanged("IsBullishShootingStar");
                    // Turning one pattern off also clears the master flag. `_skipCheckAll` is
                    // raised around that assignment so the master setter does not call
                    // `CheckAllCandlesticks`, which would switch every other pattern off too.
                    if (value == false)
                    {
                        _skipCheckAll = true;
                        IsAllcandlestickSelected = false;
                        _skipCheckAll = false;
                        // Returning here means analytics only count a pattern being switched on,
                        // never off.
                        return;
                    }

                    // `_settingsApplied` keeps the initial load of saved settings out of the
                    // feature statistics.
                    if (_settingsApplied)
                        AnalyticHelper.TrackFeature(EFeatureGroup.Indicators, "BullishShootingStar");
                }
            }
        }

        /// <summary>
        /// Works the same way as `IsBullishShootingStar`: it forwards to the manager and clears the
        /// master flag without cascading when switched off.
        /// </summary>
        public bool IsBullishPiercingLine
        {
            get
            {
                if (_candlestickManager != null)
                {
                    return _candlestickManager.BullishPiercingLine;
                }
                return false;
            }
            set
            {
                if (_candlestickManager != null && !value.Equals(_candlestickManager.BullishPiercingLine))
                {
                    _candlestickManager.BullishPiercingLine = value;
                    if (!_fromUndoRedo)
                    {
                        TrackBoolableProperties("IsBullishPiercingLine", value);
                    }
                    OnPropertyChanged("IsBullishPiercingLine");
                    if (value == false)
                    {
                        _skipCheckAll = true;
                        IsAllcandlestickSelected = false;
                        _skipCheckAll = false;
                        return;
                    }

                    if (_settingsApplied)
                        AnalyticHelper.TrackFeature(EFeatureGroup.Indicators, "BullishPiercingLine");
                }
            }
        }

        /// <summary>
        /// Works the same way as the other pattern switches. Only a change to true is counted once
        /// settings have been applied.
        /// </summary>
        public bool IsBullishTweezerBottoms
        {
            get
            {
                if (_candlestickManager != null)
                {
                    return _candlestickManager.BullishTweezerBottoms;
                }
                return false;
            }
            set
            {
                if (_candlestickManager != null && !value.Equals(_candlestickManager.BullishTweezerBottoms))
                {
                    _candlestickManager.BullishTweezerBottoms = value;
                    if (!_fromUndoRedo)
                    {
                        TrackBoolableProperties("IsBullishTweezerBottoms", value);
                    }
                    OnPropertyChanged("IsBullishTweezerBottoms");
                    if (value == false)
                    {
                        _skipCheckAll = true;
                        IsAllcandlestickSelected = false;
                        _skipCheckAll = false;
                        return;
                    }
                    if (_settingsApplied)
                        AnalyticHelper.TrackFeature(EFeatureGroup.Indicators, "BullishTweezerBottoms");
                }
            }
        }

        /// <summary>
        /// Works the same way as the other pattern switches and is one of the ten values that
        /// `CheckAllCandlesticks` sets together.
        /// </summary>
        public bool IsBullishMorningStars
        {
            get
            {
                if (_candlestickManager != null)
                {
                    return _candlestickManager.BullishMorningStars;
                }
                return false;
            }
            set
            {
                if (_candlestickManager != null && !value.Equals(_candlestickManager.BullishMorningStars))
                {
                    _candlestickManager.BullishMorningStars = value;
                    if (!_fromUndoRedo)
                    {
                        TrackBoolableProperties("IsBullishMorningStars", value);
                    }
                    OnPropertyChanged("IsBullishMorningStars");
                    if (value == false)
                    {
                        _skipCheckAll = true;
                        IsAllcandlestickSelected = false;
                        _skipCheckAll = false;
                        return;
                    }
                    if (_settingsApplied)
                        AnalyticHelper.TrackFeature(EFeatureGroup.Indicators, "BullishMorningStars");
                }
            }
        }

        /// <summary>
        /// Master switch for all candlestick patterns. An unchanged value returns early. A real
        /// change is copied to every pattern unless `_skipCheckAll` shows that a single pattern is
        /// only clearing this flag.
        /// </summary>
        public bool IsAllcandlestickSelected
        {
            get { return _isAllcandlestickSelected; }
            set
            {
                if (value == _isAllcandlestickSelected)
                {
                    return;
                }
                _isAllcandlestickSelected = value;
                OnPropertyChanged("IsAllcandlestickSelected");
                if(!_skipCheckAll)
                    CheckAllCandlesticks();
            }
        }

        /// <summary>
        /// return candlestick color from template
        /// </summary>
        /// <param name="type">candlestick type</param>
        /// <returns></returns>
        public CandlestickStyle GetCandleStickColor(CandleStickColorType type) 
        {
            // Falls back to a default-constructed style when no template or no drawings style is
            // loaded, so callers never receive null.
            if (LastTemplate != null && LastTemplate.AppDrawingsStyle != null)
            {
                return (LastTemplate.AppDrawingsStyle.GetCandlestickStyle(type));
            }
            return new CandlestickStyle();
        }

        /// <summary>
        /// If true - chart scaling automaticly
        /// </summary>
        public bool IsChartAutoScale
        {
            get
            {
                return StockChartX.ChartAutoScale;
            }

            set
            {
                // When auto-scale is turned on, the Y scale is reset on each panel that is not
                // drag-locked. Locked panels keep their manual scale. Turning it off leaves all
                // scales as they are.
                if (!value.Equals(StockChartX.ChartAutoScale))
                {
                    if (value)
                    {
                        foreach (ChartPanel panel in StockChartX.PanelsCollection)
                        {
                            if (!panel.DraggingLock)
                            {
                                StockChartX.ResetYScale(panel.Index);
                            }
                        }
                    }
                    StockChartX.ChartAutoScale = value;
                    OnPropertyChanged("IsPanelAutoScale");
                }
            }
        }

        #endregion


        /// <summary>
        /// Chains to the parameterless constructor first, then subscribes this chart to the data
        /// manager for quotes. The default template is applied and awaited before the indicator
        /// manager and encapsulations are built on the chart.
        /// </summary>
        public ucChart(Core core) : this()
        {
            _core = core;
            SelectedMenuName = string.Empty;
            _dataManager = core.DataManager;
            _dataManager.AddSubscriber(this);
            _templateSetter.SetTemplateAndWait(_core.DefaultTemplateManager.GetDefaultTemplate());
            // The time zone is passed as a lambda, so the indicator manager reads `_core.TimeZone`
            // at each call rather than a value captured here.
            _indManager = new IndicatorManager(StockChartX, this, () => { return _core.TimeZone; }) {LORRIRIACustomPrefix = "LORRIRIACustom_"};
            _indManager.IndicatorUpdated += (a, b) =>
            {
                RefreshChartLight();
            };
            // The daily and weekly encapsulations differ only in time frames, alias and brush.
            // Both capture the `SynchronizationContext` of the thread running this constructor.
            var eDailyConfig = new EncapsulationConfiguration
            {
                Chart = StockChartX,
                DataProvider = this,
                TimeFrames = DailyTimeFrames,
                Alias = "Daily",
                Brush = Brushes.Blue,
                ViewContext = SynchronizationContext.Current
            };
            _dailyEncapsulation = new EncapsulationManager(eDailyConfig);
            var eWeeklyConfig = new EncapsulationConfiguration
            {
                Chart = StockChartX,
                DataProvider = this,
                TimeFrames = WeeklyTimeFrames,
                Alias = "Weekly",
                Brush = Brushes.DarkMagenta,
                ViewContext = SynchronizationContext.Current
            };
            _weeklyEncapsulation = new EncapsulationManager(eWeeklyConfig);
            _candlestickManager = new CandlestickManager(StockChartX, this);
            _core.NewsManager.PropertyChanged += NewsManagerOnPropertyChanged;
            _core.SmartFibsTradingManager.OrdersUpdatedForFib += SmartFibsTradingManagerOnOrdersUpdatedForFib;
            HasNewMessages = _core.NewsManager.HasNewMassages;
            NotifyNewMessage = _core.NewsManager.NotifyNewMessage;
            // One validator instance is shared by both alert containers.
            var validator = new CommonValidator();
            _indicatorAlertContainer = new IndicatorsAlertsContainer(_indManager, this, validator);
            _objectAlertContainer = new ObjectAlertContainer(StockChartX, _indManager, this, validator);
            // Both containers are registered with the global alert manager and exposed through
            // `AlertContainers`, with the indicator container first.
            Core.GlobalCore.AlertManager.ChartAlerts.WatchAlertContainer(_indicatorAlertContainer);
            Core.GlobalCore.AlertManager.ChartAlerts.WatchAlertContainer(_objectAlertContainer);
            AlertContainers = new ReadOnlyCollection<IAlertContainer>(
                new List<IAlertContainer>
                    {
                        _indicatorAlertContainer,
                        _objectAlertContainer
                    });
        }

        /// <summary>
        /// The chained constructor has already applied the default template. This one then applies
        /// the given template, or the default again when it is null, and remembers it in
        /// `_template` before loading the selection.
        /// </summary>
        public ucChart(Core core, ChartSelection selection, ChartTemplate template) : this(core)
        {
            _template = template ?? _core.DefaultTemplateManager.GetDefaultTemplate();
            _templateSetter.SetTemplateAndWait(template != null ? template : _core.DefaultTemplateManager.GetDefaultTemplate());
            LoadChart( selection);
        }

        /// <summary>
        /// Copies the master flag into all ten pattern switches. Each setter ignores values that
        /// are already equal, so only the changed patterns notify and record undo. When the master
        /// flag is false, each setter sets it false again, which returns early because it is
        /// unchanged.
        /// </summary>
        private void CheckAllCandlesticks()
        {
            IsBearishEngulfing = IsAllcandlestickSelected;
            IsBullishEngulfing = IsAllcandlestickSelected;
            IsBearishShootingStar = IsAllcandlestickSelected;
            IsBearishDarkCloudCover = IsAllcandlestickSelected;
            IsBearishTweezerTops = IsAllcandlestickSelected;
            IsBearishEveningStars = IsAllcandlestickSelected;
            IsBullishShootingStar = IsAllcandlestickSelected;
            IsBullishPiercingLine = IsAllcandlestickSelected;
            IsBullishTweezerBottoms = IsAllcandlestickSelected;
            IsBullishMorningStars = IsAllcandlestickSelected;
        }

        /// <summary>
        /// Call this mothod to refresh chart, when you change something on current chart
        /// </summary>
        private void RefreshChartLight()
        {
            // Calls made within one second of the last refresh only set `_updateByTimer` and
            // return. For example, with the last update at 12.4 s and a call at 13.2 s, the 0.8 s
            // gap defers the call. This check runs before the dispatcher check, so off-thread
            // calls inside that second are never marshalled.
            if (!IsChartLoaded)
                return;

            if (DateTime.Now - _lastUpdate < TimeSpan.FromSeconds(1))
            {
                _updateByTimer = true;
                return;
            }

            if (!Dispatcher.CheckAccess())
            {
                // Re-enters on the UI thread at `SystemIdle` priority, after pending input and
                // rendering work.
                Dispatcher.BeginInvoke(DispatcherPriority.SystemIdle, new Action(RefreshChartLight));
                return;
            }
            // Skips charts whose window is missing, or hidden and not floating.
            if (ParentWindow == null || (!ParentWindow.IsVisible && !ParentWindow.IsWindowed)) return;
            try
            {
                // Skipped while data is loading or real-time quotes are being held back. Returning
                // here leaves `_lastUpdate` unchanged, so the next call is not throttled.
                if (_skipRealTimeQuotes || _isLoadingData)
                    return;
                _lastUpdate = DateTime.Now;
                UpdateATSLablePositionSide();
                var selectedWindow = _core.MainWindow.CurrentMwiWindows.FirstOrDefault(p => p.IsSelected);
                // If another docked window in the same MWI parent is selected and its rectangle
                // fully contains this chart's rectangle, the chart cannot be seen and the redraw
                // is skipped.
                if (!ParentWindow.IsSelected && selectedWindow != null && selectedWindow.MwiParent != null && !selectedWindow.IsWindowed &&
                    !ParentWindow.IsWindowed && !ParentWindow.IsMinimized)
                {
                    var parentRect = selectedWindow.MwiParent.GetChildRect(selectedWindow);
                    var childRect = selectedWindow.MwiParent.GetChildRect(ParentWindow);
                    
                       if(parentRect.Contains(childRect))
                        return;
                }

                    // The highlight brush is rebuilt from the template's magnet-tool colour on
                    // every refresh, so template changes appear at the next update.
                    StockChartX.HighlitedBarColor = new SolidColorBrush(LastTemplate.MagnetToolColor);

                StockChartX.LightUpdate();
                selectBar();
            }
            catch (Exception ex)
            {
                _logger.Warn(ex);
            }
        }

        /// <summary>
        /// Unlike the light refresh, this has no one-second throttle, ignores `_skipRealTimeQuotes`
        /// and the occlusion check, and calls the full `Update`. It still stamps `_lastUpdate`, so
        /// light refreshes in the following second are deferred.
        /// </summary>
        private void RefreshChartForce()
        {
            if (!IsChartLoaded)
                return;
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(DispatcherPriority.SystemIdle, new Action(RefreshChartForce));
                return;
            }
            if (ParentWindow == null || (!ParentWindow.IsVisible && !ParentWindow.IsWindowed)) return;
            try
            {
                if (_isLoadingData)
                    return;
                _lastUpdate = DateTime.Now;
                StockChartX.HighlitedBarColor = new SolidColorBrush(LastTemplate.MagnetToolColor);
                StockChartX.Update();
                selectBar();
            }
            catch (Exception ex)
            {
                _logger.Warn(ex);
            }
        }

        /// <summary>
        /// True when visible bars get less than two pixels each. For example, a width of 500 with
        /// 300 visible records gives about 1.67, so the result is true. Zero visible records return
        /// false instead of dividing by zero.
        /// </summary>
        private bool IsBarsLittle()
        {
            if (StockChartX.VisibleRecordCount == 0)
            {
                return false;
            }
            return ActualWidth / StockChartX.VisibleRecordCount < 2;
        }

        /// <summary>
        /// Clears `_stockChartWasLoaded`, then removes horizontal lines and reloads in that order.
        /// From another thread it uses a blocking `Invoke`, so the caller waits until the reload
        /// has run.
        /// </summary>
        public void TurnOn()
        {
            _stockChartWasLoaded = false;
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(new Action(() =>
                {
                    RemoveHorizontalLines();
                    ReloadChart();
                }));
            }
            else
            {
                    RemoveHorizontalLines();
                    ReloadChart();
            }
        }

        private void SetChartType(EChartType type)
        {
            // Does nothing until the price series exist. `_highSeries`, `_lowSeries` and
            // `_closeSeries` are used as soon as `_openSeries` is non-null. Types not listed leave
            // the style unchanged.
            if (_openSeries == null) return;
            switch (type)
            {
                case EChartType.Candle:
                    StockChartX.PriceStyle = PriceStyleEnum.CandlestickPrice;
                    _openSeries.SeriesType = SeriesTypeEnum.Candle;
                    _highSeries.SeriesType = SeriesTypeEnum.Candle;
                    _lowSeries.SeriesType = SeriesTypeEnum.Candle;
                    _closeSeries.SeriesType = SeriesTypeEnum.Candle;
                    break;
                case EChartType.Bar:
                    StockChartX.PriceStyle = PriceStyleEnum.CandlestickPrice;
                    _openSeries.SeriesType = SeriesTypeEnum.Bar;
                    _highSeries.SeriesType = SeriesTypeEnum.Bar;
                    _lowSeries.SeriesType = SeriesTypeEnum.Bar;
                    _closeSeries.SeriesType = SeriesTypeEnum.Bar;
                    break;
                case EChartType.HeikinAshi:
                    StockChartX.PriceStyle = PriceStyleEnum.HeikinAshi;
                    _openSeries.SeriesType = SeriesTypeEnum.HeikenAshi;
                    _highSeries.SeriesType = SeriesTypeEnum.HeikenAshi;
                    _lowSeries.SeriesType = SeriesTypeEnum.HeikenAshi;
                    _closeSeries.SeriesType = SeriesTypeEnum.HeikenAshi;
                    break;
                case EChartType.Line:
                    StockChartX.PriceStyle = PriceStyleEnum.CandlestickPrice;
                    _openSeries.SeriesType = SeriesTypeEnum.Line;
                    _highSeries.SeriesType = SeriesTypeEnum.Line;
                    _lowSeries.SeriesType = SeriesTypeEnum.Line;
                    _closeSeries.SeriesType = SeriesTypeEnum.Line;
                    break;
                // MPD and SSL use their own price styles, draw open, high and low as candles, and
                // draw close as a bar.
                case EChartType.MPD:
                    StockChartX.PriceStyle = PriceStyleEnum.ModulusPrice;
                    _openSeries.SeriesType = SeriesTypeEnum.Candle;
                    _highSeries.SeriesType = SeriesTypeEnum.Candle;
                    _lowSeries.SeriesType = SeriesTypeEnum.Candle;
                    _closeSeries.SeriesType = SeriesTypeEnum.Bar;
                    break;
                case EChartType.SSL:
                    StockChartX.PriceStyle = PriceStyleEnum.SSLPrice;
                    _openSeries.SeriesType = SeriesTypeEnum.Candle;
                    _highSeries.SeriesType = SeriesTypeEnum.Candle;
                    _lowSeries.SeriesType = SeriesTypeEnum.Candle;
                    _closeSeries.SeriesType = SeriesTypeEnum.Bar;
                    break;
            }
        }

        #region IQuoteSubscriber

        public bool IsSymbolWatching(string symbol)
        {
            // Compared without regard to case.
            return Symbol.Equals(symbol.ToUpper(), StringComparison.OrdinalIgnoreCase);
        }

        public void OnQuote(QuoteData quote)
        {
            // Quotes for other symbols are ignored. The company name is looked up on each matching
            // quote until the lookup returns a non-empty name, and the window title is then
            // updated on the UI thread.
            if (!Symbol.Equals(quote.Symbol, StringComparison.OrdinalIgnoreCase)) return;
            if (string.IsNullOrEmpty(_company))
            {
                _company = Core.GlobalCore.DataManager.GetCompanyName(Symbol);
                if (!string.IsNullOrEmpty(_company))
                {
                    if (Dispatcher.CheckAccess())
                    {
                        if (ParentWindow != null)
                        {
                            ParentWindow.Title = GetChartTitle();
                        }
                    }
                    else
                    {
                        Dispatcher.BeginInvoke(new Action(() =>
                        {
                            if (ParentWindow != null)
                            {
                                 ParentWindow.Title = GetChartTitle();
                            }
                        }));
                    }
                }
            }
            // Quotes arriving during a data load are dropped, not queued.
            if (_isLoadingData) return;
            // While real-time processing is paused on a loaded chart, quotes are queued under a
            // lock on the queue itself, because this method can run on feed threads.
            if (_skipRealTimeQuotes && IsChartLoaded)
            {
                lock (_quoteData)
                {
                    _quoteData.Enqueue(quote);
                }
                return;
            }
            // Quote processing runs on the chart's dispatcher thread.
            StockChartX.BeginInvokeIfNeeded(() => ProcessQuote(quote, false));
        }

        #endregion

        #region IAlertDataProvider && IChartDataProvider
        /// <summary>
        /// True when this chart has work that needs live data: automated trading in use, any alert
        /// in either container, or any `AutoABCDUpTool` line study with smart-fib trades. `ToList`
        /// takes a snapshot of the line studies before they are checked.
        /// </summary>
        public bool NeedUpdate()
        {
            if (IsATSInUse()) return true;
            if (_indicatorAlertContainer != null && _indicatorAlertContainer.Alerts != null && _indicatorAlertContainer.Alerts.Any()) return true;
            if (_objectAlertContainer != null && _objectAlertContainer.Alerts != null && _objectAlertContainer.Alerts.Any()) return true;
            foreach (var studie in StockChartX.LineStudiesCollection.Where(p => p is AutoABCDUpTool).ToList())
            {
                if (Core.GlobalCore.SmartFibsTradingManager.IsFiboTradesExist(studie.AlertID))
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Looks in both containers and compares alerts with `==`. Null containers or null alert
        /// lists count as not containing the alert.
        /// </summary>
        public bool ContainAlert(Alert alert)
        {
            if (_indicatorAlertContainer != null && _indicatorAlertContainer.Alerts != null && _indicatorAlertContainer.Alerts.Any(p => p == alert)) return true;
            if (_objectAlertContainer != null && _objectAlertContainer.Alerts != null && _objectAlertContainer.Alerts.Any(p => p == alert)) return true;
            return false;
        }

        /// <summary>
        /// Object alerts are first bound to this chart's `StockChartX` and go to the object
        /// container. Every other alert type goes to the indicator container.
        /// </summary>
        public void AddAlert(Alert alert)
        {
            var objectAlert = alert as ObjectBaseAlert;
            if (objectAlert != null)
            {
                objectAlert.Chart = StockChartX;
                _objectAlertContainer.AddAlert(objectAlert);
            }
            else
            {
                _indicatorAlertContainer.AddAlert(alert);
            }
        }

        #endregion
    }
}
