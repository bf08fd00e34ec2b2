/*
 * Turns bar history into two output series. Each bar's open, high, low, close and volume become
 * named fields on one navigator, which the library's Index.RandomWalkIndex processes with a single
 * period. The library's A field fills the first twin series and its B field is returned, both with
 * the warm-up bars blanked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ModulusFE;
using ModulusFE.Tasdk;
using LORRIRIA.Helpers;
using LORRIRIA.Interfaces;

namespace LORRIRIA.Indicators
{
    internal class RandomWalkIndex : CustomCalculatedIndicator
    {
        public RandomWalkIndex(IndicatorManager parentManager) : base(parentManager, IndicatorType.RandomWalkIndex)
        {
        }

        protected override double?[] ProcessHistoryAndCalculate(List<BarData> barDataList)
        {
            double?[] open = barDataList.Select(x => x.Open).Cast<double?>().ToArray();
            double?[] high = barDataList.Select(x => x.High).Cast<double?>().ToArray();
            double?[] low = barDataList.Select(x => x.Low).Cast<double?>().ToArray();
            double?[] close = barDataList.Select(x => x.Close).Cast<double?>().ToArray();
            double?[] volume = barDataList.Select(x => x.Volume).Cast<double?>().ToArray();
            // The period is parameter 1, the same slot ValidateParameters checks; parameter 0 is
            // not read here.
            var period = ParamInt(1);
            return Calculate(period, open, high, low, close, volume);
        }

        private double?[] Calculate(int period, double?[] open, double?[] high, double?[] low, double?[] close, double?[] volume)
        {
            var openField = ToField(FieldName.Open, open);
            var highField = ToField(FieldName.High, high);
            var lowField = ToField(FieldName.Low, low);
            var closeField = ToField(FieldName.Close, close);
            var volumeField = ToField(FieldName.Volume, volume);

            var navigator = CreateNavigator(openField, highField, lowField, closeField, volumeField);

            var recordSet = Index.RandomWalkIndex(navigator, navigator.Recordset_, period, Name);
            // Indices before period become null, so with period 10 indices 0 to 9 show no value in
            // either series.
            Func<int, double?, double?> hideWarmUp = (index, value) => index < period ? null : value;
            // The field names are Name plus a suffix, matching the name passed to the library call
            // above.
            Twins[0].Values = FromField(recordSet.GetField(Name + "A"), hideWarmUp);
            return FromField(recordSet.GetField(Name + "B"), hideWarmUp);
        }

        public static List<string> ValidateParameters(List<object> parameters, int maxBars)
        {
            if (parameters.Count != 2)
            {
                throw new ArgumentException("Number of parameters not correct");
            }

            List<string> failedParams = new List<string>();
            int period = (int)parameters[1];

            // Accepts periods from 1 to half of maxBars using integer division, so with 101 bars
            // the upper bound is 50. Parameter 1 must be a boxed int or the cast throws.
            if (period < 1 || period > (maxBars / 2))
            {
                failedParams.Add("(1 < N <= current bars No/2)");
            }

            return failedParams;
        }
    }
}
