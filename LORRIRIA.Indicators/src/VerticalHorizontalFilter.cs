/*
 * Computes a vertical horizontal filter over one chosen price series. Parameter 0 picks the series
 * from the bars and parameter 1 is the period. The values are wrapped in a library field, run
 * through the library oscillator, and copied back with the warm-up entries blanked.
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
    internal class VerticalHorizontalFilter : CustomCalculatedIndicator
    {
        public VerticalHorizontalFilter(IndicatorManager indicatorManager) :
            base(indicatorManager, IndicatorType.VerticalHorizontalFilter)
        {
        }

        protected override double?[] ProcessHistoryAndCalculate(List<BarData> bars)
        {
            var sourceValues = GetSourceData(ParamString(0), bars);
            return CalculateIndicator(ParamInt(1), sourceValues);
            
        }

        private double?[] CalculateIndicator(int period, double?[] sourceValues)
        {
            //закладываем входные параметры
            var field = ToField("vhf", sourceValues);
            var nav = CreateNavigator(field);

            //вызываем расчет
            var rs = Oscillator.VerticalHorizontalFilter(nav, field, period, "vhfv");
            // Results at indexes below the period become null, so with period 14 entries 0 to 13
            // stay empty and entry 14 is the first one shown.
            return FromField(rs.GetField("vhfv"), (index, value) => index < period ? null : value);
        }

        public static List<string> ValidateParameters(List<object> parameters, int valuesCount)
        {
            if (parameters.Count != 2) throw new ArgumentException(Strings.InvalidParametersCount);

            var result = new List<string>();
            var period = (int)parameters[1];
            // The period must fit in half the data: with 100 values any period from 1 to 50
            // passes, and 51 adds the message.
            if (period < 1 || period > valuesCount / 2) result.Add(Strings.InvalidParameterPeriod);

            return result;
        }
    }
}
