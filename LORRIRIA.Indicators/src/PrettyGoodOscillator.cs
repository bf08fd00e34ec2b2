/*
 * Produces a pretty good oscillator series from the full OHLCV bars. All five columns are copied
 * into nullable arrays and wrapped as fields under one navigator. The navigator's recordset is
 * then passed with the period to the library oscillator, so the routine has every column
 * available. Each output value is reduced by one before it is returned. Only parameter 1, the
 * period, feeds the calculation; parameter 0 is counted during validation but never read here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ModulusFE;
using LORRIRIA.Interfaces;
using ModulusFE.Tasdk;

namespace LORRIRIA.Indicators
{
    internal class PrettyGoodOscillator : CustomCalculatedIndicator
    {
        public PrettyGoodOscillator(IndicatorManager manager)
            : base(manager, IndicatorType.PrettyGoodOscillator)
        {
        }

        protected override double?[] ProcessHistoryAndCalculate(List<BarData> barData)
        {
            // Each column is taken in bar order and turned into nullable values, so the arrays
            // match what ToField accepts.
            var open = barData.Select(x => x.Open).Cast<double?>().ToArray();
            var high = barData.Select(x => x.High).Cast<double?>().ToArray();
            var low = barData.Select(x => x.Low).Cast<double?>().ToArray();
            var close = barData.Select(x => x.Close).Cast<double?>().ToArray();
            var volume = barData.Select(x => x.Volume).Cast<double?>().ToArray();

            // Parameter index 1 is the period; index 0 is not read by this method.
            int period = ParamInt(1);

            return ProcessHistoryAndCalculateInternal(period, open, high, low, close, volume);
        }

        private double?[] ProcessHistoryAndCalculateInternal(int period, double?[] open, double?[] high, double?[] low, double?[] close, double?[] volumes)
        {
            var openField = ToField(FieldName.Open, open);
            var highField = ToField(FieldName.High, high);
            var lowField = ToField(FieldName.Low, low);
            var closeField = ToField(FieldName.Close, close);
            var volumeField = ToField(FieldName.Volume, volumes);

            var navigator = CreateNavigator(new[] { openField, highField, lowField, closeField, volumeField });

            // Passing navigator.Recordset_ rather than a single field hands the routine the whole
            // recordset built from the five fields above.
            var rs = Oscillator.PrettyGoodOscillator(navigator, navigator.Recordset_, period, FieldName.OutReal);
            var pgo = rs.GetField(FieldName.OutReal);

            // The lambda subtracts 1 from every value, so a library result of 1.25 comes back as
            // 0.25; the first lambda argument is not used.
            return FromField(pgo, (t, d) => {
                return d - 1;
            });
        }

        public static List<string> ValidateParameters(List<object> paramList, int length)
        {
            if (paramList.Count != 2)
            {
                throw new System.ArgumentException(Strings.InvalidParametersCount);
            }

            var errors = new List<string>();
            // Only the period at index 1 is checked; index 0 just counts toward the required two.
            var period = (int) paramList[1];

            // The period must lie between 1 and half the bar count under integer division. With 25
            // bars, length/2 is 12, so 12 passes and 13 adds a warning.
            if (period < 1 || period > length/2)
            {
                errors.Add(Strings.InvalidParameterPeriod);
            }

            return errors;
        }
    }
}
