/*
 * Computes prime number bands from bar highs and lows. Both columns become fields under one
 * navigator, and the library band routine writes two output fields. The second output is stored in
 * the first twin indicator's values, and the first is returned as this indicator's own series. No
 * parameters are read, and the validator never reports a problem.
 */
using System.Collections.Generic;
using System.Linq;
using ModulusFE;
using LORRIRIA.Interfaces;
using LORRIRIA.Helpers;
using ModulusFE.Tasdk;

namespace LORRIRIA.Indicators
{
    internal class PrimeNumberBands : CustomCalculatedIndicator
    {
        public PrimeNumberBands(IndicatorManager manager)
            : base(manager, IndicatorType.PrimeNumberBands)
        {
        }

        protected override double?[] ProcessHistoryAndCalculate(List<BarData> barData)
        {
            // data and barData refer to the same list, so highs and lows are read from identical
            // bars in the same order.
            var data = barData;

            var highArray = barData.Select(x => x.High).Cast<double?>().ToArray();
            var lowArray = data.Select(x => x.Low).Cast<double?>().ToArray();

            return ProcessHistoryAndCalculateInternal(highArray, lowArray);
        }

        private double?[] ProcessHistoryAndCalculateInternal(double?[] highArray, double?[] lowArray)
        {
            var highField = ToField(FieldName.High, highArray);
            var lowField = ToField(FieldName.Low, lowArray);

            var navigator = CreateNavigator(new[] { highField, lowField });

            var rs = Bands.PrimeNumberBands(navigator, highField, lowField);
            // Twins[0] has to exist when this runs, because indexing an empty twin list would
            // throw. The twin receives the OutReal2 band, so the two outputs are split between
            // this indicator and its twin.
            Twins[0].Values = FromField(rs.GetField(FieldName.OutReal2));

            // The OutReal band is this indicator's own return value.
            return FromField(rs.GetField(FieldName.OutReal));
        }

        public static List<string> ValidateParameters(List<object> paramList, int length)
        {
            // no validation warnings
            return new List<string>();
        }
    }
}
