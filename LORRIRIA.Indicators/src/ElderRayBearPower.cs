/*
 * Computes one Elder Ray output series from grouped bars. History bars are first merged by Grouper
 * using the parameter at index 3. The grouped open, high, low, close and volume arrays are wrapped
 * as named fields behind one navigator, and Oscillator.ElderRay runs over Close with the period
 * from index 1 and the moving-average type from index 2. The "EBR" field of its result becomes an
 * array and is expanded back through UnGroup on the same Grouper instance. ValidateParameters
 * checks a parameter list on its own, without touching any bars.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ModulusFE;
using ModulusFE.Indicators;
using LORRIRIA.Interfaces;

namespace LORRIRIA.Indicators
{
    class ElderRayBearPower: CustomCalculatedIndicator
    {
        public ElderRayBearPower(IndicatorManager v) : base(v, IndicatorType.ElderRayBearPower)
        {
        }

        /// <summary>
        /// Returns true unconditionally, while ElderThermometer keeps the base class behaviour by
        /// not overriding this.
        /// </summary>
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

		    var field = Oscillator.ElderRay(navigator, navigator.Recordset_, period, maIndicator, "Close").GetField("EBR");
		
		    return FromField(field);
	    }

	    public static List<string> ValidateParameters(List<object> indicatorParams, int barCount)
	    {
		    if (indicatorParams.Count != 3)
		    {
			    throw new ArgumentException("Invalid parameters");
		    }

		    var result = new List<string>();
		    var period = (int)indicatorParams[1];
		    var maIndicator = (IndicatorType)indicatorParams[2];

		    // Integer division sets the upper limit: with 21 bars it is 10, so a period of 11 is
		    // reported, and a period of 0 is reported for any bar count.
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
