/*
 * Computes the dynamic trio custom indicator from open, high, low and close arrays and the chart's
 * pip size used as the tick size. It also takes three parameters: an EMA period, a flag for using
 * the current bar and a fill percentage threshold.
 */
using System.Collections.Generic;
using System.Linq;
using LORRIRIA.Interfaces;
using ModulusFE;
using ModulusFE.Tasdk;
using ModulusFE.Indicators;

namespace LORRIRIA.Indicators
{
    public class DynamicTrio : CustomCalculatedIndicator
    {
        public DynamicTrio(IndicatorManager indicatorManager)
            : base(indicatorManager, IndicatorType.DynamicTrio)
        {
        }

        protected override double?[] ProcessHistoryAndCalculate(List<BarData> bars)
        {
            var so = bars.Select(b => b.Open).Cast<double?>().ToArray();
            var sh = bars.Select(b => b.High).Cast<double?>().ToArray();
            var sl = bars.Select(b => b.Low).Cast<double?>().ToArray();
            var sc = bars.Select(b => b.Close).Cast<double?>().ToArray();

            double tickSize = IndicatorManager.StockChartX.Pips;

            ModulusFE.Tasdk.Navigator n = CreateNavigator(ToField(FieldName.Open, so), ToField(FieldName.High, sh), ToField(FieldName.Low, sl), ToField(FieldName.Close, sc));
            int emaPeriods = ParamInt(1);
            // Parameter 2 is read from the wrapped indicator and unboxed directly, so a stored
            // value that is not a bool throws InvalidCastException.
            bool useCurrentBar = (bool)((Indicator)WrappedIndicator).GetParameterValue(2);
            double fillPcTreshold = ParamDouble(3);

            Recordset dtrio = new ModulusFE.Tasdk.CustomIndicators().DynamicTrio(n, n.Recordset_, emaPeriods, useCurrentBar, fillPcTreshold, tickSize);

            // Values come back untrimmed: the TopChannel field becomes the returned line, and Top
            // feeds the first twin.
            double?[] mainLine = FromField(dtrio.GetField("TopChannel"));
            double?[] topLine = FromField(dtrio.GetField("Top"));
            Twins[0].Values = topLine;

            return mainLine;
        }
    }
}
