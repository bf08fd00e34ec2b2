/*
 * Provides the shared engine for alerts bound to a chart line study: trend lines, horizontal and
 * vertical lines, parallel channels, ellipses and rectangles. Each quote, or each indicator value
 * when IsIndicatorSource is set, goes through ProcessNewValue. That method checks whether the
 * value's date falls inside the study's time span, works out the line value or a shape context at
 * that bar, and passes it to the subclass's OnNewValue, which decides whether to call OnAlert.
 * InternalStart finds the chart, the study (by matching AlertID to LineID) and the optional
 * indicator, and subscribes to drag events. Stop and Pause unsubscribe and clear the remembered
 * previous quote and line positions that ProcessNewValue uses for its crossing test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows;
using System.Windows.Threading;
using LORRIRIA.Helpers;
using LORRIRIA.Indicators;
using ModulusFE;
using ModulusFE.LineStudies;
using static ModulusFE.StockChartX;
using Point = System.Windows.Point;
using Rectangle = ModulusFE.LineStudies.Rectangle;
using Vector = LORRIRIA.Helpers.Vector;

namespace LORRIRIA.Chart.Alerts.ObjectAlerts
{
    [DataContract(Name = "TrendLineBaseAlert")]
    public abstract class ObjectBaseAlert : Alert
    {
        #region Fields

        /// <summary>
        /// The last price seen, passed as previousValue to OnNewValue. It is null after start, stop
        /// or pause, and it keeps updating even while evaluation is suppressed.
        /// </summary>
        private double? _previousValue;

        /// <summary>
        /// True between drag start and drag end of this alert's own study; while it is true, values
        /// are remembered but not evaluated.
        /// </summary>
        private bool _isDragging;


        private LineStudy _lineStudy;

        /// <summary>
        /// Supplies the indicator manager, the chart time frame, the last quote time and the
        /// dispatcher used for pixel conversions.
        /// </summary>
        public ChartContext Context;

        /// <summary>
        /// Series name of the source indicator; it is serialized so InternalStart can look the
        /// indicator up again, and the Indicator setter keeps it in sync.
        /// </summary>
        [DataMember]
        public string IndicatorKey;

        /// <summary>
        /// Date index, date and price of the previous evaluated quote, used with the previous line
        /// endpoints for the crossing test.
        /// </summary>
        private double? _prevDateIndex;
        private DateTime? _prevDate;
        private double? _prevPrice;

        private CustomIndicator _indicator;

        /// <summary>
        /// Endpoints of the study's main line as they were on the previous evaluated quote.
        /// </summary>
        private Vector _prevLine11;
        private Vector _prevLine12;

        /// <summary>
        /// Endpoints of the second channel line on the previous quote; these are null unless the
        /// study is a ParallelLine.
        /// </summary>
        private Vector _prevLine21;
        private Vector _prevLine22;

        private string _lineId;
        #endregion Fields


        #region Properties
        public double TriggerPrice { get; set; }

        public double TriggeredPrice { get; set; }

        public IChart Chart { get; set; }

        /// <summary>
        /// The setter keeps LineID equal to the study's AlertID, clears it to empty on null, and
        /// raises LineStudyChanged on every assignment, even when the same study is assigned again.
        /// </summary>
        public LineStudy LineStudy
        {
            get { return _lineStudy; }
            set
            {
                if (value == null)
                {
                    LineID = String.Empty;
                }
                _lineStudy = value;

                if (_lineStudy != null)
                {
                    LineID = _lineStudy.AlertID;
                }

                OnLineStudyChanged();
            }
        }

        public event EventHandler LineStudyChanged;

        /// <summary>
        /// Serialized link to the study; UpdateLineStudy uses it to find the study again in the
        /// chart's collection.
        /// </summary>
        [DataMember]
        public string LineID { get; set; }

        [DataMember]
        public bool IsIndicatorSource { get; set; }

        public CustomIndicator Indicator
        {
            get { return _indicator; }
            // A non-null value has its WrappedIndicator cast to Series, and that series name
            // becomes the IndicatorKey.
            set
            {
                _indicator = value;
                if (value == null)
                {
                    IndicatorKey = null;
                    return;
                }
                IndicatorKey = ((Series)value.WrappedIndicator).Name;
            }
        }

        #endregion



        internal ObjectBaseAlert()
        {
            // LineID starts empty rather than null.
            LineID = string.Empty;
        }

        /// <summary>
        /// The checks run in order, and the first failure stores a message in _startErrorMessage
        /// and returns false, leaving the remaining setup undone.
        /// </summary>
        protected override bool InternalStart()
        {
            if (!base.InternalStart())
            {
                return false;
            }

            if (Chart == null)
            {
                _startErrorMessage = "Source for symbol is undefined";
                return false;
            }

            if (LineStudy == null)
            {
                // Lazily resolves the study from LineID, for example after deserialization when
                // only LineID is known.
                UpdateLineStudy();
            }

            if (LineStudy == null)
            {
                _startErrorMessage = "Line study is undefined";
                return false;
            }

            if (IsIndicatorSource)
            {
                if (String.IsNullOrEmpty(IndicatorKey))
                {
                    _startErrorMessage = "Unknown indicator key";
                    return false;
                }

                CustomIndicator ind = Context.IndicatorManager.GetIndicatorByName(IndicatorKey);
                if (ind == null)
                {
                    _startErrorMessage = "Can not find indicator";
                    return false;
                }

                // Replaces the indicator with the live instance and feeds its calculations into
                // ProcessNewValue.
                Indicator = ind;
                Indicator.Calculated += IndicatorOnCalculated;
            }



            // Removing the handlers before adding them leaves exactly one subscription of each
            // drag handler, even if start runs again without a stop.
            Chart.DragDropStarted -= ChartOnDragDropStarted;
            Chart.DragDropEnded -= ChartOnDragDropEnded;

            Chart.DragDropStarted += ChartOnDragDropStarted;
            Chart.DragDropEnded += ChartOnDragDropEnded;

            // Clears the history so the first value after starting is not compared with data from
            // an earlier run.
            _previousValue = null;
            _prevDate = new DateTime?();
            _prevDateIndex = new double?();
            _prevPrice = new double?();

            return true;
        }

        /// <summary>
        /// Only drags of the study carrying this alert's LineID affect the flag.
        /// </summary>
        private void ChartOnDragDropStarted(object sender, DragDropLineStudyEventArgs e)
        {
            if (e.LineStudy != null && e.LineStudy.AlertID == LineID)
            {
                _isDragging = true;
            }
        }

        private void ChartOnDragDropEnded(object sender, DragDropLineStudyEventArgs e)
        {
            if (e.LineStudy != null && e.LineStudy.AlertID == LineID)
            {
                _isDragging = false;
            }
        }

        public override void Stop()
        {
            // Stop and Pause perform the same teardown: they clear the history and detach from the
            // indicator and the chart.
            base.Stop();

            _previousValue = null;

            _prevDate = new DateTime?();
            _prevDateIndex = new double?();
            _prevPrice = new double?();

            if (Indicator != null)
            {
                Indicator.Calculated -= IndicatorOnCalculated;
            }

            if (Chart != null)
            {
                Chart.DragDropStarted -= ChartOnDragDropStarted;
                Chart.DragDropEnded -= ChartOnDragDropEnded;
            }
        }

        public override void Pause()
        {
            base.Pause();

            _previousValue = null;

            _prevDate = new DateTime?();
            _prevDateIndex = new double?();
            _prevPrice = new double?();

            if (Indicator != null)
            {
                Indicator.Calculated -= IndicatorOnCalculated;
            }

            if (Chart != null)
            {
                Chart.DragDropStarted -= ChartOnDragDropStarted;
                Chart.DragDropEnded -= ChartOnDragDropEnded;
            }
        }

        /// <summary>
        /// Takes a snapshot of the chart's studies and assigns the first one whose AlertID equals
        /// LineID, or null. The assignment goes through the LineStudy setter, so LineID and
        /// LineStudyChanged follow the result. Exceptions are swallowed, which leaves the property
        /// unchanged.
        /// </summary>
        public void UpdateLineStudy()
        {
            try
            {
                LineStudy = Chart.LineStudiesCollection.ToList().FirstOrDefault(p => p.AlertID == LineID);
            }
            catch
            {
            }
        }

        #region Events

        private void IndicatorOnCalculated(object sender, CalculatedEventArgs e)
        {
            // Uses only the last value of the calculated series, timed at the chart's last quote;
            // a null last value is ignored.
            if (e.Values != null && e.Values.Count > 0)
            {
                double? indValue = e.Values.Last();

                if (!indValue.HasValue)
                {
                    return;
                }

                ProcessNewValue(Context.Chart.LastQuoteTime, indValue.Value, e.WasRecordAdded);
            }

        }

        public void OnNewQuote(DateTime date, double price, bool newRecord)
        {
            // Only one source feeds ProcessNewValue: when an indicator is the source, quotes are
            // ignored here.
            if (IsIndicatorSource)
            {
                return;
            }

            ProcessNewValue(date, price, newRecord);
        }

        private void ProcessNewValue(DateTime date, double price, bool newRecord)
        {
            Vector cross = null;
            // With the NewCandle trigger, only values that opened a new record are evaluated.
            if (Trigger == Trigger.NewCandle && !newRecord)
            {
                return;
            }

            // Remembering the price even when nothing is evaluated means the first evaluated value
            // after a drag is compared with the latest price.
            if (IsStopped || IsPaused || _isDragging)
            {
                _previousValue = price;
                return;
            }

            if (LineStudy == null)
            {
                UpdateLineStudy();
            }

            if (LineStudy == null)
            {
                return;
            }

            // At least two chart dates are needed to convert between dates and bar indices.
            DateTime[] chartDates = AnchorDetails.GetChartDates(Chart);
            if (chartDates == null || chartDates.Length < 2)
            {
                return;
            }

            TimeSpan tf = Context.Chart.TimeFrame;
            // X values are bar indices (converted with IndexToDate below) and Y values are prices.
            double x1 = LineStudy.X1Value;
            double x2 = LineStudy.X2Value;
            double y1 = LineStudy.Y1Value;
            double y2 = LineStudy.Y2Value;
            Point p1 = new Point(x1, y1);
            Point p2 = new Point(x2, y2);

            Point? p3 = null;
            Point? p4 = null;

            if (LineStudy is TrendAngle)
            {
                ((DispatcherObject)Context.Chart.StockChartXView).Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        x2 = Chart.GetReverseX(Chart.GetXPixel(x1) + LineStudy.X2Value);
                        y2 = LineStudy._chartPanel.GetReverseY(LineStudy._chartPanel.GetY(y1) + LineStudy.Y2Value);
                    })
                ); 
            }
            else if (LineStudy is ParallelLine)
            {
                // The first two plotted points define the main line, and the last plotted point is
                // the center of the parallel copy. The copy keeps the same length, with half of it
                // on each side of that center. For example, pts (0,0) and (4,0) with center (2,5)
                // give dst 2, angle 0, p3 (4,5) and p4 (0,5).
                List<Point> pts = LineStudy.PlotedPoints;
                Point dp = pts.Last();
                Line l1 = Line.GetLineFromTwoPoints(pts[0], pts[1]);

                double dst = Line.CalculateLengthBetweenTwoPoints(pts[0], pts[1]) / 2;
                double xO = dst * Math.Cos(l1.Angle);
                double yO = dst * Math.Sin(l1.Angle);

                double x3 = dp.X + xO;
                double y3 = dp.Y + yO;

                double x4 = dp.X - xO;
                double y4 = dp.Y - yO;

                p3 = new Point(x3, y3);
                p4 = new Point(x4, y4);
            }

            // The dates at the earlier and later X ends of the main line; if either cannot be
            // resolved, nothing below runs except the final _previousValue update.
            DateTime? indi1 = AnchorDetails.IndexToDate(chartDates, tf, Math.Min(x1, x2));
            DateTime? indi2 = AnchorDetails.IndexToDate(chartDates, tf, Math.Max(x1, x2));

            if (indi1 != null && indi2 != null)
            {
                bool inDateTime;
                if (LineStudy is TrendLine || LineStudy is AutoTrendUp)
                {
                    TrendLine trLine = LineStudy as TrendLine;
                    AutoTrendUp trendUp = LineStudy as AutoTrendUp;

                    if (trLine != null)
                    {
                        // An extended line only bounds the start date; an unextended one also
                        // ignores quotes after its second anchor.
                        inDateTime = (trLine.Extended && indi1 <= date)
                                     || (!trLine.Extended && indi1 <= date && date <= indi2);
                    }
                    else
                    {
                        inDateTime = (trendUp.Extended && indi1 <= date)
                                     || (!trendUp.Extended && indi1 <= date && date <= indi2);
                    }
                }
                else if (LineStudy is HorizontalLine || LineStudy is AutoSupportLine || LineStudy is AutoResistanceLine || LineStudy is AutoPivotLine)
                {
                    // Horizontal and automatic level lines apply at any date.
                    inDateTime = true;
                }
                else if (LineStudy is ParallelLine)
                {
                    Point p = p3.Value;
                    double pX1 = p.X;

                    p = p4.Value;
                    double pX2 = p.X;

                    DateTime? idx1 = AnchorDetails.IndexToDate(chartDates, tf, Math.Min(pX1, pX2));
                    DateTime? idx2 = AnchorDetails.IndexToDate(chartDates, tf, Math.Max(pX1, pX2));

                    if (idx1 != null && idx2 != null)
                    {
                        // The channel conditions use the span of all four endpoints; the other
                        // conditions accept a date inside either line's own span.
                        if (this.Condition == LORRIRIA.Chart.Alerts.Condition.InsideChannel ||
                            this.Condition == LORRIRIA.Chart.Alerts.Condition.OutsideChannel)
                        {
                            var dt = new[] { indi1.Value, indi2.Value, idx1.Value, idx2.Value };
                            DateTime mn = dt.Min();
                            DateTime mx = dt.Max();


                            inDateTime = mn <= date && date <= mx;
                        }
                        else
                        {
                            inDateTime = (indi1 <= date && date <= indi2) || (idx1.Value <= date && date <= idx2.Value);
                        }

                    }
                    else
                    {
                        inDateTime = false;
                    }
                }
                else
                {
                    inDateTime = indi1 <= date && date <= indi2;
                }

                double? ind;
                // DateToIndex gives a fractional index for the quote date, and flooring it picks
                // the bar. For example, 12.6 becomes bar 12.
                if (inDateTime && AnchorDetails.DateToIndex(date, chartDates, tf, out ind) == DateToIndexResults.OK && ind != null)
                {
                    double pi = Math.Floor(ind.Value);
                    if (LineStudy is HorizontalLine)
                    {
                        // A horizontal line has the same value at every bar.
                        double lineValue = y1;

                        OnNewValue(lineValue, _previousValue, price);
                    }
                    else if (LineStudy is ParallelLine)
                    {
                        if (this.Condition != LORRIRIA.Chart.Alerts.Condition.InsideChannel &&
                            this.Condition != LORRIRIA.Chart.Alerts.Condition.OutsideChannel)
                        {

                            // Each channel line is reported separately, and both calls receive the
                            // same previous value.
                            Line line1 = Line.GetLineFromTwoPoints(x1, y1, x2, y2);
                            double lineValue1 = line1.GetY(pi);
                            OnNewValue(lineValue1, _previousValue, price);

                            Line line2 = Line.GetLineFromTwoPoints(p3.Value, p4.Value);
                            double lineValue2 = line2.GetY(pi);
                            OnNewValue(lineValue2, _previousValue, price);
                        }
                        else
                        {
                            // The convex hull of the four channel endpoints forms the channel
                            // polygon. The line value is NaN because the subclass works from the
                            // polygon context instead.
                            List<Point> candidate = new List<Point>() { p1, p2, p3.Value, p4.Value };
                            List<Point> points = GeometryHelper.ComputeConvexHull(candidate);
                            OnNewValue(double.NaN, _previousValue, price, new PolygonContext(points.ToArray(), pi));
                        }
                    }
                    else if (LineStudy is Ellipse)
                    {
                        EllipseContext ctx = new EllipseContext()
                        {
                            Point1 = new Point(LineStudy.X1Value, LineStudy.Y1Value),
                            Point2 = new Point(LineStudy.X2Value, LineStudy.Y2Value),
                            PriceIndex = pi
                        };

                        // Both values are NaN; the subclass works from the two corner points and
                        // the bar index in the context.
                        OnNewValue(double.NaN, double.NaN, price, ctx);
                    }
                    else if (LineStudy is Rectangle)
                    {
                        // Normalizes the corners so the polygon is the same whichever corner was
                        // drawn first.
                        double xMin = Math.Min(LineStudy.X1Value, LineStudy.X2Value);
                        double xMax = Math.Max(LineStudy.X1Value, LineStudy.X2Value);
                        double yMin = Math.Min(LineStudy.Y1Value, LineStudy.Y2Value);
                        double yMax = Math.Max(LineStudy.Y1Value, LineStudy.Y2Value);

                        List<Point> candidate = new List<Point>() { new Point(xMin, yMin), new Point(xMin, yMax), new Point(xMax, yMax), new Point(xMax, yMin) };
                        List<Point> points = GeometryHelper.ComputeConvexHull(candidate);

                        OnNewValue(double.NaN, _previousValue, price, new PolygonContext(points.ToArray(), pi));
                    }
                    else
                    {
                        // Any other study is treated as the infinite line through its two anchors,
                        // evaluated at the bar.
                        Line line = Line.GetLineFromTwoPoints(x1, y1, x2, y2);
                        double lineValue = line.GetY(pi);
                        OnNewValue(lineValue, _previousValue, price);
                    }
                }

                if (LineStudy is VerticalLine)
                {
                    // A vertical line fires when its date falls between the previous quote date
                    // and the current one. For example, a line at 10:05 fires on the quote at
                    // 10:10 that follows one at 10:00. The context is the boxed value true and
                    // previousValue is null.
                    if (_prevDate != null && (_prevDate <= indi1 && indi1 <= date))
                    {
                        OnNewValue(double.NaN, null, price, true);
                    }
                }

                double? indI2;
                // If the current date has no index, the method returns here, skipping the history
                // update and the _previousValue update.
                if (AnchorDetails.DateToIndex(date, chartDates, tf, out indI2) != DateToIndexResults.OK)
                {
                    return;
                }

                double? ind1;
                // This test runs only when the stored index is greater than the current index. It
                // builds a segment from (floored index of the previous date, previous price) to
                // (previous stored index, current price) and intersects it with the line's
                // previous endpoints, reporting the crossing's Y as the line value.
                if (_prevDateIndex != null
                    && indI2 != null
                    && _prevDateIndex.Value > indI2.Value
                    && _prevDate != null
                    && _prevPrice != null
                    && AnchorDetails.DateToIndex(_prevDate.Value, chartDates, tf, out ind1) == DateToIndexResults.OK)
                {
                    Vector vector2 = new Vector(Math.Floor(ind1.Value), _prevPrice.Value);
                    Vector vector1 = new Vector(_prevDateIndex.Value, price);

                    if (_prevLine11 != null
                        && _prevLine12 != null
                        && GeometryHelper.LineSegmentsIntersect(vector2, vector1, _prevLine11, _prevLine12, ref cross, false))
                    {
                        OnNewValue(cross.Y, _previousValue, price);
                    }

                    // For channels, the same segment is also tested against the previous second
                    // line.
                    if (LineStudy is ParallelLine)
                    {
                        if (p3 != null
                            && p4 != null
                            && _prevLine11 != null
                            && _prevLine12 != null
                            && GeometryHelper.LineSegmentsIntersect(vector2, vector1, _prevLine21, _prevLine22, ref cross, false))
                        {
                            OnNewValue(cross.Y, _previousValue, price);
                        }
                    }
                }


                // Stores this call's line position for the next crossing test.
                _prevLine11 = new Vector(x1, y1);
                _prevLine12 = new Vector(x2, y2);

                if (LineStudy is ParallelLine && p3 != null && p4 != null)
                {
                    _prevLine21 = new Vector(p3.Value.X, p3.Value.Y);
                    _prevLine22 = new Vector(p4.Value.X, p4.Value.Y);
                }
                else
                {
                    _prevLine21 = null;
                    _prevLine22 = null;
                }


                // History advances only when both anchor dates resolved and the current date could
                // be indexed.
                _prevDateIndex = indI2;
                _prevDate = date;
                _prevPrice = price;
            }

            _previousValue = price;
        }

        protected void OnAlert(double lineValue, double currentValue)
        {
            // The prices are recorded before the base alert is raised, so anything reacting to it
            // can read them.
            TriggerPrice = lineValue;
            TriggeredPrice = currentValue;

            OnAlert();
        }

        protected virtual void OnLineStudyChanged()
        {
            if (LineStudyChanged != null)
            {
                LineStudyChanged(this, EventArgs.Empty);
            }
        }
        #endregion Events

        /// <summary>
        /// Contract for subclasses. lineValue is NaN when a context carries the shape, and
        /// previousValue is null on the first value after a reset. The context is a PolygonContext,
        /// an EllipseContext, the boxed value true for a vertical line crossing, or null for plain
        /// line values.
        /// </summary>
        protected abstract void OnNewValue(double lineValue, double? previousValue, double currentValue, object context = null);

    }

}
