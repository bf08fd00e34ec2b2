/*
 * Computes the Elder force index from open, high, low, close and volume arrays, with no tunable
 * parameters. The arrays are wrapped in a navigator, and only its recordset goes to the index
 * library. The field named after the indicator is returned untrimmed, and no twin series is set.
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
    class ElderForceIndex : CustomCalculatedIndicator
    {
        public ElderForceIndex(IndicatorManager indicatorManager)
            : base(indicatorManager, IndicatorType.ElderForceIndex)
        { }

        protected override double?[] ProcessHistoryAndCalculate(List<BarData> bars)
        {
            var so = bars.Select(b => b.Open).Cast<double?>().ToArray();
            var sh = bars.Select(b => b.High).Cast<double?>().ToArray();
            var sl = bars.Select(b => b.Low).Cast<double?>().ToArray();
            var sc = bars.Select(b => b.Close).Cast<double?>().ToArray();
            var sv = bars.Select(b => b.Volume).Cast<double?>().ToArray();
            

            return EFI(so, sh, sl, sc, sv);
        }

        private double?[] EFI(double?[] so, double?[] sh, double?[] sl, double?[] sc, double?[] sv)
        {
            var nav = CreateNavigator(ToField(FieldName.Open, so), 
                                        ToField(FieldName.High, sh), 
                                        ToField(FieldName.Low, sl), 
                                        ToField(FieldName.Close, sc), 
                                        ToField(FieldName.Volume, sv));
            var result = Index.ElderForceIndex(nav.Recordset_, IndicatorName); 
            // No RemoveExtraPrePeriods callback is applied here, since there is no period to trim
            // by.
            return FromField(result.GetField(IndicatorName));
        }

        public static List<string> ValidateParameters(List<object> parameters, int barCount)
        {
            // Every parameter list, of any length, is accepted without messages.
            return new List<string>();
        }
    }
}
