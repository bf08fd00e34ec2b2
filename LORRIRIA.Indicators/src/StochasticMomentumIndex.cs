/*
 * Computes the stochastic momentum index and its signal line on bars regrouped to a coarser
 * interval, handing the arithmetic to the charting library's Index.StochasticMomentumIndex. The
 * close, low and high arrays are wrapped as fields A, B and C in one navigator, and the library
 * returns both series in a recordset. The warm-up span is then nulled, and both series are
 * expanded back to the original bars, with the signal going into Twins[0].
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
    class StochasticMomentumIndex : CustomCalculatedIndicator
    {
        public StochasticMomentumIndex(IndicatorManager indicatorManager) : base(indicatorManager, IndicatorType.SMI)
        {
        }

        protected override double?[] ProcessHistoryAndCalculate(List<BarData> bars)
        {
            // Parameter 7 is the grouping interval; parameters 1 to 6 are read below, and
            // parameter 0 is not used by this method.
            var GroupInterval = ParamInt(7);
            var g = new Grouper();
            var grouppedBars = g.Group(bars,GroupInterval, AppTimeZone);
            var highPriceArray = grouppedBars.Select(s => s.High).Cast<double?>().ToArray();
            var lowPriceArray = grouppedBars.Select(s => s.Low).Cast<double?>().ToArray();
            var closePricesArray = grouppedBars.Select(s => s.Close).Cast<double?>().ToArray();

            int rangePeriodLength = ParamInt(1);
            int signalPeriodLength = ParamInt(2);
            int smoothPeriodLength = ParamInt(3);
            int numExpPeriodLength = ParamInt(4);
            IndicatorType smoothMAType = ParamIndicatorType(5);
            IndicatorType numExpMaType = ParamIndicatorType(6);


            // Arguments are matched by position: CalculateSMI takes smooth before signal, while
            // the library call inside it takes signal before smooth, so check both when changing
            // either.
            double?[] retVal = CalculateSMI(closePricesArray, lowPriceArray, highPriceArray, rangePeriodLength, smoothPeriodLength, signalPeriodLength, numExpPeriodLength, smoothMAType, numExpMaType, out double?[] signal);
            this.Twins[0].Values = g.UnGroup(signal,false);
            return g.UnGroup( retVal,false);
        }

        double?[] CalculateSMI(double?[] closePriceArray, double?[] lowPriceArray, double?[] highPriceArray, int rangePeriodLength, int smoothPeriodLength, int signalPeriodLength, int numExpPeriodLength, IndicatorType smoothMAType, IndicatorType numExpMaType, out double?[] signal)
        {
            Field fieldClose = ToField("A", closePriceArray);
            Field fieldLow = ToField("B", lowPriceArray);
            Field fieldHigh = ToField("C", highPriceArray);

            Navigator navigator = CreateNavigator(fieldClose, fieldLow, fieldHigh);

            Recordset recset = Index.StochasticMomentumIndex(navigator, navigator.Recordset_, rangePeriodLength, signalPeriodLength, smoothPeriodLength, numExpPeriodLength, smoothMAType, numExpMaType);

            // Shared by both outputs: positions below rangePeriodLength - 1 become null, so a
            // range of 13 blanks indices 0 to 11.
            Func<int, double?, double?> cutStart = (pos, value) => (pos < rangePeriodLength - 1) ? null : value;
            signal = FromField(recset.GetField("Signal"), cutStart);
            return FromField(recset.GetField("StochasticMomentumIndex"), cutStart);
        }

        #region static

        public static List<String> ValidateParameters(List<object> parameters, int valuesCount)
        {
            // Exactly seven parameters are required; a wrong count throws instead of returning a
            // message, and each cast throws if the boxed type differs.
            if (parameters.Count != 7) throw new ArgumentException("Wrong parameter count");
            List<String> retVal = new List<string>();
            int rangePeriodLength = (int)parameters[1];
            int signalPeriodLength = (int)parameters[2];
            int smoothPriodLength = (int)parameters[3];
            int numExpPeriodLength = (int)parameters[4];
            IndicatorType smoothMAType = (IndicatorType)parameters[5];
            IndicatorType numSignalMAType = (IndicatorType)parameters[6];
            // The upper bound uses integer division, so 100 values allow 1 to 50 for both range
            // and signal; the two smoothing lengths only have a lower bound.
            if (rangePeriodLength < 1 || rangePeriodLength > valuesCount / 2) retVal.Add("Length K must be between 1 and ");
            if (signalPeriodLength < 1 || signalPeriodLength > valuesCount / 2) retVal.Add("Length D must be between 1 and ");
            if (smoothPriodLength < 1) retVal.Add("Length Smooth must be greater equal 1");
            if (numExpPeriodLength < 1) retVal.Add("Length Exp Smooth must be greater equal 1");

            if (IsNotMA(smoothMAType)) retVal.Add("smooth ma type should be from list");
            if (IsNotMA(numSignalMAType)) retVal.Add("exp smooth ma type should be from list");
            return retVal;
        }
        #endregion
    }
}
