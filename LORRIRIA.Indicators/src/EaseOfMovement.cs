/*
 * Computes ease of movement from open, high, low, close and volume arrays, smoothed by a chosen
 * moving-average type over a period. ProcessHistoryAndCalculate reads parameters 2 and 3 and hands
 * the arrays to EOM. EOM builds a navigator, runs the oscillator library under the indicator's own
 * name and reads that field back with a per-index trim based on the period. ValidateParameters
 * checks the same two parameter slots.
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
    class EaseOfMovement : CustomCalculatedIndicator
    {
        public EaseOfMovement(IndicatorManager indicatorManager)
            : base(indicatorManager, IndicatorType.EaseOfMovement)
        { }

        protected override double?[] ProcessHistoryAndCalculate(List<BarData> bars)
        {
            var so = bars.Select(b => b.Open).Cast<double?>().ToArray();
            var sh = bars.Select(b => b.High).Cast<double?>().ToArray();
            var sl = bars.Select(b => b.Low).Cast<double?>().ToArray();
            var sc = bars.Select(b => b.Close).Cast<double?>().ToArray();
            var sv = bars.Select(b => b.Volume).Cast<double?>().ToArray();
            // Parameters 2 and 3 are the period and the moving-average type; slots 0 and 1 are not
            // read here.
            var periods = ParamInt(2);
            var indicatorType = ParamIndicatorType(3);

            return EOM(so, sh, sl, sc, sv, periods, indicatorType);
        }

        private double?[] EOM(double?[] so, double?[] sh, double?[] sl, double?[] sc, double?[] sv, int periods, IndicatorType indicatorType)
        {
            var nav = CreateNavigator(ToField(FieldName.Open, so), 
                                        ToField(FieldName.High, sh), 
                                        ToField(FieldName.Low, sl), 
                                        ToField(FieldName.Close, sc), 
                                        ToField(FieldName.Volume, sv));
            var result = Oscillator.EaseOfMovement(nav, nav.Recordset_, periods, indicatorType, IndicatorName);
            Func<int, double?, double?> rem = (index, value) => RemoveExtraPrePeriods(index, value, periods);
            return FromField(result.GetField(IndicatorName), rem);
        }

        public static List<string> ValidateParameters(List<object> parameters, int barCount)
        {
            // Exactly four parameters are required, and any other count throws instead of
            // returning a message.
            if (parameters.Count != 4)
                throw new ArgumentException("Missing 'List<object> parameters'.");
            var result = new List<string>();
            int periods = (int)parameters[2];
            IndicatorType indicatorType = (IndicatorType)parameters[3];

            if (periods < 1 || periods > barCount / 2)
                result.Add("Periods should be between [1, PointCount/2].");
            
            // The period check and the type check run independently, so one call can return two
            // messages.
            if (IsNotMA(indicatorType))
                result.Add("Indicator type is not supported.");

            return result;
        }
    }
}
