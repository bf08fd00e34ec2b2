/*
 * Computes a MACD histogram series for a bar history. Open, high, low and close are copied into
 * library fields, the three integer parameters are clamped, and the Oscillator library routine
 * fills a RESULT field that becomes the output array. ProcessHistoryAndCalculate is the entry
 * point and always delegates to the private calculation. ValidateParameters is a separate static
 * check that reports problems as messages and computes nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ModulusFE.Indicators;
using ModulusFE.Tasdk;
using LORRIRIA.Interfaces;
using ModulusFE;

namespace LORRIRIA.Indicators
{
    class MACDHistogram : CustomCalculatedIndicator
    {
        public MACDHistogram(IndicatorManager im)
            : base(im, IndicatorType.MACDHistogram)
        { }

       
        protected override double?[] ProcessHistoryAndCalculate(List<BarData> history)
        {
            double?[] open = history.Select(e => e.Open).Cast<double?>().ToArray();
            double?[] high = history.Select(e => e.High).Cast<double?>().ToArray();
            double?[] low = history.Select(e => e.Low).Cast<double?>().ToArray();
            double?[] close = history.Select(e => e.Close).Cast<double?>().ToArray();
            // Parameters 1 to 3 are read here; index 0 is not used by this calculation.
            int shortPeriod = ParamInt(1);
            int longPeriod = ParamInt(2);
            int signalLine = ParamInt(3);

            return CalculateMACDHistogram(open, high, low, close, shortPeriod, longPeriod, signalLine);
        }

        private double?[] CalculateMACDHistogram(double?[] open, double?[] high, double?[] low, double?[] close, int shortPeriod, int longPeriod, int signalLine )
        {
            // Each period is clamped to 0..500 before use, so 750 becomes 500 and -3 becomes 0;
            // values already inside the range pass unchanged.
            if (shortPeriod > 500) shortPeriod = 500;
            if (shortPeriod < 0) shortPeriod = 0;
            if (longPeriod > 500) longPeriod = 500;
            if (longPeriod < 0) longPeriod = 0;
            if (signalLine > 500) signalLine = 500;
            if (signalLine < 0) signalLine = 0;

            Field fOpenSource = ToField("Open", open);
            Field fHighSource = ToField("High", high);
            Field fLowSource = ToField("Low", low);
            Field fCloseSource = ToField("Close", close);

            Navigator nav = CreateNavigator(fOpenSource, fHighSource, fLowSource, fCloseSource);
            // The library call takes the signal period before the short and long periods, so its
            // argument order differs from this method's parameter order.
            Field fResult = Oscillator.MACDHistogram(nav, nav.Recordset_, signalLine, shortPeriod, longPeriod, "RESULT").GetField("RESULT");
            return FromField(fResult, (i, d) => d);
        }

        public static List<string> ValidateParameters(List<object> parameter, int chartSize)
        {
            // Only a wrong count throws. Range problems are collected as messages, and an empty
            // list means the values passed. The (int) casts unbox, so each entry must hold an int.
            if (parameter.Count != 4)
                throw new ArgumentException("Parameters Count does not equal defined parameters count");
            List<string> ret = new List<string>();
            int p1 = (int)parameter[1];
            int p2 = (int)parameter[2];
            int p3 = (int)parameter[3];
            // The upper bound truncates half the chart size, so a chartSize of 101 allows 1 to 50.
            if (p1 < 1 || p1 > (int)(chartSize / 2.0f)) ret.Add("Bad parameter. Match numeric form 1 to (chart size/2)");
            if (p2 == p3) ret.Add("Parameter2 and parameter3 must be different");
            return ret;
        }
    }
}
