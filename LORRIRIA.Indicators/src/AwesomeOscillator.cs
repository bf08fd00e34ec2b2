/*
 * Computes the awesome oscillator on bar median prices and splits it into rising and falling parts
 * for display. The main result holds the values that rose from the previous bar and the first twin
 * holds the rest. Twins 1 to 3 receive the library's AC, F1 and F2 fields.
 */
using System.Collections.Generic;
using System.Linq;
using LORRIRIA.Interfaces;
using ModulusFE;
using ModulusFE.Indicators;
using ModulusFE.Tasdk;

namespace LORRIRIA.Indicators
{
    public class AwesomeOscillator : CustomCalculatedIndicator
    {
        public AwesomeOscillator(IndicatorManager indicatorManager)
            : base(indicatorManager, IndicatorType.AwesomeOscillator)
        {
        }

        protected override double?[] ProcessHistoryAndCalculate(List<BarData> bars)
        {
            var fastPeriods = ParamInt(1);
            var slowPeriods = ParamInt(2);
            var macdSignalPeriods = ParamInt(3);
            var macdFastPeriods = ParamInt(4);
            // Parameter 2 is read both as the slow period and as the MACD slow period.
            var macdSlowPeriods = ParamInt(2);
            var source = bars.Select(b => b.MedianPrice).Cast<double?>().ToArray();

            var sourceField = ToField("source", source);
            var navigator = CreateNavigator(new[] { sourceField });
            var fld = "AO";
            var recId = new Oscillator().AwesomeOscillator(navigator, sourceField, fastPeriods, slowPeriods,
                macdSignalPeriods, macdFastPeriods,
                macdSlowPeriods, fld);

            var result = FromField(recId.GetField(fld));
            var up = new double?[bars.Count];
            var down = new double?[bars.Count];

            // Index 0 stays null in both arrays. A value that is unchanged, or where the current
            // or previous value is null, goes to down, so each later index is written to exactly
            // one of the two arrays.
            for (int i = 1; i < result.Length; i++)
            {
                var current = result[i];
                var prev = result[i - 1];
                if (current > prev && current != null && prev != null)
                    up[i] = result[i];
                else
                {
                    down[i] = result[i];
                }
            }
            Twins[0].Values = down;
            Twins[1].Values = FromField(recId.GetField("AC"));
            Twins[2].Values = FromField(recId.GetField("F1"));
            Twins[3].Values = FromField(recId.GetField("F2"));

            return up;
        }
    }
}
