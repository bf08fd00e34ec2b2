/*
 * Computes a sentiment strength line from bar history that includes each bar's basis value. Six
 * fields go onto one navigator, which the library's Index.SentimentStrengthLine processes with
 * three periods read from parameters 0, 1 and 2. Unlike the other indicators here, the returned
 * series gets no warm-up masking, so leading values appear exactly as the library produces them.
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
    internal class SentimentStrengthLine : CustomCalculatedIndicator
    {
        public SentimentStrengthLine(IndicatorManager parentManager) : base(parentManager, IndicatorType.SentimentStrengthLine)
        {
        }

        protected override double?[] ProcessHistoryAndCalculate(List<BarData> barDataList)
        {
            double?[] open = barDataList.Select(x => x.Open).Cast<double?>().ToArray();
            double?[] high = barDataList.Select(x => x.High).Cast<double?>().ToArray();
            double?[] low = barDataList.Select(x => x.Low).Cast<double?>().ToArray();
            double?[] close = barDataList.Select(x => x.Close).Cast<double?>().ToArray();
            double?[] volume = barDataList.Select(x => x.Volume).Cast<double?>().ToArray();
            double?[] basis = barDataList.Select(x => x.Basis).Cast<double?>().ToArray();
            // Parameters here start at index 0, whereas the other indicators in this set read
            // their periods from index 1 onward.
            return Calculate(open, high, low, close, volume, basis, ParamInt(0), ParamInt(1), ParamInt(2));
        }

        private double?[] Calculate(double?[] open, double?[] high, double?[] low, double?[] close, double?[] volume, double?[] basis, int emaPeriod, int shortPeriod, int lengthPeriod)
        {
            var openField = ToField(FieldName.Open, open);
            var highField = ToField(FieldName.High, high);
            var lowField = ToField(FieldName.Low, low);
            var closeField = ToField(FieldName.Close, close);
            var volumeField = ToField(FieldName.Volume, volume);
            var basisField = ToField(FieldName.Basis, basis);
            // The basis field sits on the navigator alongside the five price and volume fields,
            // and the navigator's whole recordset is what the library call receives.
            Navigator navigator = CreateNavigator(openField, highField, lowField, closeField, volumeField, basisField);

            Recordset recordSet = Index.SentimentStrengthLine(navigator, navigator.Recordset_, emaPeriod, shortPeriod, lengthPeriod, FieldName.SentimentStrengthLine);

            return FromField(recordSet.GetField(FieldName.SentimentStrengthLine));
        }

        public static List<string> ValidateParameters(List<object> parameters, int maxBars)
        {
            // Neither argument is read; every call returns a list holding a single element,
            // string.Empty.
            return new List<string> { string.Empty };
        }
    }
}
