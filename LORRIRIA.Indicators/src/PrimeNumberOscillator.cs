/*
 * Computes a prime number oscillator from one source series. Parameter 0 picks the series, which
 * is wrapped as a Close field under a navigator. The library oscillator fills the output field,
 * and that field is returned unchanged. No period or other setting is read, and validation always
 * returns an empty list.
 */
using System.Collections.Generic;
using ModulusFE;
using LORRIRIA.Interfaces;
using ModulusFE.Tasdk;

namespace LORRIRIA.Indicators
{
    internal class PrimeNumberOscillator : CustomCalculatedIndicator
    {
        public PrimeNumberOscillator(IndicatorManager manager)
            : base(manager, IndicatorType.PrimeNumberOscillator)
        {
        }

        protected override double?[] ProcessHistoryAndCalculate(List<BarData> barData)
        {
            // Only parameter 0, the source name, is used by the calculation.
            var closeArray = GetSourceData(ParamString(0), barData);

            return ProcessHistoryAndCalculateInternal(closeArray);
        }

        private double?[] ProcessHistoryAndCalculateInternal(double?[] closeArray)
        {
            var closeField = ToField(FieldName.Close, closeArray);

            var navigator = CreateNavigator(new[] { closeField });

            var rs = Oscillator.PrimeNumberOscillator(navigator, closeField, FieldName.OutReal);
            return FromField(rs.GetField(FieldName.OutReal));
        }

        /// <summary>
        /// An empty list means no warnings, whatever the parameters or bar count.
        /// </summary>
        public static List<string> ValidateParameters(List<object> paramList, int length)
        {
            // no validation warnings
            return new List<string>();
        }
    }
}
