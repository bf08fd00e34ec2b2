/*
 * Computes a weighted close from each bar's high, low, open and close. The four series are copied
 * into named library fields and joined by one navigator, whose recordset feeds the library's
 * weighted close routine. The result comes back with no warm-up blanking. There are no parameters,
 * so validation reports nothing.
 */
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
    internal class WeightedClose : CustomCalculatedIndicator
    {
        public WeightedClose(IndicatorManager indicatorManager) :
            base(indicatorManager, IndicatorType.WeightedClose)
        {
        }

        protected override double?[] ProcessHistoryAndCalculate(List<BarData> bars)
        {
            double?[] hi = bars.Select(b => b.High).Cast<double?>().ToArray();
            double?[] lo = bars.Select(b => b.Low).Cast<double?>().ToArray();
            double?[] op = bars.Select(b => b.Open).Cast<double?>().ToArray();
            double?[] cl = bars.Select(b => b.Close).Cast<double?>().ToArray();
            return CalculateIndicator(hi, lo, op, cl);
            
        }

        private double?[] CalculateIndicator(double?[] highs, double?[] lows, double?[] opens, double?[] closes)
        {
            //закладываем входные параметры
            var hi = ToField("wc_hi", highs);
            var lo = ToField("wc_lo", lows);
            var op = ToField("wc_op", opens);
            var cl = ToField("wc_cl", closes);
            // The navigator's recordset carries all four fields, and the library routine is given
            // only that recordset, not the individual fields.
            Navigator nav = CreateNavigator(hi, lo, op, cl);

            //вызываем расчет
            var rs = General.WeightedClose(nav, nav.Recordset_, "wclose");
            // No index filter is passed here, unlike the period-based indicators, so no leading
            // entries are set to null.
            return FromField(rs.GetField("wclose"));
        }

        public static List<string> ValidateParameters(List<object> parameters, int valuesCount)
        {
            // An empty list means any parameter list is accepted.
            return new List<string>();
        }
    }
}
