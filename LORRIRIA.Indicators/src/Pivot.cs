/*
 * Computes standard pivot levels for each bar: the pivot, three resistances and three supports,
 * all from the previous period's high, low and close. ProcessHistoryAndCalculate reads the
 * timeframe, font size and show-current flag. CalculatePovitData picks a same-period test for that
 * timeframe, and CalculateDailyPivot walks the bars, carrying the last completed period's values
 * forward. Daily and weekly periods follow forex days that start at 17:00 Eastern, with bar times
 * converted from the bars' time zone; monthly and yearly periods compare raw calendar fields. The
 * pivot is returned and the six levels go to Twins[0] through Twins[5].
 */
#region Using directives

#region .Net

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

#endregion

#region ModulusFE

using ModulusFE;
using ModulusFE.Indicators;

#endregion

#region LORRIRIA

using LORRIRIA.Interfaces;
using LORRIRIA.Indicators.Encapsulations;
using LORRIRIA.Helpers;
using TimeFrame = LORRIRIA.Indicators.Encapsulations.TimeFrame;

#endregion

#endregion

namespace LORRIRIA.Indicators
{
    public class Pivot : CustomCalculatedIndicator
    {
        /// <summary>
        /// Boundary between forex days, applied after bar times are converted to Eastern by
        /// GetAdjustedDate.
        /// </summary>
        private static readonly TimeSpan ForexDayStart = new TimeSpan(17, 0, 0);

        /// <summary>
        /// Seven frames, each from 17:00 on one weekday to 17:00 on the next, so together they
        /// cover the whole week.
        /// </summary>
        private static readonly List<TimeFrame> DayTimeFrames = new List<TimeFrame>
        {
            NewTimeFrame(DayOfWeek.Sunday, DayOfWeek.Monday),
            NewTimeFrame(DayOfWeek.Monday, DayOfWeek.Tuesday),
            NewTimeFrame(DayOfWeek.Tuesday, DayOfWeek.Wednesday),
            NewTimeFrame(DayOfWeek.Wednesday, DayOfWeek.Thursday),
            NewTimeFrame(DayOfWeek.Thursday, DayOfWeek.Friday),
            NewTimeFrame(DayOfWeek.Friday, DayOfWeek.Saturday),
            NewTimeFrame(DayOfWeek.Saturday, DayOfWeek.Sunday)
        };

        /// <summary>
        /// One frame from Sunday 17:00 to the following Sunday 17:00; GetTimeFrame treats its equal
        /// start and end as a full week.
        /// </summary>
        private static readonly List<TimeFrame> WeekTimeFrames = new List<TimeFrame>
        {
            NewTimeFrame(DayOfWeek.Sunday, DayOfWeek.Sunday)
        };

        /// <summary>
        /// Looked up once per instance; FindSystemTimeZoneById throws if the id is not known on the
        /// machine.
        /// </summary>
        private readonly TimeZoneInfo _easternZone = TimeZoneInfo.FindSystemTimeZoneById(Strings.EasternTimeZoneName);

        /// <summary>
        /// Creates a pivot indicator
        /// </summary>
        /// <param name="indicatorManager">Indicator manager</param>
        public Pivot(IndicatorManager indicatorManager) : base(indicatorManager, IndicatorType.Pivot)
        {
        }

        private static TimeFrame NewTimeFrame(DayOfWeek startDay, DayOfWeek endDay)
        {
            return new TimeFrame
            {
                StartInclusive = new TimeFrameItem { Time = ForexDayStart, Day = startDay },
                EndExclusive = new TimeFrameItem { Time = ForexDayStart, Day = endDay }
            };
        }

