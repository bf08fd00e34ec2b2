/*
 * Computes a trailing stop that sits below price while the trend is up and above price while it is
 * down, flipping when price crosses it. ProcessHistoryAndCalculate reads the period, multiplier,
 * close-confirmation flag and grouping order, then groups the bars. It runs
 * CalculateChandelierStops on the grouped bars and ungroups both outputs: one is returned and the
 * other goes to Twins[0]. CalculateChandelierStops walks the bars once in order, keeping a
 * smoothed range and the current stop in local state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LORRIRIA.Interfaces;
using ModulusFE.Indicators;

namespace LORRIRIA.Indicators
{
    public class ChandelierStops : CustomCalculatedIndicator
    {
        public ChandelierStops(IndicatorManager indicatorManager) : base(indicatorManager, ModulusFE.IndicatorType.ChandelierStops)
        {
        }

        protected override double?[] ProcessHistoryAndCalculate(List<BarData> bars)
        {
            // Fewer than two bars yields null; this also covers the first calculation step, which
            // reads bars[1].
            if (bars.Count < 2)
                return null;

            int atrPeriod = ParamInt(1);
            double atrMultiplier = ParamDouble(2);
            bool useCloseForExtremum = (bool)((ModulusFE.Indicators.Indicator)this.WrappedIndicator).GetParameterValue(3);
            int groupingOrder = ParamInt(4);// Grouping is handled here.
            Grouper grouper = new Grouper();
            List<BarData> gBars = grouper.Group(bars, groupingOrder, this.AppTimeZone);


            double?[] ret;
            double?[] twinA;
            ret = CalculateChandelierStops(atrPeriod, atrMultiplier, useCloseForExtremum, gBars, out twinA);

            // Both outputs pass through the same grouper instance, so the twin and the returned
            // series are ungrouped the same way.
            this.Twins[0].Values = grouper.UnGroup(twinA, false);
            return grouper.UnGroup(ret, false);
        }


        public static double?[] CalculateChandelierStops(int periodsCount, double atrMultiplier, bool useCloseForExtremum, List<BarData> bars, out double?[] twinA)
        {
            int i;
            double v;
            bool up;

            int count = bars.Count;

            twinA = new double?[count];

            // An out-of-range period returns null before ret is built, although twinA has already
            // been allocated with every entry null.
            if (periodsCount < 0 || periodsCount > count / 2)
                return null;

            double?[] ret = new double?[count];

            for (i = 0; i < count; ++i)
            {
                ret[i] = twinA[i] = NULL_VALUE;
            }

            List<double?> vList = new List<double?>();

            // sum is the decay factor (n-1)/n. up1 accumulates 1 + sum + sum² + …, and dn1 = 1/up1
            // is the weight each new range receives. That weight starts high and falls toward 1/n:
            // with n = 14, sum ≈ 0.929, the first weight is about 0.519, and later weights
            // approach 0.071.
            double sum = (double)(periodsCount - 1) / periodsCount;
            double avg = 0, e = 0, up1 = 0, dn1 = 0, extremum = 0;
            up = true;

            for (i = 0; i < count; ++i)
            {
                if (i == 0)
                {
                    v = bars[i].High - bars[i].Low;
                    avg = v;
                    vList.Add(v);
                    up1 = sum + 1.0;
                    dn1 = 1.0 / up1;
                    // The starting direction comes from bar 1's close. If the close sits nearer
                    // the two-bar low than the two-bar high, tracking starts downward with a stop
                    // above bar 0's low; otherwise it starts upward with a stop below bar 0's
                    // high.
                    if (bars[i+1].Close - Math.Min(bars[i].Low, bars[i + 1].Low) < Math.Max(bars[i].High, bars[i+1].High) - bars[i+1].Close)
                    {
                        extremum = bars[i].Low;
                        e = extremum + atrMultiplier * v;
                        twinA[i] = e;
                        up = false;
                    }
                    else
                    {
                        extremum = bars[i].High;
                        e = extremum - atrMultiplier * v;
                        ret[i] = e;
                        up = true;
                    }
                }
                else
                {
                    // This equals the true range, max(high, previous close) - min(low, previous
                    // close). With high 10, low 8 and previous close 11 it gives (2 + 1 + 3) / 2 =
                    // 3 = 11 - 8.
                    v = (bars[i].High - bars[i].Low + Math.Abs(bars[i].High - bars[i-1].Close) + Math.Abs(bars[i-1].Close - bars[i].Low)) / 2;
                    // dn1 still holds the previous step's weight here, because it is updated only
                    // after avg.
                    avg = avg * (1 - dn1) + dn1 * v;
                    up1 = up1 * sum + 1.0;
                    dn1 = 1.0 / up1;

                    if (up)
                    {
                        // A low through the stop flips the direction. With useCloseForExtremum the
                        // close must also be beyond the stop, so an intrabar touch alone does not
                        // flip. The new stop starts from the breaking bar's extreme.
                        if (bars[i].Low < e)
                        {
                            if (!useCloseForExtremum || bars[i].Close < e)
                            {

                                up = false;
                                extremum = bars[i].Low;
                                e = extremum + atrMultiplier * avg;
                            }
                        }
                    }
                    else
                    {
                        if (bars[i].High > e)
                        {
                            if (!useCloseForExtremum || bars[i].Close > e)
                            {
                                up = true;
                                extremum = bars[i].High;
                                e = extremum - atrMultiplier * avg;
                            }
                        }
                    }

                    // The stop ratchets with the trend: while up it never falls, and while down it
                    // never rises. Example with multiplier 3 and avg 2: extremum 100 and stop 94,
                    // then a high of 103 gives extremum 103 and stop max(94, 97) = 97.
                    if (up)
                    {
                        extremum = Math.Max(extremum, bars[i].High);
                        e = Math.Max(e, extremum - atrMultiplier * avg); 
                        twinA[i] = e;
                    }
                    else
                    {
                        extremum = Math.Min(extremum, bars[i].Low);
                        e = Math.Min(e, extremum + atrMultiplier * avg);
                        ret[i] = e;
                    }

                }

            }
            return ret;
        }

        /// <summary>
        /// Returns an empty list whatever the parameters, so this method never produces a message.
        /// </summary>
        public static List<string> ValidateParameters(List<object> parameters, int valuesCount)
        {
            List<string> list = new List<string>();

            return list;
        }
    }
}
