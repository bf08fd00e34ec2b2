/*
 * Handles chart-level user actions. It removes indicators after confirmation and records undo
 * entries, and it creates and edits indicator, object and global alerts. It also opens line-study
 * editors, pauses real-time quote processing while the mouse drags and reloads the chart on a
 * symbol change. Pausing and resuming share _skipRealTimeQuotes and the _quoteData queue. A
 * line-study move is tracked in _currentMoveUndoRedoLineStudy, which the drag-start handler sets
 * and the drag-end handler turns into an undo/redo entry and then clears.
 */
using LORRIRIA.Chart.Alerts;
using LORRIRIA.Chart.Alerts.ObjectAlerts;
using LORRIRIA.Chart.UndoRedo;
using LORRIRIA.Classes;
using LORRIRIA.Classes.AppColors;
using LORRIRIA.Helpers;
using LORRIRIA.Interfaces;
using LORRIRIA.Chart.Attributes.ChartSettingsAttribute;
using ModulusFE;
using ModulusFE.Indicators;
using ModulusFE.LineStudies;
using static ModulusFE.StockChartX;
using ModulusFE.Utilities;
using JetBrains.Annotations;
using LORRIRIA.Indicators;
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using NLog;
    using Button = System.Windows.Controls.Button;
    using Color = System.Windows.Media.Color;
    using Double = System.Double;
    using CancellationTokenSource = System.Threading.CancellationTokenSource;
    using String = System.String;
    using ContextMenu = System.Windows.Controls.ContextMenu;
    using Point = System.Windows.Point;
    using Rectangle = ModulusFE.LineStudies.Rectangle;
    using UserControl = System.Windows.Controls.UserControl;

