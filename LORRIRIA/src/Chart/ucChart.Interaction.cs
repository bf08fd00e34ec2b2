/*
 * Handles user interaction on the chart control. A background pattern scan copies chart records
 * into a recognizer and registers the pattern when matches are found. On mouse-up, the style
 * controls are synced from the selected line study, and a dragged price line can change an alert
 * or a broker order once the user confirms. Finished drawings are recorded for undo/redo, and
 * style changes are pushed to the selected object and the in-progress drawing. Selected objects
 * can be linked to charts of other timeframes, and chart data can be exported as CSV rows. Shared
 * flags such as _isObjectSettingsAppling, _fromUndoRedo and the
 * _studyType/_artTool/_currentDrawing drawing state tie these handlers together.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.IO.MemoryMappedFiles;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using JetBrains.Annotations;
using LORRIRIA.Auto_Trading_System;
using LORRIRIA.Broker;
using LORRIRIA.Chart;
using LORRIRIA.Chart.Alerts;
using LORRIRIA.Chart.UndoRedo;
using LORRIRIA.ColorPicker;
using LORRIRIA.CompareSymbolsManager;
using LORRIRIA.CustomControls;
using LORRIRIA.DataManager;
using LORRIRIA.Helpers;
using LORRIRIA.Indicators;
using LORRIRIA.Interfaces;
using LORRIRIA.MwiWindows;
using LORRIRIA.PropertyGrid;
using LORRIRIA.TradeScript;
using ModulusFE;
using ModulusFE.Indicators;
using ModulusFE.APR;
using ModulusFE.LineStudies;
using static ModulusFE.StockChartX;
using Point = System.Windows.Point;

namespace LORRIRIA.Chart
{
    /// <summary>
    /// provides chart object
    /// </summary>
    public partial class ucChart : IQuoteSubscriber, IMwiChildContent, IChartDataProvider, IAlertDataProvider
    {
        /// <summary>
        /// Runs as the background worker's DoWork handler. It does nothing when the argument is not
        /// a Pattern. Otherwise it copies chart records into a PatternRecognizer and scans the
        /// pattern file at pattern.Path. A positive scan result registers the pattern in _patterns
        /// with an empty list, stores it in _lastCalculatedPattern and returns the recognizer
        /// through args.Result. A cancel or a non-positive result sets args.Cancel and leaves
        /// _patterns unchanged.
        /// </summary>
        private void BwOnDoWork([NotNull] object sender, [NotNull] DoWorkEventArgs args)
        {
            var pattern = args.Argument as Pattern;
            if (pattern == null)
            {
                return;
            }

            var stockChartXRecords = new List<Ohlcv>();
            // The progress bar counts copied records first, and the recognizer's progress callback
            // later reuses the same bar for the scan.
            _progressBar.Maximum = StockChartX.RecordCount + 1;

            for (var i = 1; i < StockChartX.RecordCount; i++)
            {
                // Cancellation is checked once per record, so the user can stop a long copy before
                // the recognizer is ever created.
                if (_progressBar.IsCanceled)
                {
                    args.Cancel = true;
                    return;
                }

                // Each value is read from the chart's series named after the symbol plus a field
                // suffix, such as Symbol + ".close". The cast on volume truncates any fractional
                // part, so 1234.9 becomes 1234.
                var record = new Ohlcv
                    {
                        Date = StockChartX.GetTimestampByIndex(i).Value,
                        Open = StockChartX.GetValue(StockChartX.Symbol + ".open", i).Value,
                        High = StockChartX.GetValue(StockChartX.Symbol + ".high", i).Value,
                        Low = StockChartX.GetValue(StockChartX.Symbol + ".low", i).Value,
                        Close = StockChartX.GetValue(StockChartX.Symbol + ".close", i).Value,
                        Volume = (int)StockChartX.GetValue(StockChartX.Symbol + ".volume", i).Value
                    };

                stockChartXRecords.Add(record);
                _progressBar.Value = i;
            }

            var patternRecognizer = new PatternRecognizer();
            // The first progress callback is ignored. The label set just above therefore stays in
            // place until the scan actually reports progress.
            var first = true;
            _progressBar.Label = string.Format("Calculating {0}...", Path.GetFileNameWithoutExtension(pattern.Path));
            patternRecognizer.ProgressCallback += (percent, numDetected) =>
                {
                    if (first)
                    {
                        first = false;
                        return;
                    }

                    // The cancel request is only recorded on args here. Whether the scan itself
                    // stops depends on the recognizer.
                    if (_progressBar.IsCanceled)
                        args.Cancel = true;

                    // Percent is mapped back onto the record-count scale the bar already uses. For
                    // example, 25 percent with 800 records sets the bar to 200.
                    _progressBar.Value = percent/100f*StockChartX.RecordCount;
                    _progressBar.Label = string.Format("Calculating {0}...", Path.GetFileNameWithoutExtension(pattern.Path));
                };

            patternRecognizer.Init();

            patternRecognizer.AppendRecords(stockChartXRecords);

            // The scan result is a status code. -100 means a wrong license key, -1 means no XML
            // definition for the pattern, 0 means nothing was found, and a positive value means
            // success.
            var res = patternRecognizer.Scan(pattern.Path, "{APR-LICENSE-KEY}");

            if (res <= 0)
            {
                // Only the three known codes show a message. Any other non-positive code still
                // cancels the work, but silently.
                switch (res)
                {
                    case -100:
                        MessageBox.Show("Wrong APR license key", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                        break;
                    case -1:
                        MessageBox.Show(
                            string.Format("XML pattern definition for '{0}' not found.", Path.GetFileNameWithoutExtension(pattern.Path)),
                            "Error",
                            MessageBoxButton.OK,
                            MessageBoxImage.Error);
                        break;
                    case 0:
                        MessageBox.Show(
                            string.Format("Pattern '{0}' not found.", Path.GetFileNameWithoutExtension(pattern.Path)),
                            "Info",
                            MessageBoxButton.OK,
                            MessageBoxImage.Information);
                        break;
                }

                args.Cancel = true;
                return;
            }

            // _patterns is locked because it is also used outside this worker thread.
            // Dictionary.Add throws if the same pattern is already registered, so a pattern is
            // scanned into the dictionary only once.
            lock (_patterns)
            {
                _patterns.Add(pattern, new List<string>());
            }
            _lastCalculatedPattern = pattern;

            args.Result = patternRecognizer;
        }

        /// <summary>
        /// Focus is taken only when the chart is not already focused and its parent MWI window is
        /// the selected one. An inactive child window therefore never grabs keyboard input.
        /// </summary>
        private void StockChartXSetFocus(object sender, RoutedEventArgs e)
        {
            if (!StockChartX.IsFocused && ParentWindow != null && ParentWindow.IsSelected)
            {
                StockChartX.Focus();
            }
        }

        /// <summary>
        /// Runs after every left click on the chart. It remembers the clicked panel, clears
        /// RightClickPrice and forces DisableZoomArea back on. It then loads the selected line
        /// study's style into the color, pattern and thickness controls. If a price line was
        /// dragged to a new position, it asks the user whether to apply the new price to the alert
        /// or order behind that line.
        /// </summary>
        private void StockChartX_OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (StockChartX != null)
            {
                _lastClickedChartPanel = StockChartX.CurrentPanel;
            }

            RightClickPrice = null; 
            // hack
            if (!StockChartX.DisableZoomArea)
            {
                StockChartX.DisableZoomArea = true;
            }

            // Only the first LineStudy in the selection is used. Art tools are excluded from the
            // style sync.
            var selectedObj = StockChartX.SelectedObjectsCollection.FirstOrDefault(p => p is LineStudy) as LineStudy;
            if (selectedObj != null && !(selectedObj is ArtTool))
            {
                // While this flag is set, the OnSelectedObject...Changed handlers below return
                // early. Setting SelectedColor, SelectedLinePattern and SelectedThickness here
                // therefore neither writes back to the object nor records an undo step.
                _isObjectSettingsAppling = true;

                var stroke = selectedObj.Stroke as SolidColorBrush;
                if (stroke != null)
                {
                    SelectedColor = stroke.Color;
                    if (_studyType == LineStudy.StudyTypeEnum.None || selectedObj.StudyType != _lastStudyType)
                    {
                        _lastStudyType = LineStudy.StudyTypeEnum.None;
                    }
                }

                SelectedLinePattern = selectedObj.StrokeType;
                // The cast truncates a fractional thickness, so 2.5 is shown as 2.
                SelectedThickness = (int)selectedObj.StrokeThickness;

                _isObjectSettingsAppling = false;
            }

            if (_studyType == LineStudy.StudyTypeEnum.None)
            {
                StockChartX.Focus();
            }

            var priceLine = selectedObj as HorizontalLine;
            // Only horizontal lines marked as price lines and moved since the last check reach the
            // edit logic. IsPositionChanged is reset at once, so a later click on the same line
            // does not ask again.
            if (priceLine != null && priceLine.IsPriceLine)
            {
                if (priceLine.IsPositionChanged)
                {
                    priceLine.IsPositionChanged = false;

                    double newPrice = priceLine.Y2Value;

                    // For alert lines, the key is the alert prefix followed by a line-study id.
                    // The id is looked up first in the indicator alert container and then in the
                    // core alert manager.
                    if (priceLine.Key.StartsWith(ucChart.AlertsLineKeyPrefix, StringComparison.InvariantCultureIgnoreCase))
                    {
                        priceLine.Selected = false;

                        var id = priceLine.Key.Replace(ucChart.AlertsLineKeyPrefix, string.Empty);
                        var alert = _indicatorAlertContainer.Alerts.FirstOrDefault(p => p.Tag.LineStudyIdToPrice.Keys.Contains(id)) ??
                                    _core.AlertManager.Alerts.FirstOrDefault(p => p.Tag.LineStudyIdToPrice.Keys.Contains(id));
                        if (alert == null)
                        {
                            return;
                        }

                        // On Yes, the alert is stopped, edited with the new price and restarted.
                        // On No, the line is moved back to the price stored for that id. Both
                        // paths return, so alert lines never fall through to the order handling
                        // below.
                        var result = MessageBox.Show(_core.MainWindow, string.Format("Change alert '{0}' price to {1}?", alert.Name, newPrice.ToString("0.00000")), "Question", MessageBoxButton.YesNo);

                        var kvp = alert.Tag.LineStudyIdToPrice.FirstOrDefault(p => p.Key.Equals(id, StringComparison.InvariantCultureIgnoreCase));
                        if (kvp.Key == null)
                        {
                            return;
                        }

                        if (result == MessageBoxResult.Yes)
                        {
                            alert.Stop();
                            IndicatorsAlertsContainer.EditAlert(alert, kvp, newPrice);
                            alert.Start();
                        }
                        else
                        {
                            priceLine.SetXYValues(priceLine.X1Value, kvp.Value, priceLine.X2Value, kvp.Value);
                        }

                        return;
                    }

                    // For order lines, the key is split on '_'. The second segment is compared,
                    // ignoring case, with each order's Ticket as text. A key with fewer than two
                    // segments, or a ticket with no matching order, ends the handler.
                    var orderData = priceLine.Key.Split('_');
                    if (orderData.Length < 2)
                    {
                        return;
                    }

                    var order = _core.Broker.CurrentBroker.Orders.FirstOrDefault(p => p.Ticket.ToString().Equals(orderData[1], StringComparison.InvariantCultureIgnoreCase));
                    if (order == null)
                    {
                        return;
                    }

                    // Predefined-value lines need a third key segment. The value "SL" edits the
                    // stop loss, and any other value is treated as take profit.
                    if (priceLine.Key.StartsWith(ucChart.PredefinedValuesLineKeyPrefix, StringComparison.InvariantCultureIgnoreCase) && orderData.Length > 2)
                    {
                        // The request is built on a field-by-field copy of the order. The broker's
                        // own order object is not changed before the user confirms.
                        var o = new Order
                        {
                            Type = order.Type, Side = order.Side, Ticket = order.Ticket,
                            BrokerID = order.BrokerID, Rate = order.Rate, SL = order.SL, TP = order.TP,
                            Expiration = order.Expiration, Symbol = order.Symbol
                        };
                        if (orderData[2].Equals("SL", StringComparison.InvariantCultureIgnoreCase))
                        {
                            priceLine.Selected = false;
                            // The line is first moved back to the current SL. The dragged price
                            // only takes effect if the confirmed ModifyOrder call succeeds with
                            // the broker.
                            priceLine.SetXYValues(priceLine.X1Value, order.SL, priceLine.X2Value, order.SL);

                            if (MessageBox.Show(_core.MainWindow, string.Format("Change order #{0} SL value to ${1}?", order.Ticket, newPrice.ToString("0.00000")), "Question", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                            {
                                o.SL = newPrice;

                                // ModifyOrder is queued on the thread pool, so a slow broker call
                                // does not block the UI thread.
                                ThreadPool.QueueUserWorkItem(state => _core.Broker.CurrentBroker.ModifyOrder(o));
                            }
                        }
                        else
                        {
                            priceLine.Selected = false;
                            priceLine.SetXYValues(priceLine.X1Value, order.TP, priceLine.X2Value, order.TP);

                            if (MessageBox.Show(_core.MainWindow, string.Format("Change order #{0} TP value to ${1}?", order.Ticket, newPrice.ToString("0.00000")), "Question", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                            {
                                o.TP = newPrice;

                                ThreadPool.QueueUserWorkItem(state => _core.Broker.CurrentBroker.ModifyOrder(o));
                            }
                        }
                    }
                    else if (priceLine.Key.StartsWith(ucChart.PendingOrdersLineKeyPrefix, StringComparison.InvariantCultureIgnoreCase))
                    {
                        priceLine.Selected = false;
                        // Pending-order lines move the order's entry rate. The same pattern
                        // applies: snap back first, then send the new Rate on a pool thread after
                        // Yes.
                        priceLine.SetXYValues(priceLine.X1Value, order.Rate, priceLine.X2Value, order.Rate);

                        if (MessageBox.Show(_core.MainWindow, string.Format("Change order #{0} rate value to ${1}?", order.Ticket, newPrice.ToString("0.00000")), "Question", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                        {
                            ThreadPool.QueueUserWorkItem(state => _core.Broker.CurrentBroker.ModifyOrder(new Order
                            {
                                Type = order.Type,
                                Side = order.Side,
                                Ticket = order.Ticket,
                                BrokerID = order.BrokerID,
                                Rate = newPrice,
                                SL = order.SL,
                                TP = order.TP,
                                Expiration = order.Expiration,
                                Symbol = order.Symbol
                            }));
                        }
                    }
                }
            }
        }

        private void CbSymbols_OnKeyDown(object sender, KeyEventArgs e)
        {
        }

        /// <summary>
        /// Runs when a drawing finishes, whether complete or partial. It focuses the chart, clears
        /// every selection and resets the drawing state if the drawing was canceled. It returns if
        /// the study never made it into LineStudiesCollection. Otherwise it records the creation
        /// for undo, selects the new study and redraws.
        /// </summary>
        private void CurrentDrawingDecorator_OnUserPartialOrFullDrawingCompleted(object sender, PartialOrFullDrawingCompleteEventArgs e)
        {
            StockChartX.Focus();

            foreach (var ls in StockChartX.LineStudiesCollection)
            {
                ls.Selected = false;
            }

            if (e.IsCanceled)
            {
                _currentDrawing = null;
                _artTool = ArtToolType.None;
                _studyType = LineStudy.StudyTypeEnum.None;
            }

            // A canceled or rejected drawing is usually absent from the collection. In that case
            // no undo step is recorded.
            if (!StockChartX.LineStudiesCollection.Contains(e.LineStudy))
            {
                return;
            }

            TrackLineStudyComplete(e.LineStudy);

            e.LineStudy.Selected = true;

            RefreshChartForce();

            // With auto-select on, the new object takes the current color, pattern and thickness,
            // and ContinueDraw keeps the same tool active for the next object. Without
            // auto-select, the drawing state is cleared below after one object.
            if (_toolsAutoSelect && !e.IsCanceled)
            {
                if (e.LineStudy != null && !(e.LineStudy is ArtTool))
                {
                    // The flag keeps the style-change handlers from treating this assignment as a
                    // user edit.
                    _isObjectSettingsAppling = true;
                    ((LineStudy)e.LineStudy).Stroke = SolidColorBrushCache.GetBrush(SelectedColor);
                    if (_studyType == LineStudy.StudyTypeEnum.None || e.LineStudy.StudyType != _lastStudyType)
                    {
                        _lastStudyType = LineStudy.StudyTypeEnum.None;
                    }

                    ((LineStudy)e.LineStudy).StrokeType = SelectedLinePattern;
                    ((LineStudy)e.LineStudy).StrokeThickness = SelectedThickness;
                    _isObjectSettingsAppling = false;
                }

                ContinueDraw();
            }

            if (!_toolsAutoSelect)
            {
                _currentDrawing = null;
                _artTool = ArtToolType.None;
                _studyType = LineStudy.StudyTypeEnum.None;
            }
        }

        private void StockChartXOnUserDrawingStarting(object sender, UserDrawingCompleteEventArgs e)
        {
            // _isUserDraw is true only between the drawing-starting and drawing-complete events.
            _isUserDraw = true;
        }

        private void StockChartXOnUserDrawingComplete(object sender, UserDrawingCompleteEventArgs e)
        {
            _isUserDraw = false;
        }

        /// <summary>
        /// Records an undo/redo pair for a bool property looked up by name through reflection. Redo
        /// sets value and undo sets its negation. GetProperty finds only public properties, so
        /// propertyName must name a public bool property of this control. _fromUndoRedo is true
        /// during the set, so the property's setter can avoid recording a second change.
        /// </summary>
        private void TrackBoolableProperties([NotNull] string propertyName, bool value)
        {
            _undoRedoManager.TrackChange(
                () =>
                {
                    _fromUndoRedo = true;
                    GetType().GetProperty(propertyName).SetValue(this, value, null);
                    _fromUndoRedo = false;
                }, 
                () =>
                {
                    _fromUndoRedo = true;
                    GetType().GetProperty(propertyName).SetValue(this, !value, null);
                    _fromUndoRedo = false;
                });
        }

        /// <summary>
        /// Picks the undo/redo wrapper from the runtime type, with ArtTool and CustomImage checked
        /// before the general LineStudy case. Redo re-creates the object and undo deletes it. Both
        /// follow with a light refresh. A null study records nothing.
        /// </summary>
        private void TrackLineStudyComplete(LineStudy lineStudy)
        {
            if (lineStudy is ArtTool)
            {
                var artTool = lineStudy as ArtTool;
                var undoRedoArtTool = new CreateUndoRedoArtTool(artTool, StockChartX);
                _undoRedoManager.TrackChange(
                    () =>
                    {
                        undoRedoArtTool.Create();
                        RefreshChartLight();
                    },
                    () =>
                    {
                        undoRedoArtTool.Delete();
                        RefreshChartLight();
                    });
            }
            else if (lineStudy is CustomImage)
            {
                var image = lineStudy as CustomImage;
                var undoRedoCustomImage = new CreateUndoRedoCustomImage(image, StockChartX);
                _undoRedoManager.TrackChange(
                    () =>
                    {
                        undoRedoCustomImage.Create();
                        RefreshChartLight();
                    },
                    () =>
                    {
                        undoRedoCustomImage.Delete();
                        RefreshChartLight();
                    });
            }
            else if (lineStudy != null)
            {
                var undoRedoLineStudy = new CreateUndoRedoLineStudy(lineStudy, StockChartX);
                _undoRedoManager.TrackChange(
                    () =>
                    {
                        undoRedoLineStudy.Create();
                        RefreshChartLight();
                    },
                    () =>
                    {
                        undoRedoLineStudy.Delete();
                        RefreshChartLight();
                    });
            }
        }
        
        private bool ResetCursor_CanReset(object sender)
        {
            // Cursor resets are never refused.
            return true;
        }

        private void MnuCopy_OnClick(object sender, RoutedEventArgs e)
        {
            CopySelectedObject();
        }

        private void MnuPast_OnClick(object sender, RoutedEventArgs e)
        {
            PastSelectedObject();
        }

        /// <summary>
        /// In art-tool mode, the in-progress drawing is canceled and restarted with DrawArrow, so
        /// the new style takes effect right away. Other drawing modes apply the style through
        /// ApplyCurrentDrawingStyleSettings, and with no active study type nothing happens.
        /// </summary>
        private void OnSelectedObjectStyleChanged()
        {
            if (_studyType == LineStudy.StudyTypeEnum.ArtTool)
            {
                StockChartX.CancelDrawing();
                if (_artTool != ArtToolType.None)
                {
                    DrawArrow(_artTool);
                }
            }
            else if (_studyType != LineStudy.StudyTypeEnum.None)
            {
                ApplyCurrentDrawingStyleSettings();
            }
        }

        /// <summary>
        /// Applies SelectedThickness to the first selected line study as an undoable action keyed
        /// by the object's Key, then redraws. The value also goes to _currentDrawing, so an object
        /// being drawn picks it up. Nothing happens while _isObjectSettingsAppling is set, which
        /// prevents loops when the controls are being filled from an object.
        /// </summary>
        private void OnSelectedObjectStrokeThicknessChanged()
        {
            if (StockChartX != null && !_isObjectSettingsAppling)
            {
                var selectedObj = StockChartX.SelectedObjectsCollection.FirstOrDefault(p => p is LineStudy) as LineStudy;
                if (selectedObj != null)
                {
                    TrackUndoRedoPropertiesAction(selectedObj.Key, () =>
                    {
                        selectedObj.StrokeThickness = SelectedThickness;
                        selectedObj.Update();
                        selectedObj.Reset();
                    });

                    var undoRedo = new PropertiesUndoRedo(selectedObj.Key, StockChartX);
                    undoRedo.SaveOldProperties();

                    RefreshChartLight();
                }

                if (_currentDrawing != null)
                {
                    _currentDrawing.StrokeThickness = SelectedThickness;
                }
            }
        }

        /// <summary>
        /// Same flow as the thickness handler, applied to SelectedLinePattern.
        /// </summary>
        private void OnSelectedObjectStrokeTypeChanged()
        {
            if (StockChartX != null && !_isObjectSettingsAppling)
            {
                var selectedObj = StockChartX.SelectedObjectsCollection.FirstOrDefault(p => p is LineStudy) as LineStudy;
                if (selectedObj != null)
                {
                    TrackUndoRedoPropertiesAction(selectedObj.Key, () =>
                    {
                        selectedObj.StrokeType = SelectedLinePattern;
                        selectedObj.Update();
                        selectedObj.Reset();
                    });

                    var undoRedo = new PropertiesUndoRedo(selectedObj.Key, StockChartX);
                    undoRedo.SaveOldProperties();

                    RefreshChartLight();
                }

                if (_currentDrawing != null)
                {
                    _currentDrawing.StrokeType = SelectedLinePattern;
                }
            }
        }

        /// <summary>
        /// Same flow for color. The selected object gets a cached brush, while the in-progress
        /// drawing gets a new SolidColorBrush.
        /// </summary>
        private void OnSelectedObjectColorChanged()
        {
            if (StockChartX != null && !_isObjectSettingsAppling)
            {
                var selectedObj = StockChartX.SelectedObjectsCollection.FirstOrDefault(p => p is LineStudy) as LineStudy;
                if (selectedObj != null)
                {
                    TrackUndoRedoPropertiesAction(selectedObj.Key, () =>
                    {
                        selectedObj.Stroke = SolidColorBrushCache.GetBrush(SelectedColor);
                        selectedObj.Update();
                        selectedObj.Reset();
                    });

                    var undoRedo = new PropertiesUndoRedo(selectedObj.Key, StockChartX);
                    undoRedo.SaveOldProperties();

                    RefreshChartLight();
                }

                if (_currentDrawing != null)
                {
                    _currentDrawing.Stroke = new SolidColorBrush(SelectedColor);
                }
            }
        }

        private void mnuShowEventMarkers_Click(object sender, RoutedEventArgs e)
        {
            ShowEventsMarkers = !ShowEventsMarkers;
        }

        private void mnuShowPostMarket_Click(object sender, RoutedEventArgs e)
        {
            ShowPrePostMarket = !ShowPrePostMarket;
        }

        private void mnuSpreadInfo_Click(object sender, RoutedEventArgs e)
        {
            ShowSpreadInfo = !ShowSpreadInfo;
        }

        private void ShowOrdersInfo_OnClick(object sender, RoutedEventArgs e)
        {
            ShowOrdersTable = !ShowOrdersTable;
        }

        private void RunNeuralNetworkMenuItem_OnClick(object sender, RoutedEventArgs e)
        {
            OpenNeuralNetworkSetup();
        }

        private void MnuLinkAllTFObject_OnClick(object sender, RoutedEventArgs e)
        {
            // A predicate that is always true sends the link to every other chart window.
            LinkObjects(chart => true);
        }

        private void MnuLinkObjectHigherTF_OnClick(object sender, RoutedEventArgs e)
        {
            var timeframe = LORRIRIA.Interfaces.Converters.TimeFrameToTimeSpan(this.Periodicity, this.Interval);
            // The comparison is strict. A chart with the same timeframe as this one is excluded,
            // while a 4-hour chart qualifies when this chart is 1 hour.
            Func<ucChart, bool> predicate = (chart) => LORRIRIA.Interfaces.Converters.TimeFrameToTimeSpan(chart.Periodicity, chart.Interval) > timeframe;

            LinkObjects(predicate);
        }

        private void MnuLinkObjectLowerTF_OnClick(object sender, RoutedEventArgs e)
        {
            var timeframe = LORRIRIA.Interfaces.Converters.TimeFrameToTimeSpan(this.Periodicity, this.Interval);
            // Mirror of the higher-timeframe case. For this 1-hour chart, a 15-minute chart
            // qualifies and another 1-hour chart does not.
            Func<ucChart, bool> predicate = (chart) => LORRIRIA.Interfaces.Converters.TimeFrameToTimeSpan(chart.Periodicity, chart.Interval) < timeframe;

            LinkObjects(predicate);
        }

        /// <summary>
        /// Serializes the most recently selected line study and passes it to the main window. The
        /// main window forwards it to the chart windows that match predicate. With nothing
        /// selected, the method returns without doing anything.
        /// </summary>
        private void LinkObjects(Func<ucChart, bool> predicate)
        {
            var selectedObject = StockChartX.SelectedObjectsCollection.OfType<LineStudy>().LastOrDefault();
            if (selectedObject == null)
            {
                return;
            }

            var timeframe = LORRIRIA.Interfaces.Converters.TimeFrameToTimeSpan(this.Periodicity, this.Interval);

            //if the object is not linked yet
            if (!selectedObject.IsAnchored)
            {
                var anchorDetails = new AnchorDetails();
                if (!anchorDetails.ObtainDetailsFrom(this.StockChartX, selectedObject, timeframe))
                {
                    // We shouldnt ever end up here, but if so, theres a problem with how the chart relates to the object
                    MessageBox.Show("Cannot link object");
                    return;
                }

                selectedObject.SaveableTags[LinkObjectTagKey] = anchorDetails.FormattedDetails;
            }
            //Save lines and send ROOT drawing to link to: other MWI Windows.

            var source = StockChartX.SaveLineStudies(timeframe, study => study == selectedObject);

            //Cleanup link tag - might cause units tacking us back to the parent to malfunction.
            selectedObject.SaveableTags.Remove(LinkObjectTagKey);

            _core.MainWindow.PropagateLinkObjects(this, source, predicate);
        }

        /// <summary>
        /// Delivers CSV content of chart
        /// </summary>
        /// <param name="progress">Reports progress</param>
        /// <returns>result dictinoary with cnntent</returns>
        private Dictionary<int, List<string>> GetCSVText([NotNull] IProgressWorker progress)
        {
            var indicators = StockChartX.IndicatorsCollection.ToList();

            var results = new Dictionary<int, List<string>>();

            var header = new List<string> { "Time", Symbol + ".open", Symbol + ".high", Symbol + ".low", Symbol + ".close" };
            header.AddRange(indicators.Select(indicator => indicator.Name));
            results.Add(0, header);

            const string format = "0.00000";
            var formatProvider = CultureInfo.InvariantCulture;

            lock (Bars)
            {
                for (var i = 0; i < Bars.Count; i++)
                {
                    var bar = Bars[i];

                    var lineParts = new List<string>()
                        {
                            bar.Date.ToString(formatProvider),
                            bar.Open.ToString(format, formatProvider),
                            bar.High.ToString(format, formatProvider),
                            bar.Low.ToString(format, formatProvider),
                            bar.Close.ToString(format, formatProvider)
                        };

                    // getting indicator values
                    foreach (var indicator in indicators)
                    {
                        double? indicatorValue = null;
                        // Indicator values are matched to bars by position. An indicator with
                        // fewer values than bars writes "NaN". For example, with 3 bars and 2
                        // values, the third row gets NaN.
                        if (indicator.AllValues.Count() > i)
                        {
                            indicatorValue = indicator.AllValues.ElementAt(i);
                        }

                        lineParts.Add(indicatorValue.HasValue ? indicatorValue.Value.ToString(format, formatProvider) : "NaN");
                    }

                    // The counter shown is the zero-based bar index, so the last message reads
                    // N-1/N.
                    progress.SetAdditionalInfo(string.Format("Parse chart records {0}/{1}", i, Bars.Count));
                    results.Add(i + 1, lineParts);
                }
            }

            return results;
        }

        private void ShowCompareWindow()
        {
            // The dialog opens only when a compare-symbols manager has been created.
            if (_compareSymbolsManager != null)
            {
                _compareSymbolsManager.ShowDialog();
            }
        }
    }
}
