/*
 * Computes a positive volume index series from a price source and a volume source chosen by name.
 * Both arrays are read from the same bars and wrapped as library fields under one navigator. The
 * library's index routine runs over them, and its output field is returned as a nullable array
 * without any per-value adjustment. The static validator requires exactly two parameters and warns
 * when both name the same source.
 */
using System.Collections.Generic;
using ModulusFE;
using LORRIRIA.Interfaces;
using ModulusFE.Tasdk;

namespace LORRIRIA.Indicators
{
    internal class PositiveVolumeIndex : CustomCalculatedIndicator
    {
        public PositiveVolumeIndex(IndicatorManager manager)
            : base(manager, IndicatorType.PositiveVolumeIndex)
        {
        }

        protected override double?[] ProcessHistoryAndCalculate(List<BarData> barData)
        {
            // Parameter 0 chooses the price series and parameter 1 the volume series, and both are
            // resolved against the same bar list, so the two arrays line up by index.
            var closePricesArray = GetSourceData(ParamString(0), barData);
            var volumesArray = GetSourceData(ParamString(1), barData);

            return ProcessHistoryAndCalculateInternal(closePricesArray, volumesArray);
        }

        private double?[] ProcessHistoryAndCalculateInternal(double?[] closePricesArray, double?[] volumesArray)
        {
            var closePricesField = ToField(FieldName.Close, closePricesArray);
            var volumesField = ToField(FieldName.Volume, volumesArray);

            // One navigator over both fields lets the library walk price and volume in step.
            var navigator = CreateNavigator(new[] { closePricesField, volumesField });

            var rs = Index.PositiveVolumeIndex(navigator, closePricesField, volumesField, FieldName.OutReal);
            var pvi = rs.GetField(FieldName.OutReal);

            return FromField(pvi);
        }

        public static List<string> ValidateParameters(List<object> paramList, int length)
        {
            // A wrong count is thrown as an exception, while problems with the values are returned
            // as messages in the list.
            if (paramList.Count != 2)
            {
                throw new System.ArgumentException(Strings.InvalidParametersCount);
            }

            var errors = new List<string>();
            var field1 = (string) paramList[0];
            var field2 = (string) paramList[1];

            // String Equals compares exactly, so naming the same source twice adds
            // ParametersMustBeDiff. When the names differ, the returned list is empty.
            if (field1.Equals(field2))
            {
                errors.Add(Strings.ParametersMustBeDiff);
            }

            return errors;
        }
    }
}
