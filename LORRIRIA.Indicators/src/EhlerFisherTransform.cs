/*
 * Computes the Ehlers Fisher transform on bars grouped by a count parameter, then spreads the
 * results back over the ungrouped bars. Grouped open, high, low, close and median arrays go into a
 * navigator. The oscillator library produces a recordset with a main field named after the
 * indicator and a Signal field. Both are ungrouped with the same grouper instance that grouped
 * them.
 */
using System;
using System.Collections.Generic;

using System.Linq;
using LORRIRIA.Interfaces;
using ModulusFE;
using ModulusFE.Tasdk;
using ModulusFE.Indicators;

namespace LORRIRIA.Indicators
{
    class EhlerFisherTransform : CustomCalculatedIndicator
    {
        public EhlerFisherTransform(IndicatorManager indicatorManager)
            : base(indicatorManager, IndicatorType.EhlerFisherTransform)
        { }

        protected override double?[] ProcessHistoryAndCalculate(List<BarData> bars)
        {
            // Parameter 2 sets the grouping; ValidateParameters does not range-check it.
            int pc = ParamInt(2);
            //calc on grouped bars
            var group = new Grouper();
            var barsGrouped = group.Group(bars, pc, AppTimeZone);

            var so = barsGrouped.Select(b => b.Open).Cast<double?>().ToArray();
            var sh = barsGrouped.Select(b => b.High).Cast<double?>().ToArray();
            var sl = barsGrouped.Select(b => b.Low).Cast<double?>().ToArray();
            var sc = barsGrouped.Select(b => b.Close).Cast<double?>().ToArray();
            // The median series is carried in the Volume field of the navigator built below.
            var sm = barsGrouped.Select(b => b.Median).Cast<double?>().ToArray();

            var periods = ParamInt(1);

            var nav = CalcEhlerFisherTransform(so, sh, sl, sc, sm, periods);
            // The signal line is only written when a twin series exists, and unlike the main line
            // it is not trimmed by period.
            if(Twins.Count > 0)
                Twins[0].Values = group.UnGroup(FromField(nav.GetField("Signal")), false);

            return group.UnGroup(FromField(nav.GetField(IndicatorName), (index, value) => RemoveExtraPrePeriods(index, value, periods)), false);
        }

        private Recordset CalcEhlerFisherTransform(double?[] so, double?[] sh, double?[] sl, double?[] sc, double?[] sm, int periods)
        {
            var nav = CreateNavigator(ToField(FieldName.Open, so),
                                        ToField(FieldName.High, sh), 
                                        ToField(FieldName.Low, sl), 
                                        ToField(FieldName.Close, sc),
                                        ToField(FieldName.Volume, sm));
            return Oscillator.EhlerFisherTransform(nav, nav.Recordset_, periods, IndicatorName);
        }

        public static List<string> ValidateParameters(List<object> parameters, int barCount)
        {
            if (parameters.Count != 2)
                throw new ArgumentException("Missing 'List<object> parameters'.");
            var result = new List<string>();
            int periods = (int)parameters[1];

            // With 20 bars the period must lie between 1 and 10; the count check above throws
            // unless exactly two parameters arrive.
            if (periods < 1 || periods > barCount / 2)
                result.Add("Periods should be between [1, PointCount/2].");
            
            return result;
        }
    }
}
