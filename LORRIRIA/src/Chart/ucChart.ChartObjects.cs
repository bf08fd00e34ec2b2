/*
 * Handles the chart's drawn objects and overlays: a centered symbol-and-interval watermark, buy,
 * sell and close arrows, horizontal lines for orders, alerts and stop-loss or take-profit levels,
 * and copy and paste of line studies with undo and redo. Calls that can come from other threads
 * check Dispatcher.CheckAccess and re-post themselves to the UI thread. Horizontal lines are found
 * again by key, made of a per-type prefix plus the caller's id, so adding, removing and
 * bulk-clearing must pick the same prefix. The copy and paste methods share _copiedStudy. After
 * each paste that field points at the new object, so repeated pastes step forward from the latest
 * copy.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ModulusFE;
using ModulusFE.LineStudies;
using ModulusFE.PaintObjects;
using LORRIRIA.Auto_Trading_System;
using LORRIRIA.Broker;
using LORRIRIA.Chart.CustomMenu;
using LORRIRIA.Chart.UndoRedo;
using LORRIRIA.Custom_Controls;
using LORRIRIA.DataManager;
using LORRIRIA.GlobalSettings;
using LORRIRIA.Helpers;
using LORRIRIA.Indicators;
using LORRIRIA.Interfaces;
using LORRIRIA.MwiWindows;
using LORRIRIA.TradeScript;
using NLog;

namespace LORRIRIA.Chart
{
    public partial class ucChart : UserControl, IQuoteSubscriber, IMwiChildContent, IChartDataProvider, IAlertDataProvider, INotifyPropertyChanged, IIdleConsumer, IBarsSource
    {
        public event EventHandler SourceSelectionChanged;
        /// <summary>
        /// Bar series exposed to consumers of this chart as a bar source.
        /// </summary>
        public RangeObservableCollection<BarData> Bars { get; set; }
        public event EventHandler OnSourceElementChanged;

        /// <summary>
        /// Builds a new snapshot of Symbol, Periodicity, Interval and BarsAmount on every read, so
        /// changing the returned object does not change the chart.
        /// </summary>
        public ChartSelection SourceSelection
        {
            get
            {
                return new ChartSelection()
                {
                    Symbol = Symbol,
                    Periodicity = Periodicity,
                    Interval = Interval,
                    BarsAmount = BarsAmount
                };
            }
        }
        public DateTime LastQuoteTime { get { return _lastQuoteTime; } }
        public double LastQuotePrice { get { return _lastQuotePrice; } }
        public event EventHandler OnSourceDisconnected;
        public void OnIndicatorsUpdateCallback(AutoTradingAlert alert, List<IndicatorState> aindicators) { }
        /// <summary>
        /// Writes the watermark into the label of panel 0, sets its colour and size, and then
        /// centers it. The SizeChanged handler is removed before it is added so that repeated calls
        /// leave exactly one subscription. When _useWatermark is false the label text is cleared
        /// rather than hidden.
        /// </summary>
        public void ApplyWatermark()
        {
            // With no panels there is no label to draw into.
            if (StockChartX.PanelsCount == 0)
            {
                return;
            }

            ChartPanel panel = StockChartX.GetPanelByIndex(0);

            if (panel == null)
            {
                return;
            }

            panel.SizeChanged -= panel_SizeChanged;
            panel.SizeChanged += panel_SizeChanged;

            TextBlock textBlock = panel.ChartPanelLabel;

            if (textBlock != null)
            {
                textBlock.Foreground = new SolidColorBrush(_watermark);
                textBlock.Text = _useWatermark
                    ? GetWatermarkText()
                    : string.Empty;
                textBlock.FontSize = 60;

                // UpdateLayout runs first so that ActualWidth and ActualHeight reflect the new
                // text and font size before ResizeWatermark centers the label.
                textBlock.UpdateLayout();
                ResizeWatermark();
            }

            RefreshChartForce();
        } 
        /// <summary>
        /// Formats the watermark as "symbol, interval". For example, symbol ABC on Minute
        /// periodicity with Interval 5 gives "ABC, 5 Min", and Hour with Interval 4 gives "ABC, 4
        /// hr". Any other periodicity uses only the first letter of the enum member's name, and
        /// Interval is ignored.
        /// </summary>
        private string GetWatermarkText()
        {
            string symbol = StockChartX.Symbol;
            string interval = string.Empty;
            if (Periodicity == EPeriodicity.Minute)
            {
                interval = string.Format("{0} Min", Interval);
            }
            else if (Periodicity == EPeriodicity.Hour)
            {
                interval = string.Format("{0} hr", Interval);
            }
            else
            {
                interval = Periodicity.ToString().Substring(0, 1);
            }

            return string.Format("{0}, {1}", symbol, interval);
        }

        /// <summary>
        /// Centers the watermark label inside panel 0. For example, a 800x400 panel and a 300x80
        /// label give left 250 and top 160.
        /// </summary>
        private void ResizeWatermark()
        {
            if (StockChartX.PanelsCount == 0)
            {
                return;
            }
            ChartPanel panel = StockChartX.GetPanelByIndex(0);
            TextBlock textBlock = panel.ChartPanelLabel;

            if (textBlock ==  null)
            {
                return;
            }

            // The text can be empty while the watermark is enabled, for example before the first
            // apply. In that case the text is filled in first. ApplyWatermark calls back here, and
            // because the text it writes always contains ", " it is never empty, so the two calls
            // do not recurse again.
            if (_useWatermark && string.IsNullOrEmpty(textBlock.Text))
            {
                ApplyWatermark();
                return;
            }

            // An empty label has nothing to center.
            if (string.IsNullOrEmpty(textBlock.Text))
            {
                return;
            }

            double top = (panel.ActualHeight - textBlock.ActualHeight) / 2;
            double left = (panel.ActualWidth - textBlock.ActualWidth) / 2;

            Canvas.SetTop(textBlock, top);
            Canvas.SetLeft(textBlock, left);
        }

        /// <summary>
        /// Subscribed by ApplyWatermark. Each resize of panel 0 rescales the spread display and
        /// re-centers the watermark.
        /// </summary>
        private void panel_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            ResizeSpread(e.NewSize, e.PreviousSize);
            ResizeWatermark();
        }

        /// <summary>
        /// Raises SelectionChanged and then SourceSelectionChanged, so listeners on either event
        /// learn of a new symbol or period.
        /// </summary>
        protected virtual void OnSelectionChanged()
        {
            if (SelectionChanged != null)
            {
                SelectionChanged(this, EventArgs.Empty);
            }
            if (SourceSelectionChanged != null)
                SourceSelectionChanged(this, EventArgs.Empty);
        }

        protected virtual void OnOrdersDataNeeded()
        {
            // The delegate is copied to a local first so that an unsubscribe between the null
            // check and the call cannot null it out.
            EventHandler handler = OrdersDataNeeded;
            if (handler != null) handler(this, EventArgs.Empty);
        }
        /// <summary>
        /// Places a trading-system marker on the last bar, using colours from the current template.
        /// Buy arrows and close points sit at that bar's low, and sell arrows sit at its high. An
        /// ArtToolType outside these three throws InvalidOperationException.
        /// </summary>
        internal void AddATSSymbol(ArtToolType type, string desc)
        {
            // Nothing is drawn until the chart is loaded and has at least one record, because the
            // marker needs a last bar to attach to.
            if (!IsChartLoaded || StockChartX.RecordCount == 0)
            {
                return;
            }
            // A fresh GUID makes each marker key unique. The shared suffix lets all such markers
            // be recognised by key.
            string key = Guid.NewGuid() + AtsArrowSufix;
            Brush color;
            ArtToolColorType artToolColorType;
            switch (type)
            {
                case ArtToolType.ArrowUp:
                    color = SolidColorBrushCache.GetBrush(LastTemplate.AtsBuyColor);
                    artToolColorType = ArtToolColorType.ArrowUp;
                    break;
                case ArtToolType.ArrowDown:
                    color = SolidColorBrushCache.GetBrush(LastTemplate.AtsSellColor);
                    artToolColorType = ArtToolColorType.GenericArrow;
                    break;
                case ArtToolType.CustomPoint1:
                    color = SolidColorBrushCache.GetBrush(LastTemplate.AtsCloseColor);
                    artToolColorType = ArtToolColorType.CustomArrow1;
                    break;
                default:
                    throw new InvalidOperationException();
            }

            LineStudy ls = StockChartX.CreateArtToolColor(artToolColorType, key, color);
            double? value = StockChartX.GetValue(StockChartX.Symbol + ".high", StockChartX.RecordCount - 1);
            // Markers cannot be selected by the user and are flagged not saveable.
            ls.Selectable = false;
            ls.IsSaveable = false;
            if (!string.IsNullOrEmpty(desc))
            {
                ((ArtToolColor)ls).Tooltip = desc;
            }

            if (!value.HasValue)
            {
                return;
            }

            // The high is read first and replaced by the low for upward and close markers. This
            // puts buy and close arrows below the bar and sell arrows above it.
            if (type == ArtToolType.CustomPoint1 || type == ArtToolType.ArrowUp)
            {
                value = StockChartX.GetValue(StockChartX.Symbol + ".low", StockChartX.RecordCount - 1);
            }

            // Both points use the same record and price, so the marker is anchored at a single
            // spot.
            ls.SetXYValues(StockChartX.RecordCount - 1, value.Value, StockChartX.RecordCount - 1, value.Value);
        }

        /// <summary>
        /// Places a marker on the bar whose timestamp matches date, using the caller's colour.
        /// isDown chooses that bar's low instead of its high. The key starts with arrowPrefix and
        /// "_", so each group of preview markers can be told apart by prefix.
        /// </summary>
        internal void AddPreviewATSSymbol(ArtToolColorType type, bool isDown, DateTime date, string arrowPrefix, Color color, string desc)
        {
            if (!IsChartLoaded || StockChartX.RecordCount == 0)
            {
                return;
            }

            var key = arrowPrefix + "_" + Guid.NewGuid() + AtsArrowSufix;

            LineStudy ls = StockChartX.CreateArtToolColor(type, key, new SolidColorBrush(color));
            ls.Selectable = false;
            ls.IsSaveable = false;

            // GetTimeStampIndex returns -1 when no bar has this time. In that case the marker gets
            // no coordinates.
            int index = StockChartX.GetTimeStampIndex(date);

            if (index == -1)
            {
                return;
            }
            double? value = StockChartX.GetValue(StockChartX.Symbol + ".high", index);
            if (isDown)
            {
                value = StockChartX.GetValue(StockChartX.Symbol + ".low", index);
            }

            if (!value.HasValue)
            {
                return;
            }
            ls.SetXYValues(index, value.Value, index, value.Value);
            if (!string.IsNullOrEmpty(desc))
            {
                ((ArtToolColor)ls).Tooltip = desc;
            }
        }
        /// <summary>
        /// Sets _lastStudyType to the enum value 10000 and then starts applying the Settings part
        /// of the given template through the template setter.
        /// </summary>
        internal void SetChartSettingsTemplate(ChartTemplate template)
        {
            _lastStudyType = (LineStudy.StudyTypeEnum)10000;
            _templateSetter.SetTemplateAndStart(ChartTemplateItems.Settings, template);
        }

        /// <summary>
        /// Tells subscribers that the current bar changed.
        /// </summary>
        private void FireOnBarChanged()
        {
            if (OnSourceElementChanged != null)
                OnSourceElementChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Tells subscribers that this chart stopped being a data source.
        /// </summary>
        private void FireOnDisconnected()
        {
            if (OnSourceDisconnected != null)
                OnSourceDisconnected(this, EventArgs.Empty);
        }

        /// <summary>
        /// Draws a labelled horizontal line at price for an order, alert or predefined level. Each
        /// type can be switched off by its own show flag, and predefined stop-loss and take-profit
        /// levels follow the orders flag. A call from a non-UI thread is re-posted with the same
        /// arguments. The line lands on the given panel, or on _chartPanel when panel is null.
        /// </summary>
        internal void AddOrderHorizontalLine(string id, double price, string text, EHLineType type, ChartPanel panel = null, string alertID = "")
        {
            if (type == EHLineType.Alert && !_showAlerts)
            {
                return;
            }

            if (type == EHLineType.OpenOrder && !_showOrders)
            {
                return;
            }
            if (type == EHLineType.PendingOrder && !_showPendingOrders)
            {
                return;
            }

            if (type == EHLineType.PredefinedStopLossValues && !_showOrders)
            {
                return;
            }

            if (type == EHLineType.PredefinedTakeProfitValues && !_showOrders)
            {
                return;
            }
            int index;
            if (Dispatcher.CheckAccess())
            {
                // _chartPanel is checked only on the UI-thread path. A re-posted call reaches this
                // check once it runs.
                if (_chartPanel == null)
                {
                    return;
                }
                // Defaults for open orders. Stealth and matrix types keep this prefix but change
                // colour or pattern, so they are stored, selected and removed like open-order
                // lines.
                string prefix = OrdersLineKeyPrefix;
                Color lineColor = LastTemplate.OpenOrdersColor;
            LinePattern pattern = LinePattern.Dash;

            switch (type)
            {
                case EHLineType.PendingOrder:
                    prefix = PendingOrdersLineKeyPrefix;
                    lineColor = LastTemplate.PendingOrdersColor;
                    break;
                case EHLineType.PredefinedStopLossValues:
                    prefix = PredefinedValuesLineKeyPrefix;
                    lineColor = LastTemplate.PredefinedStopLoss;
                    pattern = LinePattern.DashThin;
                    break;
                case EHLineType.PredefinedTakeProfitValues:
                    prefix = PredefinedValuesLineKeyPrefix;
                    lineColor = LastTemplate.PredefinedTakeProfit;
                    pattern = LinePattern.DashThin;
                    break;
                case EHLineType.Alert:
                    prefix = AlertsLineKeyPrefix;
                    lineColor = LastTemplate.PriceAlertsColor;
                    pattern = LinePattern.DashThin;
                    break;
                case EHLineType.StealthOrder:
                    lineColor = LastTemplate.PendingOrdersColor;
                    break;
                case EHLineType.MatrixStopLossValue:
                    lineColor = LastTemplate.PredefinedStopLoss;
                    pattern = LinePattern.DashThin;
                    break;
                case EHLineType.MatrixTakeProfitValue:
                    lineColor = LastTemplate.PredefinedTakeProfit;
                    pattern = LinePattern.DashThin;
                    break;

            }

                // A line whose key already exists is not drawn again. Calling twice with the same
                // id and type therefore leaves one line.
                if (StockChartX.LineStudiesCollection.Any(study => study.Key.Equals(prefix + id)))
                {
                    return;
                }

                index = panel == null ? _chartPanel.Index : panel.Index;

                var hl = (HorizontalLine)StockChartX.CreateLineStudy(LineStudy.StudyTypeEnum.HorizontalLine, prefix + id,
                    SolidColorBrushCache.GetBrush(lineColor), index);
                // Only the second Y value carries the price, because a horizontal line is
                // positioned by its price alone.
                hl.SetXYValues(0, 0, 0, price);
                hl.CustomText = text;
                hl.ValuePresenterAlignment = LineStudy.ValuePresenterAlignmentType.Right;
                hl.StrokeType = pattern;

                // Open-order lines cannot be selected. Every other prefix is marked as a price
                // line instead.
                if (prefix.Equals(OrdersLineKeyPrefix))
                {
                    hl.Selectable = false;
                }
                else
                {
                    hl.IsPriceLine = true;
                }
                hl.StrokeThickness = 2;
                // Alert lines record the alert id so the line can be matched back to its alert.
                if (type == EHLineType.Alert)
                {
                    hl.IsAlertAttached = true;
                    hl.AlertID = alertID;
                }
                RefreshChartForce();
            }
            else
            {
                // BeginInvoke queues the same call on the UI thread and returns at once, so the
                // line appears later and not before this method returns.
                Dispatcher.BeginInvoke(
                    new Action(() => AddOrderHorizontalLine(id, price, text, type, panel, alertID)));
            }
        }

        /// <summary>
        /// Removes one line added by AddOrderHorizontalLine. It must rebuild the same prefix:
        /// pending, alert and predefined types get their own prefix, and every other type falls
        /// back to the open-orders prefix. An unknown key returns without refreshing.
        /// </summary>
        internal void RemoveHorizontalLine(string id, EHLineType type)
        {
            if (Dispatcher.CheckAccess())
            {
                string prefix = OrdersLineKeyPrefix;
                if (type == EHLineType.PendingOrder)
                {
                    prefix = PendingOrdersLineKeyPrefix;
                }
                if (type == EHLineType.Alert)
                {
                    prefix = AlertsLineKeyPrefix;
                }
                if (type == EHLineType.PredefinedStopLossValues || type == EHLineType.PredefinedTakeProfitValues)
                {
                    prefix = PredefinedValuesLineKeyPrefix;
                }

                if (!StockChartX.LineStudiesCollection.Any(study => study.Key.Equals(prefix + id)))
                {
                    return;
                }

                StockChartX.RemoveObject(prefix + id);

                RefreshChartForce();
            }
            else
            {
                Dispatcher.BeginInvoke(
                    new Action(() => RemoveHorizontalLine(id, type)));
            }
        }

        /// <summary>
        /// Removes every open-order, pending-order and predefined-value line, found by key prefix.
        /// Alert lines are left in place. The collection is copied with ToList before the loop so
        /// that removals do not change the sequence being enumerated.
        /// </summary>
        internal void RemoveHorizontalLines()
        {
            if (Dispatcher.CheckAccess())
            {
                foreach (
                    LineStudy study in
                        StockChartX.LineStudiesCollection.ToList()
                            .Where(
                                study =>
                                    study.Key.StartsWith(OrdersLineKeyPrefix) ||
                                    study.Key.StartsWith(PendingOrdersLineKeyPrefix) ||
                                    study.Key.StartsWith(PredefinedValuesLineKeyPrefix)))
                {
                    StockChartX.RemoveObject(study.Key);
                }
                RefreshChartForce();
            }
            else
            {
                Dispatcher.BeginInvoke(new Action(RemoveHorizontalLines));
            }
        }

        /// <summary>
        /// The chart's text form is its title.
        /// </summary>
        public override string ToString()
        {
            return GetChartTitle();
        }

        /// <summary>
        /// After a drawing finishes, either clears the active tool or starts the same tool again
        /// when auto-select is on. An enum value of 10000 stops here without drawing. Art tools are
        /// redrawn only when they are not Custom.
        /// </summary>
        private void ContinueDraw()
        {
            if (!_toolsAutoSelect)
            {
                ChangeViewTool(ViewTool.None);
                return;
            }

            if ((int)_studyType == 10000)
            {
                return;
            }
            if (_studyType == LineStudy.StudyTypeEnum.ArtTool)
            {
                if (_artTool != ArtToolType.Custom)
                {
                    DrawArrow(_artTool);
                }
            }
            else
            {
                DrawLineStudy(_studyType);
            }
        }

        /// <summary>
        /// Stores the first selected line study for a later paste and enables the Paste menu item.
        /// Objects that implement IAutoTool are not copied.
        /// </summary>
        private void CopySelectedObject()
        {
            var study =
                StockChartX.SelectedObjectsCollection.FirstOrDefault() as LineStudy;

            if (study == null)
            {
                return;
            }

            if (study is IAutoTool)
            {
                return;
            }

            mnuPaste.IsEnabled = true;

            _copiedStudy = study;
        }

        /// <summary>
        /// Creates a copy of _copiedStudy and records the creation for undo and redo. Free-hand
        /// drawings pass their extra arguments and static text passes its text at creation. Every
        /// other type is created with only its type, stroke and panel.
        /// </summary>
        private void PastSelectedObject()
        {
            RefreshChartForce();

            if (_copiedStudy == null)
            {
                return;
            }

            var key = Guid.NewGuid().ToString();

            LineStudy newStudy = null;
            if (_copiedStudy is FreeHandDraw)
            {
                newStudy = StockChartX.CreateLineStudy(_copiedStudy.StudyType, key, _copiedStudy.Stroke, _copiedStudy.Panel.Index,
                    _copiedStudy.ExtraArgs as object[], false);
            }
            else if (_copiedStudy is StaticText)
            {
                newStudy = StockChartX.CreateLineStudy(_copiedStudy.StudyType, key, _copiedStudy.Stroke, _copiedStudy.Panel.Index,
                    new object[] { ((StaticText)_copiedStudy).Text }, false);
            }
            else
            {
                newStudy = StockChartX.CreateLineStudy(_copiedStudy.StudyType, key, _copiedStudy.Stroke, _copiedStudy.Panel.Index);
            }
            // The price range of the visible bars sets the vertical offset of a paste. For
            // example, a visible high of 110 and low of 100 give a penalty of 0.2. With 200
            // visible records, the copy moves 2 records right and 0.2 down.
            var data = Bars.ToList().GetRange(StockChartX.FirstVisibleRecord, StockChartX.VisibleRecordCount);
            double penalty = (data.Max(p => p.High) - data.Min(p => p.Low)) / 50;

            double x1 = _copiedStudy.X1Value + StockChartX.VisibleRecordCount / 100d;
            double y1 = _copiedStudy.Y1Value - penalty;
            double x2 = _copiedStudy.X2Value + StockChartX.VisibleRecordCount / 100d;
            double y2 = _copiedStudy.Y2Value - penalty;

            // When a mouse position is known, the first point goes to the cursor: the X pixel is
            // turned into a record via GetReverseX plus FirstVisibleRecord, and Y into a price on
            // the study's panel. The second point moves by the same delta, so the shape keeps its
            // size.
            if (_mousePosition.HasValue)
            {
                x1 = StockChartX.GetReverseX(_mousePosition.Value.X) + StockChartX.FirstVisibleRecord;
                y1 = StockChartX.GetPanelByIndex(_copiedStudy.Panel.Index).GetReverseY(_mousePosition.Value.Y);

                x2 = _copiedStudy.X2Value + (x1 - _copiedStudy.X1Value);
                y2 = _copiedStudy.Y2Value + (y1 - _copiedStudy.Y1Value);
            }

            // A trend angle keeps its original second point, whatever offset was used for the
            // first.
            if (_copiedStudy is TrendAngle)
            {
                x2 = _copiedStudy.X2Value;
                y2 = _copiedStudy.Y2Value;
            }

            newStudy.SetXYValues(x1, y1, x2, y2);

            newStudy.Opacity = _copiedStudy.Opacity;
            newStudy.StrokeThickness = _copiedStudy.StrokeThickness;
            newStudy.StrokeType = _copiedStudy.StrokeType;
            newStudy.IsAnchored = _copiedStudy.IsAnchored;

            // Extra points move by the same delta as the first point. For example, a point at (10,
            // 50) with a shift of (+3, -1) becomes (13, 49).
            if (newStudy is IAdditionalLineStudy)
            {
                ((IAdditionalLineStudy)newStudy).AdditionalPoints =
                    ((IAdditionalLineStudy)_copiedStudy).AdditionalPoints.ToList()
                        .Select(point => new Point(point.X + (x1 - _copiedStudy.X1Value), point.Y + (y1 - _copiedStudy.Y1Value)))
                        .ToList();
            }

            if (newStudy is ArtTool)
            {
                newStudy.SetArgs(((ArtTool)_copiedStudy).Type, ((ArtTool)_copiedStudy).ArtType);
            }

            if (newStudy is IShapeAble)
            {
                ((IShapeAble)newStudy).Fill = ((IShapeAble)_copiedStudy).Fill;
            }
            if (newStudy is TrendLine)
            {
                ((TrendLine)newStudy).Extended = ((TrendLine)_copiedStudy).Extended;
            }

            if (newStudy is TrendAngle)
            {
                ((TrendAngle)newStudy).Extended = ((TrendAngle)_copiedStudy).Extended;
            }

            if (newStudy is ParallelLine)
            {
                ((ParallelLine)newStudy).Extended = ((ParallelLine)_copiedStudy).Extended;
            }

            if (newStudy is HorizontalLine)
            {
                ((HorizontalLine)newStudy).ShowPrice = ((HorizontalLine)_copiedStudy).ShowPrice;
            }

            if (newStudy is CustomImage)
            {
                ((CustomImage)newStudy).SetSource(((CustomImage)_copiedStudy).GetSource());
            }

            if (newStudy is IFiboDrawing)
            {
                ((IFiboDrawing)newStudy).Extended = ((IFiboDrawing)_copiedStudy).Extended;
                // Fibonacci numbers and pitchfork levels are rebuilt as new items. Editing the
                // pasted levels then does not change the source object's levels.
                var fibosNumbers = new FibonacciNumbers();

                foreach (FiboNumber temp in ((IFiboDrawing)_copiedStudy).Numbers.ToList())
                {
                    fibosNumbers.Add(new FiboNumber(temp.Show, temp.Number, temp.Color));
                }

                ((IFiboDrawing)newStudy).Numbers = fibosNumbers;
            }
            if (newStudy is AndrewsPitchfork)
            {
                var levels = new PitchforkLevels();

                foreach (
                    PitchforkLevel temp in
                        ((_copiedStudy as AndrewsPitchfork).Levels.ToList()))
                {
                    levels.Add(new PitchforkLevel(temp.Show, temp.Level, temp.Color));
                }

                (newStudy as AndrewsPitchfork).Levels = levels;
            }

            if (newStudy is ITextAble)
            {
                ((ITextAble)newStudy).FontSize = ((ITextAble)_copiedStudy).FontSize;
            }

            if (newStudy is StaticText)
            {
                ((StaticText)newStudy).Text = ((StaticText)_copiedStudy).Text;
                ((StaticText)newStudy).FontSize = ((StaticText)_copiedStudy).FontSize;
                ((StaticText)newStudy).FontFamily = ((StaticText)_copiedStudy).FontFamily;
                ((StaticText)newStudy).FontStyle = ((StaticText)_copiedStudy).FontStyle;
                ((StaticText)newStudy).FontName = ((StaticText)_copiedStudy).FontName;
                ((StaticText)newStudy).FontWeight = ((StaticText)_copiedStudy).FontWeight;
                ((StaticText)newStudy).TextDecoration = ((StaticText)_copiedStudy).TextDecoration;
            }
            else if (newStudy is HorizontalLine)
            {
                var thisStudy = newStudy as HorizontalLine;
                var copiedStudy = _copiedStudy as HorizontalLine;

                if (thisStudy != null && copiedStudy != null)
                {
                    thisStudy.IsStock = copiedStudy.IsStock;
                    thisStudy.FontSize = copiedStudy.FontSize;
                }
            }
            else if (newStudy is VerticalLine)
            {
                ((VerticalLine)newStudy).FontSize = ((VerticalLine)_copiedStudy).FontSize;
            }
            else if (newStudy is ABCDTools)
            {
                var thisStudy = newStudy as ABCDTools;
                var copiedStudy = _copiedStudy as ABCDTools;

                thisStudy.StrokeUp = copiedStudy.StrokeUp;
                thisStudy.StrokeDown = copiedStudy.StrokeDown;
            }
            else if (newStudy is KingsCrown)
            {
                var thisStudy = newStudy as KingsCrown;
                var copiedStudy = _copiedStudy as KingsCrown;

                thisStudy.Stroke2 = copiedStudy.Stroke2;
                thisStudy.Stroke3 = copiedStudy.Stroke3;
            }

            // The copy becomes the selected object, and _copiedStudy then points to it. The next
            // paste is therefore offset from this copy and not from the first original.
            newStudy.Selected = true;
            newStudy.isLineStudyHidden = false;
            newStudy.Update();
            RefreshChartForce();

            _copiedStudy.Selected = false;
            _copiedStudy = newStudy;

            // Custom images use their own undo helper. All other studies share the generic one.
            ICreateUndoRedo createUndoRedo = null;
            if (newStudy is CustomImage)
            {
                createUndoRedo = new CreateUndoRedoCustomImage((CustomImage)newStudy, StockChartX);
            }
            else
            {
                createUndoRedo = new CreateUndoRedoLineStudy(newStudy, StockChartX);
            }
            // The first action re-creates the study and the second deletes it. Both refresh the
            // chart so that undo and redo show up at once.
            _undoRedoManager.TrackChange(() =>
            {
                createUndoRedo.Create();
                RefreshChartLight();
            }, () =>
            {
                createUndoRedo.Delete();
                RefreshChartLight();
            }
            );
        }

        /// <summary>
        /// Pushes current settings to the chart through the template setter, only once the chart is
        /// loaded. Errors are logged and not rethrown.
        /// </summary>
        internal void ForceUpdateSettings()
        {
            try
            {
                if (IsChartLoaded)
                {
                    _templateSetter.ForceUpdateSettings();
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Failed to force update chart settings.", ex);
            }
        }

        private void ParentWindowOnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
        }

        /// <summary>
        /// Checking Extend on the menu asks for the extended state, and unchecking asks for the
        /// unextended state, on the last selected study.
        /// </summary>
        private void MnuExtend_OnChecked(object sender, RoutedEventArgs e)
        {
            var study = StockChartX.SelectedObjectsCollection.OfType<LineStudy>().LastOrDefault();
            ExtendLineStudy(study, false);
        }

        private void MnuExtend_OnUnchecked(object sender, RoutedEventArgs e)
        {
            var study = StockChartX.SelectedObjectsCollection.OfType<LineStudy>().LastOrDefault();
            ExtendLineStudy(study, true);
        }

        /// <summary>
        /// extended is the state the study must be in for a change to happen. The study is toggled
        /// only when it does not already match the menu, so a Checked event on an already-extended
        /// line does nothing. The toggle goes through the undo tracker, keyed by the study's Key.
        /// </summary>
        private void ExtendLineStudy(LineStudy lineStudy, bool extended)
        {
            var line = lineStudy as IExtendedLineStudy;
            if (line != null && line.Extended == extended)
            {
                TrackUndoRedoPropertiesAction(lineStudy.Key, () => { line.Extended = !extended; });
                RefreshChartForce();
            }
        }

        private void MnuAnchor_OnChecked(object sender, RoutedEventArgs e)
        {
            var study = StockChartX.SelectedObjectsCollection.OfType<LineStudy>().LastOrDefault();

            if (study == null)
            {
                return;
            }

            study.IsAnchored = true;
        }

        /// <summary>
        /// Unanchoring also clears AnchorDetails, so stale anchor data does not stay with the
        /// study.
        /// </summary>
        private void MnuAnchor_OnUnchecked(object sender, RoutedEventArgs e)
        {
            var study = StockChartX.SelectedObjectsCollection.OfType<LineStudy>().LastOrDefault();

            if (study == null)
            {
                return;
            }

            study.IsAnchored = false;
            study.AnchorDetails = null;
        }

        /// <summary>
        /// Restores line studies from serialized bytes using the global time offset. The call is
        /// ignored while chart data is still loading.
        /// </summary>
        public void LoadLineStudies(byte[] lineStudies)
        {
            if (_isLoadingData)
            {
                return;
            }

            StockChartX.LoadLineStudies(lineStudies, Core.GlobalCore._deltaTime);
        }

        /// <summary>
        /// Runs its setup on the first Loaded event at which the control has non-zero height. A
        /// zero-height load leaves the handler subscribed so that a later Loaded event can try
        /// again.
        /// </summary>
        private void UcChart_OnLoaded(object sender, RoutedEventArgs e)
        {
            _commandsVM.OnLoaded(SelectedMenuName);
            InvalidateArrange();

            if (ActualHeight.CompareTo(0) == 0)
            {
                return;
            }

            // Unsubscribed here so the loading spinner is shown only once. The chart panel stays
            // collapsed until it is made visible again.
            Loaded -= UcChart_OnLoaded;
            chartPanel.Visibility = Visibility.Collapsed;
            imgChartLoading.Visibility = Visibility.Visible;
            imgChartLoading.AutoStart = true;

            // When a message notice is pending, the flag is set to false and then back to true, so
            // it ends up true.
            if (NotifyNewMessage)
            {
                NotifyNewMessage = false;
                NotifyNewMessage = true;
            }
        }
    }
}
