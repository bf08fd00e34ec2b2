/*
 * Computes a weighted moving average of a chosen source series. Parameter 0 selects the series and
 * parameter 1 the period. The values pass through a library field and navigator into the library
 * moving average, and then the warm-up entries are blanked.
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
    internal class WeightedMovingAverage : CustomCalculatedIndicator
    {
        public WeightedMovingAverage(IndicatorManager indicatorManager) :
            base(indicatorManager, IndicatorType.WeightedMovingAverage)
        {
        }

        protected override double?[] ProcessHistoryAndCalculate(List<BarData> bars)
        {
            //закладываем входные параметры
            var sourceValues = GetSourceData(ParamString(0), bars);
            var period = ParamInt(1);
            return CalculateIndicator(sourceValues, period);
        }

        private double?[] CalculateIndicator(double?[] sourceValues, int period)
        {
            //закладываем входные параметры
            var field = ToField("weightedMa", sourceValues);
            var nav = CreateNavigator(field);

            //вызываем расчет
            var rs = MovingAverage.WeightedMovingAverage(nav, field, period, "wma");
            // With period 10 and 50 values, entries 0 to 9 become null and 40 values remain.
            return FromField(rs.GetField("wma"), (index, value) => index < period ? null : value);
        }

        public static List<string> ValidateParameters(List<object> parameters, int valuesCount)
        {
            if (parameters.Count != 2) throw new ArgumentException(Strings.InvalidParametersCount);

            var result = new List<string>();
            var period = (int)parameters[1];
            // The period must lie between 1 and half the values, using integer division, so 21
            // values allow periods 1 to 10.
            if (period < 1 || period > valuesCount / 2) result.Add(Strings.InvalidParameterPeriod);

            return result;
        }
    }
}
