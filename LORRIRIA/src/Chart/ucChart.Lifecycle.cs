/*
 * Handles closing, parent-window dragging, titles, chart settings, the neural-network run and
 * first load for the chart control. OnClosing first asks the user to confirm stopping an
 * auto-trading system, stopping running alerts, removing Smart Fibo drawings that carry trades,
 * and saving; a No or Cancel there returns false. It then unhooks subscriptions and event
 * handlers, removes drawings, closes the order panels and clears the alert containers,
 * encapsulations and chart, and returns true. OpenChartSetting builds a template from the live
 * chart, shows the settings dialog and applies the template the user picks. StockChartX_OnLoaded
 * does its loading work only once, on the first Loaded event that arrives with a nonzero height.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Timers;
using ModulusFE;
using ModulusFE.Interfaces;
using static ModulusFE.StockChartX;
using ModulusFE.Formulas;
using ModulusFE.LineStudies;
using ModulusFE.Indicators;
using ModulusFE.Events;

using LORRIRIA.DataManager;

using System.Windows;
using System.Windows.Data;
using LORRIRIA.Auto_Trading_System;
using LORRIRIA.Chart.Alerts;
using LORRIRIA.Chart.Encapsulation;
using LORRIRIA.Custom_Controls;
using LORRIRIA.Indicators;
using LORRIRIA.Interfaces;
using LORRIRIA.MwiWindows;

using NLog;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interactivity;
using Microsoft.Win32;
using Application = System.Windows.Application;
using DataFormat = System.Windows.DataFormat;
using MessageBox = System.Windows.MessageBox;
using ModulusFE.LineStudies.Models;
using LORRIRIA.Broker;

namespace LORRIRIA.Chart
{
    using System.Runtime.CompilerServices;
    using System.Threading.Tasks;
    using NeuralNetwork;

    /// <summary>
    /// Interaction logic for ucChart.xaml
    /// </summary>
    public partial class ucChart : INotifyPropertyChanged, IMwiChildContent, IQuoteSubscriber, IChartDataProvider, IIdleConsumer, IBarsSource, IAlertDataProvider
    {
        #region Public methods

        #region Public Programable methods

        /// <summary>
        /// Checks if chart is able to close and releases some references for unmanaged objects
        /// </summary>
        /// <returns></returns>
        public bool OnClosing()
        {
            // Almost the whole teardown sits in this try, and its catch swallows everything, so an
            // exception partway through skips the remaining steps but still reaches the timer stop
            // and returns true.
            try
            {
                // chart should not be disposed immediately when there are some objects
                // but to asl user what to do first
                if (AtsSystem != null && !_core.MainWindow.IsClosing && ParentWindow != null && ParentWindow.IsClosing)
                {
                    // The prompt appears only when this chart's own window is closing and the main
                    // window is not, so it is skipped during application shutdown. Answering No
                    // returns false with nothing torn down yet.
                    if (MessageBox.Show(_core.MainWindow, string.Format("Chart '{0}' is using '{1}' auto trading system. The system will be stopped. Do you want to continue?", GetChartTitle(), AtsSystem.Name), "Info", MessageBoxButton.YesNo, MessageBoxImage.Question) ==
                            MessageBoxResult.No)
                    {
                        return false;
                    }
                }

                // Uses the same window-closing condition as the auto-trading prompt above.
                if (IsRunningAlertsContain() && !_core.MainWindow.IsClosing && ParentWindow != null && ParentWindow.IsClosing)
                {
                    if (MessageBox.Show(_core.MainWindow, string.Format("Chart '{0}' has running alerts. Alerts will be stopped. Do you want to continue?", GetChartTitle()), "Info", MessageBoxButton.YesNo, MessageBoxImage.Question) ==
                        MessageBoxResult.No)
                    {
                        return false;
                    }
                }

                // Only AutoABCDUpTool drawings are checked for trades. This prompt has no
                // window-closing condition, so it can also appear while the main window is
                // closing.
                var autoTrendList = StockChartX.LineStudiesCollection.Where(p => p is AutoABCDUpTool).ToList();
                if (LineStudiesContainTrades(autoTrendList))
                {
                    if (MessageBox.Show(_core.MainWindow, "Smart Fibo drawing contain trades, do you want to remove it?", "Info", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                    {
                        return false;
                    }
                }

                // ParentWindow is tested for null here, as the prompt below and the earlier
                // conditions do.
                if (ParentWindow != null && ParentWindow.IsClosing)
                {
                    // Yes stops the auto-trading system and saves, No goes on closing without
                    // saving, and Cancel returns false.
                    var res = MessageBox.Show(string.Format("Do you want to save changes to {0}?", ParentWindow != null ? ParentWindow.Title : GetChartTitle()), "Close chart", MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
                    if (res == MessageBoxResult.Yes)
                    {
                        // Saving happens before any subscription or drawing is torn down, so the
                        // saved chart still has its full state. The auto-trading system is removed
                        // first, so its indicators are not saved with the chart.
                        StopAndRemoveATSSystem();
                        SaveChart_Execute(null);
                    }
                    else if (res == MessageBoxResult.Cancel)
                    {
                        // Cancel aborts the close before the auto-trading system is stopped.
                        return false;
                    }
                }

                // Every path that reaches this point runs this call, so the auto-trading system is
                // stopped even after No, or when no save prompt was shown.
                StopAndRemoveATSSystem();

                // Menu cleanup has its own try, so an exception here is written to the console and
                // the rest of the teardown still runs.
                try
                {
                    // to get rid of memory leaks
                    foreach (var item in CommandsVM.TopMenuItems)
                    {
                        ClearBinding(item);
                    }
                    foreach (var item in CommandsVM.LeftMenuItems)
                    {
                        ClearBinding(item);
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                }

                // The overlay builder is stopped and cleared only if it was started.
                if (_timeframeOverlayBuilder.IsStarted)
                {
                    _timeframeOverlayBuilder.StopAndClear();
                }

                if (_dataManager != null)
                {
                    // When the chart never finished loading, the template wait is stopped and
                    // OnHistoryCallBack is removed from the data manager's history callbacks
                    // before the chart stops being a subscriber.
                    if (!IsChartLoaded)
                    {
                        _template.StopWaite();
                        _dataManager.ClearHistoryCallbacksHistory(OnHistoryCallBack);
                    }
                    _dataManager.RemoveSubscriber(this);
                }

                // Detaches this chart from the alert manager and unhooks the global events. Each
                // -= removes a handler only if the same method was added with +=.
                Core.GlobalCore.AlertManager.ChartAlerts.UnwatchAlertContainer(_indicatorAlertContainer);
                Core.GlobalCore.AlertManager.ChartAlerts.UnwatchAlertContainer(_objectAlertContainer);
                _core.NewsManager.PropertyChanged -= NewsManagerOnPropertyChanged;
                _core.SmartFibsTradingManager.OrdersUpdatedForFib -= SmartFibsTradingManagerOnOrdersUpdatedForFib;
                Core.GlobalCore.Broker.SymbolUpdateNeeded -= Broker_SymbolUpdateNeeded;
                Core.GlobalCore.Broker.BrokerConnected -= Broker_BrokerConnected;
                Core.GlobalCore.Broker.BrokerDisconnected -= Broker_BrokerDisconnected;
                Core.GlobalCore.Broker.BrokerChanged -= BrokerOnBrokerChanged;
                Core.GlobalCore.ShortCutManager.OnAction -= ShortCutManagerOnOnAction;
                Core.GlobalCore.EconomicCalendarManager.ActiveOrdersUpdated -= EconomicCalendarManagerOnActiveOrdersUpdated;

                // IsUserDrawing(key, true) decides which drawings are removed here. The list is
                // built first, so the collection is not changed while it is being enumerated.
                var userDrawinDrawings = StockChartX.LineStudiesCollection.Where(study => IsUserDrawing(study.Key, true)).ToList();
                foreach (var drawing in userDrawinDrawings)
                {
                    StockChartX.RemoveObject(drawing);
                }
                // Each order and position panel gets its own OnClosing call.
                if (ctrOrders != null)
                {
                    ctrOrders.OnClosing();
                }
                if (ctrOrders != null)
                {
                    ctlPendingOrders.OnClosing();
                }
                if (ctlClosedOrders != null)
                {
                    ctlClosedOrders.OnClosing();
                }
                if (ctlPFActualOrders != null)
                {
                    ctlPFActualOrders.OnClosing();
                }
                if (ctlPFHistoricalOrders != null)
                {
                    ctlPFHistoricalOrders.OnClosing();
                }

                // Each alert container is cleaned up in its own try, so an exception from the
                // first is logged and the second is still cleaned.
                try
                {
                    _indicatorAlertContainer.Cleanup();
                }
                catch (Exception ex)
                {
                    _logger.ErrorException("", ex);
                }
                try
                {
                    _objectAlertContainer.Cleanup();
                }
                catch (Exception ex)
                {
                    _logger.ErrorException("", ex);
                }
                
                // The symbol is copied to a local because _symbol is emptied before the disconnect
                // event, while Unsubscribe at the end still needs the old value.
                var symbol = _symbol;
                _symbol = string.Empty;
                _company = string.Empty;

                // This is raised after _symbol and _company have been set to empty strings.
                FireOnDisconnected();
                try
                {
                    if (_dailyEncapsulation!=null)
                    {
                        _dailyEncapsulation.Cleanup();
                    }
                    if (_weeklyEncapsulation!=null)
                    {
                        _weeklyEncapsulation.Cleanup();
                    }
                }
                catch
                {
                    //ignore it
                }
                
                // Forces out the emails held by the auto-trading email sender before the chart is
                // cleared.
                _atsEmailSender.ForceSendEmails();

                try
                {
                    // ClearAll runs before Cleanup. _indManager.Cleanup shares this try, so if the
                    // chart calls throw it is skipped, and the exception is discarded.
                    StockChartX.ClearAll();
                    StockChartX.Cleanup();

                    if (_indManager != null)
                    {
                        _indManager.Cleanup();
                    }
                }
                catch
                {
                }

                // Unsubscribes from the symbol saved before _symbol was cleared.
                if (_dataManager != null)
                {
                    _dataManager.Unsubscribe(symbol);
                }

                if (_compareSymbolsManager != null)
                {
                    _compareSymbolsManager.Clear();
                }
            }
            catch
            {
                // ignored
            }

            // Stopping the timer is outside the outer try, so it runs even when teardown threw.
            // Every path that gets past the prompts returns true here.
            _updateTimer.Stop();
            return true;
        }

        /// <summary>
        /// Walks a menu item tree depth-first. An item can be a DependencyObject, an ItemViewModel,
        /// or both, and each kind gets its own cleanup. Items whose Children is null end the
        /// recursion.
        /// </summary>
        private void ClearBinding(Behaviors.IItem item)
        {
            var ctrl = item as System.Windows.DependencyObject;
            if (ctrl != null)
            {
                BindingOperations.ClearAllBindings(ctrl);
            }
            var itemVm = item as CustomMenu.ViewModels.ItemViewModel;
            if (itemVm != null)
            {
                itemVm.Command = null;
                itemVm.DataContext = null;
                if (itemVm.ContextMenuItems != null)
                {
                    // Context-menu items lose their bindings and command, but their own children
                    // are not visited.
                    foreach (var cmItem in itemVm.ContextMenuItems)
                    {
                        BindingOperations.ClearAllBindings(cmItem);
                        cmItem.Command = null;
                    }
                }
            }
            if (item.Children != null)
            {
                foreach (var child in item.Children)
                {
                    ClearBinding(child);
                }
            }
        }

        /// <summary>
        /// While the parent window is dragged, the chart is frozen and live quotes are skipped. On
        /// release, the chart is melted and the queued quotes are replayed.
        /// </summary>
        public void OnParentDragging(bool isDragging)
        {
            _isDragging = isDragging;
            if (isDragging)
            {
                StockChartX.Freeze();
                _skipRealTimeQuotes = true;
            }
            else
            {
                StockChartX.Melt();
                _skipRealTimeQuotes = false;

                // Runs after the skip flag is cleared. The queue is drained under its lock, and
                // each quote goes to OnQuote in dequeue order.
                lock (_quoteData)
                {
                    while (_quoteData.Count > 0)
                    {
                        OnQuote(_quoteData.Dequeue());
                    }
                }
            }
        }

        /// <summary>
        /// Composes Window title from company and interval&periodicity
        /// </summary>
        /// <returns></returns>
        public string GetChartTitle()
        {
            // Example: symbol EURUSD, company Euro, interval 5, Minute gives "EURUSD (Euro)  - 5 -
            // Minute", with two spaces because the company part has a trailing space. An empty
            // company gives "EURUSD - 5 - Minute".
            string company = _company;
            if (!String.IsNullOrEmpty(company))
            {
                company = string.Format(" ({0}) ", company);
            }
            return string.Format("{0} - {1} - {2}", Symbol + company, Interval, Periodicity);
        }

        /// <summary>
        /// Maps periodicity to a prefix: Minute 15 gives "EURUSD - M15" and Day 1 gives "EURUSD -
        /// D1". Month and Year drop the number when the interval is 1, so Month 1 gives "EURUSD -
        /// MN" and Month 3 gives "EURUSD - MN3".
        /// </summary>
        public string GetShortChartTitle()
        {
            if (Periodicity == EPeriodicity.Minute)
            {
                return string.Format("{0} - M{1}", Symbol, Interval);
            }

            if (Periodicity == EPeriodicity.Hour)
            {
                return string.Format("{0} - H{1}", Symbol, Interval);
            }

            if (Periodicity == EPeriodicity.Day)
            {
                return string.Format("{0} - D{1}", Symbol, Interval);
            }

            if (Periodicity == EPeriodicity.Week)
            {
                return string.Format("{0} - W{1}", Symbol, Interval);
            }

            if (Periodicity == EPeriodicity.Month && Interval != 1)
            {
                return string.Format("{0} - MN{1}", Symbol, Interval);
            }

            if (Periodicity == EPeriodicity.Month && Interval == 1)
            {
                return string.Format("{0} - MN", Symbol);
            }

            if (Periodicity == EPeriodicity.Year && Interval != 1)
            {
                return string.Format("{0} - YR{1}", Symbol, Interval);
            }

            if (Periodicity == EPeriodicity.Year && Interval == 1)
            {
                return string.Format("{0} - YR", Symbol);
            }

            // Any other periodicity is logged as a warning and gets a long form, such as "EURUSD -
            // Tick 1".
            _logger.Warn("Invalid periodicity or interval: " + Periodicity + " - " + Interval);
            return string.Format("{0} - {1} {2}", Symbol, Periodicity, Interval);

        }

        #endregion Public Programable methods

        #endregion Public Methods

        #region SmartTools

        #region Neural Network

        /// <summary>
        /// Returns 250 bars for Minute, Hour and Day, and 100 for Week, Month, Year and any other
        /// value.
        /// </summary>
        public static int GetDefaultBarsAmount(EPeriodicity periodicity)
        {
            switch (periodicity)
            {
                case EPeriodicity.Minute:
                    return 250;
                case EPeriodicity.Hour:
                    return 250;
                case EPeriodicity.Day:
                    return 250;
                case EPeriodicity.Week:
                    return 100;
                case EPeriodicity.Month:
                    return 100;
                case EPeriodicity.Year:
                    return 100;
                default:
                    return 100;
            }
        }

        #endregion Neural Network

        private void OpenChartSetting()
        {
            // Snapshots the chart's current display and pattern settings into the object the
            // template is built from. PriceStyleSettings is passed as Clone() when present,
            // otherwise as a new default instance, and ATSSymbols starts empty.
            var uiSettings = new RestoreSettings()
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
                IsGap = IsGap,
                ShowPendingOrders = _showPendingOrders,
                ATSSymbols = new List<ATSSymbolsWrapper>(),
                Id = Id,
                TickSize = _tickSize,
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
                PriceStyleSettings = (PriceStyleSettings!=null)? PriceStyleSettings.Clone():new PriceStyleSettings(),
            };

            // the main idea is to save and use current drawing style
            var template = new ChartTemplate();

            // Builds the template from the saved-item list, the live chart, a copy of the managed
            // indicators and the settings snapshot.
            template.GetStockChartTemplate(_templateSavingItems, StockChartX, _indManager.Indicators.ToList(), uiSettings, null);

            // Copies the chart-only colors and predefined stop-loss and take-profit from
            // LastTemplate, so the dialog opens with this chart's values.
            SaveNonChartTemplateSettings(template, LastTemplate, true);
            template.AppDrawingsStyle = LastTemplate.AppDrawingsStyle;
            // The boxes maximum-count option is enabled only when the chart type is MPD.
            template.UseBoxesMaxCount = SelectedChartType == EChartType.MPD;

            var wnd = new wndChartSettings(template)
            {
                Owner = Core.GlobalCore.MainWindow
            };

            // A dialog result of null or false leaves the chart unchanged.
            var resDialog = wnd.ShowDialog();
            if (resDialog == null || resDialog == false)
            {
                return;
            }

            // we need to confirmed 
            if (DoesChangeTemplateRequiresUserConfirmation(wnd.SelectedTemplate))
            {
                if (AtsConfirmation())
                {
                    StopAndRemoveATSSystem();
                }
                else
                {
                    return;
                }
            }

            // The template is applied first, then the drawing style, and last the smart tools are
            // restyled from LastTemplate's drawing styles.
            SetChartSettingsTemplate(wnd.SelectedTemplate);

            ApplyCurrentDrawingStyleSettings();

            ApplySmartToolsSettings();
        }

        /// <summary>
        /// Each IAutoTool drawing except AutoTrendUp and AutoABCDUpTool gets the style that
        /// LastTemplate holds for its StudyType. The style goes through DeepCloneBySerialization
        /// with the known style types before it is applied.
        /// </summary>
        private void ApplySmartToolsSettings()
        {
            // we should apply settings 
            var smartTools = StockChartX.LineStudiesCollection.Where(a => a is IAutoTool && !(a is AutoTrendUp) && !(a is AutoABCDUpTool)).ToList();

            foreach (var tool in smartTools)
            {
                var styleSetting = LastTemplate.AppDrawingsStyle.GetStyleByType(tool.StudyType).DeepCloneBySerialization(Classes.AppColors.BaseStyleSetting.KnownTypes);
                ApplyStyleSettingsToLineStudy(tool, styleSetting);
            }
        }

        /// <summary>
        /// Copies from old template to new one settings 
        /// that are belongs to this chart only as Open, Close, pending orders colors, predefined stop loss and take profit etc.
        /// </summary>
        /// <param name="newTemplate"></param>
        /// <param name="oldTemplate"></param>
        private void SaveNonChartTemplateSettings(ChartTemplate newTemplate, ChartTemplate oldTemplate, bool saveAutoABCDTool)
        {
            // Plain assignments: the new template ends up with the same values or references as
            // the old one for drawing style, order and alert colors, stop-loss, take-profit,
            // auto-trading colors and the magnet color.
            newTemplate.AppDrawingsStyle = oldTemplate.AppDrawingsStyle;
            newTemplate.PendingOrdersColor = oldTemplate.PendingOrdersColor;
            newTemplate.PriceAlertsColor = oldTemplate.PriceAlertsColor;
            newTemplate.OpenOrdersColor = oldTemplate.OpenOrdersColor;
            newTemplate.PredefinedStopLoss = oldTemplate.PredefinedStopLoss;
            newTemplate.PredefinedTakeProfit = oldTemplate.PredefinedTakeProfit;

            newTemplate.AtsBuyColor = oldTemplate.AtsBuyColor;
            newTemplate.AtsSellColor = oldTemplate.AtsSellColor;
            newTemplate.AtsCloseColor = oldTemplate.AtsCloseColor;
            newTemplate.MagnetToolColor = oldTemplate.MagnetToolColor;
        }

        /// <summary>
        /// Opens Neural Network Window
        /// </summary>
        private void OpenNeuralNetworkSetup()
        {
            // The scheduler is taken on the calling UI thread before anything else, and it is
            // handed to AsyncNeuralNetwork together with the chart.
            var scheduler = TaskScheduler.FromCurrentSynchronizationContext();
            // Series names and indicator names both go into the one AvaiableSeriesCollection, so
            // the dialog offers them as a single list.
            var avaiableSeriesCollection = new List<Series>(StockChartX.SeriesCollection);
            var avaiableIndicatorsCollection = new List<Indicator>(StockChartX.IndicatorsCollection);
            var networkVm = new RunNeuralNetworkViewModel();

            foreach (var avSerie in avaiableSeriesCollection)
            {
                networkVm.AvaiableSeriesCollection.Add(avSerie.FullName);
            }

            foreach (var avSerie in avaiableIndicatorsCollection)
            {
                networkVm.AvaiableSeriesCollection.Add(avSerie.FullName);
            }

            var wnd = new wndRunNeuralNetwork()
            {
                DataContext = networkVm,
                Owner = Core.GlobalCore.MainWindow
            };

            var resDialog = wnd.ShowDialog();

            if (resDialog == null || resDialog == false)
            {
                return;
            }

            // The token from this source goes to AsyncNeuralNetwork, and the source itself goes to
            // the progress view model.
            var ctSource = new System.Threading.CancellationTokenSource();
            var selSeriesCollection = networkVm.SelectedSeriesCollection;
            var processingVm = new ProcessingProgressViewModel(ctSource);

            // With no series selected, nothing is processed and no progress window opens.
            if (selSeriesCollection.Count <= 0)
            {
                return;
            }

            // create async processing 
            var asyncNN = new AsyncNeuralNetwork(StockChartX, scheduler, ctSource.Token);

            // Each callback sets the maximum and current progress. When the current point reaches
            // the total, for example 200 of 200, DialogResult is set to true.
            asyncNN.ProgressCallback += (o, points, point) =>
            {
                processingVm.MaxProgress = points;
                processingVm.ProcessingProgress = point;

                if (point == points)
                {
                    processingVm.DialogResult = true;
                }
            };

            // Processing starts before the modal progress window is shown, so callbacks can arrive
            // while ShowDialog blocks.
            asyncNN.ProcessAsync(selSeriesCollection.ToList());

            var processingWnd = new wndNeuralNetworkProcessingProgress()
            {
                DataContext = processingVm,
                Owner = Core.GlobalCore.MainWindow
            };

            processingWnd.ShowDialog();

            // processing vm will await results
        }

        /// <summary>
        /// Any view tool is turned off first. If line studies are selected, only those are removed.
        /// Otherwise every line study is removed except those whose key marks orders, pending
        /// orders, alerts, predefined values, encapsulation, auto-trading arrows, day breaks,
        /// economic markers or indicator horizontal lines. Anchored studies are removed only when
        /// removeLinked is true.
        /// </summary>
        private void RemoveObjectsWhenChartChanged(bool removeLinked)
        {
            ChangeViewTool(ViewTool.None);
            // make fast choice
            // its a fastest way to select objects but can't be actual after Websockets are integrated
            var selectedDrawings = StockChartX.SelectedObjectsCollection.Where(p => p is LineStudy).Cast<LineStudy>().ToList();

            if (selectedDrawings.Count == 0)
            {
                selectedDrawings = StockChartX.LineStudiesCollection.Where(study => !study.Key.StartsWith(OrdersLineKeyPrefix) &&
                            (!study.IsAnchored || removeLinked) && !study.Key.StartsWith(PendingOrdersLineKeyPrefix) && !study.Key.StartsWith(AlertsLineKeyPrefix) &&
               !study.Key.StartsWith(PredefinedValuesLineKeyPrefix) &&
               !study.Key.StartsWith("Encapsulation_") &&
               !study.Key.EndsWith(AtsArrowSufix) &&
               !study.Key.EndsWith(DayBreakSuffix) &&
               !study.Key.EndsWith(EconomicMarkerKeyPrefix) &&
               !study.Key.StartsWith("IndicatroHorisontalLine")).ToList();
            }
            if (selectedDrawings.Count > 0)
            {
                foreach (var study in selectedDrawings.Where(study => study != null))
                {
                    StockChartX.RemoveObject(study);
                }
            }
        }

        /// <summary>
        /// A System.Timers handler, so unless the timer has a SynchronizingObject,
        /// RefreshChartLight is called on a thread-pool thread.
        /// </summary>
        private void TmrChartRefreshOnElapsed(object sender, ElapsedEventArgs elapsedEventArgs)
        {
            RefreshChartLight();
        }

        private void StockChartXOnEditIndicator(object sender, EditIndicatorEventArgs e)
        {
            // Edit requests from the chart are ignored while CanExecuteCommand returns false.
            if (!CanExecuteCommand())
            {
                return;
            }

            EditIndicatorBySeriesName(e.SeriesName);
        }

        void EditIndicatorBySeriesName(string name)
        {

            // A managed indicator matches when its own name or any twin's name equals the series
            // name. The chart indicator with the managed indicator's name then opens in the
            // property window. The search stops at the first match that exists on the chart, and
            // no match does nothing.
            foreach (var ind in this._indManager.Indicators)
            {
                if (ind.Twins.Any(twin => twin.Name.Equals(name)) || ind.Name.Equals(name))
                {
                    var stockInd = StockChartX.IndicatorsCollection.FirstOrDefault(p => p.Name.Equals(ind.Name));
                    if (stockInd != null)
                    {
                        ShowIndicatorsPropertyWindow(stockInd);
                        return;
                    }
                }
            }
        }
        #endregion Use custom menu commands

        #region UC Events

        private void StockChartX_OnLoaded(object sender, RoutedEventArgs e)
        {
            // A zero-height Loaded returns before the flag is set, so a later Loaded with real
            // size can still do the loading.
            if (Math.Abs(this.ActualHeight - 0) < double.Epsilon)
            {
                return;
            }

            // The flag makes the rest of this handler run at most once per control.
            if (_stockChartWasLoaded)
            {
                return;
            }

            _stockChartWasLoaded = true;

            if (_chartSelection != null)
            {
                // A pending chart selection is loaded and cleared first. A saved item is then also
                // loaded if present, so both can run on one Loaded.
                LoadChart(_chartSelection, false);
                _chartSelection = null;
            }

            if (_savaItem != null)
            {
                _templateSetter.Reset();
                LoadChart(_savaItem, true);
            }
            else
            {
                // With no saved item, the template conditions are checked and the defaults are
                // applied: scale precision 5, real-time X labels, and a minimum panel height of 0.
                _templateSetter.CheckAllConditions();

                StockChartX.ScalePrecision = 5;
                StockChartX.RealTimeXLabels = true;
                StockChartX.PanelMinHeight = 0;
            }

            StockChartX.InfoPanelPosition = default(InfoPanelPositionEnum);

            _firstChartLoading = false;

            // Each order and position panel is filtered to the chart's symbol once loading is
            // done.
            ctrOrders.SymbolFilter(Symbol);
            ctlClosedOrders.SetSymbolFilter(Symbol);
            ctlPFActualOrders.SetSymbolFilter(Symbol);
            ctlPFHistoricalOrders.SetSymbolFilter(Symbol);
            ctlPendingOrders.SymbolFilter(Symbol);
        }

        #endregion UC Events
    }
}
