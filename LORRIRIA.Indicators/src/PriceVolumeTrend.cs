/*
 * Computes a price volume trend from a price source and a volume source chosen by name. Both
 * arrays are read from the same bars and wrapped as fields under one navigator. They are handed to
 * the library's trend routine, and the output field is returned unchanged. The static validator
 * needs exactly two parameters and warns when both name the same source.
 */
using System.Collections.Generic;
using ModulusFE;
using LORRIRIA.Interfaces;
using ModulusFE.Tasdk;

namespace LORRIRIA.Indicators
{
    internal class PriceVolumeTrend : CustomCalculatedIndicator
    {
        public PriceVolumeTrend(IndicatorManager manager)
            : base(manager, IndicatorType.PriceVolumeTrend)
        {
        }

        protected override double?[] ProcessHistoryAndCalculate(List<BarData> barData)
        {
            var closePricesArray = GetSourceData(ParamString(0), barData);
            // Parameter 1 names the volume source. It is read from the same bar list as the price,
            // so the indexes of the two arrays stay aligned.
            var volumesArray = GetSourceData(ParamString(1), barData);

            return ProcessHistoryAndCalculateInternal(closePricesArray, volumesArray);
        }

        private double?[] ProcessHistoryAndCalculateInternal(double?[] closePricesArray, double?[] volumesArray)
        {
            var closePricesField = ToField(FieldName.Close, closePricesArray);
            var volumesField = ToField(FieldName.Volume, volumesArray);

            var navigator = CreateNavigator(new[] { closePricesField, volumesField });

            var rs = Index.PriceVolumeTrend(navigator, closePricesField, volumesField, FieldName.OutReal);
            // Only the OutReal column of the library result is used, and it is returned with no
            // per-value adjustment.
            var pvi = rs.GetField(FieldName.OutReal);

            return FromField(pvi);
        }

        public static List<string> ValidateParameters(List<object> paramList, int length)
        {
            // A count other than two throws instead of being reported in the list.
            if (paramList.Count != 2)
            {
                throw new System.ArgumentException(Strings.InvalidParametersCount);
            }

            var errors = new List<string>();
            var field1 = (string) paramList[0];
            var field2 = (string) paramList[1];

            // The names are compared exactly, so the same source given twice adds
            // ParametersMustBeDiff; otherwise the list comes back empty.
            if (field1.Equals(field2))
            {
                errors.Add(Strings.ParametersMustBeDiff);
            }

            return errors;
        }
    }
}
