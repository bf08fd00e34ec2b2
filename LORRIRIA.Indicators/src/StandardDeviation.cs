/*
 * Computes a standard-deviation series over one chosen price source by passing it through the
 * charting library's General.StandardDeviation, then blanks the warm-up span.
 */
using System;
using System.Collections.Generic;
using LORRIRIA.Interfaces;
using LORRIRIA.Helpers;
using ModulusFE;
using ModulusFE.Tasdk;


namespace LORRIRIA.Indicators
{
    class StandardDeviation : CustomCalculatedIndicator
    {
        public StandardDeviation(IndicatorManager indicatorManager) : base(indicatorManager, IndicatorType.StandardDeviation)
        {

        }

        /// <summary>
        /// Expects exactly four parameters, in the order source, period, deviation, MA type; any
        /// other count throws, and a wrongly typed entry throws InvalidCastException at its
        /// unboxing cast. Problems come back as messages, and an empty list means the parameters
        /// are valid.
        /// </summary>
        public static List<String> ValidateParameters(List<object> parameters, int valuesCount)
        {
            if (parameters.Count != 4)
            {
                throw new ArgumentException("Wrong parameter count");
            }
            var retVal = new List<string>();
            var maLength = (int)parameters[1];
            var deviation = (double)parameters[2];
            var maType = (IndicatorType)parameters[3];
            // Integer division caps the period at half the data, so 101 values allow periods 2 to
            // 50.
            if (maLength < 2 || maLength > valuesCount / 2) retVal.Add("Period must be between 2 and ");
            if (deviation < 0.0001 || deviation > 10) retVal.Add("StdDev must be between 0.0001 and 10");
            if (IsNotMA(maType)) retVal.Add("ma type should be from list");
            return retVal;
        }

        protected override Double?[] ProcessHistoryAndCalculate(List<BarData> bars)
        {
            Double?[] values = GetSourceData(ParamString(0), bars);
            int period = ParamInt(1);
            Double deviation = ParamDouble(2);
            IndicatorType type = ParamIndicatorType(3);
            return CalculateStdDev(period, deviation, type, values);

        }

        Double?[] CalculateStdDev(int period, Double deviation, IndicatorType maType, Double?[] values)
        {

            Field field = ToField("A", values);
            Navigator navigator = CreateNavigator(field);
            Recordset recset = General.StandardDeviation(navigator, field, period, deviation, maType, "SD");
            // Positions below period become null, so period 20 leaves indices 0 to 19 empty.
            return FromField(recset.GetField("SD"), (pos, value) => (pos < period) ? null : value);
        }


    }
}
