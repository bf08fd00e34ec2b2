/*
 * Compares two bar series chosen by parameter. It loads both into library Fields that share one
 * navigator, runs the library's comparative relative strength routine, and returns its Result
 * column unchanged, leading values included. The static check reports an error when both
 * parameters name the same source.
 */
using System.Collections.Generic;
using ModulusFE;
using ModulusFE.Tasdk;
using LORRIRIA.Interfaces;

namespace LORRIRIA.Indicators
{
    internal class ComparativeRelativeStrength : CustomCalculatedIndicator
    {
        public ComparativeRelativeStrength(IndicatorManager indicatorManager)
            : base(indicatorManager, IndicatorType.ComparativeRelativeStrength)
        {
        }

        protected override double?[] ProcessHistoryAndCalculate(List<BarData> bars)
        {
            double?[] xData = GetSourceData(ParamString(0), bars);
            double?[] yData = GetSourceData(ParamString(1), bars);
            return CalcValues(xData, yData);
        }

        private double?[] CalcValues(double?[] xData, double?[] yData)
        {
            var xField = ToField("XData", xData);
            var yField = ToField("YData", yData);
            // Both fields go into one recordset, so the library reads the X and Y records side by
            // side at the same record positions.
            var navigator = CreateNavigator(xField, yField);

            var result = Index.ComparativeRelativeStrength(navigator, xField, yField, "Result");
            return FromField(result.GetField("Result"));
        }

        public static List<string> ValidateParameters(List<object> parameters, int valuesAmount)
        {
            if (parameters.Count != 2)
                throw new System.ArgumentException("Wrong params amount"); // require programmer's action

            var errors = new List<string>();

            var xStudyName = (string)parameters[0];
            var yStudyName = (string)parameters[1];
            // String.Equals is ordinal and case-sensitive, so names that differ only in case pass
            // the check; a null first name throws a NullReferenceException instead of producing an
            // error entry.
            if (xStudyName.Equals(yStudyName))
            {
                errors.Add("Wrong Params - should be different");
            }

            return errors;
        }
    }
}
