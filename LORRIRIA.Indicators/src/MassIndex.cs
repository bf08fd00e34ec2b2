/*
 * Calculates a Mass Index series from high and low prices only. Both columns become library fields
 * in one navigator, and the library computes the index over the period given by parameter 1. The
 * RESULT field is then copied back out with its values passed through unchanged. Validation
 * enforces a two-element parameter list and a minimum period of four.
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
    class MassIndex : CustomCalculatedIndicator
    {
        public MassIndex(IndicatorManager im)
            : base(im, IndicatorType.MassIndex)
        { }

       
        protected override double?[] ProcessHistoryAndCalculate(List<BarData> history)
        {
            double?[] high = history.Select(e => e.High).Cast<double?>().ToArray();
            double?[] low = history.Select(e => e.Low).Cast<double?>().ToArray();
            int period = ParamInt(1);

            return CalculateMassIndex(high, low, period);
        }

        private double?[] CalculateMassIndex(double?[] high, double?[] low, int period)
        {
            
            Field fHighSource = ToField("High", high);
            Field fLowSource = ToField("Low", low);
            Navigator nav = CreateNavigator(fHighSource, fLowSource);
            Field fResult = Index.MassIndex(nav, nav.Recordset_, period, "RESULT").GetField("RESULT");
            return FromField(fResult, (i, d) => d);
        }

        public static List<string> ValidateParameters(List<object> parameter, int chartSize)
        {
            // Any count other than 2 throws. A period below 4, or above truncated half the chart
            // size (for example above 30 when chartSize is 61), adds a message instead.
            if (parameter.Count != 2)
                throw new ArgumentException("Parameters Count does not equal defined parameters count");
            List<string> ret = new List<string>();
            int p1 = (int)parameter[1];
            if (p1 < 4 || p1 > (int)(chartSize / 2.0f)) ret.Add("Bad parameter. Match numeric form 4 to (chart size/2)");
            return ret;
        }
    }
}
