/*
 * Computes Williams %R over a period from each bar's high, low and close. The series become fields
 * on one navigator, the library oscillator reads them through its recordset, and entries before
 * the period are blanked. Only parameter 1 is read for the calculation, although validation still
 * requires exactly two parameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ModulusFE;
using ModulusFE.Indicators;
using ModulusFE.Tasdk;
using LORRIRIA.Interfaces;
using Field = ModulusFE.Tasdk.Field;
using Navigator = ModulusFE.Tasdk.Navigator;

namespace LORRIRIA.Indicators
{
    internal class WilliamsPctR : CustomCalculatedIndicator
    {
        public WilliamsPctR(IndicatorManager indicatorManager) :
            base(indicatorManager, IndicatorType.WilliamsPctR)
        {
        }

        protected override double?[] ProcessHistoryAndCalculate(List<BarData> bars)
        {
            //закладываем входные параметры
            double?[] hi = bars.Select(b => b.High).Cast<double?>().ToArray();
            double?[] lo = bars.Select(b => b.Low).Cast<double?>().ToArray();
            double?[] cl = bars.Select(b => b.Close).Cast<double?>().ToArray();
            // Parameter 0 is not read here, because the inputs are fixed to high, low and close.
            var period = ParamInt(1);
            return CalculateIndicator(hi, lo, cl, period);
        }

        private double?[] CalculateIndicator(double?[] highs, double?[] lows, double?[] closes, int period)
        {
            //закладываем входные параметры
            var hi = ToField("wpr_hi", highs);
            var lo = ToField("wpr_lo", lows);
            var cl = ToField("wpr_cl", closes);
            Navigator nav = CreateNavigator(hi, lo, cl);

            //вызываем расчет
            var rs = Oscillator.WilliamsPctR(nav, nav.Recordset_, period, "wpr");
            // With period 14, indexes 0 to 13 are null and index 14 is the first value kept.
            return FromField(rs.GetField("wpr"), (index, value) => index < period ? null : value);
        }

        public static List<string> ValidateParameters(List<object> parameters, int valuesCount)
        {
            if (parameters.Count != 2) throw new ArgumentException(Strings.InvalidParametersCount);

            var result = new List<string>();
            var period = (int)parameters[1];
            // This is the same range rule as the other period indicators: 30 values allow periods
            // 1 to 15.
            if (period < 1 || period > valuesCount / 2) result.Add(Strings.InvalidParameterPeriod);

            return result;
        }
    }
}
