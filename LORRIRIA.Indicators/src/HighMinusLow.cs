/*
 * Computes, for each bar in a price history, the high minus low value. It copies the bars' High
 * and Low series into library fields, runs the library's HighMinusLow routine over a navigator
 * built on both, and converts the Result field back to a nullable array in bar order.
 */
using System.Collections.Generic;
using System.Linq;
using ModulusFE;
using ModulusFE.Indicators;
using ModulusFE.Tasdk;
using LORRIRIA.Interfaces;

namespace LORRIRIA.Indicators
{
    #region Custom

    internal class HighMinusLow : CustomCalculatedIndicator
    {
        public HighMinusLow(IndicatorManager manager) : base(manager, IndicatorType.HighMinusLow) { }

        protected override double?[] ProcessHistoryAndCalculate(List<BarData> history)
        {
            var high = history.Select(u => u.High).Cast<double?>().ToArray();
            var low = history.Select(u => u.Low).Cast<double?>().ToArray();
            return CalculateIndicator(high, low);
        }

        private double?[] CalculateIndicator(double?[] high, double?[] low)
        {
            Field highField = ToField("High", high);
            Field lowField = ToField("Low", low);
            Navigator nav = CreateNavigator(highField, lowField);
            Field results = General.HighMinusLow(nav, nav.Recordset_, "Result").GetField("Result");
            return FromField(results);
        }

        public static List<string> ValidateParameters(List<object> indicatorParams, int maxData)
        {
            // Takes no parameters, so there is nothing to check and the returned error list is
            // always empty.
            return new List<string>();
        }
    }

    #endregion
}
