/*
 * Computes a moving-average envelope over one chosen price series. ProcessHistoryAndCalculate
 * reads four positional parameters: source name, period, average type and percent. The calculator
 * wraps the source values as a library field and runs Bands.MovingAverageEnvelope on it. It then
 * splits the result: the upper band goes to the first twin and the lower band is the returned
 * series. ValidateParameters is a static check of a raw parameter list against a bar count; it
 * throws on a wrong count and otherwise returns a list of messages.
 */
#region Using directives

#region .Net

using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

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
    class MovingAverageEnvelope : CustomCalculatedIndicator
    {
        public MovingAverageEnvelope(IndicatorManager indicatorManager) : base(indicatorManager, IndicatorType.MovingAverageEnvelope)
        {
        }

        protected override double?[] ProcessHistoryAndCalculate(List<BarData> bars)
        {
            var sourceData = GetSourceData(ParamString(0), bars);
            // Parameter positions must line up with the casts in ValidateParameters: 0 is the
            // source name, 1 the period, 2 the average type and 3 the percent.
            var period = ParamInt(1);
            var maType = ParamIndicatorType(2);
            var percent = ParamDouble(3);

            return MovingAverageEnvelopeCalculator(sourceData, period, maType, percent);
        }

        private double?[] MovingAverageEnvelopeCalculator(double?[] sourceData, int period, IndicatorType maType, double percent)
        {
            var priceField = ToField(FieldName.Close, sourceData);

            var resultRs = Bands.MovingAverageEnvelope(CreateNavigator(priceField), priceField, period, maType, percent);

            // Nulls the first period entries of each band, e.g. with period 10 indexes 0 through 9
            // become null and index 10 onward keep the library's value.
            Func<int, double?, double?> skipWarmUp = (index, value) => index < period ? null : value;

            // The top band is stored on the twin before returning, so the indicator's own plotted
            // output is the bottom band.
            Twins[0].Values = FromField(resultRs.GetField(FieldName.Top), skipWarmUp);
            return FromField(resultRs.GetField(FieldName.Bottom), skipWarmUp);
        }

        public static List<string> ValidateParameters(List<object> parameters, int barCount)
        {
            // A wrong count throws instead of being reported, because the casts below index into
            // all four positions.
            if (parameters.Count != 4)
            {
                throw new ArgumentException(Strings.InvalidParametersCount);
            }

            var errors = new List<String>();

            var periodParameter = (int)parameters[1];
            var maTypeParameter = (IndicatorType)parameters[2];
            var percentParameter = (double)parameters[3];

            // Period must lie in 1..barCount/2 with integer division, so 25 bars allow at most 12,
            // and 1 bar allows no period at all.
            if (periodParameter < 1 || periodParameter > (barCount / 2))
            {
                errors.Add(Strings.InvalidParameterPeriod);
            }

            if (IsNotMA(maTypeParameter))
            {
                errors.Add(Strings.InvalidMAType);
            }

            // Percent is accepted inclusively from 0 to 100.
            if ((percentParameter < 0) || (percentParameter > 100))
            {
                errors.Add(Strings.InvalidPercent);
            }

            return errors;
        }
    }
}
