/*
 * Computes a Parabolic SAR series from each bar's high and low, with the initial acceleration
 * factor and SAR maximum read from wrapped-indicator parameters 1 and 2.
 * ProcessHistoryAndCalculate builds the price arrays and passes them to the calculator, which
 * wraps them as High and Low fields on one shared navigator. The calculator then reads the library
 * result back under the indicator's Name. ValidateParameters checks a parameter list on its own
 * and touches no indicator state.
 */
#region Using directives

#region .Net

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

#endregion

#region ModulusFE

using ModulusFE;
using ModulusFE.Indicators;
using ModulusFE.Tasdk;
using LORRIRIA.Interfaces;
using LORRIRIA.Indicators;

#endregion

#endregion

namespace LORRIRIA.Indicators
{
    /// <summary>
    /// Parabolic SAR is always computed from bar highs and lows. Parameter 0 is not read here.
    /// </summary>
    class ParabolicSAR : CustomCalculatedIndicator
    {
        public ParabolicSAR(IndicatorManager indicatorManager) : base(indicatorManager, IndicatorType.ParabolicSAR)
        {
        }

        protected override double?[] ProcessHistoryAndCalculate(List<BarData> bars)
        {
            // Both arrays come from the same bar list, so each has one entry per bar in bar order.
            var highData = bars.Select(b => (double?)b.High).ToArray();
            var lowData = bars.Select(b => (double?)b.Low).ToArray();
            // These are unboxing casts, so a parameter stored as an int rather than a double
            // throws InvalidCastException.
            var initialAccelFactorValue = (double)WrappedIndicator.GetParameterValue(1);
            var sarMaximumValue = (double)WrappedIndicator.GetParameterValue(2);


            return ParabolicSARCalculator(highData, lowData, initialAccelFactorValue, sarMaximumValue);
        }

        private double?[] ParabolicSARCalculator(double?[] highData, double?[] lowData, double initialAccelFactorValue, double sarMaximumValue)
        {
            var highField = ToField(FieldName.High, highData);
            var lowField = ToField(FieldName.Low, lowData);

            // The result field is keyed by Name, and the same key is used to read it back below.
            var resultRs = Oscillator.ParabolicSAR(CreateNavigator(highField, lowField), highField, lowField,
                                                  initialAccelFactorValue, sarMaximumValue, Name);

            // The identity mapper keeps every value, with no warm-up blanking.
            return FromField(resultRs.GetField(Name), (index, value) => value);
        }

        /// <summary>
        /// Any parameter count other than three throws. Both factors must be strictly positive, and
        /// their relative size is not checked.
        /// </summary>
        public static List<string> ValidateParameters(List<object> parameters, int barCount)
        {
            // The count is checked before any element is read, so a short list gives
            // ArgumentException rather than an index error.
            if (parameters.Count != 3)
            {
                throw new ArgumentException(Strings.InvalidParametersCount);
            }

            var initialAFParameter = (double)parameters[1];
            var sarMaxParameter = (double)parameters[2];
            var errors = new List<string>();

            // Errors accumulate without an early return. For example, 0 and -1 produce both
            // messages.
            if (initialAFParameter <= 0)
            {
                errors.Add("Initial Acceleration Factor should be greater than zero");
            }

            if (sarMaxParameter <= 0)
            {
                errors.Add("SAR Maximum should be greater than zero");
            }

            return errors;
        }
    }
}
