/*
 * Computes Twiggs money flow over a period from each bar's open, high, low, close and volume. The
 * bar columns are copied into nullable arrays, wrapped as named fields in one navigator, and
 * passed as a whole recordset to the library's index calculation. The "result" field is returned
 * unchanged. ValidateParameters checks that the period fits the data size.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LORRIRIA.Interfaces;
using ModulusFE;


namespace LORRIRIA.Indicators
{
    class TwiggsMoneyFlow : CustomCalculatedIndicator
    {
        public TwiggsMoneyFlow(IndicatorManager indicatorManager)
            : base(indicatorManager, IndicatorType.TwiggsMoneyFlow)
        {
        }

        protected override double?[] ProcessHistoryAndCalculate(List<BarData> bars)
        {
            // Each array holds one entry per bar in the same order, and no entry is null because
            // every bar supplies a value.
            var open = bars.Select(b => b.Open).Cast<double?>().ToArray();
            var high = bars.Select(b => b.High).Cast<double?>().ToArray();
            var low = bars.Select(b => b.Low).Cast<double?>().ToArray();
            var close = bars.Select(b => b.Close).Cast<double?>().ToArray();
            var volume = bars.Select(b => b.Volume).Cast<double?>().ToArray();

            // Only parameter 1, the period, is read; parameter 0 is not used.
            return CalculateBars(open, high, low, close, volume, ParamInt(1));
        }

        private double?[] CalculateBars(double?[] open, double?[] high, double?[] low, double?[] close, double?[] volume, int period)
        {
            var openField = CustomCalculatedIndicator.ToField("Open", open);
            var highField = CustomCalculatedIndicator.ToField("High", high);
            var lowField = CustomCalculatedIndicator.ToField("Low", low);
            var closeField = CustomCalculatedIndicator.ToField("Close", close);
            // Volume is stored under the field name "InputIndicator", not under a volume name.
            var volumeField = CustomCalculatedIndicator.ToField("InputIndicator", volume);
            var sourceNavigator = CustomCalculatedIndicator.CreateNavigator(openField, highField, lowField, closeField, volumeField);
            // The whole recordset is passed, so the calculation can see all five fields through
            // the one navigator.
            var movingAverage = CustomCalculatedIndicator.Index.TwiggsMoneyFlow(sourceNavigator, sourceNavigator.Recordset_, period, "result");
            return CustomCalculatedIndicator.FromField(movingAverage.GetField("result"), (i, d) => d);
        }

        public static List<string> ValidateParameters(List<object> paramList, int dataSize)
        {
            // Exactly two parameters are required, and parameter 1 must be a boxed int or the
            // unboxing cast throws.
            if (paramList.Count != 2) throw new ArgumentException("parameter count mismatch");

            var errors = new List<string>();

            var period = (int)paramList[1];

            // The period must be between 1 and dataSize/2 with integer division; for example, 40
            // bars allow a period of at most 20.
            if (period < 1 || period > dataSize / 2)
                errors.Add("this period is too large for the data size");

            return errors;
        }
    }
}
