/*
 * Computes the Commodity Channel Index for one bar series chosen by parameter. It copies the
 * series into a library Field, runs the library's CCI routine over it, and copies the result back
 * with the first periods-1 values set to null. Parameters are read by position: the source name,
 * the period count, and a constant passed to the library. A static check reports a period count
 * outside 1 to half the bar count.
 */
using System.Collections.Generic;
using ModulusFE;
using LORRIRIA.Interfaces;
using ModulusFE.Tasdk;


namespace LORRIRIA.Indicators
{
    internal class CommodityChannelIndex : CustomCalculatedIndicator
    {
        public CommodityChannelIndex(IndicatorManager indicatorManager) : base(indicatorManager, IndicatorType.CommodityChannelIndex) { }

        protected override double?[] ProcessHistoryAndCalculate(List<BarData> bars)
        {
            double?[] sourceData = GetSourceData(ParamString(0), bars);
            int periods = ParamInt(1);
            double constant = ParamDouble(2);

            var sourceField = ToField("History", sourceData);
            var navigator = CreateNavigator(sourceField);

            var result = Index.CommodityChannelIndex(navigator, sourceField, periods, constant, "Result");
            // Indices here are zero-based, so with periods 20 the indices 0 to 18 become null and
            // index 19 is the first value kept.
            return FromField(result.GetField("Result"), (index, value) => (index < periods - 1) ? (double?)null : value);
        }

        private static List<string> ValidateCommodityChannelIndexParameters(List<object> parameters, int valuesAmount)
        {
            // validate mandatory parameters count 
            if (parameters.Count != 2)
                throw new System.ArgumentException("Wrong params amount"); // require programmer's action

            // validate passed parameters
            var errors = new List<string>();
            int periods = (int)parameters[1];
            // Integer division sets the upper bound: with 41 bars the limit is 20, so periods 20
            // passes and 21 is reported.
            if (periods < 1 || periods > valuesAmount / 2)
            {
                errors.Add("Wrong periods should be > 0 and < (Value Amount(5) / 2");
            }
            return errors;
        }
    }
}