namespace LORRIRIA.Chart
{
    public partial class ucChart
    {
        /// <summary>
        /// Removes an indicator in one of three ways. Names starting with "ATSLive_" are refused
        /// with a message. Names starting with "LORRIRIACustom_" remove a whole family of
        /// indicators as one undo step. Any other indicator is resolved to its
        /// CustomCalculatedIndicator wrapper and removed alone.
        /// </summary>
        private void RemoveIndicator([NotNull] Indicator indicator)
        {
            if (indicator.Name.StartsWith("ATSLive_", StringComparison.InvariantCulture))
            {
                MessageBox.Show("You can remove ATS indicator only with ATS system.", "Info", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            // Custom indicator names have the form "LORRIRIACustom_<parts>_<suffix>". Dropping the
            // first and last segments and joining the rest with no separator gives the display
            // name. For example, "LORRIRIACustom_My_Ind_3" becomes "MyInd". A name with only one
            // segment would make the second RemoveAt throw.
            if (indicator.Name.StartsWith("LORRIRIACustom_", StringComparison.InvariantCulture))
            {
                List<string> n = indicator.Name.Split('_').ToList();
                n.RemoveAt(0);
                n.RemoveAt(n.Count - 1);

                string name = string.Join(string.Empty, n);

                if (
                    MessageBox.Show(Core.GlobalCore.MainWindow,
                                    string.Format("Delete custom indicator '{0}' from chart?", name), "Question",
                                    MessageBoxButton.YesNoCancel, MessageBoxImage.Question) != MessageBoxResult.Yes)
                {
                    return;
                }

                // Every managed indicator whose name starts with the custom prefix plus the joined
                // display name is removed. Each one gets its own undo entry, built before that
                // indicator is removed.
                List<CustomCalculatedIndicator> cssd = _indManager.Indicators.ToList().Where(p => p.Name.StartsWith("LORRIRIACustom_" + name, StringComparison.InvariantCulture)).ToList();
                List<ICreateUndoRedo> l = new List<ICreateUndoRedo>();
                foreach (var customCalculatedIndicator in cssd)
                {
                    l.Add(new CreateUndoRedoIndicator(this, _indManager, customCalculatedIndicator));
                    _indManager.RemoveIndicator(customCalculatedIndicator);
                }

                // The grouped entries are wrapped with the panel-structure decorator, so a single
                // undo restores the whole set.
                PreservePanelStructureDecorator ll = new PreservePanelStructureDecorator(new GroupCreateUndoRedo(l), StockChartX);
                UndoRedoManagerEx.TrackDeleteChange(_undoRedoManager, ll);
                return;
            }

            // Matches the wrapper whose own wrapped indicator is the given one, or any of whose
            // Twins wraps it. If nothing matches, the method returns without a prompt.
            CustomCalculatedIndicator ind =
                _indManager.Indicators.ToList()
                           .FirstOrDefault(
                                           p =>
                                           p.WrappedIndicator == indicator ||
                                           p.Twins.Any(q => q.WrappedIndicator == indicator));

            if (ind == null)
            {
                return;
            }

            if (
                MessageBox.Show(Core.GlobalCore.MainWindow,
                                string.Format("Delete indicator '{0}' from chart?", ind.Name), "Question",
                                MessageBoxButton.YesNoCancel, MessageBoxImage.Question) != MessageBoxResult.Yes)
            {
                return;
            }

            // The undo entry is built and tracked before RemoveIndicator, in the same order as the
            // custom path.
            PreservePanelStructureDecorator kc = new PreservePanelStructureDecorator(new CreateUndoRedoIndicator(this, _indManager, ind), StockChartX);            
            UndoRedoManagerEx.TrackDeleteChange(_undoRedoManager, kc);

            _indManager.RemoveIndicator(ind);
        }

        private void StockChartXOnAddIndicatorAlert(object sender, ModulusFE.EventArgs<Indicator> eventArgs)
        {
            if (!CanExecuteCommand())
                return;

            // The result is tested as a boolean here, and when it is refused its Error text is
            // shown in the warning below.
            var result = _indicatorAlertContainer.RequestCanCreateAlert();
            if (result)
            {
                // A null alert is skipped, so only a created alert is started.
                var alert = _indicatorAlertContainer.CreateAndAddAlert(eventArgs.Data);
                if (alert != null)
                {
                    alert.Start();
                }

            }
            else
                MessageBox.Show(result.Error, "Warning", MessageBoxButton.OK,
                    MessageBoxImage.Warning);
        }


        private void StockChartXOnEditIndicatorAlert(object sender, ModulusFE.EventArgs<Indicator> e)
        {
            if (!CanExecuteCommand())
                return;
            ModifyAlertByIndicator(e.Data);
        }

        private string GetParentIndicatorName(Indicator indicator)
        {
            CustomCalculatedIndicator ind = _indManager.Indicators.ToList().FirstOrDefault(p => p.WrappedIndicator == indicator || p.Twins.Any(q => q.WrappedIndicator == indicator));
            return ind != null ? ind.Name : string.Empty;
        }

        private void ModifyAlertByIndicator(Indicator e)
        {
            // Only SeriesAlerts whose Indicator wraps exactly this chart indicator qualify. With
            // none, no editor opens.
            List<Alert> list = _indicatorAlertContainer.Alerts.Where(
                p => p is SeriesAlert && ((SeriesAlert)p).Indicator != null && ((SeriesAlert)p).Indicator.WrappedIndicator != null && ((SeriesAlert)p).Indicator.WrappedIndicator == e)
                .ToList();
            if (list.Count == 0)
                return;

            EditAlerts(list, _indicatorAlertContainer);
        }

        private void StockChartX_EditLineStudy(string key)
        {
            if (!CanExecuteCommand())
                return;

            LineStudy linestudy = StockChartX.LineStudiesCollection.FirstOrDefault(a => a.Key == key);
            if (linestudy == null)
                return;

            // While the broker is connected, an active AutoABCDUpTool opens the tradable settings
            // window instead of the property window, and SetDrawingsProperties is skipped.
            if (_core.Broker.CurrentBroker.IsConnected && linestudy is AutoABCDUpTool &&
                ((AutoABCDUpTool)linestudy).IsActive())
            {
                ShowTradableSmartFibsSettings();
                return;
            }

            ShowTrackedProperitesWindowForLineStudy(linestudy);

            SetDrawingsProperties();
        }

        private void StockChartXOnAlertIconDoubleClick(object sender, ModulusFE.EventArgs<string> eventArgs)
        {
            if (!CanExecuteCommand())
                return;

            // Looks up the clicked icon's ID in a fixed order. First come object alerts matched by
            // LineID, which may be several. Next is an indicator alert, then a global AlertManager
            // alert, both matched by ID. The first hit wins.
            List<Alert> alerts = _objectAlertContainer.Alerts.Where(p => p is ObjectBaseAlert && ((ObjectBaseAlert)p).LineID == eventArgs.Data).ToList();
            if (alerts.Count != 0)
            {
                EditAlerts(alerts, _objectAlertContainer);
                return;
            }

            Alert indicatorAlert = _indicatorAlertContainer.Alerts.FirstOrDefault(p => p.ID == eventArgs.Data);
            if (indicatorAlert != null)
            {
                EditAlert(indicatorAlert);
                return;
            }

            Alert alert = _core.AlertManager.Alerts.FirstOrDefault(p => p.ID == eventArgs.Data);
            if (alert != null)
            {
                EditAlerts(new List<Alert> { alert }, _core.AlertManager);
            }
        }

        /// <summary>
        /// Edits one alert chosen from the list. A single alert is edited directly. Several alerts
        /// open a selection dialog, and cancelling it ends the method.
        /// </summary>
        private void EditAlerts(List<Alert> alerts, IAlertContainer _container)
        {
            Alert selectedAlert = null;

            if (alerts.Count == 0)
                return;

            if (alerts.Count == 1)
            {
                selectedAlert = alerts.FirstOrDefault();
            }
            else
            {
                var editAlertWindow = new wndSelectAlert(alerts);
                editAlertWindow.Owner = Core.GlobalCore.MainWindow;
                
                bool? result = editAlertWindow.ShowDialog();
                if (result.HasValue && result.Value)
                    selectedAlert = editAlertWindow.AlertForEditing;
                else
                    return;
            }

            if (selectedAlert != null)
            {
                // The alert is stopped before it goes to ModifyAlert.
                if (!selectedAlert.IsStopped)
                {
                    selectedAlert.Stop();
                }

                // Whatever alert the container returns is started again if it is stopped. A null
                // result leaves the original alert stopped.
                Alert alert = _container.ModifyAlert(selectedAlert);

                if (alert != null)
                {
                    TryStartAlert(alert);
                }
            }
        }

        /// <summary>
        /// Sends an ObjectBaseAlert to the object alert container and any other alert to the
        /// indicator alert container.
        /// </summary>
        public void EditAlert(Alert alert)
        {
            if (alert is ObjectBaseAlert)
            {
                EditAlerts(new List<Alert> { alert }, _objectAlertContainer);
                return;
            }
            EditAlerts(
                new List<Alert> {alert}, _indicatorAlertContainer);
        }

        private static void TryStartAlert(Alert alert)
        {
            if (!alert.IsStopped)
                return;

            alert.Start();
        }
        /// <summary>
        /// Sets the skip flag only when the chart is loaded. Melt later drains the _quoteData
        /// queue.
        /// </summary>
        public void Freeze()
        {
            if (!IsChartLoaded)
                return;

            _skipRealTimeQuotes = true;
        }

        public void Melt()
        {
            // Does nothing unless the chart is frozen and loaded.
            if (!_skipRealTimeQuotes || !IsChartLoaded)
                return;

            // The flag is cleared first. Then the queued quotes are replayed in dequeue order
            // while the queue's lock is held, each passed to ProcessQuote with true.
            _skipRealTimeQuotes = false;
            lock (_quoteData)
            {
                while (_quoteData.Count > 0)
                {
                    QuoteData quote = _quoteData.Dequeue();
                    // If the current dispatcher has access, the quote is processed inline.
                    // Otherwise ProcessQuote is queued with BeginInvoke.
                    if (System.Windows.Threading.Dispatcher.CurrentDispatcher.CheckAccess())
                        ProcessQuote(quote, true);
                    else
                        System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() => ProcessQuote(quote, true)));
                }
            }
        }

