/*
 * Computes a volatility stop from a chosen close series together with the bars' high, low, open
 * and close. Parameter 1 is the period and the double parameter 2 goes to the library routine. The
 * stop series is returned, and the direction series from the same recordset is handed to the first
 * twin.
 */
using System.Collections.Generic;
using System.Linq;
using LORRIRIA.Interfaces;
using Field = ModulusFE.Tasdk.Field;

namespace LORRIRIA.Indicators
{
    public class VolatilityStop : CustomCalculatedIndicator
    {
        public VolatilityStop(IndicatorManager indicatorManager) :
            base(indicatorManager, ModulusFE.IndicatorType.VolatilityStop)
        {
        }

        protected override double?[] ProcessHistoryAndCalculate(List<BarData> bars)
        {
            //закладываем входные параметры
            var close = ToField("vstop_close", GetSourceData(ParamString(0), bars));
            var period = ParamInt(1);
            var cp = ParamDouble(2);
            var hi = ToField("vstop_hi", bars.Select(b => b.High).Cast<double?>().ToArray());
            var lo = ToField("vstop_lo", bars.Select(b => b.Low).Cast<double?>().ToArray());
            var op = ToField("vstop_op", bars.Select(b => b.Open).Cast<double?>().ToArray());
            var cl = ToField("vstop_cl", bars.Select(b => b.Close).Cast<double?>().ToArray());
            var nav = CreateNavigator(hi, lo, op, cl);

            //вызываем расчет
            var rs = new ModulusFE.Tasdk.Oscillator().VolatilityStop(nav, nav.Recordset_, close, period, cp, "stop");
            var values = FromField(rs.GetField("stop"));
            var direction = FromField(rs.GetField("dir"));
            // Twins must hold at least one entry before this runs; it receives the direction
            // field, while the stop field becomes this indicator's own values.
            Twins[0].Values = direction;
            return values;
        }

        public static List<string> ValidateParameters(List<object> parameters, int valuesCount)
        {
            var result = new List<string>();
            // Only the period is checked, against the value count: with 100 values, 98 passes, but
            // 99 fails because 99 + 1 >= 100.
            if ((int)parameters[1] + 1 >= valuesCount)
                result.Add(Strings.InvalidParameterPeriod);

            return result;
        }
    }
}
