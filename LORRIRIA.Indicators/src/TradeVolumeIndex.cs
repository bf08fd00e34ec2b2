/*
 * Computes the trade volume index from a close source and a volume source chosen by name. Both are
 * passed as fields under one navigator, with a minimum difference, to the library's
 * Index.TradeVolumeIndex, and its TVI field is returned unchanged. ValidateParameters checks for
 * exactly three parameters, that the two sources differ, and the range of the minimum difference.
 */
using System;
using System.Collections.Generic;
using ModulusFE;
using ModulusFE.Tasdk;
using LORRIRIA.Interfaces;

namespace LORRIRIA.Indicators
{
    internal class TradeVolumeIndex : CustomCalculatedIndicator
    {
        /// <summary>
        /// Slots for the close source name, the volume source name and the minimum difference.
        /// InputIndex_Count is the exact list size required.
        /// </summary>
        private const int InputIndex_Close = 0;
        private const int InputIndex_Volume = 1;
        private const int InputIndex_MinDifference = 2;
        private const int InputIndex_Count = 3;

        #region Constructor


        public TradeVolumeIndex(IndicatorManager indicatorManager)
            : base(indicatorManager, IndicatorType.TASDKTradeVolumeIndex)
        {
        }
        #endregion
        #region Abstract Methods Implementation
        protected override double?[] ProcessHistoryAndCalculate(List<BarData> bars)
        {
            double?[] close = GetSourceData(ParamString(InputIndex_Close), bars);
            double?[] volume = GetSourceData(ParamString(InputIndex_Volume), bars);
            double minDifference = ParamDouble(InputIndex_MinDifference);
            return TASDKTradeVolumeIndex(close, volume, minDifference);
        }
        private double?[] TASDKTradeVolumeIndex(double?[] close, double?[] volume, double minDifference)
        {
            Field C = ToField("C", close);
            Field V = ToField("V", volume);
            Navigator navigator = CreateNavigator(C, V);

            Recordset recordset = Index.TradeVolumeIndex(navigator, C, V, minDifference, "TVI");

            return FromField(recordset.GetField("TVI"));
        }

        #endregion

        #region IndicatorBase Implementation
        public static List<string> ValidateParameters(List<object> parameters, int valuesCount)
        {
            if (parameters.Count != InputIndex_Count)
            {
                throw new ArgumentException("INTERNAL ERROR.");
            }

            List<string> errors = new List<string>();
            string close = (string)parameters[InputIndex_Close];
            string volume = (string)parameters[InputIndex_Volume];
            // These casts throw if a slot holds another type; the minimum difference must be a
            // boxed double, not an int.
            double minDifference = (Double)parameters[InputIndex_MinDifference];
            if (close.Equals(volume))
                errors.Add("Invalid source specified.");
            // Both bounds are exclusive: 0.01 and 0.9 are rejected, while 0.05 is accepted.
            if ((minDifference <= 0.01) || (minDifference >= 0.9))
                errors.Add("Invalid Min difference.");
            return errors;
        }
        #endregion

    }
}
