/*
 * Computes the negative volume index from two named series, a close series and a volume series,
 * each looked up among the bars by name. Both are turned into library fields and passed through
 * one shared navigator to Index.NegativeVolumeIndex, and the single result field becomes the
 * indicator output. ValidateParameters requires exactly two parameters and reports an error when
 * both name the same series.
 */
#region Using directives

#region .Net

using System;
using System.Collections.Generic;

#endregion

#region ModulusFE

using ModulusFE;
using ModulusFE.Indicators;
using ModulusFE.Tasdk;

#endregion

#region LORRIRIA

using LORRIRIA.Interfaces;

#endregion

#endregion

namespace LORRIRIA.Indicators
{
    class NegativeVolumeIndex : CustomCalculatedIndicator
    {
        public NegativeVolumeIndex(IndicatorManager indicatorManager) : base(indicatorManager, IndicatorType.NegativeVolumeIndex)
        {
        }

        protected override double?[] ProcessHistoryAndCalculate(List<BarData> bars)
        {
            var closeData = GetSourceData(ParamString(0), bars);
            var volumeData = GetSourceData(ParamString(1), bars);

            return NegativeVolumeIndexCalculator(closeData, volumeData);
        }

        private double?[] NegativeVolumeIndexCalculator(double?[] closeData, double?[] volumeData)
        {
            var closeField = ToField(FieldName.Close, closeData);
            var volumeField = ToField(FieldName.Volume, volumeData);

            // One navigator spans both fields so the library walks close and volume values in
            // step, bar by bar.
            var resultRs = Index.NegativeVolumeIndex(CreateNavigator(closeField, volumeField), closeField, volumeField, FieldName.NegativeVolumeIndex);

            return FromField(resultRs.GetField(FieldName.NegativeVolumeIndex));
        }

        public static List<string> ValidateParameters(List<object> parameters, int barCount)
        {
            if (parameters.Count != 2)
            {
                throw new ArgumentException(Strings.InvalidParametersCount);
            }

            var errors = new List<String>();

            string closeDataParameter = (string)parameters[0];
            string volumeDataParameter = (string)parameters[1];

            // string.Equals here is ordinal and case-sensitive, so names that differ only in
            // letter case count as different series.
            if (closeDataParameter.Equals(volumeDataParameter))
            {
                errors.Add(Strings.ParametersMustBeDiff);
            }

            return errors;
        }
    }
}
