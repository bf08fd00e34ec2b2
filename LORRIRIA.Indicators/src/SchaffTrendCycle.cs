/*
 * Computes a Schaff trend cycle series from close prices. All five bar fields are placed on one
 * navigator, but only the close field is handed to the library's Oscillator.SchaffTrendCycle. The
 * call also takes a cycle, a fast period and a slow period, read from parameters 1 to 3. Results
 * before the cycle index are returned as null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ModulusFE;
using ModulusFE.Tasdk;
using LORRIRIA.Helpers;
using LORRIRIA.Interfaces;

namespace LORRIRIA.Indicators
{
    internal class SchaffTrendCycle : CustomCalculatedIndicator
    {
        public SchaffTrendCycle(IndicatorManager parentManager) : base(parentManager, IndicatorType.SchaffTrendCycle)
        {
        }

        protected override double?[] ProcessHistoryAndCalculate(List<BarData> barDataList)
        {
            double?[] open = barDataList.Select(x => x.Open).Cast<double?>().ToArray();
            double?[] high = barDataList.Select(x => x.High).Cast<double?>().ToArray();
            double?[] low = barDataList.Select(x => x.Low).Cast<double?>().ToArray();
            double?[] close = barDataList.Select(x => x.Close).Cast<double?>().ToArray();
            double?[] volume = barDataList.Select(x => x.Volume).Cast<double?>().ToArray();
            return Calculate(open, high, low, close, volume, ParamInt(1), ParamInt(2), ParamInt(3));
        }

        private double?[] Calculate(double?[] open, double?[] high, double?[] low, double?[] close, double?[] volume,
            int cycle, int fastPeriod, int slowPeriod)
        {
            // Each length is clamped to the range 0 to 500 before use, so 600 becomes 500 and -3
            // becomes 0; the warm-up mask below uses the clamped cycle.
            cycle = cycle > 500 ? 500 : cycle;
            cycle = cycle < 0 ? 0 : cycle;
            fastPeriod = fastPeriod > 500 ? 500 : fastPeriod;
            fastPeriod = fastPeriod < 0 ? 0 : fastPeriod;
            slowPeriod = slowPeriod > 500 ? 500 : slowPeriod;
            slowPeriod = slowPeriod < 0 ? 0 : slowPeriod;

            Field openField = ToField(FieldName.Open, open);
            Field highField = ToField(FieldName.High, high);
            Field lowField = ToField(FieldName.Low, low);
            Field closeField = ToField(FieldName.Close, close);
            Field volumeField = ToField(FieldName.Volume, volume);

            var navigator = CreateNavigator(openField, highField, lowField, closeField, volumeField);

            // The lambda nulls indices below cycle, so with cycle 10 the first ten outputs are
            // null, while a clamped cycle of 0 leaves every value in place.
            return FromField(Oscillator.SchaffTrendCycle(navigator, closeField, cycle, fastPeriod, slowPeriod, FieldName.SchaffTrendCycle).GetField(FieldName.SchaffTrendCycle), (index, value) => index < cycle ? null : value);
        }

        public static List<string> ValidateParameters(List<object> parameters, int maxBars)
        {
            if (parameters.Count != 4)
            {
                throw new ArgumentException("Number of parameters not correct");
            }

            var failedParams = new List<string>();

            var cycle = (int)parameters[1];
            var fastPeriod = (int)parameters[2];
            var slowPeriod = (int)parameters[3];

            // The three checks run independently, so one call can report up to three messages;
            // parameter 0 is never read.
            if (cycle < 1 || cycle > (maxBars / 2))
            {
                failedParams.Add("(1 < N <= current bars No/2)");
            }
            if (fastPeriod < 1 || fastPeriod > (maxBars / 2))
            {
                failedParams.Add("(1 < N2 <= current bars No/2)");
            }
            // Besides the range, the slow period must not be below the fast one: with maxBars 40,
            // fast 10 and slow 5, only this message is added.
            if (slowPeriod < 1 || slowPeriod > (maxBars / 2) || slowPeriod < fastPeriod)
            {
                failedParams.Add("(1 < N3 <= current bars No/2, and N3 >= N2)");
            }
            return failedParams;
        }
    }
}
