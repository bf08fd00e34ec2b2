/*
 * Follows the same pipeline as the bear-power indicator and differs only in the result field it
 * reads. Bars are merged by Grouper using the parameter at index 3, and the grouped open, high,
 * low, close and volume arrays become named fields behind one navigator. Oscillator.ElderRay then
 * runs over Close with the period from index 1 and the moving-average type from index 2. Its
 * "EBUL" field is converted back to an array and expanded by UnGroup on the same Grouper instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ModulusFE;
using ModulusFE.Indicators;
using LORRIRIA.Interfaces;

namespace LORRIRIA.Indicators
{
    class ElderRayBullPower : CustomCalculatedIndicator
    {
        public ElderRayBullPower(IndicatorManager v) : base(v, IndicatorType.ElderRayBullPower)
        {
        }

        protected override bool NeedToRefreshEachQuote()
        {
            return true;
        }

        protected override double?[] ProcessHistoryAndCalculate(List<BarData> bars)
        {
            int period = ParamInt(3);

            var grouper = new Grouper();
            var groups = grouper.Group(bars, period, AppTimeZone);

            var open = groups.Select(b => (double?)b.Open).ToArray();
            var high = groups.Select(b => (double?)b.High).ToArray();
            var low = groups.Select(b => (double?)b.Low).ToArray();
            var close = groups.Select(b => (double?)b.Close).ToArray();
            var volume = groups.Select(b => (double?)b.Volume).ToArray();
            var values = Calculate(open, high, low, close, volume, ParamInt(1), ParamIndicatorType(2));

            return grouper.UnGroup(values, false);
        }

        private double?[] Calculate(double?[] open, double?[] high, double?[] low, double?[] close, double?[] volume, int period, IndicatorType maIndicator)
        {
            var o = ToField("Open", open);
            var h = ToField("High", high);
            var l = ToField("Low", low);
            var c = ToField("Close", close);
            var v = ToField("Volume", volume);

            var navigator = CreateNavigator(o, h, l, c, v);

            var field = Oscillator.ElderRay(navigator, navigator.Recordset_, period, maIndicator, "Close").GetField("EBUL");

            return FromField(field);
        }

        public static List<string> ValidateParameters(List<object> indicatorParams, int barCount)
        {
            // Only a wrong parameter count throws. Range and type problems are collected as
            // messages, so the caller gets all of them in one list. The unboxing cast below throws
            // InvalidCastException when index 1 does not hold a boxed int.
            if (indicatorParams.Count != 3)
            {
                throw new ArgumentException("Invalid parameters");
            }

            var result = new List<string>();
            var period = (int)indicatorParams[1];
            var maIndicator = (IndicatorType)indicatorParams[2];

            if ((period < 1) || (period > barCount / 2))
            {
                result.Add("Period and barCount/2 should be similar!");
            }

            if (IsNotMA(maIndicator))
            {
                result.Add("Invalid MA Indicator!");
            }
            return result;
        }
    }
}