        private void StockChartXOMouseMove([NotNull] object sender, [NotNull] MouseEventArgs args)
        {
            // The spread is moved on every mouse move, whether or not a button is held.
            MoveSpread(args);

            if (args.LeftButton != MouseButtonState.Pressed)
                return;

            // Asks the core to freeze charts only during a left-button drag, and only when this
            // chart is loaded and not already frozen.
            if (_skipRealTimeQuotes || !IsChartLoaded)
                return;

            _core.FreezeCharts();
        }

        private void StockChartXOnPreviewMouseUp(object sender, [NotNull] MouseButtonEventArgs mouseButtonEventArgs)
        {
            ReleaseSpread();

            // Each mouse-up releases the spread and asks the core to melt the charts, pairing with
            // the freeze started during the drag.
            _core.MeltCharts();
        }

        /// <summary>
        /// Applying template drawings clears the undo history. Nothing happens when no undo manager
        /// exists.
        /// </summary>
        private void TemplateSetterOnApplyingChartDrawings(object sender, EventArgs eventArgs)
        {
            if (_undoRedoManager == null)
                return;

            _undoRedoManager.Clear();
        }

        private void StockChartXOnDragDropStarted(object sender, [NotNull] DragDropLineStudyEventArgs e)
        {
            // Captures the line study's coordinates at drag start, so the drag-end handler can
            // build an undo entry.
            _currentMoveUndoRedoLineStudy = new MoveUndoRedoLineStudy(e.LineStudy.Key, StockChartX);
            _currentMoveUndoRedoLineStudy.SaveOldCoordinates();
        }

