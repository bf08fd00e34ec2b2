/*
 * Computes the Klinger volume oscillator over open, close, low, high and time fields, using three
 * lengths read from parameter positions 1 to 3 (slow, fast, signal). CalculateIndicator clamps
 * each length into 0 to 500, then builds a navigator. It calls Oscillator.KlingerVolumeOscillator
 * with the lengths in signal, slow, fast order. The single result field is returned with its
 * leading entries nulled up to the slow length. ValidateParameters checks the count, the slow
 * length's range and that fast differs from signal.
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
    /// Klinger Volume Oscillator Indicator for StockChartX
    /// </summary>
    class KlingerVolumeOscillator : CustomCalculatedIndicator
    {
        public KlingerVolumeOscillator(IndicatorManager host)
            : base(host, IndicatorType.KlingerVolumeOscillator)
        {
        }

        protected override double?[] ProcessHistoryAndCalculate(List<BarData> chartVector)
        {
            double?[] open = chartVector.Select(bar => bar.Open).Cast<double?>().ToArray();
            double?[] close = chartVector.Select(bar => bar.Close).Cast<double?>().ToArray();
            double?[] low = chartVector.Select(bar => bar.Low).Cast<double?>().ToArray();
            double?[] high = chartVector.Select(bar => bar.High).Cast<double?>().ToArray();
            double?[] time = chartVector.Select(bar => bar.Date.ToOADate()).Cast<double?>().ToArray();
            int slowMA = ParamInt(1);
            int fastMA = ParamInt(2);
            int signalMA = ParamInt(3);
            return CalculateIndicator(open, close, low, high, time, slowMA, fastMA, signalMA);
        }

        /// <summary>
        /// Calculates the specified indicator.
        /// </summary>
        /// <param name="open">The open.</param>
        /// <param name="close">The close.</param>
        /// <param name="low">The low.</param>
        /// <param name="high">The high.</param>
        /// <param name="time">The time.</param>
        /// <param name="slowMA">The slow MA.</param>
        /// <param name="fastMA">The fast MA.</param>
        /// <param name="signalMA">The signal MA.</param>
        /// <returns></returns>
        private double?[] CalculateIndicator(double?[] open, double?[] close, double?[] low, double?[] high, double?[] time, int slowMA, int fastMA, int signalMA)
        {
            // Clamping happens before the lambda below captures slowMA, so the cutoff uses the
            // clamped value. A slowMA of 600 becomes 500 and nulls keys 0 to 499, while -3 becomes
            // 0 and nulls nothing.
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
            Field timeField = ToField("Time", time);

            Navigator navigator = CreateNavigator(openField, closeField, lowField, highField, timeField);
            // The lengths go in signal, slow, fast order, which differs from this method's
            // parameter order. Reordering them to match the signature would feed each length into
            // a different slot.
            Field resultingField = Oscillator.KlingerVolumeOscillator(navigator, navigator.Recordset_, signalMA, slowMA, fastMA, ResultKey).GetField(ResultKey);

            // Only slowMA sets the cutoff, so changing the fast or signal length never changes
            // which entries are nulled.
            Func<int, double?, double?> calculations = (key, val) =>
                {
                    if (key < slowMA)
                        return null;
                    return val;
                };
            return FromField(resultingField, calculations);
        }

        /// <summary>
        /// Validates the given parameters.
        /// </summary>
        /// <param name="parameters">The parameters.</param>
        /// <param name="chartVectorLen">Length of the chart vector.</param>
        /// <returns></returns>
        public static List<string> ValidateParameters(List<object> parameters, int chartVectorLen)
        {
            // Exactly four entries are required, and index 0 is not inspected. Indexes 1 to 3 must
            // each be a boxed int, or the cast throws.
            if (parameters.Count != 4)
            {
                throw new ArgumentException("CreateIndicator() parameter count mismatch");
            }

            List<string> ret = new List<string>();

            int slowMA = (int)parameters[1];
            int fastMA = (int)parameters[2];
            int signalMA = (int)parameters[3];

            // Only the slow length is range-checked, against half the bar count by integer
            // division: 30 bars allow 1 to 15. Fast and signal are compared only with each other,
            // and both messages can appear in the same result.
            if (slowMA < 1 || slowMA > chartVectorLen / 2)
            {
                ret.Add("Invalid period");
            }

            if (fastMA == signalMA)
            {
                ret.Add("Fast MA and Signal MA cannot be identical");
            }

            return ret;
        }
    }
}
