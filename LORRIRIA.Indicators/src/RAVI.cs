/*
 * Computes RAVI from one chosen source and two periods. Both periods are first clamped into the
 * range 0 to 500. The source is then wrapped as a field under a navigator, and the library routine
 * computes the result. Every value is multiplied by 100 before it is returned. The validator
 * checks the periods separately, and the clamp is applied whether or not validation ran.
 */
using System;
using System.Collections.Generic;
using ModulusFE;
using LORRIRIA.Interfaces;
using ModulusFE.Tasdk;

namespace LORRIRIA.Indicators
{
    internal class RAVI : CustomCalculatedIndicator
    {
        public RAVI(IndicatorManager manager)
            : base(manager, IndicatorType.RAVI)
        {
        }

        protected override double?[] ProcessHistoryAndCalculate(List<BarData> barData)
        {
            var closePricesArray = GetSourceData(ParamString(0), barData);

            // Parameter 1 becomes fastPeriod and parameter 2 becomes slowPeriod.
            return ProcessHistoryAndCalculateInternal(ParamInt(1), ParamInt(2), closePricesArray);
        }

        private double?[] ProcessHistoryAndCalculateInternal(int fastPeriod, int slowPeriod, double?[] closePricesArray)
        {
            //special case where if (24 * slowPeriod) > costBasis (which is 500), TA-LIB and C# does not calculate the expected value
            if (fastPeriod > 500)
            {
                fastPeriod = 500;
            }

            if (fastPeriod < 0)
            {
                fastPeriod = 0;
            }

            if (slowPeriod > 500)
            {
                slowPeriod = 500;
            }

            if (slowPeriod < 0)
            {
                slowPeriod = 0;
            }

            // By this point both periods lie in the range 0 to 500; for example, fast 600 and slow
            // -3 arrive here as 500 and 0. The two clamps are independent, so nothing here keeps
            // fast at or below slow.
            var closePricesField = ToField(FieldName.Close, closePricesArray);

            var navigator = CreateNavigator(new[] { closePricesField });

            var rs = Index.RAVI(navigator, closePricesField, fastPeriod, slowPeriod, FieldName.OutReal);
            var rv = rs.GetField(FieldName.OutReal);

            // Scaling by 100 turns a library result of 0.012 into 1.2.
            return FromField(rv, (t, d) => { return d * 100; });
        }

        public static List<string> ValidateParameters(List<object> paramList, int length)
        {
            if (paramList.Count != 3)
            {
                throw new ArgumentException(Strings.InvalidParametersCount);
            }

            var errors = new List<string>();
            int period1 = (int) paramList[1];
            int period2 = (int) paramList[2];

            // Both period checks add the same InvalidParameterPeriod message, so the list can hold
            // it twice.
            if (period1 < 1 || period1 > length/2)
            {
                errors.Add(Strings.InvalidParameterPeriod);
            }
            // The second period must also be at least the first. Equal periods such as 10 and 10
            // pass, while 10 and 9 do not.
            if (period2 < 1 || period2 > length / 2 || period2 < period1)
            {
                errors.Add(Strings.InvalidParameterPeriod);
            }

            return errors;
        }
    }
}
