/*
 * Computes Chaikin Volatility through the ModulusFE oscillator library. Bars are split into five
 * aligned price and volume arrays, and three settings are read from parameters 1 to 3. Calculate
 * packs the arrays into a Navigator, calls the library with the period count, smoothing period and
 * moving-average type, and unwraps the "Value" field. ValidateParameters checks a raw four-item
 * parameter list against the data length.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LORRIRIA.Interfaces;
using ModulusFE.Indicators;
using ModulusFE.Tasdk;

namespace LORRIRIA.Indicators
{
    internal class ChaikinVolatility : CustomCalculatedIndicator
    {
        public ChaikinVolatility(IndicatorManager indicatorManager) : base (indicatorManager, ModulusFE.IndicatorType.ChaikinVolatility) { }

        #region Base Class Overrides

        protected override double?[] ProcessHistoryAndCalculate(List<BarData> bars)
        {
            var openData = bars.Select(p => (double?)p.Open).ToArray();
            var highData = bars.Select(p => (double?)p.High).ToArray();
            var lowData = bars.Select(p => (double?)p.Low).ToArray();
            var closeData = bars.Select(p => (double?)p.Close).ToArray();
            var volumeData = bars.Select(p => (double?)p.Volume).ToArray();

            // Parameters 1 and 2 are both period counts. ValidateParameters bounds periodsCount by
            // half the data, while smaPeriods only has to be positive.
            int periodsCount = this.ParamInt(1);
            int smaPeriods = this.ParamInt(2);
            // The third setting is an indicator type that selects the smoothing average;
            // ValidateParameters rejects any type for which IsNotMA is true.
            var smaType = this.ParamIndicatorType(3);
            return Calculate(periodsCount, smaPeriods, smaType, openData, highData, lowData, closeData, volumeData);
        }
        #endregion

        #region Private Methods
        private double?[] Calculate(int periodsCount, int smaPeriods, ModulusFE.IndicatorType smaType, double?[] openData, double?[] highData, double?[] lowData, double?[] closeData, double?[] volumeData)
        {

            Field fieldOpen = CustomCalculatedIndicator.ToField("Open", openData);
            Field fieldHigh = CustomCalculatedIndicator.ToField("High", highData);
            Field fieldLow = CustomCalculatedIndicator.ToField("Low", lowData);
            Field fieldClose = CustomCalculatedIndicator.ToField("Close", closeData);
            Field fieldVolume = CustomCalculatedIndicator.ToField("Volume", volumeData);
            Field[] stock = new Field[] { fieldOpen, fieldHigh, fieldLow, fieldClose, fieldVolume };
            Navigator nav = CustomCalculatedIndicator.CreateNavigator(stock);

            // The arguments go in the order periods, smoothing periods, moving-average type. Both
            // counts are ints, so swapping them would still compile and silently change the
            // result.
            Field value = CustomCalculatedIndicator.Oscillator.ChaikinVolatility(nav, nav.Recordset_, periodsCount, smaPeriods, smaType, "Value").GetField("Value");
            return CustomCalculatedIndicator.FromField(value);
        }
        #endregion


        #region Static Methods

        public static List<string> ValidateParameters(List<object> parameters, int valuesCount)
        {
            if (parameters.Count != 4)
                throw new ArgumentException("Unexpected parameters count");

            List<string> list = new List<string>();

            int periodsCount = (int)parameters[1];
            int smaPeriods = (int)parameters[2];
            // Direct casts on the boxed items throw if an item has a different type, so type
            // mismatches surface as exceptions rather than as messages.
            var smaType = (ModulusFE.IndicatorType)parameters[3];

            // Each failed check adds its own message, so one call can return up to three; an empty
            // list means every check passed. Example: with 30 values, periodsCount 15 passes and
            // 16 fails.
            if (periodsCount < 1 || periodsCount > (valuesCount / 2)) list.Add("Number of moving average periods must be greater than zero and less than half the data");
            if (smaPeriods <= 0)  list.Add("Number of periods must be greater than zero");
            if (IsNotMA(smaType)) list.Add("Cannot be a non moving average type of indicator");
            return list;
        }
        #endregion
    }
}
