/*
 * Draws bars of a second, chosen timeframe as overlay boxes on top of a chart's own bars.
 * StartAndDraw sizes a history request to cover the chart's visible date span, subscribes to live
 * bars and asks the data manager for history. Callback runs on the chart's UI thread and builds
 * one overlay per returned bar. OnBars then keeps the last box in step with live data and drops
 * boxes that scroll off the left edge. _guid ties these together: it marks the pending request, so
 * a late or superseded reply is ignored and live updates wait until the history is drawn.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using LORRIRIA.Interfaces;
using LORRIRIA.Indicators;

namespace LORRIRIA.Chart.TimeframeOverlay
{
    public class TimeframeOverlayBuilder : IBarsSubscriber
    {
        /// <summary>
        /// The chart supplies the visible bars, the source selection, the dispatcher and the
        /// drawing surface the overlays draw on.
        /// </summary>
        private readonly ucChart _chart;
        private TimeFrame _timeFrame;
        private ChartSelection _currentSelection;
        private OverlayBarStyle _barStyle;
        public bool IsStarted { get; private set; }
        public static string KeyPrefix = "TimeframeOverlay_";
        public TimeFrame UsedTF { get { return _timeFrame; } }
        public OverlayBarStyle UsedBarStyle { get { return _barStyle; } }

        public TimeframeOverlayBuilder(ucChart chart)
        {
            _chart = chart;
            _barStyle = new OverlayBarStyle();
        }

        /// <summary>
        /// Shared between the UI thread and the live-bar callback, so every read or change of the
        /// list takes a lock on it.
        /// </summary>
        private readonly List<OverlayBar> _bars = new List<OverlayBar>();
        /// <summary>
        /// Holds the Id of the outstanding history request, or Guid.Empty when none is pending or
        /// the overlay was stopped.
        /// </summary>
        private Guid _guid = Guid.Empty;

        /// <summary>
        /// Does nothing if the overlay is already running or the chart has no bars, so StopAndClear
        /// must be called before switching timeframe.
        /// </summary>
        public void StartAndDraw(TimeFrame timeFrame, OverlayBarStyle barStyle)
        {
            if (IsStarted || _chart.Bars.Count == 0)
                return;
            IsStarted = true;
            _barStyle = barStyle;
            _timeFrame = timeFrame;

            // The chart's source selection is retargeted to the overlay periodicity and interval,
            // and that selection is used for both the subscription and the request.
            _currentSelection = _chart.SourceSelection;
            _currentSelection.Periodicity = _timeFrame.Periodicity;
            _currentSelection.Interval = _timeFrame.Interval;

            _guid = Guid.NewGuid();
            // BarsAmount is the chart's time span divided by the overlay interval, plus 5 spare
            // bars. For example, 600 minutes at a 15-minute interval gives 600 / 15 + 5 = 45. The
            // cast applies before the division, so the division is integer division.
            var diff = _chart.Bars.Last().Date - _chart.Bars.First().Date;

            if (timeFrame.Periodicity == EPeriodicity.Minute)
            {
                _currentSelection.BarsAmount = (int)diff.TotalMinutes / timeFrame.Interval + 5;
            }
            if (timeFrame.Periodicity == EPeriodicity.Hour)
            {
                _currentSelection.BarsAmount = (int)diff.TotalHours / timeFrame.Interval + 5;
            }
            if (timeFrame.Periodicity == EPeriodicity.Day)
            {
                _currentSelection.BarsAmount = (int)diff.TotalDays / timeFrame.Interval + 5;
            }
            if (timeFrame.Periodicity == EPeriodicity.Week)
            {
                _currentSelection.BarsAmount = (int)diff.TotalDays / timeFrame.Interval / 7 + 5;

            }
            if (timeFrame.Periodicity == EPeriodicity.Month)
            {
                _currentSelection.BarsAmount = (int)diff.TotalDays / timeFrame.Interval / 30 + 5;
            }
            if (timeFrame.Periodicity == EPeriodicity.Year)
            {
                _currentSelection.BarsAmount = (int)diff.TotalDays / timeFrame.Interval / 350 + 5;
            }

            // The new Guid is assigned before the request, so Callback can recognise the reply.
            _chart.Subscribe(this, _currentSelection);
            Core.GlobalCore.DataManager.GetHistory(new Request
            {
                Id = _guid,
                Selection = _currentSelection,
                Callback = Callback
            }, false);
        }
        
        /// <summary>
        /// Applies the new style to every existing box. A copy of the list is iterated so the loop
        /// is not disturbed by changes to the list.
        /// </summary>
        public void Restyle(OverlayBarStyle barStyle)
        {
            if (!IsStarted)
                return;
            _barStyle = barStyle;
            lock (_bars)
            {
                foreach (var overlayBar in _bars.ToList())
                {
                    overlayBar.ReStyle(_barStyle);
                }
            }
        }

        private void Callback(Request request, List<BarData> result)
        {
            // The boxes are drawn on the UI thread, so the lock below is never held while waiting
            // for it; Restyle and StopAndClear take the same lock there.
            if (!_chart.Dispatcher.CheckAccess())
            {
                _chart.Dispatcher.BeginInvoke(new Action(() => Callback(request, result)));
                return;
            }
            // Replies to an older request, or replies that arrive after StopAndClear, no longer
            // match _guid and are dropped.
            if (request.Id != _guid)
                return;
            var firstVisibleDateOnChart = _chart.Bars.First().Date;
            var point = result.FirstOrDefault(p => p.Date >= firstVisibleDateOnChart);
            if (point == null)
                return;
            // Steps back one bar so the overlay bar already in progress at the chart's first date
            // is included. For example, with hourly results at 09:00, 10:00 and 11:00 and a chart
            // that starts at 09:30, the match is 10:00 at index 1, and drawing starts from the
            // 09:00 bar.
            var index = result.IndexOf(point);
            if (index > 0)
                index--;

            var lastBars = result.GetRange(index, result.Count - index);
            lock (_bars)
            {
                for (var i = 0; i < lastBars.Count; i++)
                {
                    // Each box starts at its bar's date, clamped to the chart's first date. It
                    // ends at the next overlay bar's date, and the final box ends at the chart's
                    // last date. The last argument is false only for the final box, which OnBars
                    // later keeps extending.
                    var item = lastBars[i];
                    var elem = new OverlayBar(_chart.StockChartXView, _barStyle);
                    _bars.Add(elem);
                    
                    elem.Draw(item.Open, item.High, item.Low, item.Close, 

                        item.Date > firstVisibleDateOnChart ? item.Date : firstVisibleDateOnChart
                        ,
                        i < lastBars.Count - 1 ? lastBars[i + 1].Date : _chart.Bars.Last().Date,
                        !(i == lastBars.Count - 1));
                }
            }
            // Clearing the Id marks the history as drawn, which lets OnBars start updating.
            _guid = Guid.Empty;
            
            if (!_chart.Dispatcher.CheckAccess())
            {
                _chart.Dispatcher.BeginInvoke(new Action(() =>
                {
                    _chart.StockChartXView.Update();
                }));
                return;
            }
            _chart.StockChartXView.Update();
        }

        /// <summary>
        /// Resets the style and the Id before unsubscribing, so a history reply still in flight is
        /// ignored. Every box is then cleared from the chart.
        /// </summary>
        public void StopAndClear()
        {
            if (!IsStarted)
                return;
            _barStyle = new OverlayBarStyle();
            _guid = Guid.Empty;
            IsStarted = false;
            _chart.Unsubscribe(this);
            
            lock (_bars)
            {
                foreach (var overlayBar in _bars)
                {
                    overlayBar.Clear();
                }
                _bars.Clear();
            }
        }

        /// <summary>
        /// Skips updates while a history request is pending, because the boxes are not built yet.
        /// </summary>
        public void OnBars(ReadOnlyCollection<BarData> bars, bool? wasBarAdded)
        {
            if (_guid != Guid.Empty)
                return;
            OverlayBar first;
            OverlayBar last;
            lock (_bars)
            {
                last = _bars.LastOrDefault();
                first = _bars.FirstOrDefault();
            }
            var data = _chart.Bars.LastOrDefault();
            var firstData = _chart.Bars.FirstOrDefault();
            if (last == null || data == null || first == null || firstData == null)
                return;

            // Stretches the newest box to the chart's latest close and date.
            last.ReDraw(data.Close, last.Start, data.Date, false);
            // Once the chart's first bar reaches the end of the oldest box, that box is out of
            // view, so it is removed from the list and cleared.
            if (firstData.Date >= first.End)
            {
                lock (_bars)
                {
                    _bars.Remove(first);
                }
                first.Clear();
            }

            // When a bar was added, the current box is redrawn with true to close it out, and a
            // new zero-width box opens at the new bar's date. This happens only if the newest bar
            // passed in starts after the current box.
            if (wasBarAdded.HasValue && wasBarAdded.Value)
            {
                System.Threading.Thread.Sleep(2000);
                var newData = bars.Last();
                if (newData == null)
                    return;
                if (newData.Date <= last.Start)
                    return;
                last.ReDraw(newData.Close, last.Start, last.End, true);
                var lastElem = new OverlayBar(_chart.StockChartXView, _barStyle);

                lock (_bars)
                {
                    _bars.Add(lastElem);
                }
                lastElem.Draw(newData.Open, newData.High, newData.Low, newData.Close, newData.Date, newData.Date, false);
            }
        }

        /// <summary>
        /// Unlike Restyle, only boxes created after this call use the new style.
        /// </summary>
        public void SetStyle(OverlayBarStyle barsOverlayStyle)
        {
            _barStyle = barsOverlayStyle;
        }
    }
}
