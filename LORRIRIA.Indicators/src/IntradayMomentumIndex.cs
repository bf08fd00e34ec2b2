/*
 * Computes the intraday momentum index for a list of bars. Each bar is split into parallel open,
 * close, low, high and time arrays, which are wrapped as named fields in a navigator. The
 * navigator's recordset is passed to the library's Index.IntradayMomentumIndex routine, and the
 * field stored under ResultKey is converted back into a nullable array. No parameters are read,
 * and the validator accepts any parameter list.
 */
using System.Collections.Generic;
using System.Linq;
using LORRIRIA.Interfaces;
using ModulusFE;
using ModulusFE.Tasdk;

namespace LORRIRIA.Indicators
{
    /// <summary>
    /// Intraday Momentum Index Indicator for StockChartX
    /// </summary>
    class IntradayMomentumIndex : CustomCalculatedIndicator
    {
        public IntradayMomentumIndex(IndicatorManager host)
            : base(host, IndicatorType.IntradayMomentumIndex)
        {
        }

        /// <summary>
        /// All five arrays are projected from the same list in the same order, so index i in each
        /// one refers to the same bar. Dates become OLE Automation day numbers, which makes the
        /// time field numeric like the prices.
        /// </summary>
        protected override double?[] ProcessHistoryAndCalculate(List<BarData> chartVector)
        {
            double?[] open = chartVector.Select(bar => bar.Open).Cast<double?>().ToArray();
            double?[] close = chartVector.Select(bar => bar.Close).Cast<double?>().ToArray();
            double?[] low = chartVector.Select(bar => bar.Low).Cast<double?>().ToArray();
            double?[] high = chartVector.Select(bar => bar.High).Cast<double?>().ToArray();
            double?[] time = chartVector.Select(bar => bar.Date.ToOADate()).Cast<double?>().ToArray();
            return CalculateIndicator(open, close, low, high, time);
        }

        /// <summary>
        /// Calculates the specified indicator.
        /// </summary>
        /// <param name="open"></param>
        /// <param name="close"></param>
        /// <param name="low"></param>
        /// <param name="high"></param>
        /// <param name="time"></param>
        /// <returns></returns>
        private double?[] CalculateIndicator(double?[] open, double?[] close, double?[] low, double?[] high, double?[] time)
        {
            Field openField = ToField("Open", open);
            Field closeField = ToField("Close", close);
            Field lowField = ToField("Low", low);
            Field highField = ToField("High", high);
            Field timeField = ToField("Time", time);

            Navigator navigator = CreateNavigator(openField, closeField, lowField, highField, timeField);
            // The library writes its output into a recordset under the key passed in, and that
            // same key is used to fetch the result field back out.
            Field resultingField = Index.IntradayMomentumIndex(navigator.Recordset_, ResultKey).GetField(ResultKey);

            // No filter lambda is given here, unlike the period-based indicators, so no leading
            // entries are nulled by this class.
            return FromField(resultingField);
        }

        /// <summary>
        /// Validates the given parameters.
        /// </summary>
        /// <param name="parameters">The parameters.</param>
        /// <param name="chartVectorLen">Length of the chart vector.</param>
        /// <returns></returns>
        public static List<string> ValidateParameters(List<object> parameters, int chartVectorLen)
        {
            // The list stays empty because nothing is checked, not even the parameter count, so
            // every call passes validation.
            List<string> ret = new List<string>();

            return ret;
        }
    }
}
