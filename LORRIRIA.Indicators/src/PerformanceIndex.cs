/*
 * Computes the library's performance index over one named price series. ProcessHistoryAndCalculate
 * looks up the series named by the first parameter. The calculator wraps it as a close field, runs
 * Index.Performance through a navigator on that field, and returns the resulting field.
 * ValidateParameters accepts any parameter list and returns an empty error list.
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
    class PerformanceIndex : CustomCalculatedIndicator
    {
        public PerformanceIndex(IndicatorManager indicatorManager) : base(indicatorManager, IndicatorType.PerformanceIndex)
        {
        }

        protected override double?[] ProcessHistoryAndCalculate(List<BarData> bars)
        {
            var sourceData = GetSourceData(ParamString(0), bars);

            return PerformanceIndexCalculator(sourceData);
        }

        private double?[] PerformanceIndexCalculator(double?[] sourceData)
        {
            var priceField = ToField(FieldName.Close, sourceData);

            // The output field name passed in is the same one read back below, so the two must
            // stay identical.
            var resultRs = Index.Performance(CreateNavigator(priceField), priceField, FieldName.Performance);

            return FromField(resultRs.GetField(FieldName.Performance));
        }

        public static List<string> ValidateParameters(List<object> parameters, int barCount)
        {
            var errors = new List<String>();

            return errors;
        }
    }
}
