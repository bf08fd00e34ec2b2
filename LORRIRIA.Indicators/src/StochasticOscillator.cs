/*
 * Computes a stochastic oscillator and its signal line on bars regrouped to a coarser interval,
 * using the charting library's Oscillator.StochasticOscillator. Both series are then expanded back
 * to the original bars, with the signal going to Twins[0]. Parameters 1 to 4 set range, signal,
 * smooth and signal MA type, and parameter 5 sets the grouping interval.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using LORRIRIA.Helpers;
using LORRIRIA.Interfaces;
using ModulusFE;
using ModulusFE.Tasdk;


namespace LORRIRIA.Indicators
{
    class StochasticOscillator : CustomCalculatedIndicator
    {
        public StochasticOscillator(IndicatorManager indicatorManager) : base(indicatorManager, IndicatorType.FastStochastic)
        {
        }

        protected override Double?[] ProcessHistoryAndCalculate(List<BarData> bars)
        {
            var GroupInterval = ParamInt(5);
            var g = new Grouper();
            var grouppedBars = g.Group(bars, GroupInterval, AppTimeZone);
            var highPriceArray = grouppedBars.Select(s => s.High).Cast<double?>().ToArray();
            var lowPriceArray = grouppedBars.Select(s => s.Low).Cast<double?>().ToArray();
            var closePricesArray = grouppedBars.Select(s => s.Close).Cast<double?>().ToArray();
            int rangePeriodLength = ParamInt(1);
            int signalPeriodLength = ParamInt(2);
            int smoothPeriodLength = ParamInt(3);
            IndicatorType signalMAType = ParamIndicatorType(4);
            Double?[] retVal = CalculateStochastic(rangePeriodLength, signalPeriodLength, smoothPeriodLength, signalMAType,
                closePricesArray, lowPriceArray, highPriceArray, out Double?[] signal);
            this.Twins[0].Values = g.UnGroup(signal,false);
            return g.UnGroup(retVal,false);
        }

        Double?[] CalculateStochastic(int rangePeriodLength, int signalPeriodLength, int smoothPeriodLength, IndicatorType signalMAType,
           double?[] closePricesArray, double?[] lowPriceArray, double?[] highPriceArray, out Double?[] signal)
        {
            Field closeField = ToField("A", closePricesArray);
            Field lowField = ToField("B", lowPriceArray);
            Field highField = ToField("C", highPriceArray);

            Navigator navigator = CreateNavigator(closeField, lowField, highField);

            // Takes the three price fields through the navigator's recordset and returns a
            // recordset holding fields named StochasticOscillator and Signal, which are read
            // below.
            Recordset recset = Oscillator.StochasticOscillator(navigator, navigator.Recordset_, rangePeriodLength, signalPeriodLength, smoothPeriodLength, signalMAType);

            // The signal needs a longer warm-up: with range 14 and smooth 3, indices 0 to 18 are
            // nulled, while the main line below blanks only 0 to 14.
            signal = FromField(recset.GetField("Signal"), (pos, value) => (pos < rangePeriodLength + smoothPeriodLength + 2) ? null : value);
            return FromField(recset.GetField("StochasticOscillator"), (pos, value) => (pos < rangePeriodLength + 1) ? null : value);
        }

        #region static

        public static List<String> ValidateParameters(List<object> parameters, int valuesCount)
        {
            // Exactly five parameters are required; other counts throw, and each unboxing cast
            // throws if the stored type differs.
            if (parameters.Count != 5) throw new ArgumentException("Wrong parameter count");
            List<String> retVal = new List<string>();
            int rangePeriodLength = (int)parameters[1];
            int signalPeriodLength = (int)parameters[2];
            int smoothPeriodLength = (int)parameters[3];
            IndicatorType signalMAType = (IndicatorType)parameters[4];
            // Range only needs to be at least 1. Signal must lie between 2 and valuesCount / 2,
            // and smooth between 1 and valuesCount / 2, so 60 values cap both at 30.
            if (rangePeriodLength < 1) retVal.Add("All periods must be greater equal then 1");
            if (signalPeriodLength < 2 || signalPeriodLength > valuesCount / 2) retVal.Add("K% Smoothing must be between 1 and ");
            if (smoothPeriodLength < 1 || smoothPeriodLength > valuesCount / 2) retVal.Add("%D must be between 1 and ");
            return retVal;
        }
        #endregion
    }
}
