/*
 * Computes Chaikin Money Flow for a bar series through the ModulusFE index library.
 * ProcessHistoryAndCalculate splits the bars into five nullable price and volume arrays and reads
 * the period from parameter 2. Calculate wraps those arrays as named fields in one Navigator, runs
 * the library routine, and converts its output field back to an array. ValidateParameters is a
 * separate static check of a raw parameter list against the data length.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LORRIRIA.Interfaces;
using ModulusFE.Indicators;
using ModulusFE.Tasdk;

namespace LORRIRIA.Indicators
{
    internal class ChaikinMoneyFlow : CustomCalculatedIndicator
    {
        public ChaikinMoneyFlow(IndicatorManager indicatorManager) : base (indicatorManager, ModulusFE.IndicatorType.ChaikinMoneyFlow) { }

        #region Base Class Overrides

        protected override double?[] ProcessHistoryAndCalculate(List<BarData> bars)
        {
            // Each bar yields one entry per array, so all five arrays have the bar count and index
            // i refers to the same bar in every array.
            var openData = bars.Select(p => (double?)p.Open).ToArray();
            var highData = bars.Select(p => (double?)p.High).ToArray();
            var lowData = bars.Select(p => (double?)p.Low).ToArray();
            var closeData = bars.Select(p => (double?)p.Close).ToArray();
            var volumeData = bars.Select(p => (double?)p.Volume).ToArray();
            // Only parameter index 2 is read here, the same index that ValidateParameters checks.
            int stockPeriods = this.ParamInt(2);

            return Calculate(openData, highData, lowData, closeData, volumeData, stockPeriods);
        }

        #endregion

        #region Private Methods
        private double?[] Calculate(double?[] openData, double?[] highData, double?[] lowData, double?[] closeData, double?[] volumeData, int stockPeriods)
        {
            Field fieldOpen = CustomCalculatedIndicator.ToField("Open", openData);
            Field fieldHigh = CustomCalculatedIndicator.ToField("High", highData);
            Field fieldLow = CustomCalculatedIndicator.ToField("Low", lowData);
            Field fieldClose = CustomCalculatedIndicator.ToField("Close", closeData);
            Field fieldVolume = CustomCalculatedIndicator.ToField("Volume", volumeData);
            Field[] stock = new Field[] { fieldOpen, fieldHigh, fieldLow, fieldClose, fieldVolume };
            Navigator nav = CustomCalculatedIndicator.CreateNavigator(stock);

            // The result is requested under the name "Value" and read back under that same name,
            // so the two strings must change together.
            Field value = CustomCalculatedIndicator.Index.ChaikinMoneyFlow(nav, nav.Recordset_, stockPeriods, "Value").GetField("Value");
            return CustomCalculatedIndicator.FromField(value);
        }
        #endregion

        #region Static Methods

        public static List<string> ValidateParameters(List<object> parameters, int valuesCount)
        {
            if (parameters.Count != 3)
                throw new ArgumentException("Unexpected parameters count");

            List<string> list = new List<string>();
            // The (int) cast unboxes, so the stored object must be a boxed int; any other type
            // throws InvalidCastException.
            int stockPeriods = (int)parameters[2];
            // Integer division sets the upper bound: with 41 values the limit is 20, so 20 passes
            // and 21 adds the message. Range problems are returned as messages; only a wrong
            // parameter count throws.
            if (stockPeriods < 1 || stockPeriods > (valuesCount / 2)) list.Add("Number of moving average periods must be greater than zero and less than half the data");
            return list;
        }
        #endregion
    }
}
