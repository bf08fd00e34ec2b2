/*
 * Computes the Detrended Price Oscillator over one bar series, using the moving-average type
 * chosen by the third parameter, and nulls the first periods-1 results. The static check expects
 * three parameters: the source, the period count and the moving-average type. It reports a period
 * count outside 1 to half the bar count, and a type outside the moving-average range.
 */
using System.Collections.Generic;
using ModulusFE;
using ModulusFE.Tasdk;
using LORRIRIA.Interfaces;


namespace LORRIRIA.Indicators
{
    internal class DetrendedPriceOscillator : CustomCalculatedIndicator
    {
        public DetrendedPriceOscillator(IndicatorManager indicatorManager) : base(indicatorManager, IndicatorType.DetrendedPriceOscillator) { }

        protected override double?[] ProcessHistoryAndCalculate(List<BarData> bars)
        {
            // Reading the parameter with "as string" matches ParamString(0): a non-string value
            // yields null, and GetSourceData then logs and returns zeros.
            double?[] sourceData = GetSourceData(WrappedIndicator.GetParameterValue(0) as string, bars);
            int periods = ParamInt(1);
            IndicatorType movingAverage = ParamIndicatorType(2);

            return CalcValues(periods, sourceData, movingAverage);
        }

        private double?[] CalcValues(int periods, double?[] sourceData, IndicatorType movingAverage)
        {
            var sourceField = ToField("History", sourceData);
            var navigator = CreateNavigator(sourceField);

            var result = Oscillator.DetrendedPriceOscillator(navigator, sourceField, periods, movingAverage, "Result");
            return FromField(result.GetField("Result"), (index, value) => (index < periods - 1) ? NULL_VALUE : value);
        }

        public static List<string> ValidateParameters(List<object> parameters, int valuesAmount)
        {
            // validate mandatory parameters count 
            if (parameters.Count != 3)
                throw new System.ArgumentException("Wrong params amount"); // require programmer's action

            // validate passed parameters
            var errors = new List<string>();
            int periods = (int)parameters[1];
            var indicatorType = (IndicatorType)parameters[2];

            // Integer division sets the upper bound: with 41 bars the limit is 20, so periods 20
            // passes and 21 is reported.
            if (periods < 1 || periods > valuesAmount / 2)
            {
                errors.Add("Wrong periods should be > 0 and < (Value Amount(5) / 2");
            }
            // IsNotMA is true for any type outside the Simple to Volume range, so a non-average
            // indicator type here adds an error rather than throwing.
            if (IsNotMA(indicatorType))
            {
                errors.Add("Wrong Type Not MA");
            }
            return errors;
        }
    }
}
