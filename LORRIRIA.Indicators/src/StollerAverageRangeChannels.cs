/*
 * Computes an average range channel around price. The bar open, high, low, close and average
 * series are passed to the charting library's Keltner band routine, which produces two band lines.
 * ProcessHistoryAndCalculate reads the periods, multiplier and average type from the parameter
 * list and hands them, with the five series, to the calculation method. That method stores the
 * upper band in the first twin series and returns the lower band as the indicator's own values.
 * ValidateParameters checks the parameter count and the period range.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ModulusFE;
using ModulusFE.Tasdk;
using LORRIRIA.Helpers;
using LORRIRIA.Interfaces;

namespace LORRIRIA.Indicators
{
    public partial class StollerAverageRangeChannels : CustomCalculatedIndicator
    {
        /// <summary>
        /// Positions in the parameter list. Slot 0 is not read by this class, and InputIndex_Count
        /// is the exact list size that ValidateParameters demands.
        /// </summary>
        private const int InputIndex_Periods = 1;
        private const int InputIndex_Multiplier = 2;
        private const int InputIndex_AverageType = 3;
        private const int InputIndex_Count = 4;
        private const int Min_Periods = 1;

        #region Constructor


        public StollerAverageRangeChannels(IndicatorManager indicatorManager)
            : base(indicatorManager, IndicatorType.TASDKStollerAverageRangeChannels)
        {
        }
        #endregion

        #region Abstract Methods Implementation
        protected override double?[] ProcessHistoryAndCalculate(List<BarData> bars)
        {
            double?[] open = bars.Select(bar => bar.Open).Cast<double?>().ToArray();
            double?[] high = bars.Select(bar => bar.High).Cast<double?>().ToArray();
            double?[] low  = bars.Select(bar => bar.Low).Cast<double?>().ToArray();
            double?[] close = bars.Select(bar => bar.Close).Cast<double?>().ToArray();
            double?[] average = bars.Select(bar => bar.Average).Cast<double?>().ToArray();
            int periods = ParamInt(InputIndex_Periods);
            double multiplier = ParamDouble(InputIndex_Multiplier);
            IndicatorType averageType = ParamIndicatorType(InputIndex_AverageType);

            return TASDKStollerAverageRangeChannels(open, high, low,close, average, periods, multiplier, averageType);
        }
        #endregion

        #region Calculation
        private double?[] TASDKStollerAverageRangeChannels(double?[] open, double?[] high, double?[] low, double?[] close, double?[] average, int ARCPeriods, double ARCMultiplier, IndicatorType ARCAverageType)
        {
            Field O = ToField("O", open);
            Field H = ToField("H", high);
            Field L = ToField("L", low);
            Field C = ToField("C", close);
            Field AV = ToField("AV", average);
            // The navigator is built over all five fields, and Keltner reads from its recordset.
            Navigator navigator = CreateNavigator(O, H, L, C, AV);

            Recordset recordSetKeltnerChannel = Bands.Keltner(navigator, navigator.Recordset_, ARCPeriods, ARCMultiplier, ARCAverageType, "ARC");

            var convertField = new Func<int,double?,double?>(ConvertField);

            // The upper band reaches the caller only through the twin series, and the lower band
            // is the return value. Twins must already hold an entry at index 0.
            Twins[0].Values = FromField(recordSetKeltnerChannel.GetField("upper"), convertField);
           
            return  FromField(recordSetKeltnerChannel.GetField("lower"),convertField);
        }
        #endregion

        #region IndicatorBase Implementation
        public static List<string> ValidateParameters(List<object> parameters, int valuesCount)
        {
            if (parameters.Count != InputIndex_Count)
            {
                throw new ArgumentException("INTERNAL ERROR.");
            }

            List<string> errors= new List<string>();
            Int32 periods = (Int32)parameters[InputIndex_Periods];
            // Periods must lie in 1..valuesCount/2, using integer division, so 25 values allow at
            // most 12. The unboxing cast throws if the slot does not hold a boxed int.
            if ((periods < StollerAverageRangeChannels.Min_Periods) || (periods > (valuesCount / 2)))
            {
                errors.Add("Invalid Periods.");
            }
            return errors;
        }
        #endregion

    }
}
