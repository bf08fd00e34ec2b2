/*
 * Computes the Gopalakrishnan range index over the bars and returns it as one series. Close, low,
 * high, open and time values are copied into nullable arrays and wrapped as named fields in a
 * navigator. They are handed with the period to the index routine, and its output field is read
 * back unchanged. ValidateParameters checks the parameter count and the period's range separately.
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
    class GopalakrishnanRangeIndex : CustomCalculatedIndicator
    {
        #region Constructors
        public GopalakrishnanRangeIndex(IndicatorManager indicatorManager)
            : base(indicatorManager, IndicatorType.GopalakrishnanRangeIndex) { }
        #endregion

        #region Calculations
        protected override double?[] ProcessHistoryAndCalculate(List<BarData> bars)
        {
            var close = bars.Select(x => x.Close).Cast<double?>().ToArray();
            var low = bars.Select(x => x.Low).Cast<double?>().ToArray();
            var high = bars.Select(x => x.High).Cast<double?>().ToArray();
            var open = bars.Select(x => x.Open).Cast<double?>().ToArray();
            // ToOADate turns each bar date into an OLE Automation double, so time can travel in a
            // numeric field like the prices.
            var time = bars.Select(x => x.Date.ToOADate()).Cast<double?>().ToArray();
            // The period is parameter index 1, the same slot ValidateParameters checks.
            int period = this.ParamInt(1);

            return this.ProcessHistoryAndCalculate(close, low, high, open, time, period);
        }

        private double?[] ProcessHistoryAndCalculate(double?[] close, double?[] low, double?[] high, double?[] open, double?[] time, int period)
        {
            Field closeField = ToField("Close", close);
            Field lowField = ToField("Low", low);
            Field highField = ToField("High", high);
            Field openField = ToField("Open", open);
            Field timeField = ToField("Time", time);

            var navigator = CreateNavigator(closeField, lowField, highField, openField, timeField);
            var recordset = CustomCalculatedIndicator.Index.GopalakrishnanRangeIndex(navigator, navigator.Recordset_, period,"GopalakrishnanRangeIndex");
            // Identity mapper keeps the values as produced, nulls included; the field name must
            // match the one passed to the routine above.
            return FromField(recordset.GetField("GopalakrishnanRangeIndex"), (i, tb) => { return tb; });
        }

        public static List<string> ValidateParameters(List<object> parameters, int maxLength)
        {
            // A wrong parameter count throws, while an out-of-range period only adds a message to
            // the returned list.
            if (parameters.Count != 2) { throw new ArgumentException("ExceptionLabel_5"); }

            List<string> messages = new List<string>();
            int period = (int)parameters[1];
            // The allowed period range is 1..maxLength/2 with integer division, so maxLength 41
            // gives a top of 20, and maxLength 1 rejects every period.
            if (period < 1 || period > maxLength / 2) { messages.Add("ExceptionLabel_1"); }

            return messages;
        }
        #endregion
    }
}
