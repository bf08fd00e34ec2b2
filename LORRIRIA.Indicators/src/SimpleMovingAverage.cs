/*
 * Computes a simple moving average over bars that can first be grouped into larger periods. Bars
 * are grouped, a source series is chosen, the average is computed through the charting library's
 * SimpleMovingAverage, and the result is ungrouped back to the original bars. Parameters are
 * source name, period and grouping, at indexes 0, 1 and 2.
 */
using ModulusFE;
using LORRIRIA.Helpers;
using LORRIRIA.Interfaces;
using ModulusFE.Tasdk;
using System;
using System.Collections.Generic;

namespace LORRIRIA.Indicators
{
    class SimpleMovingAverage : CustomCalculatedIndicator
    {
        public SimpleMovingAverage(IndicatorManager manager)
            : base(manager, IndicatorType.SimpleMovingAverage)
        {
        }

        /// <summary>
        /// The order of steps matters: the average is computed over grouped values, so the period
        /// counts groups rather than raw bars, and UnGroup maps the result back onto the bars.
        /// </summary>
        protected override double?[] ProcessHistoryAndCalculate(List<BarData> data)
        {
            var groupby = ParamInt(2);
            var group = new Grouper();
            var groupData = group.Group(data, groupby, this.AppTimeZone);
            var input = GetSourceData(ParamString(0), groupData);
            var output = sma(ParamInt(1), input);
            return group.UnGroup(output, false);
        }

        /// <summary>
        /// Wraps the array as a field named "input" under a navigator, runs the library average
        /// into a field named "output", and converts that field back to an array.
        /// </summary>
        double?[] sma(int periods, double?[] data)
        {
            var field = ToField("input", data);
            var nav = CreateNavigator(new[] { field });
            var output = MovingAverage.SimpleMovingAverage(nav, field, periods, "output");
            return FromField(output.GetField("output"));
        }

        /// <summary>
        /// Throws when the count is not exactly three. Otherwise it collects messages, returning an
        /// empty list when the period is valid.
        /// </summary>
        public static List<string> ValidateParameters(List<object> parameters, int maxBar)
        {
            if (parameters.Count != 3)
            {
                throw new ArgumentException("Invalid Parameters.");
            }

            var errorMessage = new List<string>();

            // The cast needs index 1 to hold a boxed int. The allowed range is 1 to maxBar / 2
            // using integer division, so a maxBar of 101 allows periods up to 50.
            int period = (int)parameters[1];
            if (period < 1 || period > (maxBar / 2))
            {
                errorMessage.Add("Period is not valid.");
            }
            return errorMessage;
        }
    }
}
