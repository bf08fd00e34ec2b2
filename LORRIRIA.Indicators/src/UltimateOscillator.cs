/*
 * Computes the ultimate oscillator from high, low and close using three periods taken from
 * parameters 1 to 3. The three columns become fields on one navigator, and the library oscillator
 * runs over the whole recordset. Every bar before the longest of the three periods is then
 * blanked. ValidateParameters only requires each period to be at least 1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LORRIRIA.Interfaces;
using ModulusFE;


namespace LORRIRIA.Indicators
{
    class UltimateOscillator : CustomCalculatedIndicator
    {
        public UltimateOscillator(IndicatorManager indicatorManager)
            : base(indicatorManager, IndicatorType.UltimateOscillator)
        {
        }

        protected override double?[] ProcessHistoryAndCalculate(List<BarData> bars)
        {
            var high = bars.Select(b => b.High).Cast<double?>().ToArray();
            var low = bars.Select(b => b.Low).Cast<double?>().ToArray();
            var close = bars.Select(b => b.Close).Cast<double?>().ToArray();
            // Parameter 0 is not read, and the three periods may arrive in any order because only
            // their maximum matters for blanking.
            var firstPeriod = ParamInt(1); ;
            var secondPeriod = ParamInt(2);
            var thirdPeriod = ParamInt(3);

            return CalculateBars(firstPeriod, secondPeriod, thirdPeriod, high, low, close);
        }

        private double?[] CalculateBars(int firstPeriod, int secondPeriod, int thirdPeriod, double?[] high, double?[] low, double?[] close)
        {
            var highField = CustomCalculatedIndicator.ToField("High", high);
            var lowField = CustomCalculatedIndicator.ToField("Low", low);
            var closeField = CustomCalculatedIndicator.ToField("Close", close);
            var sourceNavigator = CustomCalculatedIndicator.CreateNavigator(highField, lowField, closeField);
            var movingAverage = CustomCalculatedIndicator.Oscillator.UltimateOscillator(sourceNavigator, sourceNavigator.Recordset_, firstPeriod, secondPeriod, thirdPeriod, "result");
            // The largest period decides how many leading bars are blanked, whichever position it
            // holds.
            var maxPeriod = Math.Max(Math.Max(firstPeriod, secondPeriod), thirdPeriod);
            // Indices below maxPeriod become null. For periods 7, 14 and 28, values 0 through 27
            // are null; if maxPeriod is at least the bar count, every value is null.
            var values = CustomCalculatedIndicator.FromField(movingAverage.GetField("result"), (i, d) => i < maxPeriod ? null : d);
            return values;
        }

        public static List<string> ValidateParameters(List<object> paramList, int dataSize)
        {
            // Exactly four parameters are required, and entries 1 to 3 must be boxed ints or the
            // casts throw.
            if (paramList.Count != 4) throw new ArgumentException("parameter count mismatch");

            var errors = new List<string>();

            var firstPeriod = (int)paramList[1];
            var secondPeriod = (int)paramList[2];
            var thirdPeriod = (int)paramList[3];

            // Only lower bounds are checked, so a period longer than the data passes validation
            // and simply produces an all-null output.
            if (firstPeriod < 1)
                errors.Add("this first period is too small");

            if (secondPeriod < 1)
                errors.Add("this second period is too small");

            if (thirdPeriod < 1)
                errors.Add("this third period is too small");

            return errors;
        }

    }
}
