/*
 * Computes a triangular moving average of a chosen source series. Parameter 0 selects the source
 * data and parameter 1 is the period. The values are wrapped as field "X", passed to the library's
 * triangular average, and read back from "Result" unchanged. ValidateParameters bounds the period
 * by the data size.
 */
using System;
using System.Collections.Generic;
using LORRIRIA.Interfaces;
using ModulusFE;

namespace LORRIRIA.Indicators
{
    class TriangularMovingAverage : CustomCalculatedIndicator
    {
        public TriangularMovingAverage(IndicatorManager indicatorManager)
            : base(indicatorManager, IndicatorType.TriangularMovingAverage)
        {
        }

        protected override double?[] ProcessHistoryAndCalculate(List<BarData> bars)
        {
            // Parameter 0 names which bar data feeds the average.
            var sourceData = GetSourceData(ParamString(0), bars);
            var period = ParamInt(1);

            return CalculateBars(sourceData, period);
        }

        private double?[] CalculateBars(double?[] sourceData, int period)
        {
            var ema = CustomCalculatedIndicator.ToField("X", sourceData);
            var sourceNavigator = CustomCalculatedIndicator.CreateNavigator(ema);
            var movingAverage = CustomCalculatedIndicator.MovingAverage.TriangularMovingAverage(sourceNavigator, ema, period, "Result");
            // The identity selector keeps every value, including the library's leading nulls.
            return CustomCalculatedIndicator.FromField(movingAverage.GetField("Result"), (i, d) => d);
        }

        public static List<string> ValidateParameters(List<object> paramList, int dataSize)
        {
            // Exactly two parameters are required, and parameter 1 must be a boxed int or the cast
            // throws InvalidCastException.
            if (paramList.Count != 2) throw new ArgumentException("parameter count mismatch");

            var errors = new List<string>();

            var periodDouble = (int)paramList[1];

            // The valid period runs from 1 to dataSize/2 using integer division, so 101 bars allow
            // up to 50. The same message is used when the period is below 1.
            if (periodDouble < 1 || periodDouble > dataSize / 2)
                errors.Add("this period is too large for the data size");

            return errors;
        }

    }
}
