/*
 * Computes a T3 line from a chosen source series by chaining six exponential moving averages, each
 * fed the previous one's output. The third to sixth averages are then mixed with weights derived
 * from an increment parameter. The weights are cached in fields and recomputed only on the first
 * run or when the increment changes. Output stays null until the sixth average has a value.
 */
using System.Collections.Generic;
using ModulusFE;
using ModulusFE.Tasdk;
using LORRIRIA.Interfaces;

namespace LORRIRIA.Indicators
{
    public class T3Tilson : CustomCalculatedIndicator
    {

        #region Constructor
        

        public T3Tilson(IndicatorManager indicatorManager)
            : base(indicatorManager, IndicatorType.T3TilsonIndicator)
        {
        }
        #endregion
        #region Abstract Methods Implementation
        protected override double?[] ProcessHistoryAndCalculate(List<BarData> bars)
        {
            double?[] numArray = GetSourceData(ParamString(InputIndex.Sources), bars);
            var period = ParamInt(InputIndex.Period);
            var increment = ParamDouble(InputIndex.Increment);
            // Each stage starts period - 1 bars later, because its input only begins there. With
            // period 3, the six stages first have values at indexes 2, 4, 6, 8, 10 and 12.
            var ema1 = ExponentialMovingAverage(numArray, period, 0);
            var ema2 = ExponentialMovingAverage(ema1, period, period - 1);
            var ema3 = ExponentialMovingAverage(ema2, period, (period - 1) * 2);
            var ema4 = ExponentialMovingAverage(ema3, period, (period - 1) * 3);
            var ema5 = ExponentialMovingAverage(ema4, period, (period - 1) * 4);
            var ema6 = ExponentialMovingAverage(ema5, period, (period - 1) * 5);
            if (update || increment != previousIncrement)
            {
                previousIncrement = increment;
                // The four weights always sum to 1, so a flat input gives the same flat output.
                // For increment 0.7 they are -0.343, 2.499, -6.069 and 4.913.
                multiplierEMA6 = -increment * increment * increment;
                multiplierEMA5 = 3 * increment * increment + 3 * increment * increment * increment;
                multiplierEMA4 = -6 * increment * increment - 3 * increment - 3 * increment * increment * increment;
                multiplierEMA3 = 1 + 3 * increment + increment * increment * increment + 3 * increment * increment;
                update = false;
            }

            var t3tilson = new double?[numArray.Length];
            // (period - 1) * 6 is the first index where ema6 can hold a value.
            for (var i = (period - 1) * 6; i < numArray.Length; i++)
            {
                t3tilson[i] = multiplierEMA6 * ema6[i] + multiplierEMA5 * ema5[i] + multiplierEMA4 * ema4[i] + multiplierEMA3 * ema3[i];
            }
            return t3tilson;
        }

        double multiplierEMA6;
        double multiplierEMA5;
        double multiplierEMA4;
        double multiplierEMA3;
        bool update = true;
        double previousIncrement;
        /// <summary>
        /// Seeds with the simple mean of periods values from startIndex, stored at the last of
        /// them. It then applies EMA = previous * (1 - k1) + value * k1, with k1 = 2 / (periods +
        /// 1). Example: periods 3 and startIndex 0 need at least 5 values; 2, 4, 6, 8, 10 give 4 at
        /// index 2, then 6 and 8, with k1 = 0.5. A shorter series returns all nulls, and a null
        /// input at or after startIndex throws when cast to double.
        /// </summary>
        public static double?[] ExponentialMovingAverage(double?[] pSource, int periods,int startIndex)
        {

            double sum = 0;
            double k1 = 0;
            double? EMA = 0;

            double?[] historical = new double?[pSource.Length];

            if ((periods + 1) + startIndex >= pSource.Length)  // Ensure we have enough points to calculate EMA
                return historical;

            k1 = 2.0 / ((double)periods + 1.0);
            int i;
            for (i = startIndex; i < periods + startIndex; i++)
            {
                sum += (double)pSource[i];
            }

            sum /= periods;

            EMA = sum;

            historical[periods + startIndex - 1] = (double)EMA;

            i = periods + startIndex;
            for (; i < pSource.Length; i++)
            {

                EMA = (historical[i - 1] * (1.0 - k1)) + (pSource[i] * k1);

                historical[i] = (double)EMA;

            }

            return historical;
        }
       #endregion
        #region IndicatorBase Implementation
        /// <summary>
        /// Accepts any parameter list; nothing is checked.
        /// </summary>
        public static List<string> ValidateParameters(List<object> parameters, int valuesCount)
        {
            List<string> errors = new List<string>();

            return errors;
        }
        #endregion

        /// <summary>
        /// Positions of the parameters read by ProcessHistoryAndCalculate.
        /// </summary>
        private static class InputIndex
        {
            public static int Sources = 0;
            public static int Period = 1;
            public static int Increment = 2;
        }
    }
}
