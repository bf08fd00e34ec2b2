/*
 * Builds five trailing-channel series from bar prices and stores them only in Twins[0] to
 * Twins[4], returning an empty main series. A channel value is the midpoint of the highest high
 * and the lowest low over a window. Some results are then moved later in time (leading nulls, the
 * array grows) or earlier (trailing nulls, same length), and parameter 3 supplies every shift.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using LORRIRIA.Helpers;
using LORRIRIA.Interfaces;
using ModulusFE;

namespace LORRIRIA.Indicators
{
    public class SkyTrader : CustomCalculatedIndicator
    {
        public SkyTrader(IndicatorManager indicatorManager) : base(indicatorManager, IndicatorType.WodkaKlosoff)
        {
        }

        protected override double?[] ProcessHistoryAndCalculate(List<BarData> bars)
        {
            int FatlLen = ParamInt(0);
            int JfatlLen = ParamInt(1);
            int LengthRMA = ParamInt(2);
            int TrendRMA = ParamInt(3);

            var highPriceArray = bars.Select(s => s.High).Cast<double?>().ToArray();
            var lowPriceArray = bars.Select(s => s.Low).Cast<double?>().ToArray();
            var closePricesArray = bars.Select(s => s.Close).Cast<double?>().ToArray();

            Twins[0].Values = CalcMavilimW(highPriceArray, lowPriceArray, FatlLen);
            Twins[1].Values = CalcJfatl(highPriceArray, lowPriceArray, JfatlLen);
            // Moves closes earlier by TrendRMA bars, so entry i holds the close of bar i +
            // TrendRMA and the last TrendRMA entries are null.
            Twins[2].Values = CalcMavilimW(closePricesArray, TrendRMA);
            // Twins[3] and Twins[4] end up TrendRMA entries longer than the bar list, because
            // ShiftForward pads the front with nulls.
            Twins[3].Values = CalcMultiplicationWithSign(Twins[0].Values, Twins[1].Values, TrendRMA);
            Twins[4].Values = CalcMavilimW(highPriceArray, lowPriceArray, TrendRMA, LengthRMA);

            return new double?[] {};
        }

        double?[] CalcMavilimW(double?[] high, double?[] low, int i)
        {
            return CalcChannelMiddle(high, low, i);
        }

        double?[] CalcJfatl(double?[] high, double?[] low, int length)
        {
            return CalcChannelMiddle(high, low, length);
        }

        double?[] CalcMultiplicationWithSign(double?[] a, double?[] b, int length)
        {
            var ret = new double?[a.Length];
            for (int i = 0; i < ret.Length; i++)
            {
                // Nullable arithmetic is lifted here, so a null in either input gives null; b must
                // be at least as long as a.
                ret[i] = (a[i] + b[i]) / 2;
            }
            return ShiftForward(ret, length);
        }

        double?[] CalcMavilimW(double?[] high, double?[] low, int shift, int length)
        {
            var result = CalcChannelMiddle(high, low, length);
            result = ShiftForward(result, shift);
            return result;
        }

        double?[] CalcChannelMiddle(double?[] high, double?[] low, int length)
        {
            var result = new double?[high.Length];
            if (high.Length != low.Length)
            {
                return result;
            }
            for (int i = 0; i < high.Length; i++)
            {
                // The seeds make any real price win the first comparison. If length is zero or
                // less, or every value in the window is null, the seeds stay and the midpoint is
                // (MinValue + MaxValue) / 2, which is 0.
                double? maxVal = double.MinValue;
                double? minVal = double.MaxValue;
                for (int j = 0; j < length; j++)
                {
                    int pos = i - j;
                    // Near the start the window is cut at index 0. For example, length 3 at i = 1
                    // scans only bars 1 and 0; with highs 5 and 7 and lows 2 and 3, the result is
                    // (2 + 7) / 2 = 4.5.
                    if (pos < 0) break;
                    if (high[pos].HasValue && high[pos].Value > maxVal) maxVal = high[pos];
                    if (low[pos].HasValue && low[pos].Value < minVal) minVal = low[pos];
                }
                result[i] = (minVal + maxVal) / 2;
            }
            return result;
        }

        double?[] ShiftForward(double?[] a, int shift)
        {
            // Shift 2 turns [1, 2, 3] into [null, null, 1, 2, 3]; a negative shift makes the
            // allocation or the copy throw.
            var result = new double?[a.Length + shift];
            Array.Copy(a, 0, result, shift, a.Length);
            return result;
        }

        double?[] CalcMavilimW(double?[] a, int last)
        {
            // With last = 2, [1, 2, 3, 4] becomes [3, 4, null, null]; last must be between 0 and
            // a.Length or the copy throws.
            int length = a.Length - last;
            var result = new double?[a.Length];
            Array.Copy(a, last, result, 0, length);
            return result;
        }

        public static List<String> ValidateParameters(List<object> parameters, int valuesCount)
        {
            return new List<string> { string.Empty };
        }
    }
}
