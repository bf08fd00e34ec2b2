/*
 * Copies each bar's high, low and close into parallel nullable arrays in bar order, makes them
 * named fields of one navigator, runs the library's TrueRange oscillator on its recordset, and
 * reads the "result" field back as the indicator's values.
 */
using System.Collections.Generic;
using System.Linq;
using LORRIRIA.Interfaces;
using ModulusFE;

namespace LORRIRIA.Indicators
{
    /// <summary>
    /// True range computed from high, low and close; it has no parameters.
    /// </summary>
    class TrueRange : CustomCalculatedIndicator
    {
        public TrueRange(IndicatorManager indicatorManager)
            : base(indicatorManager, IndicatorType.TrueRange)
        {
        }

        protected override double?[] ProcessHistoryAndCalculate(List<BarData> bars)
        {
            // The three columns are cast to double? because ToField takes nullable arrays; all
            // three keep the bars' length and order.
            var high = bars.Select(b => b.High).Cast<double?>().ToArray();
            var low = bars.Select(b => b.Low).Cast<double?>().ToArray();
            var close = bars.Select(b => b.Close).Cast<double?>().ToArray();

            return CalculateBars(high, low, close);
        }

        private double?[] CalculateBars(double?[] high, double?[] low, double?[] close)
        {
            var highField = CustomCalculatedIndicator.ToField("High", high);
            var lowField = CustomCalculatedIndicator.ToField("Low", low);
            var closeField = CustomCalculatedIndicator.ToField("Close", close);
            // One navigator holds all three fields, so its Recordset_ gives the oscillator high,
            // low and close for the same record together.
            var sourceNavigator = CustomCalculatedIndicator.CreateNavigator(highField, lowField, closeField);
            var movingAverage = CustomCalculatedIndicator.Oscillator.TrueRange(sourceNavigator, sourceNavigator.Recordset_, "result");
            var values = CustomCalculatedIndicator.FromField(movingAverage.GetField("result"), (i, d) => d);
            return values;
        }

        /// <summary>
        /// No parameters are checked, so the result is always an empty list.
        /// </summary>
        public static List<string> ValidateParameters(List<object> paramList, int dataSize)
        {
            return new List<string>();
        }
    }
}