        protected override double?[] ProcessHistoryAndCalculate(List<BarData> bars)
        {
            #region Calculations
            double?[] yHigh, yLow, yClose;

            int barCount = bars.Count;
            // No bars gives a null result rather than empty arrays.
            if (barCount == 0)
            {
                return null;
            }

            var timeframe = (PivotsTimeFrame)WrappedIndicator.GetParameterValue(1);
            int fontSize = ParamInt(2);
            bool showCurrentPivots = (bool)WrappedIndicator.GetParameterValue(3);

            yHigh = new double?[barCount];
            yLow = new double?[barCount];
            yClose = new double?[barCount];

            // Fills the three arrays with the previous period's values per bar, leaving null for
            // bars in the first period.
            CalculatePovitData(bars, ref yHigh, ref yLow, ref yClose, timeframe);

            double pivot;
            var pivots = new double?[barCount];
            var resist1 = new double?[barCount];
            var resist2 = new double?[barCount];
            var resist3 = new double?[barCount];
            var support1 = new double?[barCount];
            var support2 = new double?[barCount];
            var support3 = new double?[barCount];

                for (int i = 0; i < barCount; i++)
                {
                    if (!yClose[i].HasValue)
                    {
                        // Bars of the first period have no prior period, so all seven outputs stay
                        // null there.
                        pivots[i]= resist1[i]= resist2[i]= resist3[i]= support1[i]= support2[i]= support3[i] = null;
                        continue;
                    }

                    // Example: high 110, low 100 and close 105 give pivot 105, R1 110, R2 115, R3
                    // 120, S1 100, S2 95 and S3 90.
                    pivot = (yHigh[i].Value + yLow[i].Value + yClose[i].Value) / 3;    // typical price
                    pivots[i] = pivot;
                    resist1[i] = pivot * 2 - yLow[i];
                    resist2[i] = pivot + yHigh[i] - yLow[i];
                    resist3[i] = yHigh[i] + (pivot - yLow[i]) * 2;
                    support1[i] = pivot * 2 - yHigh[i];
                    support2[i] = pivot - yHigh[i] + yLow[i];
                    support3[i] = yLow[i] - (yHigh[i] - pivot) * 2;
                }


            #endregion

            #region Return Results

            WrappedIndicator.CustomDrawText = Strings.PivotID;
            // Each twin gets its values and then its label, so Twins[0] through Twins[5] hold R1,
            // R2, R3, S1, S2 and S3 in that order.
            Twins[0].Values = resist1;

            Twins[0].WrappedIndicator.CustomDrawText = Strings.Resistance1ID;
            Twins[1].Values = resist2;

            Twins[1].WrappedIndicator.CustomDrawText = Strings.Resistance2ID;
            Twins[2].Values = resist3;

            Twins[2].WrappedIndicator.CustomDrawText = Strings.Resistance3ID;
            Twins[3].Values = support1;

            Twins[3].WrappedIndicator.CustomDrawText = Strings.Support1ID;
            Twins[4].Values = support2;

            Twins[4].WrappedIndicator.CustomDrawText = Strings.Support2ID;
            Twins[5].Values = support3;

            Twins[5].WrappedIndicator.CustomDrawText = Strings.Support3ID;

            WrappedIndicator.CustomDrawFontName = Strings.ArialName;
            WrappedIndicator.CustomDrawFontSize = fontSize;
            WrappedIndicator.ShowCurrentPivits = showCurrentPivots;

            // Font and show-current settings are copied to every twin so all seven lines render
            // alike.
            for (int i = 0; i < Twins.Count; i++)
            {
                Twins[i].WrappedIndicator.CustomDrawFontName = Strings.ArialName;
                Twins[i].WrappedIndicator.CustomDrawFontSize = fontSize;
                Twins[i].WrappedIndicator.ShowCurrentPivits = showCurrentPivots;
            }

            return pivots;
            #endregion
        }

        public void CalculatePovitData(List<BarData> bars, ref double?[] yHigh, ref double?[] yLow, ref double?[] yClose, PivotsTimeFrame pivotTimeframe)
        {
            
            ValidateDateDelegate validateDateDelegate;

            // Any timeframe not listed falls back to daily periods.
            switch (pivotTimeframe)
            {
                case PivotsTimeFrame.DailyPivots:
                    validateDateDelegate = IsDayFramePivotDaily;
                    break;

                case PivotsTimeFrame.WeeklyPivots:
                    validateDateDelegate  = IsDayFramePivotWeekly;
                    break;

                case PivotsTimeFrame.MonthlyPivots:
                    validateDateDelegate = IsDayFramePivotMonthly;
                    break;

                case PivotsTimeFrame.YearlyPivots:
                    validateDateDelegate = IsDayFramePivotYearly;
                    break;

                default:
                    validateDateDelegate = IsDayFramePivotDaily;
                    break;
            }

            CalculateDailyPivot(bars, ref yHigh, ref yLow, ref yClose, validateDateDelegate);
        }

        public delegate bool ValidateDateDelegate(DateTime prevDate, DateTime curDate);
        /// <summary>
        /// Keeps a running high, low and close for the period anchored at day. When the validator
        /// says a bar lies outside the anchor's period, the finished values move into prev and a
        /// new period starts at that bar. Each bar thus gets the last completed period, never its
        /// own. Example, bars already in Eastern time: Mon 10:00 (H 5, L 3, C 4), then Mon 18:00;
        /// the second bar opens a new forex day and receives 5, 3, 4.
        /// </summary>
        public void CalculateDailyPivot(List<BarData> bars, ref double?[] yHigh, ref double?[] yLow, ref double?[] yClose, ValidateDateDelegate dateValidator)
        {
            
            // Reads bars[0] unguarded; ProcessHistoryAndCalculate returns early when there are no
            // bars.
            var closeNum = bars[0].Close;
            var dayHigh = bars[0].High;
            var dayLow = bars[0].Low;
            // Every anchor keeps the full bar time, which daily and weekly frame checks depend on.
            var day = bars[0].Date;

            double? prevHigh = null;
            double? prevLow = null;
            double? prevClose = null;

            yHigh[0] = prevHigh;
            yLow[0] = prevLow;
            yClose[0] = prevClose;

            var barsCount = bars.Count;
            for (int s = 1; s < barsCount; s++)
            {
                // Each bar is compared with the period's anchor bar, not with the bar just before
                // it.
                if (!dateValidator(day, bars[s].Date))
                {
                    prevHigh = dayHigh;
                    prevLow = dayLow;
                    prevClose = closeNum;

                    dayHigh = bars[s].High;
                    dayLow = bars[s].Low;
                    closeNum = bars[s].Close;

                    day = bars[s].Date;
                }
                else
                {
                    if (dayHigh < bars[s].High)
                    {
                        dayHigh = bars[s].High;
                    }

                    if (dayLow > bars[s].Low)
                    {
                        dayLow = bars[s].Low;
                    }

                    closeNum = bars[s].Close;
                }

                yHigh[s] = prevHigh;
                yLow[s] = prevLow;
                yClose[s] = prevClose;
            }
        }

