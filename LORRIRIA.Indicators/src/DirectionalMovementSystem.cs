/*
 * Computes the directional movement system for a bar history and publishes three series. The main
 * line is returned, and the plus and minus directional indicator lines are written into the first
 * two twin series. Bars are split into open, high, low and close arrays and wrapped as named
 * fields in a navigator. The oscillator library then runs on them with the period, and its
 * recordset fields are read back through a per-index trim that uses the same period.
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
    class DirectionalMovementSystem : CustomCalculatedIndicator
    {
        public DirectionalMovementSystem(IndicatorManager indicatorManager)
            : base(indicatorManager, IndicatorType.DirectionalMovementSystem)
        { }

        protected override double?[] ProcessHistoryAndCalculate(List<BarData> bars)
        {
            var so = bars.Select(b => b.Open).Cast<double?>().ToArray();
            var sh = bars.Select(b => b.High).Cast<double?>().ToArray();
            var sl = bars.Select(b => b.Low).Cast<double?>().ToArray();
            var sc = bars.Select(b => b.Close).Cast<double?>().ToArray();
            // Parameter 1 is the period, the same slot that ValidateParameters range-checks.
            var period = ParamInt(1);

            return DMS(period, so, sh, sl, sc);
        }

        private double?[] DMS(int periods, double?[] so, double?[] sh, double?[] sl, double?[] sc)
        {
            var so_ = ToField(FieldName.Open, so);
            var sh_ = ToField(FieldName.High, sh);
            var sl_ = ToField(FieldName.Low, sl);
            var sc_ = ToField(FieldName.Close, sc);
            var nav = CreateNavigator(so_, sh_, sl_, sc_);
            var r = Oscillator.DirectionalMovementSystem(nav, nav.Recordset_, periods);
            // All three outputs share this callback, so each one is trimmed with the same period.
            Func<int, double?, double?> rem = (index, value) => RemoveExtraPrePeriods(index, value, periods);
            Twins[0].Values = FromField(r.GetField("plusDI"), rem);
            Twins[1].Values = FromField(r.GetField("minusDI"), rem);
            return FromField(r.GetField(IndicatorName), rem);
        }

        public static List<string> ValidateParameters(List<object> parameters, int barCount)
        {
            if (parameters.Count != 2)
                throw new ArgumentException("Missing 'List<object> parameters'.");
            var result = new List<string>();
            int periods = (int)parameters[1];

            // The upper bound uses integer division: with 21 bars the maximum period is 10, and
            // with fewer than 2 bars no period passes.
            if (periods < 1 || periods > barCount / 2)
                result.Add("Periods should be between [1, PointCount/2].");
            
            return result;
        }
    }
}
