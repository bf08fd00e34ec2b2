/*
 * Computes VIDYA over a chosen source series. Parameter 0 selects the source, parameter 1 is the
 * period and parameter 2 is the smoothing constant. The source is wrapped as field "X", passed to
 * the library routine, and read back from "Result" unchanged. ValidateParameters bounds both the
 * period and the smoothing constant.
 */
using System;
using System.Collections.Generic;
using LORRIRIA.Interfaces;
using ModulusFE;

namespace LORRIRIA.Indicators
{
    class VIDYA : CustomCalculatedIndicator
    {
        public VIDYA(IndicatorManager indicatorManager)
            : base(indicatorManager, IndicatorType.VIDYA)
        {
        }

        protected override double?[] ProcessHistoryAndCalculate(List<BarData> bars)
        {
            var sourceData = GetSourceData(ParamString(0), bars);
            var period = ParamInt(1);
            // The smoothing constant is read as a double, separately from the integer period.
            var smoothingConstant = ParamDouble(2);

            return CalculateBars(sourceData, period, smoothingConstant);
        }

        private double?[] CalculateBars(double?[] sourceData, int period, double smoothingConstant)
        {
            var ema = CustomCalculatedIndicator.ToField("X", sourceData);
            var sourceNavigator = CustomCalculatedIndicator.CreateNavigator(ema);
            var movingAverage = CustomCalculatedIndicator.MovingAverage.VIDYA(sourceNavigator, ema, period, smoothingConstant, "Result");
            // The identity selector returns the library's values as they are, leading nulls
            // included.
            return CustomCalculatedIndicator.FromField(movingAverage.GetField("Result"), (i, d) => d);
        }

        public static List<string> ValidateParameters(List<object> paramList, int dataSize)
        {
            // Exactly three parameters are required.
            if (paramList.Count != 3) throw new ArgumentException("parameter count mismatch");

            var errors = new List<string>();

            var periodDouble = (int)paramList[1];
            // Parameter 2 must be a boxed double; a boxed int here throws InvalidCastException
            // when unboxed.
            var smoothingConstantDouble = (double)paramList[2];

            // The period must be from 1 to dataSize/2 using integer division.
            if (periodDouble < 1 || periodDouble > dataSize/2)
                errors.Add("this period is too large for the data size");

            // The smoothing constant is accepted from 0.10 to 0.95 inclusive, so 0.10 passes and
            // 0.09 is rejected.
            if (smoothingConstantDouble < .10 || smoothingConstantDouble > 0.95)
                errors.Add("this smoothing constant is not in the size");

            return errors;
        }

    }
}