        /// <summary>
        /// Determines if two dates exist within the same forex trading day. If so, the pivot does not need to be recalculated.
        /// Forex trading days run from 17:00 to 17:00 Eastern time.
        /// </summary>
        /// <param name="prevDate">Time in the bars' timezone.</param>
        /// <param name="curDate">Time in the bars' timezone.</param>
        /// <returns></returns>
        private bool IsDayFramePivotDaily(DateTime prevDate, DateTime curDate)
        {
            var prevTimeFrame = GetTimeFrame(prevDate, DayTimeFrames);
            var curTimeFrame = GetTimeFrame(curDate, DayTimeFrames);

            // Tuple equality compares the start and end values, so two dates match only when they
            // resolve to the same frame instance; a date outside every frame starts a new period.
            return prevTimeFrame != null && curTimeFrame != null && prevTimeFrame.Equals(curTimeFrame);
        }

        private bool IsDayFramePivotWeekly(DateTime prevDate, DateTime curDate)
        {
            var prevTimeFrame = GetTimeFrame(prevDate, WeekTimeFrames);
            var curTimeFrame = GetTimeFrame(curDate, WeekTimeFrames);

            // Two dates share a week when both resolve to the same Sunday 17:00 start and end.
            return prevTimeFrame.Equals(curTimeFrame);
        }

        /// <summary>
        /// Converts the date to Eastern and finds the one frame containing it; SingleOrDefault
        /// throws if several match. It then steps back day by day to the start weekday and forward
        /// to the end weekday, adding 17:00 to each. Example with day frames: Wednesday 10:00
        /// Eastern gives Tuesday 17:00 to Wednesday 17:00.
        /// </summary>
        private Tuple<DateTime, DateTime> GetTimeFrame(DateTime date, List<TimeFrame> timeFrames)
        {
            var adjustedDate = GetAdjustedDate(date);
            var timeFrame = timeFrames.SingleOrDefault(tf => tf.Contains(adjustedDate.TimeOfDay, adjustedDate.DayOfWeek));

            if (timeFrame == null)
            {
                return null;
            }

            var start = adjustedDate.Date;
            while (start.DayOfWeek != timeFrame.StartInclusive.Day)
            {
                start = start.AddDays(-1);
            }
            start = start.Add(timeFrame.StartInclusive.Time);

            var end = adjustedDate.Date;
            while (end.DayOfWeek != timeFrame.EndExclusive.Day)
            {
                end = end.AddDays(1);
            }
            end = end.Add(timeFrame.EndExclusive.Time);

            // With equal start and end day and time, both loops stop on the date itself and start
            // equals end. Sunday 10:00 therefore moves the start back a week, while Sunday 18:00
            // pushes the end a week ahead.
            if (adjustedDate.DayOfWeek == timeFrame.StartInclusive.Day
                && timeFrame.StartInclusive.Day == timeFrame.EndExclusive.Day
                && timeFrame.StartInclusive.Time == timeFrame.EndExclusive.Time)
            {
                if (adjustedDate.TimeOfDay < timeFrame.StartInclusive.Time)
                {
                    start = start.AddDays(-7);
                }
                else
                {
                    end = end.AddDays(7);
                }
            }

            return new Tuple<DateTime, DateTime>(start, end);
        }

        private DateTime GetAdjustedDate(DateTime input)
        {
            if (!Equals(IndicatorManager.BarsTimeZone, _easternZone))
            {
                // Kind is cleared because ConvertTime throws when a Local or Utc kind disagrees
                // with the given source zone.
                return TimeZoneInfo.ConvertTime(DateTime.SpecifyKind(input, DateTimeKind.Unspecified), IndicatorManager.BarsTimeZone, _easternZone);
            }
            else
            {
                return input;
            }
        }

        private bool IsDayFramePivotMonthly(DateTime prevDate, DateTime curDate)
        {
            // Uses raw bar dates with no Eastern conversion or 17:00 boundary, so Jan 31 and Feb 1
            // fall in different periods whatever the hour.
            return prevDate.Month == curDate.Month && prevDate.Year == curDate.Year;
        }

        private bool IsDayFramePivotYearly(DateTime prevDate, DateTime curDate)
        {
            // Calendar-year test on raw bar dates, again without time-zone adjustment.
            return prevDate.Year == curDate.Year;
        }
    }
}
