/*
 * Calculates a Money Flow Index series. Open, high, low, close and volume are copied from the bar
 * history into five named fields of one navigator, and the library's Index routine computes the
 * index over the period from parameter 2. The RESULT field is returned with its values unchanged.
 * Parameters 0 and 1 are not read by this calculation, although validation still requires exactly
 * three entries.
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
    class MoneyFlowIndex : CustomCalculatedIndicator
    {
        public MoneyFlowIndex(IndicatorManager im)
            : base(im, IndicatorType.MFI)
        { }

       
        protected override double?[] ProcessHistoryAndCalculate(List<BarData> history)
        {
            double?[] open = history.Select(e => e.Open).Cast<double?>().ToArray();
            double?[] high = history.Select(e => e.High).Cast<double?>().ToArray();
            double?[] low = history.Select(e => e.Low).Cast<double?>().ToArray();
            double?[] close = history.Select(e => e.Close).Cast<double?>().ToArray();
            double?[] volume = history.Select(e => e.Volume).Cast<double?>().ToArray();
            // The period is the third parameter, and validation checks the same index, so the two
            // must stay in step if the parameter layout changes.
            int period = ParamInt(2);

            return CalculateMoneyFlowIndex(open, high, low, close, volume, period);
        }

        private double?[] CalculateMoneyFlowIndex(double?[] open, double?[] high, double?[] low, double?[] close, double?[] volume, int period)
        {
            Field fOpenSource = ToField("Open", open);
            Field fHighSource = ToField("High", high);
            Field fLowSource = ToField("Low", low);
            Field fCloseSource = ToField("Close", close);
            Field fVolume = ToField("Volume", volume);

            Navigator nav = CreateNavigator(fOpenSource, fHighSource, fLowSource, fCloseSource, fVolume);
            Field fResult = Index.MoneyFlowIndex(nav, nav.Recordset_, period, "RESULT").GetField("RESULT");
            return FromField(fResult, (i, d) => d);
        }

        public static List<string> ValidateParameters(List<object> parameter, int chartSize)
        {
            if (parameter.Count != 3)
                throw new ArgumentException("Parameters Count does not equal defined parameters count");
            List<string> ret = new List<string>();
            int p2 = (int)parameter[2];
            // The minimum period is 2; for a chartSize of 40 the accepted range is 2 to 20.
            if (p2 < 2 || p2 > (int)(chartSize / 2.0f)) ret.Add("Bad parameter. Match numeric form 2 to (chart size/2)");
            return ret;
        }
    }
}
