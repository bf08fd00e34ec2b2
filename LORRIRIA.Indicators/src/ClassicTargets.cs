/*
 * Computes level lines equal to (high + low + close) / 3 of each calendar day, week or month and
 * spreads each value across that period's bars. ProcessHistoryAndCalculate uses
 * IndicatorManager.DefaultPeriodicity to decide which lines to fill: the returned series carries
 * daily targets, Twins[0] weekly ones and Twins[1] monthly ones. Any line whose period is not
 * longer than the bar periodicity is filled with NULL_VALUE. The three Calculate methods share one
 * pattern and differ only in the test that marks a period boundary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LORRIRIA.Interfaces;
using ModulusFE.Indicators;

namespace LORRIRIA.Indicators
{
    public class ClassicTargets : CustomCalculatedIndicator
    {
        public ClassicTargets(IndicatorManager indicatorManager) : base(indicatorManager, ModulusFE.IndicatorType.ClassicTargets)
        {
        }

        protected override double?[] ProcessHistoryAndCalculate(List<BarData> bars)
        {
            // With daily bars only the weekly and monthly twins are computed. The main line is
            // still returned, with one NULL_VALUE entry per bar.
            if (IndicatorManager.DefaultPeriodicity == EPeriodicity.Day)
            {
                double?[] ret = new double?[bars.Count];

                int i;
                for (i = 0; i < ret.Length; ++i)
                {
                    ret[i] = NULL_VALUE;
                }

                Twins[0].Values = CalculateClassicTargetsWeek(bars).Cast<double?>().ToArray();
                Twins[1].Values = CalculateClassicTargetsMonth(bars).Cast<double?>().ToArray();

                return ret;
            }
            else if (IndicatorManager.DefaultPeriodicity == EPeriodicity.Week)
            {
                double?[] ret = new double?[bars.Count];

                int i;
                for (i = 0; i < ret.Length; ++i)
                {
                    ret[i] = NULL_VALUE;
                }
                // ToArray gives each twin its own array instead of sharing ret.
                Twins[0].Values = ret.ToArray();
                Twins[1].Values = CalculateClassicTargetsMonth(bars).Cast<double?>().ToArray();
                return ret;
            }
            else if (IndicatorManager.DefaultPeriodicity == EPeriodicity.Month)
            {
                double? []ret = new double?[bars.Count];

                int i;
                for (i = 0; i < ret.Length; ++i)
                {
                    ret[i] = NULL_VALUE;
                }
                Twins[0].Values = ret.ToArray();
                Twins[1].Values = ret.ToArray();

                return ret;
            }


            // Any other periodicity gets all three lines.
            Twins[0].Values = CalculateClassicTargetsWeek(bars).Cast<double?>().ToArray();
            Twins[1].Values = CalculateClassicTargetsMonth(bars).Cast<double?>().ToArray();
            return CalculateClassicTargetsDay(bars).Cast<double?>().ToArray();
        }

        


        // Month
        private List<double?> CalculateClassicTargetsMonth(List<BarData> bars)
        {
            // Builds one entry per bar. Entries stay null while a month is open; at each boundary,
            // every null entry so far receives that month's (highest high + lowest low + last
            // close) / 3. bars[0] is read directly, so the list must not be empty; a single bar
            // returns a list holding one null.
            int i, j;
            List<double?> targetsList = new List<double?>();

            // Entry 0 stands for bar 0. Each loop pass adds one entry, so at the top of pass i the
            // list holds exactly i entries.
            targetsList.Add(null);

            double hh = bars[0].High;
            double ll = bars[0].Low;

            for (i = 1; i < bars.Count; ++i)
            {

                // When the bar periodicity is weekly, this test is true on every bar, so each bar
                // becomes its own period and gets its own (high + low + close) / 3.
                if (bars[i].Date.Month != bars[i - 1].Date.Month || IndicatorManager.DefaultPeriodicity == EPeriodicity.Week || (Periodicity != null && Periodicity.Value == EPeriodicity.Week))
                {
                    double cl = bars[i - 1].Close;
                    double target = (hh + ll + cl) / 3;

                    for (j = 0; j < targetsList.Count; ++j)
                    {
                        if (targetsList[j] == null)
                            targetsList[j] = target;
                    }

                    hh = bars[i].High;
                    ll = bars[i].Low;

                    if (bars.Count - 1 == i)
                    {
                        // A boundary on the last bar leaves a one-bar period, whose value comes
                        // from that bar alone.
                        targetsList.Add((bars[i].Low + bars[i].High + bars[i].Close) / 3);
                        break;
                    }
                }
                if (bars.Count - 1 == i)
                {
                    // Reaching the last bar without a boundary leaves the current period
                    // unfinished, so its bars, including the last, take the most recent completed
                    // target. Example with months J, J, F, F, F: at bar 2, entries 0 and 1 get
                    // January's value; at bar 4, entries 2 to 4 are filled with that same January
                    // value. LastOrDefault gives null when no target exists yet, and a target of
                    // exactly 0 is also treated as none.
                    var lastTarget = targetsList.LastOrDefault(p => p != null);
                    if (lastTarget == 0)
                        lastTarget = null;
                    targetsList.Add(null);

                    // i is reused for this fill; the break right after ends the outer loop, so the
                    // changed i is never tested again.
                    for (i = 0; i < targetsList.Count; ++i)
                    {
                        if (targetsList[i] == null)
                            targetsList[i] = lastTarget;
                    }
                    break;
                }

                // The running high and low of the current period take in bar i here. Right after a
                // boundary they were just reset to bar i, so on that pass these tests change
                // nothing.
                if (hh < bars[i].High)
                    hh = bars[i].High;
                if (ll > bars[i].Low)
                    ll = bars[i].Low;


                // Placeholder for bar i, filled at the next boundary or by the final fill.
                targetsList.Add(null);
            }

            return targetsList;
        }


        // Week
        private List<double?> CalculateClassicTargetsWeek(List<BarData> bars)
        {
            // Same pattern as the monthly method. A week ends when the weekday number drops, for
            // example Friday (5) followed by Monday (1); Sunday counts as 0.
            int i, j;
            List<double?> targetsList = new List<double?>();

            targetsList.Add(null);

            double hh = bars[0].High;
            double ll = bars[0].Low;

            for (i = 1; i < bars.Count; ++i)
            {

                // With daily bar periodicity, every bar is forced to be its own week.
                if ((int)bars[i].Date.DayOfWeek < (int)bars[i-1].Date.DayOfWeek || IndicatorManager.DefaultPeriodicity == EPeriodicity.Day || (Periodicity != null && Periodicity.Value == EPeriodicity.Day))
                {
                    double cl = bars[i - 1].Close;
                    double target = (hh + ll + cl)/ 3;

                    for (j = 0; j < targetsList.Count; ++j)
                    {
                        if (targetsList[j] == null)
                            targetsList[j] = target;
                    }

                    hh = bars[i].High;
                    ll = bars[i].Low;

                    if (bars.Count - 1 == i) 
                    {
                        targetsList.Add((bars[i].Low + bars[i].High + bars[i].Close) / 3);
                        break;
                    }
                }
                if (bars.Count - 1 == i)
                {
                    var lastTarget = targetsList.LastOrDefault(p => p != null);
                    if (lastTarget == 0)
                        lastTarget = null;
                    targetsList.Add(null);

                    for (i = 0; i < targetsList.Count; ++i)
                    {
                        if (targetsList[i] == null)
                            targetsList[i] = lastTarget;
                    }
                    break;
                }

                if (hh < bars[i].High)
                    hh = bars[i].High;
                if (ll > bars[i].Low)
                    ll = bars[i].Low;
              

                targetsList.Add(null);
            }

            return targetsList;
        }


        // Day
        private List<double?> CalculateClassicTargetsDay(List<BarData> bars)
        {
            // Same pattern again, with a new period whenever the day of the month differs between
            // consecutive bars.
            int i, j;
            List<double?> targetsList = new List<double?>();

            targetsList.Add(null);
            
            double hh = bars[0].High;
            double ll = bars[0].Low;
            
            for (i = 1; i < bars.Count; ++i)
            {
                // The condition also forces a boundary on every bar when either periodicity
                // compares below EPeriodicity.Day in the enum's ordering. Periodicity is tested
                // only when it has a value.
                if (bars[i].Date.Day != bars[i - 1].Date.Day || IndicatorManager.DefaultPeriodicity < EPeriodicity.Day || (Periodicity != null && Periodicity.Value < EPeriodicity.Day))
                {
                    double cl = bars[i - 1].Close;
                    double target = (hh + ll + cl) / 3;

                    for (j = 0; j < targetsList.Count; ++j)
                    {
                        if (targetsList[j] == null)
                            targetsList[j] = target;
                    }

                    hh = bars[i].High;
                    ll = bars[i].Low;

                    if (bars.Count - 1 == i)
                    {
                        targetsList.Add((bars[i].Low + bars[i].High + bars[i].Close) / 3);
                        break;
                    }
                }
                if (bars.Count - 1 == i)
                {

                    var lastTarget = targetsList.LastOrDefault(p => p != null);
                    if (lastTarget == 0)
                        lastTarget = null;

                    targetsList.Add(null);

                    for (i = 0; i < targetsList.Count; ++i)
                    {
                        if (targetsList[i] == null)
                            targetsList[i] = lastTarget;
                    }
                    break;
                }

                if (hh < bars[i].High)
                    hh = bars[i].High;

                if (ll > bars[i].Low)
                    ll = bars[i].Low;
                
                targetsList.Add(null);
            }

            return targetsList;
        }

    }
}
