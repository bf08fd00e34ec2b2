/*
 * Drives the chart's right-click menus and carries out the actions picked from them. It also
 * applies chart templates and draws pattern-recognition results on the chart. The right-button
 * handler records the clicked panel and price in fields. It then configures and opens one of three
 * menus: the indicator series menu, the auto-tool menu or the drawing edit menu. Removal handlers
 * run Matrix and Smart Fibo trade confirmations, record undo and then remove the drawings.
 * Template application raises _isLoadingData for its whole body. The pattern handler turns a
 * background worker's result into two price-band series and ranking labels.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using JetBrains.Annotations;
using ModulusFE;
using ModulusFE.APR;
using ModulusFE.Indicators;
using ModulusFE.LineStudies;
using ModulusFE.LineStudies.EventArg;
using ModulusFE.PaintObjects;
using ModulusFE.PaintObjects.ClippingObjects;
using ModulusFE.PaintObjects.PaintProperties;
using LORRIRIA.Auto_Trading_System;
using LORRIRIA.Broker;
using LORRIRIA.Chart;
using LORRIRIA.Chart.Alerts;
using LORRIRIA.Chart.Alerts.ObjectAlerts;
using LORRIRIA.CustomControls;
using LORRIRIA.DataManager;
using LORRIRIA.EconomicCalendar;
using LORRIRIA.GlobalSettings;
using LORRIRIA.Helpers;
using LORRIRIA.Indicators;
using LORRIRIA.Interfaces;
using LORRIRIA.MwiWindows;
using LORRIRIA.PernissionManager;
using LORRIRIA.PropertyGrid;
using LORRIRIA.TradeScript;
using Xceed.Wpf.Toolkit;
#endregion

namespace LORRIRIA.Chart
{
    public partial class ucChart : UserControl, IQuoteSubscriber, IMwiChildContent, IChartDataProvider,
        IAlertDataProvider, INotifyPropertyChanged, IIdleConsumer, IBarsSource
    {
        #region Event Handlers

        /// <summary>
        /// Chooses and prepares the context menu for a right click. The trading items (buy, sell,
        /// matrix and spread info) are set first. After that, a selected indicator on a regular
        /// workspace opens the series menu and returns early. An auto tool opens its own menu. Any
        /// other selected drawing opens the edit menu. When nothing is selected and the view has
        /// its own ContextMenu, the handler returns and leaves that menu to WPF.
        /// </summary>
        private void StockChartX_OnMouseRightButtonUp([NotNull] object sender, [NotNull] MouseButtonEventArgs e)
        {
            #region Track ChartPanel Under Clicked Position

            if (StockChartX != null)
            {
                // Captured before any menu opens, so it always reflects the panel active at this
                // click.
                _lastClickedChartPanel = StockChartX.CurrentPanel;
            }

            if (StockChartX.PanelsCount > 0)
            {
                // The price always comes from the first panel, whichever panel was clicked, and
                // the Y position is measured against the whole view.
                var firstPanel = StockChartXView.PanelsCollection.First();
                if (firstPanel != null)
                {
                    var position = Mouse.GetPosition(StockChartXView);
                    try
                    {
                        // Only a Y strictly between 0 and the first panel's height becomes a
                        // price. With a 300-pixel panel, a click at Y 120 gives GetReverseY(120),
                        // while Y 0 or Y 350 gives -1. The value -1 is the "no price" marker that
                        // the Buy and Sell checks below test.
                        _lastRightClickPrice = position.Y > 0 && position.Y < firstPanel.Height
                                                   ? StockChartXView.PanelsCollection.First().GetReverseY(position.Y)
                                                   : -1;
                    }
                    catch
                    {
                        // A failed coordinate conversion falls back to the same -1 marker, so the
                        // handler goes on without a price instead of throwing.
                        _lastRightClickPrice = -1;
                    }
                }
                else
                {
                    _lastRightClickPrice = -1;
                }
            }
            else
            {
                _lastRightClickPrice = -1;
            }

            #endregion

            #region Set Spread Info On Chart Context Menu

            // Once an indicator is selected on a regular workspace, only the series menu is
            // prepared and opened. The early return leaves the buy/sell items and all drawing
            // menus untouched.
            Indicator indicator = GetCurrentSelectedIndicator();
            if (indicator != null && IsRegularWsp)
            {
                var menu = StockChartXView.Resources["mnuAddAlertOnSeries"] as MenuItem;
                if (menu != null)
                {
                    menu.Header = "Add Alert on " + indicator.Name;
                }

                var indMenu = StockChartXView.Resources["mnuHideOnSeries"] as MenuItem;
                if (indMenu != null)
                {
                    indMenu.Header = "Hide " + indicator.Name;
                }

                var modifyAlert = StockChartXView.Resources["mnuModifyAlertOnSeries"] as MenuItem;
                if (modifyAlert != null)
                {
                    // Modify Alert appears only when the indicator already has an alert attached.
                    modifyAlert.Visibility = indicator.IsAlertAttached ? Visibility.Visible : Visibility.Collapsed;
                }

                // Modify and Remove are labelled with the name returned by GetParentIndicatorName,
                // not the indicator.Name used by the alert and hide items above.
                string indicatorName = GetParentIndicatorName(indicator);
                var modifyIndicator = StockChartXView.Resources["mnuModifyIndicatorOnSeries"] as MenuItem;
                if (modifyIndicator != null)
                {
                    modifyIndicator.Header = "Modify " + indicatorName;
                }

                var removeIndicator = StockChartXView.Resources["mnuRemoveIndicatorOnSeries"] as MenuItem;
                if (removeIndicator != null)
                {
                    removeIndicator.Header = "Remove " + indicatorName;
                }

                var cmnAddALertOnSeries = StockChartXView.Resources["cmnAddAlertOnSeries"] as ContextMenu;
                if (cmnAddALertOnSeries != null)
                {
                    cmnAddALertOnSeries.IsOpen = true;
                }

                return;
            }

            var cmnBuy = StockChartXView.Resources["cmnBuy"] as MenuItem;
            var cmnSell = StockChartXView.Resources["cmnSell"] as MenuItem;
            var cmnMatrix = StockChartXView.Resources["cmnMatrix"] as MenuItem;

            // Trading items need a connected broker and a chart symbol that
            // CurrencyHelper.AreSymbolsEqual matches to one of the broker's allowed symbols.
            var connectedAndInAllowedSymbols =
                _core.Broker.CurrentBroker.IsConnected &&
                _core.Broker.CurrentBroker.AllowedSymbols.Any(p => CurrencyHelper.AreSymbolsEqual(Symbol, p));

            if (cmnMatrix != null)
            {
                // Matrix also requires the Matrix permission from the permission manager.
                cmnMatrix.IsEnabled = connectedAndInAllowedSymbols &&
                                      Core.GlobalCore.PermissionManager[PermissionType.Matrix];
            }

            if (connectedAndInAllowedSymbols)
            {
                mnuSpreadInfo.Visibility = Visibility.Visible;

                // Buy and Sell are enabled only when a valid price was captured above. A click off
                // the panel disables them.
                if (cmnBuy != null && cmnSell != null)
                {
                    cmnBuy.IsEnabled = _lastRightClickPrice > 0;
                    cmnSell.IsEnabled = _lastRightClickPrice > 0;
                }
            }
            else
            {
                // When trading is unavailable, spread info is hidden unless ShowSpreadInfo keeps
                // it on screen.
                if (!ShowSpreadInfo)
                {
                    mnuSpreadInfo.Visibility = Visibility.Collapsed;
                }

                if (cmnBuy != null && cmnSell != null)
                {
                    cmnBuy.IsEnabled = false;
                    cmnSell.IsEnabled = false;
                }
            }

            #endregion

            #region Show DrawingStudy Context Menu

            // Every drawing menu below acts on the last selected line study; other selected
            // objects are ignored.
            var study = StockChartX.SelectedObjectsCollection.OfType<LineStudy>().LastOrDefault();

            if (_copiedStudy != null && IsRegularWsp)
            {
                // With a copied study on a regular workspace, the mouse position is taken relative
                // to the copied study's panel; otherwise _mousePosition is cleared to null.
                _mousePosition = Mouse.GetPosition(StockChartX.GetPanelByIndex(_copiedStudy.Panel.Index));
            }
            else
            {
                _mousePosition = null;
            }

            // A horizontal line flagged as a price line gets no menu; it is deselected and the
            // handler stops.
            if (study is HorizontalLine && ((HorizontalLine)study).IsPriceLine)
            {
                if (study != null) study.Selected = false;
                return;
            }

            // With no selected drawing and a view-level context menu present, returning lets WPF
            // show that default menu.
            if (study == null && StockChartXView.ContextMenu != null)
            {
                return;
            }

            // All drawing menus below are limited to a regular workspace.
            if (!IsRegularWsp) return;

            var mnuAddAlertOnObj = StockChartXView.Resources["mnuAddObjectAlert"] as MenuItem;
            if (mnuAddAlertOnObj != null && study != null)
            {
                // The object-alert item is shown only for drawing types listed in
                // DrawingsSupportObjectAlerts. Its header names the study through the enum
                // description of its StudyType.
                mnuAddAlertOnObj.Visibility = DrawingsSupportObjectAlerts.Contains(study.GetType())
                                                   ? Visibility.Visible
                                                   : Visibility.Collapsed;
                mnuAddAlertOnObj.Header = "Add Alert on " + study.StudyType.GetEnumDescription();
            }

            var mnuAddAlertOnObj1 = StockChartXView.Resources["mnuAddObjectAlert1"] as MenuItem;
            if (mnuAddAlertOnObj1 != null && study != null)
            {
                // This second alert item applies the same type check. For a horizontal group it
                // also needs a selected line, because the alert is placed on that line.
                if (!DrawingsSupportObjectAlerts.Contains(study.GetType()))
                {
                    mnuAddAlertOnObj1.Visibility = Visibility.Collapsed;
                }
                else
                {
                    if (study is IHorizontalGroup &&
                        ((IHorizontalGroup)study).GetSelectedItem() == null)
                    {
                        mnuAddAlertOnObj1.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        mnuAddAlertOnObj1.Visibility = Visibility.Visible;
                    }

                    mnuAddAlertOnObj1.Header = "Add Alert on " + study.StudyType.GetEnumDescription();

                }
            }
            
            // Auto tools get their own menu. Its item tagged "mnuRemoveAllIAutoTool" is relabelled
            // for horizontal groups, because removal there hides only the selected line (see
            // DeleteAutoSupportIndividualLine).
            if (study != null && study is IAutoTool)
            {
                var Commands = StockChartXView.Resources["cmnEditAutoABCDObject"] as ContextMenu;
                foreach (MenuItem menuItem in Commands.Items)
                {
                    if (menuItem.Tag != null)
                    {
                        if (menuItem.Tag.ToString() == "mnuRemoveAllIAutoTool")
                        {
                            menuItem.Header = study is IHorizontalGroup ? "Delete Individual Line" : "Delete All";
                        }
                    }
                }

                var exStudy = study as IExtendedLineStudy;
                if (exStudy != null)
                {
                    // The first item of this menu is treated as the Extend toggle; reordering the
                    // menu would change which item this code shows and checks.
                    var extendMenuItem = (MenuItem)Commands.Items[0];
                    extendMenuItem.Visibility = Visibility.Visible;
                    extendMenuItem.IsChecked = exStudy.Extended;
                }
                else
                {
                    var extendMenuItem = (MenuItem)Commands.Items[0];
                    extendMenuItem.Visibility = Visibility.Collapsed;
                }

                Commands.IsOpen = true;
                return;
            }

            var cmnStudyEdit = StockChartXView.Resources["cmnEditObject"] as ContextMenu;

            if (cmnStudyEdit == null) return;

            var mnuReset = StockChartXView.Resources["mnuReset"] as MenuItem;
            if (mnuReset != null)
            {
                // Reset is hidden only when no study type is armed and the current art tool is
                // CheckMark.
                mnuReset.Visibility = _studyType == LineStudy.StudyTypeEnum.NONE && _artTool == ArtToolType.CheckMark
                                           ? Visibility.Collapsed
                                           : Visibility.Visible;
            }

            var mnuExtend = StockChartXView.Resources["mnuExtend"] as MenuItem;
            if (mnuExtend != null)
            {
                var exStudy = study as IExtendedLineStudy;

                // Extend starts collapsed and is shown only for an IExtendedLineStudy, with its
                // check mirroring Extended.
                mnuExtend.Visibility = Visibility.Collapsed;
                if (exStudy != null)
                {
                    mnuExtend.Visibility = Visibility.Visible;
                    mnuExtend.IsChecked = exStudy.Extended;
                }
            }

            var mnuAnchor = StockChartXView.Resources["mnuAnchor"] as MenuItem;
            if (mnuAnchor != null && study != null)
            {
                mnuAnchor.IsChecked = study.IsAnchored;
            }

            var mnuCopy = StockChartXView.Resources["mnuCopy"] as MenuItem;
            if (mnuCopy != null)
            {
                if (study != null)
                {
                    mnuCopy.Visibility = Visibility.Visible;
                }
                else
                {
                    mnuCopy.Visibility = Visibility.Collapsed;
                }
            }

            var mnuPaste = StockChartXView.Resources["mnuPaste"] as MenuItem;
            // Paste is shown only for StaticText and only while the clipboard holds text; in every
            // other case it is collapsed.
            if (study is StaticText && mnuPaste != null)
            {
                if (study is StaticText && Clipboard.ContainsText())
                {
                    mnuPaste.Visibility = Visibility.Visible;
                }
                else
                {
                    mnuPaste.Visibility = Visibility.Collapsed;
                }
            }
            else if (mnuPaste != null)
            {
                mnuPaste.Visibility = Visibility.Collapsed;
            }

            // The item states above are set even when no study is selected, but the edit menu
            // itself opens only with one.
            if (study != null)
            {
                cmnStudyEdit.IsOpen = true;
            }

            #endregion
        }

        /// <summary>
        /// Removes the selected drawings. A single selected horizontal group instead hides only its
        /// selected line. Otherwise removal stops if the Matrix check is declined. For Smart Fibo
        /// drawings with trades, only Yes continues; No and Cancel both abort. Undo is then
        /// recorded for the whole set before each study is removed.
        /// </summary>
        private void MenuRemoveOnClick(object sender, RoutedEventArgs routedEventArgs)
        {
            var studies = StockChartX.SelectedObjectsCollection.OfType<LineStudy>().ToList();
            if (studies.Count == 1 && studies.First() is IHorizontalGroup)
            {
                DeleteAutoSupportIndividualLine();
                return;
            }

            if (!AllowedRemoveForMatrix(studies)) return;

            if (LineStudiesContainTrades(studies))
            {
                if (System.Windows.MessageBox.Show(
                    Core.GlobalCore.MainWindow,
                    caption: "Smart Fibo",
                    messageBoxText: "Smart Fibo drawing contain trades, do you want to remove it?",
                    button: MessageBoxButton.YesNoCancel,
                    icon: MessageBoxImage.Question) != System.Windows.MessageBoxResult.Yes)
                {
                    return;
                }
            }

            // Undo tracking runs before any removal, while all the studies are still on the chart.
            TrackUndoRedoRemove(studies);
            foreach (var study in studies)
            {
                StockChartX.RemoveObject(study);
            }

            UpdateAutoSRPToolsButtonState();
        }

        /// <summary>
        /// Returns true at the first AutoABCDUpTool whose AlertID has trades in
        /// SmartFibsTradingManager. Other study types are skipped, and an empty list gives false.
        /// </summary>
        private bool LineStudiesContainTrades(List<LineStudy> lineStudies)
        {
            foreach (LineStudy lineStudy in lineStudies)
            {
                AutoABCDUpTool autoABCDUpTool = lineStudy as AutoABCDUpTool;
                if (autoABCDUpTool != null &&
                    Core.GlobalCore.SmartFibsTradingManager.IsFiboTradesExist(autoABCDUpTool.AlertID))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Lets drawings be removed only with consent when their object alerts drive a Matrix.
        /// Activation alerts are checked first: OK shuts those Matrixes down and allows removal,
        /// and Cancel forbids it. Closing alerts are checked only when no activation alert matched:
        /// OK allows removal and the Matrix keeps running. An empty list, or drawings with no
        /// linked alerts, returns true without asking.
        /// </summary>
        private bool AllowedRemoveForMatrix([NotNull] List<LineStudy> lineStudies)
        {
            if (lineStudies.Count == 0) return true;

            string matrixesSymbols = String.Empty;

            if (LineStudyContainsMatrixAlerts(lineStudies, out matrixesSymbols))
            {
                string message = string.Empty;
                if (lineStudies.Count == 1)
                {
                    message = "This drawing contains an alert that is running a Matrix on symbol {0}. " +
                    "If you remove, Matrix will also be removed.";
                }
                else
                {
                    message = "These drawings contain an alert that is running a Matrix on symbol {0}. " +
                    "If you remove, Matrix will also be removed.";
                }

                if (System.Windows.MessageBox.Show(Core.GlobalCore.MainWindow, 
                    string.Format(message, matrixesSymbols),
                    "Matrix", System.Windows.MessageBoxButton.OKCancel, System.Windows.MessageBoxImage.Asterisk)
                    == System.Windows.MessageBoxResult.OK)
                {
                    // The symbol string is split on commas, so "A,B" shuts down the Matrixes for
                    // both A and B.
                    Core.GlobalCore.GridTradingManager.ShutDownMatrixesForSymbols(matrixesSymbols.Split(',').ToList());
                    return true;
                }

                return false;
            }

            if (this.LineStudyContainsMatrixAlerts(lineStudies, out matrixesSymbols, checkClosingAlert: true))
            {
                string message = string.Empty;
                if (lineStudies.Count == 1)
                {
                    message =
                        "This drawing contains an alert that is running a Matrix on symbol {0}. If you remove, Matrix will not close.";
                }
                else
                {
                    message =
                        "These drawings contain an alert that is running a Matrix on symbol {0}. If you remove, Matrix will not close.";
                }

                // The return value is simply whether the user pressed OK; nothing is shut down on
                // this path.
                return System.Windows.MessageBox.Show(Core.GlobalCore.MainWindow, string.Format(message, matrixesSymbols),
                    "Matrix", System.Windows.MessageBoxButton.OKCancel, System.Windows.MessageBoxImage.Asterisk) ==
                       System.Windows.MessageBoxResult.OK;
            }

            return true;
        }

        /// <summary>
        /// Gathers the IDs of object alerts whose drawing Key matches a Key in the list. It then
        /// asks GridTradingManager which Matrix symbols those IDs drive: closing alerts when
        /// checkClosingAlert is true, activation alerts otherwise. Returns true exactly when that
        /// symbol string is non-empty, and the same string is passed out for the messages.
        /// </summary>
        private bool LineStudyContainsMatrixAlerts(
            [NotNull] List<LineStudy> lineStudies, out string matrixesSymbols, bool checkClosingAlert = false)
        {
            // Matching is by Key, not by reference. Null alerts, alerts without a drawing and null
            // list entries are all skipped.
            List<string> alertIds = Core.GlobalCore.AlertManager.ChartAlerts.Alerts
                .OfType<ObjectBaseAlert>()
                .ToList()
                .Where(_ => _ != null && _.LineStudy != null && lineStudies.Any(x => x != null && x.Key == _.LineStudy.Key))
                .Select(a => a.ID)
                .ToList();

            matrixesSymbols = String.Empty;
            if (checkClosingAlert)
            {
                matrixesSymbols = Core.GlobalCore.GridTradingManager.CheckClosingAlerts(alertIds);
            }
            else
            {
                matrixesSymbols = Core.GlobalCore.GridTradingManager.CheckActivationAlerts(alertIds);
            }

            if (!String.IsNullOrEmpty(matrixesSymbols))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Before the chart deletes an AutoABCDUpTool, SmartFibsTradingManager is told that the
        /// drawing for its AlertID is gone; other studies pass through untouched.
        /// </summary>
        private void ChartOnLineStudyBeforeDelete(object sender, ModulusFE.StockChartX.LineStudyBeforeDeleteEventArgs e)
        {
            AutoABCDUpTool autoABCDUpTool = e.LineStudy as AutoABCDUpTool;
            if(autoABCDUpTool == null) return;

            Core.GlobalCore.SmartFibsTradingManager.FiboDrawingRemoved(autoABCDUpTool.AlertID);
        }

        /// <summary>
        /// For each kind of selected drawing, removes every drawing of that kind on the chart,
        /// apart from objects excluded by key. Ordinary studies are grouped by class and art tools
        /// by ArtTool.Type, so one selected arrow removes all arrows of that type but no other art
        /// tools.
        /// </summary>
        private void MenuRemoveAllOnClick(object sender, RoutedEventArgs e)
        {
            List<LineStudy> studies = StockChartX.SelectedObjectsCollection.OfType<LineStudy>().ToList();

            var ls = StockChartX.LineStudiesCollection.ToList();
            // Keys matching these prefixes or suffixes belong to orders, pending orders, alert
            // lines, predefined values, indicator-drawn objects, ATS arrows, day breaks and
            // economic markers, and are never passed to the removers.
            var studiesForRemove = ls.Where(study =>
                        !study.Key.StartsWith(OrdersLineKeyPrefix) &&
                        !study.Key.StartsWith(PendingOrdersLineKeyPrefix) &&
                        !study.Key.StartsWith(AlertsLineKeyPrefix) &&
                        !study.Key.StartsWith(PredefinedValuesLineKeyPrefix) &&
                        !study.Key.StartsWith("Encapsulation_") &&
                        !study.Key.StartsWith("EncapsulationIndicator_") &&
                        !study.Key.StartsWith("FractalsIndicator_") &&
                        !study.Key.StartsWith("HeikinAshiIndicator_") &&
                        !study.Key.StartsWith("PaintAtTime_") &&
                        !study.Key.EndsWith(AtsArrowSufix) &&
                        !study.Key.EndsWith(DayBreakSuffix) &&
                        !study.Key.EndsWith(EconomicMarkerKeyPrefix) &&
                        !study.Key.StartsWith("IndicatroHorisontalLine"));

            var lineStudies = studiesForRemove.ToList();

            // Nothing happens without a selection or without at least one removable study on the
            // chart.
            if (studies.Count == 0 || lineStudies.Count == 0) return;

            // As in MenuRemoveOnClick, a single selected horizontal group only hides its selected
            // line.
            if (studies.Count == 1 && studies.First() is IHorizontalGroup)
            {
                DeleteAutoSupportIndividualLine();
                return;
            }

            foreach (var type in
                studies.Where(p => !(p is ArtTool)).Select(p => p.GetType()).Distinct())
            {
                RemoveLineStudyByType(type, lineStudies);
            }

            if (studies.Any(p => p is ArtTool))
            {
                foreach (var type in studies.Where(p => p is ArtTool).Select(p => ((ArtTool)p).Type).Distinct())
                {
                    RemoveArrowsType(type, lineStudies);
                }
            }

            UpdateAutoSRPToolsButtonState();
        }

        /// <summary>
        /// Adds an alert on the selected drawing; for a group of horizontal lines, on its selected
        /// line. An alert saved with "Save and Run" is started.
        /// </summary>
        private void MenuAddObjectAlertOnClick(object sender, RoutedEventArgs routedEventArgs)
        {
            // For a horizontal group, the group is swapped for its selected line. If the group has
            // no selected line the result is null and no alert is created.
            LineStudy study = StockChartX.SelectedObjectsCollection.OfType<LineStudy>().LastOrDefault();
            if (study is IHorizontalGroup)
                study = ((IHorizontalGroup)study).GetSelectedItem();
            if (study == null) return;

            ObjectBaseAlert alert = _objectAlertContainer.CreateAndAddAlert(study, Symbol);
            if (alert != null)
                alert.Start();
        }

        /// <summary>
        /// Opens settings for the last selected drawing. While the broker is connected, an active
        /// AutoABCDUpTool gets the tradable Smart Fibs settings instead, and the toolbar property
        /// sync is skipped.
        /// </summary>
        private void MenuEditOnClick(object sender, RoutedEventArgs routedEventArgs)
        {
            LineStudy currentTool = StockChartX.SelectedObjectsCollection
                                               .OfType<LineStudy>().LastOrDefault();

            if (currentTool == null) return;

            if (_core.Broker.CurrentBroker.IsConnected && currentTool is AutoABCDUpTool &&
                ((AutoABCDUpTool)currentTool).IsActive())
            {
                ShowTradableSmartFibsSettings(); 
                return;
            }

            ShowTrackedProperitesWindowForLineStudy(currentTool);
            // After the property window, the toolbar selections are refreshed from the first
            // selected study.
            SetDrawingsProperties();
        }

        /// <summary>
        /// Hides the selected line of the last selected horizontal group through undo tracking
        /// keyed by the group's Key, then forces a redraw so the line disappears.
        /// </summary>
        private void DeleteAutoSupportIndividualLine()
        {
            IHorizontalGroup horizontalGroup = StockChartX.SelectedObjectsCollection
                                               .OfType<IHorizontalGroup>().LastOrDefault();

            if (horizontalGroup == null) return;

            TrackUndoRedoPropertiesAction(horizontalGroup.Key, horizontalGroup.HideSelectedItem);
            RefreshChartForce();
        }

        /// <summary>
        /// Copies the first selected study's stroke pattern and thickness into the toolbar
        /// properties, plus its colour when the stroke is a SolidColorBrush. The thickness is cast
        /// to int, so 1.5 becomes 1. A brush of another kind leaves SelectedColor and
        /// _lastStudyType unchanged.
        /// </summary>
        private void SetDrawingsProperties()
        {
            LineStudy lineStudy = StockChartX.SelectedObjectsCollection.FirstOrDefault(p => p is LineStudy) as
                                  LineStudy;
            if (lineStudy == null)
            {
                return;
            }

            SelectedLinePattern = lineStudy.StrokeType;
            SelectedThickness = (int)lineStudy.StrokeThickness;
            var solidColorBrush = lineStudy.Stroke as SolidColorBrush;
            if (solidColorBrush != null)
            {
                SelectedColor = solidColorBrush.Color;
                // _lastStudyType resets to NONE when no study type is armed or when the selected
                // study's type differs from the last one.
                if (_studyType == LineStudy.StudyTypeEnum.NONE || lineStudy.StudyType != _lastStudyType)
                {
                    _lastStudyType = LineStudy.StudyTypeEnum.NONE;
                }
            }
        }

        #endregion

        #region Other Chart Actions

        /// <summary>
        /// With either flag set, a partial template is applied; with neither, chart indicators are
        /// removed (once loaded) and the whole template is applied. _isLoadingData stays true for
        /// the whole body and is cleared in finally even on an exception. StockChartX.Update runs
        /// only when the body completes without throwing.
        /// </summary>
        public void ApplyChartTemplate(ChartTemplate chartTemplate, bool DoNotApplyIndiators, bool DoNotApplyObjects)
        {
            try
            {
                _isLoadingData = true;

                ChartTemplate template = chartTemplate;

                // A running ATS system is stopped and removed in every branch, before anything is
                // applied.
                StopAndRemoveATSSystem();
                if (DoNotApplyIndiators || DoNotApplyObjects)
                {
                    // Because && binds tighter than ||, this reads: (a template exists and the
                    // chart has no symbol and Interval is 0) or (a template exists and
                    // _applyAllLoadedNotShownTemplate is set). In that case the setter's drawings,
                    // indicators and both AutoABCD lists are copied into the new template, which
                    // is passed without a ChartTemplateItems mask.
                    if (_templateSetter.Template != null && String.IsNullOrEmpty(Symbol) && Interval == 0 ||
                        (_templateSetter.Template != null && _applyAllLoadedNotShownTemplate != null))
                    {
                        template.Drawings = _templateSetter.Template.Drawings;
                        template.Indicators = _templateSetter.Template.Indicators;

                        template.AutoABCDUpTools = _templateSetter.Template.AutoABCDUpTools;
                        template.AutoABCDDownTools = _templateSetter.Template.AutoABCDDownTools;
                        _applyAllLoadedNotShownTemplate = template;
                        _templateSetter.SetTemplateAndStart(template);
                    }
                    else
                    {
                        // Settings are always included. For example, DoNotApplyIndiators true and
                        // DoNotApplyObjects false gives Settings | Drawings.
                        ChartTemplateItems loadSettings = ChartTemplateItems.Settings;

                        if (!DoNotApplyIndiators)
                            loadSettings |= ChartTemplateItems.Indicators;
                        if (!DoNotApplyObjects)
                            loadSettings |= ChartTemplateItems.Drawings;

                        _templateSetter.SetTemplateAndStart(loadSettings, template);
                        _lastStudyType = LineStudy.StudyTypeEnum.NONE;

                        if (!IsVisible)
                        {
                            // Optim065 Save all indicators an drawings so when this window is drawn no need to evaluate indicators and drawings repainting
                            var currentTemplate = new ChartTemplate();
                            // The snapshot is taken after SetTemplateAndStart, so it holds
                            // whatever the chart contains at this point. It replaces the passed
                            // template's drawing, indicator and AutoABCD lists.
                            currentTemplate.GetStockChartTemplate(ChartTemplateItems.Indicators | ChartTemplateItems.Drawings, StockChartX,
                                _indManager.Indicators.ToList(), new RestoreSettings(), null);

                            template.Drawings = currentTemplate.Drawings;
                            template.Indicators = currentTemplate.Indicators;
                            template.AutoABCDUpTools = currentTemplate.AutoABCDUpTools;
                            template.AutoABCDDownTools = currentTemplate.AutoABCDDownTools;

                            _applyAllOptimizedTemplate = template;
                        }
                    }
                }
                else
                {
                    // Existing indicators are removed only once the chart has loaded.
                    if (IsChartLoaded)
                    {
                        _indManager.RemoveAllIndicators();
                    }

                    _templateSetter.SetTemplateAndStart(template);
                }
            }
            finally
            {
                _isLoadingData = false;
            }

            StockChartX.Update();
        }
        #endregion

        #region PatternRecognizer

        /// <summary>
        /// Handles completion of the pattern background worker. The progress bar closes in every
        /// case. The handler then stops on cancellation, on a result that is not a
        /// PatternRecognizer, or when _lastCalculatedPattern has no key list. Otherwise it adds top
        /// and bottom series to panel 0, fills them with nulls, writes each match's bounds and adds
        /// a ranking label. Every series and label key is appended to the pattern's list.
        /// </summary>
        private void BwOnRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs args)
        {
            _progressBar.Close();

            if (args.Cancelled)
            {
                return;
            }

            var result = args.Result as PatternRecognizer;
            if (result == null)
            {
                return;
            }

            var seriesesKeys = _patterns[_lastCalculatedPattern];
            if (seriesesKeys == null)
            {
                return;
            }

            // The pattern name is the file name without its extension: "Wedge.pat" gives "Wedge",
            // so the series are "Top PatternWedge" and "Bottom PatternWedge".
            string nextPattern = Path.GetFileNameWithoutExtension(_lastCalculatedPattern.Path);
            seriesesKeys.Add(StockChartX.AddSeries("Top Pattern" + nextPattern, 0).FullName);

            seriesesKeys.Add(StockChartX.AddSeries("Bottom Pattern" + nextPattern, 0).FullName);

            StockChartX.SeriesColor("Top Pattern" + nextPattern, _lastCalculatedPattern.Color);
            StockChartX.SeriesColor("Bottom Pattern" + nextPattern, _lastCalculatedPattern.Color);

            // Every bar first receives null in both series, so the series span the whole chart and
            // bars outside any match stay empty.
            for (int i = 0; i < StockChartX.RecordCount; i++)
            {
                DateTime candleTime = StockChartX.GetTimestampByIndex(i).Value;

                StockChartX.AppendValue("Top Pattern" + nextPattern, candleTime, null);

                StockChartX.AppendValue("Bottom Pattern" + nextPattern, candleTime, null);
            }

            PatternValue prevPoint = null;

            List<PatternValue> values = result.Results.ToList();
            // diff is how many more results there are than chart bars, and it shifts each match's
            // start. With 1050 results on 1000 bars, diff is 50, and a match at x 200 writes its
            // first bound at bar 251. Fewer results than bars clamp diff to 0.
            int diff = values.Count - StockChartX.RecordCount;
            if (diff < 0)
            {
                diff = 0;
            }

            var counter = 0;
            foreach (PatternValue patternValue in values)
            {
                // A match starting fewer than 5 bars after the last kept match is skipped. Skipped
                // matches do not move prevPoint, so with starts 10, 12, 14 and 16, only 10 and 16
                // are kept.
                if (prevPoint != null &&
                    patternValue.Interval.x - prevPoint.Interval.x < 5) continue;

                prevPoint = patternValue;

                counter++;

                int index = (int)patternValue.Interval.x + diff;

                foreach (PatternBound bound in patternValue.Bound)
                {
                    // index is incremented before each read, so the first bound lands on the bar
                    // after Interval.x + diff, and each later bound on the next bar.
                    index++;
                    DateTime dateTime = StockChartX.GetTimestampByIndex(index).Value;

                    StockChartX.EditValue("Top Pattern" + nextPattern, dateTime, bound.Upper);

                    StockChartX.EditValue("Bottom Pattern" + nextPattern, dateTime, bound.Lower);
                }

                // The ranking is shown as a whole percent, so 0.873 gives "87%". counter counts
                // only kept matches, so labels and their "name + counter + Text" keys are numbered
                // 1, 2, 3 with no gaps.
                var text = StockChartX.AddStaticText(nextPattern +" "+ counter + " ranking: " + Math.Round(patternValue.Ranking * 100, 0) + "%",
                    nextPattern + counter + " Text", SolidColorBrushCache.GetBrush(_lastCalculatedPattern.Color), 10, 0);

                double x = patternValue.Interval.x;
                // The label is anchored at X = the match start without diff and Y = the close at
                // bar Interval.y + 1, with the same point used for both ends.
                double y = (double)StockChartX.GetValue(StockChartX.Symbol + ".close", (int)patternValue.Interval.y + 1);
                text.SetXYValues(x, y, x, y);
                seriesesKeys.Add(nextPattern + counter + " Text");
            }

            // A single light refresh follows all the series edits and labels, instead of one
            // refresh per value.
            RefreshChartLight();

            // _lastCalculatedPattern is cleared only on this success path; the early returns above
            // leave it set.
            _lastCalculatedPattern = null;
        }
        #endregion
    }
}
