/*
 * Computes a Keltner channel from bar prices using three parameters read by position: period at 1,
 * band multiplier at 2 and moving-average type at 3. ProcessHistoryAndCalculate builds the price
 * and time arrays. CalculateIndicator runs Bands.Keltner over a navigator built from them. One
 * recordset yields two series: the field named ResultP1 is stored into the first twin series as a
 * side effect, and the field named ResultM2 is returned. Both lose their first period entries to
 * the same filter. ValidateParameters range-checks only the period.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LORRIRIA.Interfaces;
using ModulusFE;
using ModulusFE.Tasdk;

namespace LORRIRIA.Indicators
{
    /// <summary>
    /// Keltner Channel Indicator for StockChartX
    /// </summary>
    class KeltnerChannel : CustomCalculatedIndicator
    {
        public KeltnerChannel(IndicatorManager host)
            : base(host, IndicatorType.KeltnerChannel)
        {
        }

        protected override double?[] ProcessHistoryAndCalculate(List<BarData> chartVector)
        {
            var data = chartVector;
            double?[] open = chartVector.Select(bar => bar.Open).Cast<double?>().ToArray();
            double?[] close = data.Select(price => price.Close).Cast<double?>().ToArray();
            double?[] low = data.Select(price => price.Low).Cast<double?>().ToArray();
            double?[] high = data.Select(price => price.High).Cast<double?>().ToArray();
            double?[] time = data.Select(price => price.Date.ToOADate()).Cast<double?>().ToArray();
            // Position 0 is not read by this indicator. Position 1 is the only one that
            // ValidateParameters range-checks.
            int period = ParamInt(1);
            double multiplier = ParamDouble(2);
            IndicatorType averageType = ParamIndicatorType(3);

            return CalculateIndicator(open, close, low, high, time, period, multiplier, averageType);
        }

        /// <summary>
        /// Calculates the specified indicator.
        /// </summary>
        /// <param name="open">The open.</param>
        /// <param name="close">The close.</param>
        /// <param name="low">The low.</param>
        /// <param name="high">The high.</param>
        /// <param name="time">The time.</param>
        /// <param name="period">The period.</param>
        /// <param name="multiplier">The multiplier.</param>
        /// <param name="averageType">Type of the average.</param>
        /// <returns></returns>
        private double?[] CalculateIndicator(double?[] open, double?[] close, double?[] low, double?[] high, double?[] time, int period, double multiplier, IndicatorType averageType)
        {
            Field openField = ToField("Open", open);
            Field closeField = ToField("Close", close);
            Field lowField = ToField("Low", low);
            Field highField = ToField("High", high);
            Field timeField = ToField("Time", time);

            Navigator navigator = CreateNavigator(openField, closeField, lowField, highField, timeField);
            // The navigator and its recordset are both passed in, and the result fields are looked
            // up by name in the recordset that comes back.
            Recordset recordset = Bands.Keltner(navigator, navigator.Recordset_, period, multiplier, averageType, ResultKey);
            // Both series share one filter so they begin at the same bar. With period 20, keys 0
            // to 19 return null and later values pass through unchanged.
            Func<int, double?, double?> calculationsOp = (key, val) =>
                {
                    if (key < period)
                        return null;
                    return val;
                };

            // Assigning Twins[0] here means the companion series is filled during the same call
            // that produces the returned series. Without it, the twin would keep whatever values
            // it held before.
            Twins[0].Values = FromField(recordset.GetField("ResultP1"), calculationsOp);
            return FromField(recordset.GetField("ResultM2"), calculationsOp);
        }

        /// <summary>
        /// Validates the given parameters.
        /// </summary>
        /// <param name="parameters">The parameters.</param>
        /// <param name="chartVectorLen">Length of the chart vector.</param>
        /// <returns></returns>
        public static List<string> ValidateParameters(List<object> parameters, int chartVectorLen)
        {
            // A wrong count throws an ArgumentException instead of adding a message. With the
            // right count, a non-int at index 1 fails at the cast with an InvalidCastException.
            if (parameters.Count != 4)
            {
                throw new ArgumentException("CreateIndicator() parameter count mismatch");
            }

            List<string> ret = new List<string>();

            int period = (int)parameters[1];

            // The upper bound uses integer division: with 41 bars the limit is 20, so period 21 is
            // reported. The multiplier and the average type are not checked.
            if (period < 1 || period > chartVectorLen / 2)
            {
                ret.Add("Invalid period");
            }

            return ret;
        }
    }
}