        private void StockChartXOnDragDropEnded(object sender, [NotNull] DragDropLineStudyEventArgs e)
        {
            // A drag end with no recorded drag start is ignored.
            if (_currentMoveUndoRedoLineStudy == null)
                return;

            _currentMoveUndoRedoLineStudy.SaveNewCoordinates();
            // The instance is copied to a local before the field is cleared, so both lambdas keep
            // the instance the field held. Redo applies the new coordinates, undo the old ones,
            // and each step refreshes the chart.
            MoveUndoRedoLineStudy local = _currentMoveUndoRedoLineStudy;
            _undoRedoManager.TrackChange(
                                         () =>
                                             {
                                                 local.ApplyNewCoordinates();
                                                 RefreshChartLight();
                                             },
                                         () =>
                                             {
                                                 local.ApplyOldCoordinates();
                                                 RefreshChartLight();
                                             });
            _currentMoveUndoRedoLineStudy = null;
        }

        [AssemblyMethod(AssemblyMethodType.LightChartRedrawing)]
        private void ChangeSymbol(Symbol symbol, Symbol oldSymbol)
        {
            // Skips reloading for internal symbol changes, a null symbol, the first chart load or
            // a chart that is not loaded.
            if (_internalSymbolChange)
                return;

            if (symbol == null)
                return;

            if (_firstChartLoading)
                return;

            if (!IsChartLoaded)
                return;

            if (_compareSymbolsManager != null)
                _compareSymbolsManager.Clear();

            // Compared symbols, both alert containers and chart objects are cleared before the new
            // symbol loads.
            _indicatorAlertContainer.ClearAlerts();
            _objectAlertContainer.ClearAlerts();

            RemoveObjectsWhenChartChanged(true);

            // An MPD chart that already has a selected symbol is forced to interval 1. Its
            // periodicity becomes Second when the new symbol's name is in _specSymbols and Tick
            // otherwise.
            if (SelectedChartType == EChartType.MPD && _selectedSymbol != null)
            {
                Interval = 1;
                Periodicity = _specSymbols.Contains(symbol.Name) ? EPeriodicity.Second : EPeriodicity.Tick;
            }

            LoadChart(symbol.Name, Periodicity, Interval, BarsAmount, IsGap, ShowPrePostMarket);
            ShowEventMarkersValidate();
            OnSelectionChanged();

            OnOrdersDataNeeded();

            // The old symbol is unsubscribed only after the new one has loaded and the selection
            // and order-data notifications have been raised.
            if (oldSymbol != null && _dataManager != null)
                _dataManager.Unsubscribe(oldSymbol.Name);
        }
    }
}
