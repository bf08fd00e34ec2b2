/*
 * Computes a volume rate of change of a chosen source series over parameter 1's period through the
 * library's general routines. Entries before the period are blanked, and validation accepts a
 * period from 1 to half the value count.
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
    internal class VolumeROC : CustomCalculatedIndicator
    {
        public VolumeROC(IndicatorManager indicatorManager) :
            base(indicatorManager, IndicatorType.VolumeROC)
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
            var field = ToField("volRoc", sourceValues);
            var nav = CreateNavigator(field);

            //вызываем расчет
            var rs = General.VolumeROC(nav, field, period, "vroc");
            // With period 12, entries 0 to 11 are null and entry 12 is the first value kept.
            return FromField(rs.GetField("vroc"), (index, value) => index < period ? null : value);
        }

        public static List<string> ValidateParameters(List<object> parameters, int valuesCount)
        {
            // A wrong parameter count throws instead of being added to the returned list of
            // messages.
            if (parameters.Count != 2) throw new ArgumentException(Strings.InvalidParametersCount);

            var result = new List<string>();
            var period = (int)parameters[1];
            if (period < 1 || period > valuesCount / 2) result.Add(Strings.InvalidParameterPeriod);

            return result;
        }
    }
}
