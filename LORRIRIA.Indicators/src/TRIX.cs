/*
 * Computes the TRIX oscillator for one chosen source series. The series is wrapped as a field, the
 * library's Oscillator.TRIX runs over it, and the TRIX field is returned with its first value
 * forced to null. ValidateParameters expects exactly two parameters, the source and the period.
 */
using System;
using System.Collections.Generic;
using ModulusFE;
using ModulusFE.Tasdk;
using LORRIRIA.Interfaces;

namespace LORRIRIA.Indicators
{
    internal class TRIX : CustomCalculatedIndicator
    {
        private const int InputIndex_Source = 0;
        private const int InputIndex_Period = 1;

        #region Constructor


        public TRIX(IndicatorManager indicatorManager)
            : base(indicatorManager, IndicatorType.TASDKTRIX)
        {
        }
        #endregion

        #region Abstract Methods Implementation
        protected override double?[] ProcessHistoryAndCalculate(List<BarData> bars)
        {
            double?[] data = GetSourceData(ParamString(InputIndex_Source), bars);
            int period = ParamInt(InputIndex_Period);
            return TASDKTRIX(period, data);
        }
        private double?[] TASDKTRIX(int period, double?[] data)
        {
            Field sourceData = ToField("c0", data);
            Navigator navigator = CreateNavigator(sourceData);

            Recordset recordset = Oscillator.TRIX(navigator, sourceData, period, "TRIX");
            // Only index 0 becomes null; every other value passes through unchanged.
            return FromField(recordset.GetField("TRIX"),
                            (int index, double? val) => Math.Round((double)index) == 0 ? null : val);

        }
        #endregion

        #region IndicatorBase Implementation
        public static List<string> ValidateParameters(List<object> parameters, int valuesCount)
        {
            if (parameters.Count != 2)
            {
                throw new ArgumentException("INTERNAL ERROR.");
            }

            List<string> errors = new List<string>();
            Int32 period = (Int32)parameters[1];
            // The period must be in 1..valuesCount/2, using integer division, so 9 values allow at
            // most 4. Slot 1 must hold a boxed int, or the cast throws.
            if ((period < 1) || (period > (valuesCount / 2)))
                errors.Add("Invalid Period.");
            return errors;
        }

       
        #endregion
    }
}
