/*
 * Computes an RSI series over a source series chosen by parameter 0, using the library's
 * Index.RelativeStrengthIndex with the period from parameter 1. It then blanks the leading values,
 * and some later ones, before returning the series.
 */
using System;
using System.Collections.Generic;
using ModulusFE;
using ModulusFE.Tasdk;
using LORRIRIA.Helpers;
using LORRIRIA.Interfaces;

namespace LORRIRIA.Indicators
{
    internal class RelativeStrengthIndex : CustomCalculatedIndicator
    {
        public RelativeStrengthIndex(IndicatorManager parentManager) : base(parentManager, IndicatorType.RelativeStrengthIndex)
        {
        }

        protected override double?[] ProcessHistoryAndCalculate(List<BarData> barDataList)
        {
            double?[] input = GetSourceData(ParamString(0), barDataList);
            var period = ParamInt(1);
            return Calculate(input, period);
        }

        private double?[] Calculate(double?[] input, int period)
        {
            var values = ToField("Source", input);

            double?[] rsi;
            {
                var navigator = CreateNavigator(values);
                var recordSet = Index.RelativeStrengthIndex(navigator, values, period, FieldName.RelativeStrengthIndex);
                rsi = FromField(recordSet.GetField(FieldName.RelativeStrengthIndex));
            }

            {
                // lastval holds the previous output, so the first period+1 bars become null: with
                // period 14, indices 0 to 14 are null and values start at 15. An output of exactly
                // 0 makes the next bar null, because lastval then equals 0.
                double? lastval = 0;
                for (int i = 0; i < rsi.Length; i++)
                {
                    lastval = (i < period + 1 || lastval == 0) ? null : rsi[i];
                    rsi[i] = lastval;
                }
            }
            return rsi;
        }

        public static List<string> ValidateParameters(List<object> parameters, int maxBars)
        {
            if (parameters.Count != 2)
                throw new ArgumentException("Number of parameters not correct");

            List<string> failedParams = new List<string>();

            int period = (int)parameters[1];

            // Periods from 1 to maxBars/2 pass, using integer division; anything else adds one
            // message to the list.
            if (period < 1 || period > (maxBars / 2))
                failedParams.Add("(1 < N <= current bars No/2)");

            return failedParams;
        }
    }
}
