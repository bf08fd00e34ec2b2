/*
 * Computes MACD from open, close, low and high fields, using slow, fast and signal lengths read
 * from parameter positions 1 to 3. No time field is built, unlike in the Klinger class.
 * Oscillator.MACD returns one recordset holding two series: the field named S is written to the
 * first twin series, and the field under ResultKey is returned. Both are nulled up to the larger
 * of the slow and fast lengths, after each length has been clamped into 0 to 500.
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
    /// MACD Indicator for StockChartX
    /// </summary>
    class MACD : CustomCalculatedIndicator
    {
        public MACD(IndicatorManager host)
            : base(host, IndicatorType.MACD)
        {
        }

        protected override double?[] ProcessHistoryAndCalculate(List<BarData> chartVector)
        {
            double?[] open = chartVector.Select(bar => bar.Open).Cast<double?>().ToArray();
            double?[] close = chartVector.Select(bar => bar.Close).Cast<double?>().ToArray();
            double?[] low = chartVector.Select(bar => bar.Low).Cast<double?>().ToArray();
            double?[] high = chartVector.Select(bar => bar.High).Cast<double?>().ToArray();
            int slowMA = ParamInt(1);
            int fastMA = ParamInt(2);
            int signalMA = ParamInt(3);
            return CalculateIndicator(open, close, low, high, slowMA, fastMA, signalMA);
        }

        /// <summary>
        /// Calculates the specified indicator.
        /// </summary>
        /// <param name="open">The open.</param>
        /// <param name="close">The close.</param>
        /// <param name="low">The low.</param>
        /// <param name="high">The high.</param>
        /// <param name="slowMA">The slow MA.</param>
        /// <param name="fastMA">The fast MA.</param>
        /// <param name="signalMA">The signal MA.</param>
        /// <returns></returns>
        private double?[] CalculateIndicator(double?[] open, double?[] close, double?[] low, double?[] high, int slowMA, int fastMA, int signalMA)
        {
            // Clamping runs before the lambdas capture the lengths, so the cutoff uses clamped
            // values. A slow length of 700 with a fast length of 12 gives Math.Max(500, 12) = 500.
            if (fastMA > 500)
                fastMA = 500;
            if (fastMA < 0)
                fastMA = 0;
            if (slowMA > 500)
                slowMA = 500;
            if (slowMA < 0)
                slowMA = 0;
            if (signalMA > 500)
                signalMA = 500;
            if (signalMA < 0)
                signalMA = 0;

            Field openField = ToField("Open", open);
            Field closeField = ToField("Close", close);
            Field lowField = ToField("Low", low);
            Field highField = ToField("High", high);

            Navigator navigator = CreateNavigator(openField, closeField, lowField, highField);
            // The lengths go in signal, slow, fast order, which matches the Klinger call rather
            // than this method's parameter order.
            Recordset recordset = Oscillator.MACD(navigator, navigator.Recordset_, signalMA, slowMA, fastMA, ResultKey);
            // The companion series gets the field named S. With slow 26 and fast 12 the cutoff is
            // 26, so keys 0 to 25 are null in both series. The signal length plays no part in the
            // cutoff.
            Twins[0].Values = FromField(recordset.GetField("S"), (key, val) =>
                {
                    if (key < Math.Max(slowMA, fastMA))
                        return null;
                    return val;
                });
            // This lambda repeats the one above, so the returned series and the twin always start
            // at the same key.
            return FromField(recordset.GetField(ResultKey), (key, val) =>
                {
                    if (key < Math.Max(slowMA, fastMA))
                        return null;
                    return val;
                });
        }

        /// <summary>
        /// Validates the given parameters.
        /// </summary>
        /// <param name="parameters">The parameters.</param>
        /// <param name="chartVectorLen">Length of the chart vector.</param>
        /// <returns></returns>
        public static List<string> ValidateParameters(List<object> parameters, int chartVectorLen)
        {
            // Exactly four parameters are required. Index 0 is read neither here nor by
            // ProcessHistoryAndCalculate.
            if (parameters.Count != 4)
            {
                throw new ArgumentException("CreateIndicator() parameter count mismatch");
            }

            List<string> ret = new List<string>();

            int slowMA = (int)parameters[1];
            int fastMA = (int)parameters[2];
            int signalMA = (int)parameters[3];

            // Only the slow length is range-checked, using integer half of the bar count. Slow is
            // not compared with fast, so a fast length above slow sets the cutoff in
            // CalculateIndicator.
            if (slowMA < 1 || slowMA > chartVectorLen / 2)
            {
                ret.Add("Invalid period");
            }

            // Fast and signal are compared only with each other, and this message can be returned
            // alongside the period message.
            if (fastMA == signalMA)
            {
                ret.Add("Fast MA and Signal MA cannot be identical");
            }

            return ret;
        }
    }
}
