/*
 * Scans bar history for two- and three-bar supply and demand patterns. Each match becomes a zone
 * item with start and end points, an entry level and a flag telling whether a later bar crossed
 * the zone. ProcessHistoryAndCalculate1 walks the bars from newest to oldest while shifting a
 * three-bar window held in fields, so the current bar is the earliest of the three. Each enabled
 * pattern test reads that window, sets the two zone levels and the pattern name, and records bar
 * colors; CreateItem then builds the item from those levels. The result list is cached and reused
 * while only the last bar changes within its earlier high-low range. Colors collected per bar date
 * are handed to BarColors when Update or a series property change calls ApplyBarColors.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using ModulusFE;
using ModulusFE.Tasdk;
using LORRIRIA.Helpers;
using LORRIRIA.Interfaces;

namespace LORRIRIA.Indicators
{
    public class SupplyAndDemand : CustomCalculatedIndicator
    {
        #region Constructor

        /// <summary>
        /// Pattern window: firstBar is the bar at the current loop index, secondBar the next bar in
        /// time and thirdBar the one after that. Each has matching midpoint, range and direction
        /// fields, and a null direction marks a bar whose open equals its close.
        /// </summary>
        private BarData firstBar;
        private BarData secondBar;
        private BarData thirdBar;
        private double? secondMidpoint;
        private double? firstMidpoint;
        private double? firstRange;
        private double? secondRange;
        private double? thirdRange;
        private bool? firstIsUp;
        private bool? secondIsUp;
        private bool? thirdIsUp;
        /// <summary>
        /// Set by FindZoneEnd and copied into the item that CreateItem builds next, so the two
        /// calls must stay paired.
        /// </summary>
        private bool zoneCrossed;
        private string patternName;
        /// <summary>
        /// Zone levels written by the pattern test that last matched. Either one may be the higher,
        /// since CrossesZone sorts them.
        /// </summary>
        private double point1Y;
        private double point2Y;
        /// <summary>
        /// Cache key for ProcessHistoryAndCalculate1. It holds the first bar, the two bars before
        /// the last, the last bar's high-low range and the switch mask of the run that produced
        /// previousResult.
        /// </summary>
        private BarData cachedFirstBar;
        private BarData cachedThirdLastBar;
        private BarData cachedSecondLastBar;
        private BarData cachedLastBar;
        private double definingRangeHighest;
        private double definingRangeLowest;
        private List<IndicatorSupplyNDemandItem> previousResult;
        private int cachedParamMask = -1;
        /// <summary>
        /// Color per bar date for bars that took part in a matched pattern, guarded by a lock in
        /// ColorBar.
        /// </summary>
        private readonly Dictionary<DateTime, Color> patternColors = new Dictionary<DateTime, Color>();

        public SupplyAndDemand(IndicatorManager indicatorManager)
            : base(indicatorManager, IndicatorType.TASDKSupplyAndDemand)
        {
        }

        /// <summary>
        /// Clears the window and the collected colors before a full rescan, so nothing carries over
        /// from the previous history. The cache fields are left as they are.
        /// </summary>
        private void ResetState()
        {
            this.patternColors.Clear();
            this.firstBar = null;
            this.secondBar = null;
            this.thirdBar = null;
            this.secondMidpoint = new double?();
            this.firstMidpoint = new double?();
            this.firstRange = new double?();
            this.secondRange = new double?();
            this.thirdRange = new double?();
            this.firstIsUp = new bool?();
            this.secondIsUp = new bool?();
            this.thirdIsUp = new bool?();
        }

        /// <summary>
        /// Returns the index of the first bar after start whose range crosses a zone level, or the
        /// last bar index when none does; zoneCrossed tells the two cases apart. Example: with 10
        /// bars and start 4, bars 5 to 9 are checked, and if none crosses the result is 9 with
        /// zoneCrossed false.
        /// </summary>
        private int FindZoneEnd(List<BarData> bars, int start)
        {
            this.zoneCrossed = false;
            int index = bars.Count - 1;
            for (int i = start + 1; i < bars.Count; i++)
            {
                if (this.CrossesZone(this.point1Y, this.point2Y, bars[i]))
                {
                    index = i;
                    zoneCrossed = true;
                    break;
                }
            }
            return index;
        }

        private void ColorBar(BarData bar, bool uptrend)
        {
            // A missing up or down color means the bar is not recorded at all.
            Color? color = uptrend ? this.WrappedIndicator.UpColor : this.WrappedIndicator.DownColor;
            if (!color.HasValue)
                return;
            lock (this.patternColors)
            {
                // The first color for a date is kept in patternColors. A later match on the same
                // date writes its color into BarColors instead, leaving the stored one unchanged.
                if (this.patternColors.ContainsKey(bar.Date))
                {
                    this.BarColors[bar.Date] = color.Value;
                }
                else
                {
                    this.patternColors.Add(bar.Date, color.Value);
                }
            }
        }

        /// <summary>
        /// Two-bar test: both bars move the same way, and the second bar is wider than the first,
        /// stays beyond the first bar's midpoint and closes beyond its own midpoint. Bullish
        /// example: first H 10 L 8 C 9.5 (midpoint 9, range 2) and second L 9.2 H 12 C 11 (range
        /// 2.8, midpoint 10.6) match and give a zone from 9.2 to 10. The .Value reads rely on the
        /// caller having checked both directions, ranges and midpoints.
        /// </summary>
        private bool IsContinuation()
        {
            if (firstIsUp.Value == secondIsUp.Value)
            {
                if (firstIsUp.Value)
                {
                    if (firstBar.Close > firstMidpoint.Value && secondBar.Low > firstMidpoint.Value && (secondRange.Value > firstRange.Value && secondBar.Close > secondMidpoint.Value))
                    {
                        point1Y = secondBar.Low;
                        point2Y = firstBar.High;
                        this.patternName = "DemandBullishContinuation";
                        this.ColorBar(this.firstBar, true);
                        this.ColorBar(this.secondBar, true);
                        return true;
                    }
                }
                else if (firstBar.Close < firstMidpoint.Value && secondBar.High < firstMidpoint.Value && (secondRange.Value > firstRange.Value && secondBar.Close < secondMidpoint.Value))
                {
                    point1Y = secondBar.High;
                    point2Y = firstBar.Low;
                    this.patternName = "SupplyBearishContinuation";
                    this.ColorBar(this.firstBar, false);
                    this.ColorBar(this.secondBar, false);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Three-bar test with opposite first and second directions. After an up bar, the second
        /// bar shifts the range higher, and a wider third bar holds at or above the second's low
        /// and closes above its high; the down case mirrors this. The zone spans the second bar's
        /// own low and high.
        /// </summary>
        private bool IsReversal()
        {
            if (firstIsUp.Value != secondIsUp.Value)
            {
                if (firstIsUp.Value)
                {
                    if (secondBar.High > firstBar.High && secondBar.Low > firstBar.Low)
                    {
                        double? range = thirdRange;
                        double previous = this.secondRange.Value;
                        // The third bar must be strictly wider than the second, for example a
                        // range of 3 against 2.
                        if (range.GetValueOrDefault() > previous && range.HasValue && thirdBar.Low >= secondBar.Low && thirdBar.Close > secondBar.High)
                        {
                            point1Y = secondBar.Low;
                            point2Y = secondBar.High;
                            this.patternName = "DMMSupplyBullishReversal";
                            this.ColorBar(this.firstBar, true);
                            this.ColorBar(this.secondBar, false);
                            this.ColorBar(this.thirdBar, true);
                            return true;
                        }
                    }
                }
                else if (secondBar.Low < firstBar.Low && secondBar.High < firstBar.High)
                {
                    double? range = thirdRange;
                    double previous = this.secondRange.Value;
                    if (range.GetValueOrDefault() > previous && range.HasValue && thirdBar.High <= secondBar.High && thirdBar.Close < secondBar.Low)
                    {
                        point1Y = secondBar.High;
                        point2Y = secondBar.Low;
                        this.patternName = "SDSDemandBearishReversal";
                        this.ColorBar(this.firstBar, false);
                        this.ColorBar(this.secondBar, true);
                        this.ColorBar(this.thirdBar, false);
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Like IsReversal, but the breakout must clear the first bar. After a down bar, the second
        /// bar sets a lower low and lower high, and the third holds at or above the second's low
        /// and closes above the first bar's high; the up case mirrors this. There is no third-range
        /// requirement, and the zone is again the second bar's range.
        /// </summary>
        private bool IsSwitch()
        {
            if (firstIsUp.Value != secondIsUp.Value)
            {
                if (!firstIsUp.Value)
                {
                    if (secondBar.Low < firstBar.Low && secondBar.High < firstBar.High && (thirdBar.Low >= secondBar.Low && thirdBar.Close > firstBar.High))
                    {
                        point1Y = secondBar.Low;
                        point2Y = secondBar.High;
                        this.patternName = "SDSSupplySwitch";
                        this.ColorBar(this.firstBar, false);
                        this.ColorBar(this.secondBar, true);
                        this.ColorBar(this.thirdBar, true);
                        return true;
                    }
                }
                else if (secondBar.High > firstBar.High && secondBar.Low > firstBar.Low && (thirdBar.High <= secondBar.High && thirdBar.Close < firstBar.Low))
                {
                    point1Y = secondBar.High;
                    point2Y = secondBar.Low;
                    this.patternName = "DMMDemandSwitch";
                    this.ColorBar(this.firstBar, true);
                    this.ColorBar(this.secondBar, false);
                    this.ColorBar(this.thirdBar, false);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Does not compare the first and second directions; only the first bar's direction picks
        /// the bullish or bearish branch. Bullish needs a second bar that is lower but closes above
        /// the first's low, then a wider third bar above the second's low that closes above the
        /// second's high.
        /// </summary>
        private bool IsBasedContinuation()
        {
            if (!firstIsUp.Value)
            {
                if (secondBar.Low < firstBar.Low && secondBar.High < firstBar.High && (secondBar.Close > firstBar.Low && thirdBar.Low > secondBar.Low) && (thirdBar.Close > secondBar.High))
                {
                    double? range = thirdRange;
                    double previous = this.secondRange.Value;
                    if (range.GetValueOrDefault() > previous && range.HasValue)
                    {
                        point1Y = secondBar.Low;
                        point2Y = secondBar.High;
                        this.patternName = "RallyBasedSupplyContinuationBullish";
                        this.ColorBar(this.firstBar, false);
                        this.ColorBar(this.secondBar, true);
                        this.ColorBar(this.thirdBar, true);
                        return true;
                    }
                }
            }
            else if (secondBar.High > firstBar.High && secondBar.Low > firstBar.Low && (secondBar.Close < firstBar.High && thirdBar.High < secondBar.High) && (thirdBar.Close < secondBar.Low))
            {
                double? range = thirdRange;
                double previous = this.secondRange.Value;
                if (range.GetValueOrDefault() > previous && range.HasValue)
                {
                    point1Y = secondBar.High;
                    point2Y = secondBar.Low;
                    this.patternName = "DropBasedDemandContinuationBearish";
                    this.ColorBar(this.firstBar, true);
                    this.ColorBar(this.secondBar, false);
                    this.ColorBar(this.thirdBar, false);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Inside-bar test: the second bar lies strictly within the first. The third bar must close
        /// beyond the first bar's extreme in its direction while reaching past the second bar's
        /// opposite end. The bullish zone runs from the first bar's low to the second bar's high.
        /// No direction is checked for the second or third bar.
        /// </summary>
        private bool IsGamble()
        {
            if (firstIsUp.Value)
            {
                if (secondBar.High < firstBar.High && secondBar.Low > firstBar.Low && (thirdBar.Close > firstBar.High && thirdBar.Low < secondBar.Low))
                {
                    point1Y = firstBar.Low;
                    point2Y = secondBar.High;
                    this.patternName = "DemandInGamble";
                    this.ColorBar(this.firstBar, true);
                    this.ColorBar(this.secondBar, false);
                    this.ColorBar(this.thirdBar, true);
                    return true;
                }
            }
            else if (secondBar.Low > firstBar.Low && secondBar.High < firstBar.High && (thirdBar.Close < firstBar.Low && thirdBar.High > secondBar.High))
            {
                point1Y = firstBar.High;
                point2Y = secondBar.Low;
                this.patternName = "SupplyInGamble";
                this.ColorBar(this.firstBar, false);
                this.ColorBar(this.secondBar, true);
                this.ColorBar(this.thirdBar, false);
                return true;
            }
            return false;
        }

        /// <summary>
        /// True when the bar strictly straddles either level. With levels 10 and 12, a bar from 11
        /// to 13 or from 9 to 13 crosses. A bar from 10.5 to 11.5 inside the zone, or from 12 to 13
        /// touching the top, does not.
        /// </summary>
        private bool CrossesZone(double firstLevel, double secondLevel, BarData bar)
        {
            double upper = Math.Max(firstLevel, secondLevel);
            double lower = Math.Min(firstLevel, secondLevel);
            return bar.Low < upper && bar.High > upper || bar.Low < lower && bar.High > lower;
        }

        /// <summary>
        /// Builds one zone item. The start point's x is the index of the pattern's first bar, and
        /// the end point is the crossing bar searched for after index startIndex + offset, the
        /// pattern's last bar. offset is 1 for two-bar and 2 for three-bar patterns, and the entry
        /// level is that last bar's close. Relies on point1Y, point2Y and patternName set by the
        /// test that just matched.
        /// </summary>
        private IndicatorSupplyNDemandItem CreateItem(int startIndex, int offset, List<BarData> bar)
        {
            Point startPoint = new Point((double)startIndex, point1Y);
            TimePoint timePoint1 = new TimePoint()
            {
                DateTime = bar[startIndex].Date,
                Y = point1Y
            };
            int index = this.FindZoneEnd(bar, startIndex + offset);
            Point endPoint = new Point((double)index, point2Y);
            TimePoint timePoint2 = new TimePoint()
            {
                DateTime = bar[index].Date,
                Y = point2Y
            };
            double close = bar[startIndex + offset].Close;
            return new IndicatorSupplyNDemandItem() { StartPoint = startPoint, StartPointTime = timePoint1, EndPoint = endPoint, EndPointTime = timePoint2, EntryLevel = close, Crossed = zoneCrossed, PatternName = this.patternName };
        }

        internal List<IndicatorSupplyNDemandItem> ProcessHistoryAndCalculate1(List<BarData> bars)
        {
            bool showContinuation = ParamBool(1);
            bool showReversal = ParamBool(2);
            bool showSwitch = ParamBool(3);
            bool showBasedContinuation = ParamBool(4);
            bool showGamble = ParamBool(5);
            // One bit per enabled pattern, so a change in any switch misses the cache. For
            // example, continuation and switch alone give 1 | 4 = 5.
            int paramMask = (showContinuation ? 1 : 0) | (showReversal ? 2 : 0) | (showSwitch ? 4 : 0) | (showBasedContinuation ? 8 : 0) | (showGamble ? 16 : 0);
            // Reuses the last list when the first bar and the two bars before the last are
            // unchanged, the last bar is still inside its high-low range from the last full run,
            // and the switches are the same. This lets a changing last bar update without a
            // rescan.
            if (bars.Count > 3 && bars[0].Equals(cachedFirstBar) && (bars[bars.Count - 3].Equals(this.cachedThirdLastBar) && bars[bars.Count - 2].Equals(this.cachedSecondLastBar)) && (definingRangeHighest >= bars[bars.Count - 1].High && definingRangeLowest <= bars[bars.Count - 1].Low && previousResult != null) && paramMask == cachedParamMask)
                return previousResult;
            List<IndicatorSupplyNDemandItem> itemList = new List<IndicatorSupplyNDemandItem>();
            this.ResetState();
            // Walks backward so that, after the shift at the end of each step, secondBar and
            // thirdBar hold the bars at index + 1 and index + 2. Bar 0 is never taken as firstBar.
            for (int index = bars.Count - 1; index > 0; --index)
            {
                this.firstBar = bars[index];
                if (this.firstBar != null)
                {
                   firstIsUp = this.GetDirection(this.firstBar);
                   firstMidpoint = new double?((this.firstBar.High + this.firstBar.Low) / 2.0);
                   this.firstRange = new double?(Math.Abs(this.firstBar.High - this.firstBar.Low));
                   // Every pattern needs a direction and a range for the first two bars. A bar
                   // whose open equals its close has no direction, so it blocks any pattern that
                   // would start with it or have it second.
                   if (firstIsUp.HasValue && this.firstRange.HasValue && (this.secondBar != null && this.secondIsUp.HasValue) && this.secondRange.HasValue)
                   {
                       // Each test that matches adds its own item, so one index can yield several
                       // items for different patterns.
                       if (showContinuation && this.firstMidpoint.HasValue && (this.secondMidpoint.HasValue && this.IsContinuation()))
                            itemList.Add(this.CreateItem(index, 1, bars));
                        if (this.thirdBar != null && this.thirdIsUp.HasValue && this.thirdRange.HasValue)
                        {
                            if (showReversal && this.IsReversal())
                                itemList.Add(this.CreateItem(index, 2, bars));
                            if (showSwitch && this.IsSwitch())
                                itemList.Add(this.CreateItem(index, 2, bars));
                            if (showBasedContinuation && this.IsBasedContinuation())
                                itemList.Add(this.CreateItem(index, 2, bars));
                            if (showGamble && this.IsGamble())
                                itemList.Add(this.CreateItem(index, 2, bars));
                        }
                    }
                    // Shifts the window one step back in time. On a null bar the shift is skipped,
                    // so the window bridges over it.
                    this.thirdBar = this.secondBar;
                    this.thirdIsUp = this.secondIsUp;
                    this.thirdRange = this.secondRange;
                   this.secondBar = this.firstBar;
                   this.secondIsUp = this.firstIsUp;
                    this.secondMidpoint = firstMidpoint;
                    this.secondRange = this.firstRange;
                }
            }
            // Short histories are not cached, and the bar and range keys are cleared.
            if (bars.Count > 3)
            {
                cachedFirstBar = bars[0];
                cachedThirdLastBar = bars[bars.Count - 3];
                cachedSecondLastBar = bars[bars.Count - 2];
                definingRangeHighest = bars[bars.Count - 1].High;
                definingRangeLowest = bars[bars.Count - 1].Low;
                previousResult = itemList;
                cachedParamMask = paramMask;
            }
            else
            {
                cachedFirstBar = null;
                cachedThirdLastBar = null;
                cachedSecondLastBar = null;
                cachedLastBar = null;
                definingRangeHighest = 0.0;
                definingRangeLowest = 0.0;
            }
            return itemList;
        }

        protected override double?[] ProcessHistoryAndCalculate(List<BarData> bars)
        {
            return null;
        }
        #endregion
        /// <summary>
        /// Null for a bar whose open equals its close; otherwise true when the bar closed higher.
        /// </summary>
        private bool? GetDirection(BarData bar)
        {
            if (!(bar.Open != bar.Close))
            return new bool?();
            return new bool?(bar.Open < bar.Close);
        }

        public void Update()
        {
            this.ApplyBarColors();
        }

        /// <summary>
        /// Colors are applied before the base class handles the change.
        /// </summary>
        internal override void OnSeriesPropertiesChanged(string eventName)
        {
            this.ApplyBarColors();
            base.OnSeriesPropertiesChanged(eventName);
        }

        /// <summary>
        /// Points BarColors at the collected pattern colors while holding the lock of the
        /// dictionary being replaced.
        /// </summary>
        private void ApplyBarColors()
        {
            lock (this.BarColors)
            this.BarColors = this.patternColors;
        }
    }
}
