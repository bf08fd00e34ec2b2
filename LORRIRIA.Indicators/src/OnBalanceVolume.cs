/*
 * Computes on-balance volume from a close series and a volume series picked by name from the bars.
 * ProcessHistoryAndCalculate resolves both names, and the calculator wraps them as fields under
 * one navigator. It then calls Index.OnBalanceVolume and returns the field that call produces.
 * ValidateParameters throws unless there are exactly two parameters, and flags the case where both
 * name the same series.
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
    class OnBalanceVolume : CustomCalculatedIndicator
    {
        public OnBalanceVolume(IndicatorManager indicatorManager) : base(indicatorManager, IndicatorType.OnBalanceVolume)
        {
        }

        protected override double?[] ProcessHistoryAndCalculate(List<BarData> bars)
        {
            var closeData = GetSourceData(ParamString(0), bars);
            var volumeData = GetSourceData(ParamString(1), bars);

            return OnBalanceVolumeCalculator(closeData, volumeData);
        }

        private double?[] OnBalanceVolumeCalculator(double?[] closeData, double?[] volumeData)
        {
            var closeField = ToField(FieldName.Close, closeData);
            var volumeField = ToField(FieldName.Volume, volumeData);

            // The close and volume fields share a navigator so each bar's close change is paired
            // with that same bar's volume.
            var resultRs = Index.OnBalanceVolume(CreateNavigator(closeField, volumeField), closeField, volumeField, FieldName.OnBalanceVolume);

            return FromField(resultRs.GetField(FieldName.OnBalanceVolume));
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

            // The comparison is ordinal, so only an exact match of the two names produces the
            // error.
            if (closeDataParameter.Equals(volumeDataParameter))
            {
                errors.Add(Strings.ParametersMustBeDiff);
            }

            return errors;
        }
    }
}
