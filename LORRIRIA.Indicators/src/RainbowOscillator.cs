/*
 * Computes a rainbow oscillator from one chosen source. Parameter 0 picks the series, parameter 1
 * the period and parameter 2 the averaging type. The series is wrapped as a field under a
 * navigator, and the library oscillator fills the output. Each value is multiplied by 100 on
 * return. Validation checks the count, a period from 2 up to half the bars, and the averaging
 * type.
 */
using System;
using System.Collections.Generic;
using ModulusFE;
using LORRIRIA.Interfaces;
using ModulusFE.Tasdk;

namespace LORRIRIA.Indicators
{
    internal class RainbowOscillator : CustomCalculatedIndicator
    {
        public RainbowOscillator(IndicatorManager manager)
            : base(manager, IndicatorType.RainbowOscillator)
        {
        }

        protected override double?[] ProcessHistoryAndCalculate(List<BarData> barData)
        {
            var closePricesArray = GetSourceData(ParamString(0), barData);
            int period = ParamInt(1);
            var indicatorType = ParamIndicatorType(2);

            return ProcessHistoryAndCalculateInternal(period, indicatorType, closePricesArray);
        }

        private double?[] ProcessHistoryAndCalculateInternal(int period, IndicatorType indicatorType, double?[] closePricesArray)
        {
            var closePricesField = ToField(FieldName.Close, closePricesArray);

            var navigator = CreateNavigator(new[] { closePricesField });

            var rs = Oscillator.RainbowOscillator(navigator, closePricesField, period, indicatorType, FieldName.OutReal);
            var ro = rs.GetField(FieldName.OutReal);

            // Every value is scaled by 100, so 0.35 comes back as 35.
            return FromField(ro, (t, d) => { return d * 100; });
        }

        public static List<string> ValidateParameters(List<object> paramList, int length)
        {
            if (paramList.Count != 3)
            {
                throw new ArgumentException(Strings.InvalidParametersCount);
            }

            var errors = new List<string>();
            int period = (int)paramList[1];
            var indicatorType = (IndicatorType) paramList[2];

            // The minimum period here is 2, not 1 as in the single-period checks elsewhere; with
            // 20 bars, periods 2 through 10 pass.
            if (period < 2 || period > length/2)
            {
                errors.Add(Strings.InvalidParameterPeriod);
            }

            // The type check runs even when the period check failed, so both warnings can appear
            // together.
            if (IsNotMA(indicatorType))
            {
                errors.Add(Strings.InvalidMAType);
            }

            return errors;
        }
    }
}
