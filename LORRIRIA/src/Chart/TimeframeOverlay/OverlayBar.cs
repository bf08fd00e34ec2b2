/*
 * Draws one OHLC bar as a rectangle line study on the chart's first panel and keeps its values for
 * later updates. Draw must run first to create the rectangle, and it throws if one already exists.
 * ReDraw moves the close and time span; before Draw or after Clear it does nothing. Clear removes
 * the rectangle so Draw can run again. Each public method that reaches the chart re-invokes itself
 * through the chart's dispatcher when called off its thread, and Invoke waits for it to finish.
 */
using System;
using System.Linq;
using ModulusFE;
using ModulusFE.LineStudies;

namespace LORRIRIA.Chart.TimeframeOverlay
{
    public class OverlayBar
    {
        private readonly StockChartX _chart;
        private OverlayBarStyle _style;

        public bool IsClosed { get; private set; }
        public double Open { get; private set; }
        public double High { get; private set; }
        public double Low { get; private set; }
        public double Close { get; private set; }
        public DateTime Start { get; private set; }
        public DateTime End { get; private set; }

        /// <summary>
        /// Null before Draw and after Clear; ReDraw skips when it is null, Draw throws when it is
        /// set, and Clear throws when it is null.
        /// </summary>
        private BarRectangle _rect;

        public OverlayBar(StockChartX chart, OverlayBarStyle style)
        {
            _chart = chart;
            _style = style;
        }

        public void ReDraw(double c, DateTime s, DateTime e, bool isClosed = false)
        {
            if (_rect == null)
                return;
            if (!_chart.Dispatcher.CheckAccess())
            {
                _chart.Dispatcher.Invoke(new Action(() => ReDraw(c, s, e, isClosed)));
                return;
            }
            End = e;
            Start = s;
            Close = c;
            IsClosed = isClosed;

            // High and Low only widen to take in the new close, e.g. High 10, Low 8 and close 11
            // give High 11, Low 8; Open is kept.
            if (Close > High)
                High = Close;
            
            if (Close < Low)
                Low = Close;

            _rect.SetOHLCVT(Open, High, Low, Close, Start, End, !IsClosed);
            _rect.isLineStudyHidden = false;
        }

        public void Draw(double o, double h, double l, double c, DateTime s, DateTime e, bool isClosed = true)
        {
            if (_rect != null)
            {
                throw new InvalidOperationException("Bar already drawed");
            }
            if (!_chart.Dispatcher.CheckAccess())
            {
                _chart.Dispatcher.Invoke(new Action(() => Draw(o, h, l, c, s, e, isClosed)));
                return;
            }
            Open = o;
            High = h;
            Low = l;
            Close = c;
            Start = s;
            End = e;
            IsClosed = isClosed;
            // Colours follow the direction at draw time: up when Open < Close, otherwise down, so
            // an equal open and close gets the down colours. ReDraw does not recolour when the
            // close crosses the open.
            var fill = new System.Windows.Media.SolidColorBrush(Open < Close ? _style.UpFillColor : _style.DnFillColor);
            var frame = new System.Windows.Media.SolidColorBrush(Open < Close ? _style.UpStrokeColor : _style.DnStrokeColor);
            // The shared prefix plus a fresh Guid gives each bar its own key, which Clear later
            // passes to RemoveObject.
            _rect = _chart.CreateLineStudy(LineStudy.StudyTypeEnum.Rectangle, TimeframeOverlayBuilder.KeyPrefix + Guid.NewGuid(), frame, _chart.PanelsCollection.First().Index) as BarRectangle;

            _rect.isLineStudyHidden = false;
            _rect.StrokeThickness = _style.StrokeThickness;
            _rect.Fill = fill;
            _rect.SetOHLCVT(Open, High, Low, Close, Start, End, !IsClosed);
        } 

        public void ReStyle(OverlayBarStyle style)
        {
            if (!_chart.Dispatcher.CheckAccess())
            {
                _chart.Dispatcher.Invoke(new Action(() => ReStyle(style)));
                return;
            }
            _style = style;
            // Direction is judged from the stored Open and Close, so the latest ReDraw close
            // decides which colour set applies.
            var fill = new System.Windows.Media.SolidColorBrush(Open < Close ? _style.UpFillColor : _style.DnFillColor);
            var frame = new System.Windows.Media.SolidColorBrush(Open < Close ? _style.UpStrokeColor : _style.DnStrokeColor);
            _rect.StrokeThickness = _style.StrokeThickness;
            _rect.Fill = fill;
            _rect.Stroke = frame;
        }

        public void Clear()
        {
            if (!_chart.Dispatcher.CheckAccess())
            {
                _chart.Dispatcher.Invoke(new Action(Clear));
                return;
            }
            if (_rect == null)
            {
                throw new InvalidOperationException("Bar not drawed");
            }
            _chart.RemoveObject(_rect.Key);
            _rect = null;
        }
    }
}
