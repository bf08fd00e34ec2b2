/*
 * Smooths a chosen source series with the library's Welles Wilder routine over parameter 1's
 * period. The parameters are read straight from the wrapped indicator. The output field is named
 * after this indicator, and entries before the period are blanked.
 */
using System;
using System.Collections.Generic;
using ModulusFE;
using ModulusFE.Indicators;
using ModulusFE.Tasdk;
using LORRIRIA.Interfaces;
using Field = ModulusFE.Tasdk.Field;
using Navigator = ModulusFE.Tasdk.Navigator;

namespace LORRIRIA.Indicators
{
    internal class WellesWilderSmoothing : CustomCalculatedIndicator
    {
        public WellesWilderSmoothing(IndicatorManager indicatorManager) :
            base(indicatorManager, IndicatorType.WellesWilderSmoothing)
        {
        }

        protected override double?[] ProcessHistoryAndCalculate(List<BarData> bars)
        {
            // The as cast gives null for a parameter 0 that is not a string, while the int cast
            // throws if parameter 1 is not a boxed int.
            var sourceValues = GetSourceData(WrappedIndicator.GetParameterValue(0) as string, bars);
            var period = (int) WrappedIndicator.GetParameterValue(1);
            return CalculateIndicator(period, sourceValues);
        }

        private double?[] CalculateIndicator(int period, double?[] sourceValues)
        {
            //закладываем входные параметры
            var field = ToField("wws", sourceValues);
            CreateNavigator(field);

            //вызываем расчет
            var rs = MovingAverage.WellesWilderSmoothing(field, period, Name);
            // The result is read back under the same Name it was written with; with period 14,
            // entries 0 to 13 are null.
            return FromField(rs.GetField(Name), (index, value) => index < period ? null : value);
        }

        public static List<string> ValidateParameters(List<object> parameters, int valuesCount)
        {
            if (parameters.Count != 2) throw new ArgumentException(Strings.InvalidParametersCount);

            var result = new List<string>();
            var period = (int)parameters[1];
            // With 40 values, periods 1 to 20 pass, and 0 or 21 add the message.
            if (period < 1 || period > valuesCount / 2) result.Add(Strings.InvalidParameterPeriod);

            return result;
        }
    }
}
