/*
 * Computes the swing index through the charting library. Bar open, high, low, close and average
 * series are wrapped as fields under one navigator and passed with a limit move value to
 * Index.SwingIndex. That routine's SIX field becomes the indicator's output. The limit move comes
 * from parameter slot 1, and ValidateParameters requires it to be positive.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ModulusFE;
using ModulusFE.Tasdk;
using LORRIRIA.Interfaces;

namespace LORRIRIA.Indicators
{
    internal class SwingIndex : CustomCalculatedIndicator
    {
        private const int InputIndex_LimitMove = 1;
        private const int InputIndex_Count = 2;

        #region Constructor


        public SwingIndex(IndicatorManager indicatorManager)
            : base(indicatorManager, IndicatorType.TASDKSwingIndex)
        {
        }

        /// <summary>
        /// Lets a derived indicator reuse this calculation under another indicator type.
        /// </summary>
        protected SwingIndex(IndicatorManager indicatorManager, IndicatorType indicatorType)
            : base(indicatorManager, indicatorType)
        {
        }
        #endregion
        protected override double?[] ProcessHistoryAndCalculate(List<BarData> bars)
        {
            double?[] open = bars.Select(bar => bar.Open).Cast<double?>().ToArray();
            double?[] high = bars.Select(bar => bar.High).Cast<double?>().ToArray();
            double?[] low = bars.Select(bar => bar.Low).Cast<double?>().ToArray();
            double?[] close = bars.Select(bar => bar.Close).Cast<double?>().ToArray();
            double?[] average = bars.Select(bar => bar.Average).Cast<double?>().ToArray();
            // Read as an int and then widened, so the limit move is always a whole number.
            double limitMove = ParamInt(InputIndex_LimitMove);
            return TASDKSwingIndex(open, high, low, close, average,limitMove);
        }
        private double?[] TASDKSwingIndex(double?[] open, double?[] high, double?[] low, double?[] close, double?[] average, double limitMove)
        {
            Field O = ToField("O", open);
            Field H = ToField("H", high);
            Field L = ToField("L", low);
            Field C = ToField("C", close);
            Field AV = ToField("AV", average);
            Navigator navigator = CreateNavigator(O, H, L, C, AV);

            Recordset recordset = Index.SwingIndex(navigator, navigator.Recordset_, limitMove, "SIX");

            return FromField(recordset.GetField("SIX"));
        }

        #region IndicatorBase Implementation
        public static List<string> ValidateParameters(List<object> parameters, int valuesCount)
        {
            if (parameters.Count != InputIndex_Count)
            {
                throw new ArgumentException("INTERNAL ERROR.");
            }
            List<string> errors = new List<string>();
            // The slot must hold a boxed int, or the unboxing cast throws. Zero and negative
            // values are reported as errors, not thrown.
            int movelimit = (int)parameters[InputIndex_LimitMove];
            if (movelimit <= 0)
            {
                errors.Add("Invalid Limit Move.");
            }
            return errors;
        }

        #endregion

    }
}
