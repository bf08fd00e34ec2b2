/*
 * Runs the library's Coppock Curve oscillator over one bar series named by the first parameter and
 * returns every result value without blanking any leading entries. Its parameter check accepts any
 * input and returns an empty list.
 */
using System.Collections.Generic;
using ModulusFE;
using ModulusFE.Tasdk;
using LORRIRIA.Interfaces;


namespace LORRIRIA.Indicators
{
    internal class CoppockCurve : CustomCalculatedIndicator
    {
        public CoppockCurve(IndicatorManager indicatorManager) : base(indicatorManager, IndicatorType.CoppockCurve) { }

        protected override double?[] ProcessHistoryAndCalculate(List<BarData> bars)
        {
            double?[] sourceData = GetSourceData(ParamString(0), bars);

            return CalcValues(sourceData);
        }

        private double?[] CalcValues(double?[] sourceData)
        {
            var sourceField = ToField("History", sourceData);
            var navigator = CreateNavigator(sourceField);

            var result = Oscillator.CoppockCurve(navigator, sourceField, "Result");
            return FromField(result.GetField("Result"));
        }

        public static List<string> ValidateParameters(List<object> parameters, int valuesAmount)
        {
            return new List<string>();
        }
    }
}
