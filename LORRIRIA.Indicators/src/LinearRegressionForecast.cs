/*
 * Computes a rolling linear regression over one series. The string at parameter 0 selects the
 * source data, and parameter 1 gives the window length. The series becomes a single field, is
 * passed with its navigator to LinearRegression.Regression, and the field named _Yx is read from
 * the returned recordset. Entries before the window length are nulled. ValidateParameters requires
 * exactly two parameters and a period from 2 to half the bar count.
 */
using System;
using System.Collections.Generic;
using LORRIRIA.Interfaces;
using ModulusFE;
using ModulusFE.Tasdk;

namespace LORRIRIA.Indicators
{
    /// <summary>
    /// Linear Regression Forecast Indicator for StockChartX
    /// </summary>
    class LinearRegressionForecast : CustomCalculatedIndicator
    {
        public LinearRegressionForecast(IndicatorManager host)
            : base(host, IndicatorType.LinearRegressionForecast)
        {
        }

        protected override double?[] ProcessHistoryAndCalculate(List<BarData> chartVector)
        {
            double?[] source = GetSourceData(ParamString(0), chartVector);
            int period = ParamInt(1);
            return CalculateIndicator(period, source);
        }

        /// <summary>
        /// Calculates the specified indicator.
        /// </summary>
        /// <param name="period">The period.</param>
        /// <param name="source">The source.</param>
        /// <returns></returns>
        private double?[] CalculateIndicator(int period, double?[] source)
        {
            var paramPeriod = period;
            Field sourceField = ToField("Source", source);

            Navigator navigator = CreateNavigator(sourceField);
            // The other regression classes make this same call with the same inputs and differ
            // only in the field they read: _A, _R2 or _B.
            Field resultingField = LinearRegression.Regression(navigator, sourceField, paramPeriod).GetField("_Yx");

            // With period 14, keys 0 to 13 return null and keys from 14 onward keep their
            // regression values.
            Func<int, double?, double?> calculations = (key, val) =>
                {
                    if (key < paramPeriod)
                        return null;
                    return val;
                };

            return FromField(resultingField, calculations);
        }

        /// <summary>
        /// Validates the given parameters.
        /// </summary>
        /// <param name="parameters">The parameters.</param>
        /// <param name="chartVectorLen">Length of the chart vector.</param>
        /// <returns></returns>
        public static List<string> ValidateParameters(List<object> parameters, int chartVectorLen)
        {
            // Index 0, the source name, is not checked here. A non-int at index 1 throws at the
            // cast.
            if (parameters.Count != 2)
            {
                throw new ArgumentException("CreateIndicator() parameter count mismatch");
            }

            List<string> ret = new List<string>();

            int period = (int)parameters[1];

            // The lower bound is 2, not the 1 used by the oscillators. With 9 bars the upper bound
            // is 4, so period 5 is reported.
            if (period < 2 || period > chartVectorLen / 2)
            {
                ret.Add("Invalid period");
            }

            return ret;
        }
    }
}
