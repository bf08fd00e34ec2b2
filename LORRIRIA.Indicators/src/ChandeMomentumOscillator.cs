/*
 * Computes the Chande Momentum Oscillator for one source series through the Tasdk Oscillator
 * library. ProcessHistoryAndCalculate picks the series and period from the wrapped indicator's
 * parameters, and Calculate wraps the series in a one-field navigator and reads the study's
 * "Value" output back as an array. The static ValidateParameters checks a parameter list on its
 * own.
 */
using System;
using System.Collections.Generic;
using LORRIRIA.Interfaces;
using ModulusFE.Indicators;
using ModulusFE.Tasdk;

namespace LORRIRIA.Indicators
{
    /// <summary>
    /// Chande Momentum Oscillator on a single source series chosen by parameter 0.
    /// </summary>
    internal class ChandeMomentumOscillator : CustomCalculatedIndicator
    {
        public ChandeMomentumOscillator(IndicatorManager indicatorManager) : base (indicatorManager, ModulusFE.IndicatorType.ChandeMomentumOscillator) { }

        #region Base Class Overrides

        protected override double?[] ProcessHistoryAndCalculate(List<BarData> bars)
        {
            // Parameter 0 names the source series; parameter 1 is the lookback period.
            double?[] sourceData = GetSourceData(((ModulusFE.Indicators.Indicator)WrappedIndicator).GetParameterValue(0) as string, bars);
            int periods = this.ParamInt(1);
            return Calculate(periods, sourceData);
        }
        #endregion

        #region Private Methods
        private double?[] Calculate(int periodsCount, double?[] sourceData)
        {
            // The input and the output share the name "Value"; the result is read from the
            // recordset the library returns, not from this field.
            Field field = CustomCalculatedIndicator.ToField("Value", sourceData);
            Navigator nav = CustomCalculatedIndicator.CreateNavigator(new Field[] { field });

            Field value = CustomCalculatedIndicator.Oscillator.ChandeMomentumOscillator(nav, field, periodsCount, "Value").GetField("Value");
            return CustomCalculatedIndicator.FromField(value);
        }
        #endregion

        #region Static Methods

        public static List<string> ValidateParameters(List<object> parameters, int valuesCount)
        {
            // A wrong count throws, while a bad period only adds a message to the returned list.
            if (parameters.Count != 2)
                throw new ArgumentException("Unexpected parameters count");

            List<string> list = new List<string>();

            // The cast needs a boxed int, or it throws InvalidCastException.
            int periodsCount = (int)parameters[1];

            // Example: 40 values allow 1 to 20 periods.
            if (periodsCount < 1 || periodsCount > (valuesCount / 2)) list.Add("Number of moving average periods must be greater than zero and less than half the data");
            return list;
        }
        #endregion
    }
}
