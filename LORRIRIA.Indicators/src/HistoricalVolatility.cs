/*
 * Computes the historical volatility of a chosen source series from bar history, driven by four
 * indicator parameters read by position: a source name, then three integers passed unchanged to
 * the library's HistoricalVolatility routine. ProcessHistoryAndCalculate resolves the source
 * series, CalculateIndicator wraps it in a field and navigator and converts the result back, and
 * ValidateParameters checks the same four positions.
 */
using System;
using System.Collections.Generic;
using ModulusFE;
using ModulusFE.Indicators;
using ModulusFE.Tasdk;
using LORRIRIA.Interfaces;

namespace LORRIRIA.Indicators
{
    #region Custom

    internal class HistoricalVolatility : CustomCalculatedIndicator
    {
        public HistoricalVolatility(IndicatorManager manager) : base(manager, IndicatorType.HistoricalVolatility) { }

        protected override double?[] ProcessHistoryAndCalculate(List<BarData> history)
        {
            var source = GetSourceData(ParamString(0), history);

            var soultion = ParamInt(1);
            var unit = ParamInt(2);
            var separateWithNull = ParamInt(3);
            return CalculateIndicator(soultion, unit, separateWithNull, source);
        }

        private double?[] CalculateIndicator(int soultion, int unit, int separateWithNull, double? []sourceData)
        {
            var field = ToField("Source", sourceData);
            var nav = CreateNavigator(field);
            var result = Index.HistoricalVolatility(nav, field, soultion, unit, separateWithNull, "Result").GetField("Result");
            // Each result equal to zero becomes null, so those bars are left empty rather than
            // plotted at zero.
            return FromField(result, (i, v) => v == 0 ? null : v);
        }

        public static List<string> ValidateParameters(List<object> indicatorParams, int maxData)
        {
            if (indicatorParams.Count != 4)
                throw new ArgumentException("Bollinger band indicator should contain 4 parameters - MA Title, Solution, Unit, Separate with null!");

            var parameterErrors = new List<string>();

            // These casts throw if a value is not a boxed int; the source name at index 0 is not
            // checked here.
            var solution = (int)indicatorParams[1];
            var unit = (int)indicatorParams[2];
            var separateWithNull = (int)indicatorParams[3];


            // Solution must lie between 1 and maxData / 2 with integer division, so maxData 101
            // allows at most 50 and maxData 1 allows none.
            if (solution < 1 || solution > maxData / 2)
                parameterErrors.Add("Solution must be great than zero and less or equal than half data count!");
            if (unit < 1)
                parameterErrors.Add("Unit must be greater than 0!");
            if (separateWithNull < 0)
                parameterErrors.Add("SeparateWithNull must be non negative!");
            return parameterErrors;
        }
    }

    #endregion
}
