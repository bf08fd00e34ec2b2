/*
 * Computes Williams accumulation/distribution from each bar's high, low and close. The three
 * series become library fields bound to one navigator, whose recordset goes to the library
 * oscillator. The resulting series is returned whole. There is no period, so validation never
 * reports a problem.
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
    internal class WilliamsAccumulationDistribution : CustomCalculatedIndicator
    {
        public WilliamsAccumulationDistribution(IndicatorManager indicatorManager) :
            base(indicatorManager, IndicatorType.WilliamsAccumulationDistribution)
        {
        }

        protected override double?[] ProcessHistoryAndCalculate(List<BarData> bars)
        {
            //закладываем входные параметры
            double?[] hi = bars.Select(b => b.High).Cast<double?>().ToArray();
            double?[] lo = bars.Select(b => b.Low).Cast<double?>().ToArray();
            double?[] cl = bars.Select(b => b.Close).Cast<double?>().ToArray();
            return CalculateIndicator(hi, lo, cl);
        }

        private double?[] CalculateIndicator(double?[] highs, double?[] lows, double?[] closes)
        {
            //закладываем входные параметры
            var hi = ToField("wa_hi", highs);
            var lo = ToField("wa_lo", lows);
            var cl = ToField("wa_cl", closes);
            // Open prices are not loaded, so the recordset holds only the high, low and close
            // fields for the routine to read.
            var nav = CreateNavigator(hi, lo, cl);

            //вызываем расчет
            var rs = Oscillator.WilliamsAccumulationDistribution(nav, nav.Recordset_, "wad");
            return FromField(rs.GetField("wad"));
        }

        public static List<string> ValidateParameters(List<object> parameters, int valuesCount)
        {
            // An empty list means the parameters are accepted, whatever they contain.
            return new List<string>();
        }
    }
}
