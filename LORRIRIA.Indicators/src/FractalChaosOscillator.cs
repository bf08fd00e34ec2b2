/*
 * Computes the fractal chaos oscillator from bar lows and highs and returns it as a single series.
 * The prices are copied into nullable arrays and wrapped as "Low" and "High" fields in a
 * navigator. They are then passed with the period to the oscillator routine, and the output field
 * is read back unchanged.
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
    class FractalChaosOscillator : CustomCalculatedIndicator
    {
        #region Constructors
        public FractalChaosOscillator(IndicatorManager indicatorManager)
            : base(indicatorManager, IndicatorType.FractalChaosOscillator) { }
        #endregion

        #region Calculations
        protected override double?[] ProcessHistoryAndCalculate(List<BarData> bars)
        {
            var low = bars.Select(x => x.Low).Cast<double?>().ToArray();
            var high = bars.Select(x => x.High).Cast<double?>().ToArray();
            // The period comes from parameter index 1, the slot ValidateParameters checks.
            int period = this.ParamInt(1);

            return this.ProcessHistoryAndCalculate(period, low, high);
        }

        private double?[] ProcessHistoryAndCalculate(int period, double?[] low, double?[] high)
        {
            Field lowField = ToField("Low", low);
            Field highField = ToField("High", high);

            var navigator = CreateNavigator(lowField, highField);
            var recordset = CustomCalculatedIndicator.Oscillator.FractalChaosOscillator (navigator, navigator.Recordset_, period, "FractalChaosOscillator");
            // The field name read here must match the name passed to the routine on the line
            // above.
            return FromField(recordset.GetField("FractalChaosOscillator"), (i, tb) => { return tb; });
        }

        public static List<string> ValidateParameters(List<object> parameters, int maxLength)
        {
            // Exactly two parameters are expected; a wrong count throws instead of adding a
            // message.
            if (parameters.Count != 2) { throw new ArgumentException("ExceptionLabel_5"); }

            List<string> messages = new List<string>();
            int period = (int)parameters[1];
            // The allowed period range is 1..maxLength/2 with integer division, so maxLength 30
            // allows up to 15.
            if (period < 1 || period > maxLength / 2) { messages.Add("ExceptionLabel_1"); }

            return messages;
        }
        #endregion
    }
}
