/*
 * Computes the average true range of a bar list with the Tasdk library: the bars' high, low and
 * close become named fields, a navigator over them feeds the true range, and Wilder smoothing of
 * that gives the result, with each value passed through RemoveExtraPrePeriods. GetLastATRValue
 * reruns the whole calculation and keeps only the newest value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ModulusFE;
using ModulusFE.Tasdk;
using LORRIRIA.Interfaces;

namespace LORRIRIA.Indicators
{
    /// <summary>
    /// Average true range: Wilder's smoothing of the true range, in price units.
    /// </summary>
    public class ATR : CustomCalculatedIndicator
    {
        private const int InputIndex_Periods = 1;
        private const int InputIndex_Count = 2;

        public ATR(IndicatorManager indicatorManager)
            : base(indicatorManager, IndicatorType.ATR)
        {
        }

        protected override double?[] ProcessHistoryAndCalculate(List<BarData> bars)
        {
            var high = ToField(FieldName.High, bars.Select(b => b.High).Cast<double?>().ToArray());
            var low = ToField(FieldName.Low, bars.Select(b => b.Low).Cast<double?>().ToArray());
            var close = ToField(FieldName.Close, bars.Select(b => b.Close).Cast<double?>().ToArray());
            var navigator = CreateNavigator(high, low, close);
            int periods = ParamInt(InputIndex_Periods);

            var trueRange = Oscillator.TrueRange(navigator, navigator.Recordset_, "TR").GetField("TR");
            return FromField(MovingAverage.WellesWilderSmoothing(trueRange, periods, "ATR").GetField("ATR"),
                             (index, value) => RemoveExtraPrePeriods(index, value, periods));
        }

        /// <summary>
        /// The ATR of the newest bar; used to size price-style boxes without a chart.
        /// </summary>
        public double GetLastATRValue(List<BarData> bars)
        {
            // The newest record must hold a value, or Value throws.
            return ProcessHistoryAndCalculate(bars).Last().Value;
        }

        public static List<string> ValidateParameters(List<object> parameters, int valuesCount)
        {
            // Exactly two parameters are expected; slot 0 is not read here.
            if (parameters.Count != InputIndex_Count) throw new ArgumentException(Strings.InvalidParametersCount);

            var result = new List<string>();
            // An unboxing cast, so the slot must hold an int.
            var periods = (int)parameters[InputIndex_Periods];
            // Integer division: both 20 and 21 bars allow periods 1 to 10.
            if (periods < 1 || periods > valuesCount / 2) result.Add(Strings.InvalidParameterPeriod);

            return result;
        }
    }
}
