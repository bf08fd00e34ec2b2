/*
 * Feeds bar lows and highs into a fractal chaos bands routine and splits the result into two
 * series. The upper band goes to the first twin indicator, and the lower band is returned as this
 * indicator's own values. The public override pulls out the prices, and the private overload wraps
 * them as named fields for the navigator. ValidateParameters checks the period separately.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ModulusFE;
using ModulusFE.Indicators;
using LORRIRIA.Helpers;
using LORRIRIA.Interfaces;
using ModulusFE.Tasdk;

namespace LORRIRIA.Indicators
{
    class FractalChaosBands : CustomCalculatedIndicator
    {
        #region Constructors
        public FractalChaosBands(IndicatorManager indicatorManager)
            : base(indicatorManager, IndicatorType.FractalChaosBands) { }
        #endregion

        #region Calculations
        protected override double?[] ProcessHistoryAndCalculate(List<BarData> bars)
        {
            // Parameter index 1 is the period, the same slot ValidateParameters checks.
            int period = this.ParamInt(1);
            var low = bars.Select(x => x.Low).Cast<double?>().ToArray();
            var high = bars.Select(x => x.High).Cast<double?>().ToArray();

            return this.ProcessHistoryAndCalculate(period, low, high);
        }

        private double?[] ProcessHistoryAndCalculate(int period, double?[] low, double?[] high)
        {
            Field lowField = ToField("Low", low);
            Field highField = ToField("High", high);

            var navigator = CreateNavigator(lowField, highField);
            var recordset = Bands.FractalChaosBands(navigator, navigator.Recordset_, period);
            // Identity mapper: band values pass through unchanged, nulls included.
            Func<int, double?, double?> bandsFunc = (i, tb) => { return tb; };
            Twins[0].Values = FromField(recordset.GetField("FractalChaosUpperBand"), bandsFunc);
            return FromField(recordset.GetField("FractalChaosLowerBand"), bandsFunc);
        }

        public static List<string> ValidateParameters(List<object> parameters, int maxLength)
        {
            // A wrong parameter count throws, while a bad period only adds a message to the
            // returned list.
            if (parameters.Count != 2) { throw new ArgumentException("ExceptionLabel_5"); }

            List<string> messages = new List<string>();
            int period = (int)parameters[1];
            // The period must lie in 1..maxLength/2. With maxLength 100 the top is 50; with
            // maxLength 1, integer division gives 0, so every period is rejected.
            if (period < 1 || period > maxLength / 2) { messages.Add("ExceptionLabel_1"); }

            return messages;
        }
        #endregion
    }
}
