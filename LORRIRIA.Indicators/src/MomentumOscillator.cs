/*
 * Computes a momentum series over a single source column chosen by string parameter 0, with the
 * period taken from parameter 1 of the wrapped indicator. The chosen column is the only field in
 * the navigator, and the library result is copied back with its values unchanged.
 */
using System;
using System.Collections.Generic;
using ModulusFE.Indicators;
using ModulusFE.Tasdk;
using LORRIRIA.Interfaces;
using ModulusFE;

namespace LORRIRIA.Indicators
{
    class MomentumOscillator : CustomCalculatedIndicator
    {
        public MomentumOscillator(IndicatorManager im)
            : base(im, IndicatorType.Mom)
        { }

       
        protected override double?[] ProcessHistoryAndCalculate(List<BarData> history)
        {
            double?[] sourceData = GetSourceData(ParamString(0), history);
            // The period is read from the wrapped indicator rather than through ParamInt, unlike
            // the other parameter reads in these indicators.
            int periods = (int)WrappedIndicator.GetParameterValue(1);

            return calculateMomentum(periods, sourceData);

        }

        private double?[] calculateMomentum(int period, double?[] sourceData)
        {
            Field source = ToField("SOURCE", sourceData);
            Navigator nav = CreateNavigator(source);
            Field fResult = Oscillator.Momentum(nav, source, period, "RESULT").GetField("RESULT");
            return FromField(fResult, (i, d) => d);
        }

        public static List<string> ValidateParameters(List<object> parameter, int chartSize)
        {
             if (parameter.Count != 2)
                throw new ArgumentException("Parameters Count does not equal defined parameters count");
            List<string> ret = new List<string>();
            // The cast unboxes, so parameter[1] must hold an int; a boxed double would throw
            // InvalidCastException.
            int p1 = (int)parameter[1];
            if (p1 < 1 || p1 > (int)(chartSize / 2.0f)) ret.Add("Bad parameter. Match numeric form 1 to (chart size/2)");
            return ret;
        }
    }
}
