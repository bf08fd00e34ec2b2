/*
 * Derives a median price series from each bar's high and low. The two columns become fields in one
 * navigator, the library's General median routine writes RESULT, and that field is returned as an
 * array. It takes no parameters and defines no validation.
 */
using System.Collections.Generic;
using System.Linq;
using ModulusFE.Indicators;
using ModulusFE.Tasdk;
using LORRIRIA.Interfaces;
using ModulusFE;

namespace LORRIRIA.Indicators
{
    class Median : CustomCalculatedIndicator
    {
        public Median(IndicatorManager im)
            : base(im, IndicatorType.Median)
        { }

        protected override double?[] ProcessHistoryAndCalculate(List<BarData> history)
        {
            double?[] high = history.Select(e => e.High).Cast<double?>().ToArray();
            double?[] low = history.Select(e => e.Low).Cast<double?>().ToArray();
            return CalculatedMedian(high, low);
        }

        private double?[] CalculatedMedian(double?[] high, double?[] low)
        {
            Field fHigh = ToField("High", high);
            Field fLow = ToField("Low", low);
            Navigator nav = CreateNavigator(fHigh, fLow);
            Field fResult = General.MedianPrice(nav, nav.Recordset_, "RESULT").GetField("RESULT");
            return FromField(fResult);
        }
    }
}
