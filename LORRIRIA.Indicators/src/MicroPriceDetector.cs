/*
 * Runs the library's micro price detector over a bar history, passing open, high, low, close,
 * volume and bar time as six fields of one navigator. Parameters 0, 1 and 2 supply a pip
 * multiplier, a signal line value and a minimum segment count, and they are passed on without
 * range checks. The pip multiplier is turned into an absolute price step using the pip size of the
 * attached bar provider.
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
    class MicroPriceDetector : CustomCalculatedIndicator
    {
        public MicroPriceDetector(IndicatorManager im)
            : base(im, IndicatorType.MicroPriceDetector)
        { }

       
        protected override double?[] ProcessHistoryAndCalculate(List<BarData> history)
        {
            double?[] open = history.Select(e => e.Open).Cast<double?>().ToArray();
            double?[] high = history.Select(e => e.High).Cast<double?>().ToArray();
            double?[] low = history.Select(e => e.Low).Cast<double?>().ToArray();
            double?[] close = history.Select(e => e.Close).Cast<double?>().ToArray();
            double?[] volume = history.Select(e => e.Volume).Cast<double?>().ToArray();
            // Dates are stored as OLE Automation doubles so they can sit in a numeric field
            // alongside the prices.
            double?[] dateTime = history.Select(e => e.Date.ToOADate()).Cast<double?>().ToArray();

            return CalculateMicroPriceDetector(open, high, low, close, volume, dateTime, ParamInt(0), ParamInt(1), ParamInt(2));
        }

        private double?[] CalculateMicroPriceDetector(double?[] open, double?[] high, double?[] low, double?[] close, double?[] volume, double?[] dateTime, int pipMultiplier, int signalLine, int minSegments)
        {
            Field fOpen = ToField("Open", open);
            Field fHigh = ToField("High", high);
            Field fLow = ToField("Low", low);
            Field fClose = ToField("Close", close);
            Field fVolume = ToField("Volume", volume);
            Field fDateTime = ToField("DateTime", dateTime);

            Navigator nav = CreateNavigator(fOpen, fHigh, fLow, fClose, fVolume, fDateTime);

            BarsProvider bars = Tag as BarsProvider;
            // When Tag is not a BarsProvider, the pip size falls back to 0.01. The multiplier then
            // scales it: a pip size of 0.0001 times 10 gives 0.001, and a multiplier of 0 gives 0.
            double pipSize = bars != null ? bars.PipSize : 0.01;
            pipSize *= pipMultiplier;

            Field fResult = Index.MicroPriceDetector(nav, nav.Recordset_, pipSize, signalLine, minSegments, "RESULT").GetField("RESULT");
            return FromField(fResult);
        }

        public static List<string> ValidateParameters(List<object> parameter, int chartSize)
        {
            return new List<string>{string.Empty};
        }

        
    }
}
