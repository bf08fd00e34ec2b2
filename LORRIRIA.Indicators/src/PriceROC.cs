/*
 * Computes a price rate of change over a chosen source and period. The source array becomes a
 * single field under a navigator, and the library's rate-of-change routine fills the output field.
 * Each value then has 1 added before it is returned. Validation only checks the parameter count
 * and the period range.
 */
using System.Collections.Generic;
using ModulusFE;
using LORRIRIA.Interfaces;
using ModulusFE.Tasdk;

namespace LORRIRIA.Indicators
{
    internal class PriceROC : CustomCalculatedIndicator
    {
        public PriceROC(IndicatorManager manager)
            : base(manager, IndicatorType.PriceROC)
        {
        }

        protected override double?[] ProcessHistoryAndCalculate(List<BarData> barData)
        {
            var sourceArray = GetSourceData(ParamString(0), barData);
            // Parameter 1 is the look-back period and is passed straight to the library.
            int period = ParamInt(1);

            return ProcessHistoryAndCalculateInternal(period, sourceArray);
        }

        private double?[] ProcessHistoryAndCalculateInternal(int period, double?[] sourceArray)
        {
            // Whichever series parameter 0 selected is labelled with the Close field name here.
            var closeField = ToField(FieldName.Close, sourceArray);

            var navigator = CreateNavigator(new[] { closeField });

            var recordSet = General.PriceROC(navigator, closeField, period, FieldName.OutReal);
            var roc = recordSet.GetField(FieldName.OutReal);

            // Adding 1 shifts every result, so a library value of 0.03 becomes 1.03 and -0.5
            // becomes 0.5.
            return FromField(roc, (t, d) => { return d + 1;});
        }

        public static List<string> ValidateParameters(List<object> paramList, int length)
        {
            if (paramList.Count != 2)
            {
                throw new System.ArgumentException(Strings.InvalidParametersCount);
            }

            var errors = new List<string>();
            var period = (int)paramList[1];

            // The period runs from 1 to half the bars. With 9 bars, length / 2 truncates to 4, so
            // a period of 5 is rejected.
            if (period < 1 || period > length / 2)
            {
                errors.Add(Strings.InvalidParameterPeriod);
            }

            return errors;
        }
    }
}
