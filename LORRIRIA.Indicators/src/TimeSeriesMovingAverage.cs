/*
 * Computes a time series moving average of one chosen source series through the library's
 * MovingAverage.TimeSeriesMovingAverage. The leading values that lack a full lookback window are
 * then blanked. The source name and lookback come from parameter slots 0 and 1, and
 * ValidateParameters bounds the lookback by the number of values.
 */
using System;
using System.Collections.Generic;
using ModulusFE;
using ModulusFE.Tasdk;
using LORRIRIA.Interfaces;

namespace LORRIRIA.Indicators
{
    internal class TimeSeriesMovingAverage : CustomCalculatedIndicator
    {
        private const int InputIndex_Source = 0;
        private const int InputIndex_Lookback = 1;

        #region Constructor


        public TimeSeriesMovingAverage(IndicatorManager indicatorManager)
            : base(indicatorManager, IndicatorType.TASDKTimeSeriesMovingAverage)
        {
        }
        #endregion
        #region Abstract Methods Implementation
        protected override double?[] ProcessHistoryAndCalculate(List<BarData> bars)
        {
            double?[] data = GetSourceData(ParamString(InputIndex_Source), bars);
            int lookback = ParamInt(InputIndex_Lookback);
            return TASDKTimeSeriesMovingAverage(data, lookback);
        }

        private double?[] TASDKTimeSeriesMovingAverage(double?[] data, int lookback)
        {
            Field sourceData = ToField("c0", data);
            Navigator navigator = CreateNavigator(sourceData);

            Recordset recordset = MovingAverage.TimeSeriesMovingAverage(navigator, sourceData, lookback, "TSMA");
            // Index i is kept once i + 1 reaches lookback, so lookback 5 nulls indexes 0 to 3 and
            // keeps index 4 onward.
            return FromField(recordset.GetField("TSMA"),
                            (int index, double? val) => Math.Round((double)index) + 1 < lookback ? null : val);

        }
        #endregion

        #region IndicatorBase Implementation
        public static List<string> ValidateParameters(List<object> parameters, int valuesCount)
        {
            if (parameters.Count != 2)
            {
                throw new ArgumentException("INTERNAL ERROR.");
            }

            List<string> errors = new List<string>();
            Int32 lookback = (Int32)parameters[1];
            // The lookback must be at least 2 and at most valuesCount/2, so 20 values allow 2 to
            // 10. Slot 1 must hold a boxed int.
            if ((lookback < 2) || (lookback > (valuesCount / 2)))
                errors.Add("Invalid Lookback.");
            return errors;
        }

       
        #endregion
    }
}
