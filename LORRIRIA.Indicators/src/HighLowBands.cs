/*
 * Computes high-low bands over a period with the ModulusFE Tasdk Bands routine. It returns the
 * combined series and writes the lower and upper series to the indicator's two twins.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LORRIRIA.Interfaces;
using ModulusFE;
using ModulusFE.Indicators;
using ModulusFE.Tasdk;

namespace LORRIRIA.Indicators
{
    class HighLowBands : CustomCalculatedIndicator
    {
        public HighLowBands(IndicatorManager e)
            : base(e, IndicatorType.HighLowBands)
        {
        }

        protected override double?[] ProcessHistoryAndCalculate(List<BarData> bars)
        {
            // The period is the parameter at position 1, the same slot ValidateParameters checks.
            int period = ParamInt(1);
            List<BarData> barList = bars;
            double?[] low = (from b in bars select b.Low).Cast<double?>().ToArray();
            double?[] high = (from b in barList select b.High).Cast<double?>().ToArray();

            double?[] close = (from b in bars select b.Close).Cast<double?>().ToArray();

            return HighLowBand(period, low, high, close);
            
        }

        double?[] HighLowBand(int period,double?[] low, double?[] high, double?[] close)
        {
            ModulusFE.Tasdk.Field LowField = ToField("Low", low);
            ModulusFE.Tasdk.Field HighField = ToField("High", high);
            ModulusFE.Tasdk.Field CloseField = ToField("Close", close);
            var  n = CreateNavigator(LowField, HighField, CloseField);
            Recordset result;
            result = Bands.HighLowBands(n, LowField, HighField, CloseField, period);
            // Exactly two twins are needed to receive Lower and Upper.
            if (Twins.Count != 2)
                
                throw new Exception("Exception somwhere in miserable logic in program");
            // Values are copied as they are; the index argument is ignored.
            Func<int, double?, double?> passThrough = (index, value) => value;
            Twins[0].Values = FromField(result.GetField("Lower"), passThrough);
            Twins[1].Values = FromField(result.GetField("Upper"), passThrough); 

            return FromField(result.GetField("Both"), passThrough);
        }


        /// <summary>
        /// Requires exactly two parameters and returns a list of messages, empty when the
        /// parameters are valid. The period must lie between 6 and half the bar count inclusive:
        /// with 20 bars that is 6 to 10, and with fewer than 12 bars no period passes. The cast
        /// throws unless slot 1 holds a boxed int.
        /// </summary>
        public static List<string> ValidateParameters(List<object> allParamList, int barsCount)
        {
            if (allParamList.Count != 2)
                throw new ArgumentException("LORRIRIA.HighLowBands has 2 parameters");
            List<string> errors = new List<string>();

            int period = (int) allParamList[1];
            if (period < 6 || period > barsCount/2)
            {
                errors.Add("Period out of scope");
            }
            return errors;
        }
    }
}
