/*
 * Groups price bars into session windows defined by time frames and draws one rectangle per window
 * on the chart, reaching from the window's highest high to its lowest low. Refresh compares a
 * snapshot of chart and bar state with the previous call. On any change it cancels the earlier
 * scan and starts CreateRegions on a background task. Results are posted back through
 * chart.BeginInvoke, where new regions are drawn with DisplayRegion and rectangles of vanished
 * regions are removed; the rectangles list is changed only inside such posted delegates.
 * ClearObjects removes everything and resets the snapshot so the next Refresh redraws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using System.Threading.Tasks;
using System.Threading;
using ModulusFE;
using LORRIRIA.Interfaces;
using ModulusFE.LineStudies;

namespace LORRIRIA.Indicators.Encapsulations
{
    //used to create the rectangles/encapsulations on the chart.
    public class EncapsulationBuilder
    {
        private readonly IChart chart;
        private readonly string key;
        private readonly object regionLocker = new object();
        /// <summary>
        /// Regions currently drawn, each holding its Rectangle; each new scan is diffed against
        /// this list.
        /// </summary>
        private readonly List<Region> rectangles = new List<Region>();
        /// <summary>
        /// Time zone the time frames are expressed in; bars are converted into it before matching,
        /// and window bounds are converted back. FindSystemTimeZoneById throws during construction
        /// if the id is not found on the system.
        /// </summary>
        public readonly TimeZoneInfo _timeZone = TimeZoneInfo.FindSystemTimeZoneById("Eastern Standard Time");
        /// <summary>
        /// Source of the running scan's token; it is replaced on each accepted Refresh so only the
        /// latest scan may draw.
        /// </summary>
        private CancellationTokenSource regionScannerCancellationSource;
        /// <summary>
        /// Snapshot of the last accepted Refresh, compared on the next call to decide whether to
        /// rescan. Min and max hold the last bar's low and high, so a last bar whose range widens
        /// triggers a rescan.
        /// </summary>
        private int lastBarCount;
        private int lastVisibleRecord = -1;
        private int lastScrollRecord = -1;
        private double lastMaxPrice;
        private double lastMinPrice;
        private List<TimeFrame> lastTimeFrames;
        /// <summary>
        /// Copy of the style taken on the last accepted Refresh; DisplayRegion draws with it, so it
        /// is set before the scan task starts.
        /// </summary>
        private RectangleProperties lastRectangleProperties;
        private DateTime LastLastBarDate = DateTime.MinValue;

        public EncapsulationBuilder(IChart chart, string keyPrefix)
        {
            this.chart = chart;
            this.key = keyPrefix;
        }

        /// <summary>
        /// Chart.FirstVisibleRecord index based Encapsulation builder.
        /// </summary>
        public void Refresh(List<BarData> bars, TimeZoneInfo barsTimeZone, List<TimeFrame> timeFrames, RectangleProperties properties, DateTime? endDate)
        {
            // No bars means nothing to draw, and the snapshot is left untouched.
            if (bars.Count == 0)
                return;

            List<TimeFrame> dcopyList;
            // The time frames are copied under the lock, so lastTimeFrames holds a list separate
            // from the caller's.
            lock (regionLocker)
            {
                dcopyList = timeFrames.Select(d => d).ToList();
            }

            // On the first call lastBarCount is 0, so any non-empty list passes. The time frame
            // and style checks are skipped while nothing has been stored for them yet.
            if (bars.Count != lastBarCount || chart.FirstVisibleRecord != lastVisibleRecord || chart.LastScrollRecord != lastScrollRecord || bars.Last().Low < lastMinPrice || bars.Last().High > lastMaxPrice || LastLastBarDate != bars.Last().Date
                || (lastTimeFrames != null && !dcopyList.SequenceEqual(lastTimeFrames)) || (lastRectangleProperties != null && !Equals(lastRectangleProperties, properties)))
            {
                lastBarCount = bars.Count;
                lastVisibleRecord = chart.FirstVisibleRecord;
                lastScrollRecord = chart.LastScrollRecord;
                lastMinPrice = bars.Last().Low;
                lastMaxPrice = bars.Last().High;
                LastLastBarDate = bars.Last().Date;
                lastTimeFrames = dcopyList;
                // A new object holding the three values is stored rather than the caller's
                // instance, so later edits to that instance are seen as a change.
                lastRectangleProperties = new RectangleProperties()
                {
                    Stroke = properties.Stroke,
                    StrokeThickness = properties.StrokeThickness,
                    LinePattern = properties.LinePattern
                };

                CancellationToken token;
                lock (regionLocker)
                {
                    // Cancelling the previous source keeps its scan from drawing, since both the
                    // task and its posted delegate check the token.
                    if (regionScannerCancellationSource != null)
                        regionScannerCancellationSource.Cancel();

                    regionScannerCancellationSource = new CancellationTokenSource();
                    token = regionScannerCancellationSource.Token;
                }

                // The token is also passed to StartNew, so a scan cancelled before it starts never
                // runs.
                Task.Factory.StartNew(() =>
                {
                    var regions = CreateRegions(bars, timeFrames, barsTimeZone, _timeZone, endDate);
                    var dcopy = regions.Select(d => d).ToList();
                    if (!token.IsCancellationRequested)
                    {
                        chart.BeginInvoke(new System.Action(() =>
                        {
                            // Checked again inside the posted delegate, because a newer Refresh
                            // may have cancelled this scan while the delegate waited.
                            if (!token.IsCancellationRequested)
                            {
                                // Regions are matched on their first and last bar dates and their
                                // Max and Min, so a region whose last bar's range grew is drawn
                                // again and its old rectangle removed.
                                foreach (var _ in dcopy
                                    .Where(_ => !rectangles.Exists(d => d.StartBarDate == _.StartBarDate && d.EndBarDate == _.EndBarDate && d.Max == _.Max && d.Min == _.Min)))
                                {
                                    DisplayRegion(chart, _);
                                }
                                // FindAll builds a separate list first, so removing from
                                // rectangles inside ForEach does not disturb the iteration.
                                rectangles.FindAll(d => !dcopy.Exists(_ => d.StartBarDate == _.StartBarDate && d.EndBarDate == _.EndBarDate && d.Max == _.Max && d.Min == _.Min)).ForEach(d => { chart.RemoveObject(d.Rectangle); rectangles.Remove(d); });
                            }
                        }));
                    }
                }, token);
            }
        }

        /// <summary>
        /// Style equality on the three drawn values; object.Equals compares the brushes by their
        /// own Equals.
        /// </summary>
        private static bool Equals(RectangleProperties e, RectangleProperties lastRectangleProperties)
        {
            return object.Equals(e.Stroke, lastRectangleProperties.Stroke) && object.Equals(e.StrokeThickness, lastRectangleProperties.StrokeThickness) && object.Equals(e.LinePattern, lastRectangleProperties.LinePattern);
        }

        /// <summary>
        /// Clearing is posted through BeginInvoke, like the drawing in Refresh, so the rectangles
        /// list is changed only inside posted delegates.
        /// </summary>
        public void ClearObjects()
        {
            chart.BeginInvoke(new System.Action(ClearObjectsImpl));
        }

        /// <summary>
        /// Uses no chart state. Bars after endDateInclusive are ignored, each remaining bar is
        /// assigned to the window of the single time frame that contains it, and bars that match no
        /// frame are dropped. Windows are keyed by their start and end in the time frames' zone,
        /// and each key yields one Region.
        /// </summary>
        public static List<Region> CreateRegions(IEnumerable<BarData> bars, List<TimeFrame> timeFrames, TimeZoneInfo barsTimeZone, TimeZoneInfo timeFramesZone, DateTime? endDateInclusive)
        {
            var regionBars = new Dictionary<Tuple<DateTime, DateTime>, List<BarData>>();
            var regions = new List<Region>();
            List<BarData> barDataEnumerable;
            if (!endDateInclusive.HasValue)
                barDataEnumerable = bars.ToList();
            else
                barDataEnumerable = bars.Where(e => e.Date <= endDateInclusive).ToList();
            foreach (var _ in barDataEnumerable)
            {
                // Conversion is skipped when the two zones are equal. SpecifyKind(Unspecified)
                // lets ConvertTime accept a source zone other than local or UTC.
                var barDate = object.Equals(barsTimeZone, timeFramesZone) ? _.Date : TimeZoneInfo.ConvertTime(DateTime.SpecifyKind(_.Date, DateTimeKind.Unspecified), barsTimeZone, timeFramesZone);
                // A month frame matches every bar, other frames also across midnight and the
                // week's end. SingleOrDefault throws if a bar matches more than one frame, so
                // frames must not overlap and at most one month frame may exist.
                var timeFrame = timeFrames.SingleOrDefault(d => d.Contains(barDate.TimeOfDay, barDate.DayOfWeek));
                if (timeFrame != null)
                {
                    // Walks back to the frame's start weekday and adds its start time; the end is
                    // found the same way going forward. Example: a frame from Monday 18:00 to
                    // Tuesday 17:00 and a bar on Tuesday at 10:00 give a start on the preceding
                    // Monday at 18:00 and an end on that Tuesday at 17:00.
                    var startDate = barDate.Date;
                    while (startDate.DayOfWeek != timeFrame.StartInclusive.Day)
                        startDate = startDate.AddDays(-1);
                    // Rebuilds the date with Kind Unspecified before the time is added.
                    startDate = new DateTime(startDate.Year, startDate.Month, startDate.Day);
                    startDate = startDate.Add(timeFrame.StartInclusive.Time);

                    var endDate = barDate.Date;
                    while (endDate.DayOfWeek != timeFrame.EndExclusive.Day)
                        endDate = endDate.AddDays(1);
                    endDate = new DateTime(endDate.Year, endDate.Month, endDate.Day);
                    endDate = endDate.Add(timeFrame.EndExclusive.Time);

                    // A frame that starts and ends on the same weekday and time spans a whole
                    // week, and on that weekday both walks stop on the bar's own day, giving an
                    // empty window. Example: with a frame from Sunday 18:00 to Sunday 18:00, a
                    // Sunday bar at 10:00 starts its window the previous Sunday at 18:00, and a
                    // Sunday bar at 20:00 ends it the next Sunday at 18:00.
                    if (barDate.DayOfWeek == timeFrame.StartInclusive.Day && timeFrame.StartInclusive.Day == timeFrame.EndExclusive.Day && timeFrame.StartInclusive.Time == timeFrame.EndExclusive.Time)
                    {
                        if (barDate.TimeOfDay < timeFrame.StartInclusive.Time)
                            startDate = startDate.AddDays(-7);
                        else
                            endDate = endDate.AddDays(7);
                    }

                    // Month frames replace the weekday window with the bar's calendar month: the
                    // 1st at 00:00 to the last day at 00:00, for example the 1st to the 30th in a
                    // 30-day month.
                    if (timeFrame.IsMonthEncapsulation)
                    {
                        startDate = new DateTime(barDate.Date.Year, barDate.Date.Month, 1);
                        var nextMonth = startDate.AddMonths(1);
                        endDate = nextMonth.AddDays(-1);
                    }

                    var key = new Tuple<DateTime, DateTime>(startDate, endDate);
                    if (!regionBars.TryGetValue(key, out var regionData))
                    {
                        regionData = new List<BarData>();
                        regionBars.Add(key, regionData);
                    }
                    regionData.Add(_);
                }
            }
            Func<DateTime, DateTime> toBarsZone = d => object.Equals(barsTimeZone, timeFramesZone) ? d : TimeZoneInfo.ConvertTime(DateTime.SpecifyKind(d, DateTimeKind.Unspecified), timeFramesZone, barsTimeZone);
            foreach (var _ in regionBars)
            {
                // Bars are sorted only to find the first and last dates; Max and Min use every bar
                // in the group.
                var matchingBars = _.Value.OrderBy(d => d.Date).ToList();
                regions.Add(new Region() { StartBarDate = matchingBars.First().Date, EndBarDate = matchingBars.Last().Date, Max = _.Value.Max(e => e.High), Min = _.Value.Min(e => e.Low) });
                // StartDate and EndDate keep the whole window, in the bars' time zone.
                regions.Last().StartDate = toBarsZone(_.Key.Item1);
                regions.Last().EndDate = toBarsZone(_.Key.Item2);
            }
            return regions;
        }

        /// <summary>
        /// If either bar date has no chart index, the region is not added to rectangles, so the
        /// next accepted Refresh tries to draw it again.
        /// </summary>
        private void DisplayRegion(IChart chart, Region region)
        {
            region.UpdateRequired = false;
            var startIndex = chart.GetTimeStampIndex(region.StartBarDate);
            var endIndex = chart.GetTimeStampIndex(region.EndBarDate);
            if (endIndex == -1 || startIndex == -1)
                return;
            // Half a bar is added on each side so the rectangle covers the full width of its end
            // bars; bars at indices 10 and 14 give x from 9.5 to 14.5.
            double index1 = startIndex - 0.5;
            double index2 = endIndex + 0.5;
            // The name comes from chart.GenerateUniqueName with this builder's prefix, and the
            // style comes from the lastRectangleProperties snapshot.
            region.Rectangle = (Rectangle)chart.CreateLineStudy(LineStudy.StudyTypeEnum.Rectangle, chart.GenerateUniqueName(key), lastRectangleProperties.Stroke);
            region.Rectangle.Selectable = false;
            region.Rectangle.IsSaveable = false;
            region.Rectangle.StrokeThickness = lastRectangleProperties.StrokeThickness;
            region.Rectangle.StrokeType = lastRectangleProperties.LinePattern;
            rectangles.Add(region);
            region.Rectangle.SetXYValues(index1, region.Max, index2, region.Min);
        }

        /// <summary>
        /// Removes every drawn rectangle and zeroes the bar count and record snapshot, so the next
        /// Refresh with any bars passes the change check and rescans.
        /// </summary>
        private void ClearObjectsImpl()
        {
            foreach (var _ in rectangles)
            {
                chart.RemoveObject(_.Rectangle);
            }
            rectangles.Clear();
            chart.Update();
            lastBarCount = 0;
            lastVisibleRecord = 0;
            lastScrollRecord = 0;
            lastMinPrice = 0;
            lastMaxPrice = 0;
        }

        /// <summary>
        /// Drawing style for the rectangles; Refresh copies it and Equals compares it value by
        /// value.
        /// </summary>
        public class RectangleProperties
        {
            public virtual Brush Stroke { get; set; }

            public virtual LinePattern LinePattern { get; set; }

            public virtual double StrokeThickness { get; set; }
        }

    }

    /// <summary>
    /// One window of grouped bars and the rectangle drawn for it.
    /// </summary>
    public class Region
    {
        /// <summary>Gets or sets the start of the session window the region lies in.</summary>
        public DateTime StartDate { get; set; }

        /// <summary>Gets or sets the end of the session window the region lies in.</summary>
        public DateTime EndDate { get; set; }

        /// <summary>
        /// Dates of the window's first and last bars, in the bars' own zone; they locate the chart
        /// indices and match regions between scans.
        /// </summary>
        public DateTime StartBarDate { get; set; }

        public DateTime EndBarDate { get; set; }

        /// <summary>
        /// Highest High and lowest Low of the window's bars, used as the rectangle's top and
        /// bottom.
        /// </summary>
        public double Max { get; set; }

        public double Min { get; set; }

        /// <summary>
        /// Set by DisplayRegion; stays null when the bar dates have no chart index.
        /// </summary>
        public Rectangle Rectangle { get; set; }

        public bool UpdateRequired { get; set; }
    }
}
