/*
 * Computes a volume oscillator from a chosen source series using a short period, a long period and
 * an averaging method name. The source becomes a library field and runs through the library
 * oscillator with a numeric method code. Entries before the long period are blanked. Validation
 * admits exactly the two method names that the calculation distinguishes.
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
    internal class VolumeOscillator : CustomCalculatedIndicator
    {
        public VolumeOscillator(IndicatorManager indicatorManager) :
            base(indicatorManager, IndicatorType.VolumeOscillator)
        {
        }

        protected override double?[] ProcessHistoryAndCalculate(List<BarData> bars)
        {
            //закладываем входные параметры
            var sourceValues = GetSourceData(ParamString(0), bars);
            var shortPeriod = ParamInt(1);
            var longPeriod = ParamInt(2);
            var method = ParamString(3);
            return CalculateIndicator(shortPeriod, longPeriod, method, sourceValues);
        }
        
        private double?[] CalculateIndicator(int shortPeriod, int longPeriod, String method, double?[] sourceValues)
        {
            //закладываем входные параметры
            var field = ToField("volOsc", sourceValues);
            var nav = CreateNavigator(field);
            // Any name other than "Exponential" maps to code 2, and validation admits only
            // "Exponential" or "Simple Average".
            var m = method.Equals("Exponential") ? 1 : 2;

            //вызываем расчет
            var rs = Oscillator.VolumeOscillator(nav, field, shortPeriod, longPeriod, m, "vo");
            // Blanking uses the long period, not the short one, so with longPeriod 20 entries 0 to
            // 19 are null.
            return FromField(rs.GetField("vo"), (index, value) => index < longPeriod ? null : value);
        }

        public static List<string> ValidateParameters(List<object> parameters, int valuesCount)
        {
            // A wrong parameter count throws rather than being reported in the returned message
            // list.
            if (parameters.Count != 4) throw new ArgumentException(Strings.InvalidParametersCount);

            var result = new List<string>();
            var shortPeriod = (int)parameters[1];
            var longPeriod = (int)parameters[2];
            var method = parameters[3] as string;
            if (shortPeriod < 1 || shortPeriod > valuesCount / 2) result.Add(Strings.InvalidShortPeriod);
            // The long period has a floor of 8 but, unlike the short period, no upper bound tied
            // to the value count.
            if (longPeriod < 8) result.Add(Strings.InvalidLongPeriod);
            if ("Exponential" != method && "Simple Average" != method) result.Add(Strings.InvalidMethod);

            return result;
        }
    }
}
