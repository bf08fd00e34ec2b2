/*
 * Builds a price oscillator from one chosen source series and two moving-average periods. The
 * source, fast period, slow period and averaging type come from parameters 0 to 3 in that order.
 * The series is wrapped as a single field, and the library oscillator computes the result over a
 * navigator. Before returning, values inside the open band between -0.15 and 0.15 are snapped to
 * zero. The static validator reads the same four parameters in the same index order the
 * calculation uses.
 */
using System.Collections.Generic;
using ModulusFE;
using LORRIRIA.Interfaces;
using ModulusFE.Tasdk;

namespace LORRIRIA.Indicators
{
    internal class PriceOscillator : CustomCalculatedIndicator
    {
        public PriceOscillator(IndicatorManager manager)
            : base(manager, IndicatorType.PriceOscillator)
        {
        }

        protected override double?[] ProcessHistoryAndCalculate(List<BarData> barData)
        {
            var closeArray = GetSourceData(ParamString(0), barData);
            int fastPeriod = ParamInt(1);
            int slowPeriod = ParamInt(2);
            // Parameter 3 is handed to the library as the averaging type.
            var indicatorType = ParamIndicatorType(3);

            return ProcessHistoryAndCalculateInternal(fastPeriod, slowPeriod, indicatorType, closeArray);
        }

        private double?[] ProcessHistoryAndCalculateInternal(int fastPeriod, int slowPeriod, IndicatorType indicator, double?[] closeArray)
        {
            var closeField = ToField(FieldName.Close, closeArray);

            var navigator = CreateNavigator(new[] { closeField });

            var recordSet = Oscillator.PriceOscillator(navigator, closeField, fastPeriod, slowPeriod, indicator, FieldName.OutReal);
            var ppo = recordSet.GetField(FieldName.OutReal);

            // Every value strictly between -0.15 and 0.15 becomes 0: 0.12 and -0.149 are zeroed,
            // while exactly 0.15 and -0.2 are kept.
            return FromField(ppo, (t, d) =>
                                      {
                                          // ~.15eps as matching epsilon for StockCharts while TA-Lib matches at epsilon > .07
                                          if (d.Value > -.15 && d.Value < .15)
                                          {
                                              d = 0;
                                          }
                                          return d;
                                      });
        }

        public static List<string> ValidateParameters(List<object> paramList, int length)
        {
            // Exactly four parameters are required: source, fast period, slow period and averaging
            // type.
            if (paramList.Count != 4)
            {
                throw new System.ArgumentException(Strings.InvalidParametersCount);
            }

            var errors = new List<string>();
            // Validation reads index 1 as fast and index 2 as slow, matching the
            // calculation.
            var slowPeriod = (int) paramList[2];
            var fastPeriod = (int) paramList[1];
            var indicatorType = (IndicatorType) paramList[3];

            // The slow period must be at least 3 and at most half the bar count; with 40 bars, 3
            // through 20 are accepted.
            if (slowPeriod < 3 || slowPeriod > length/2)
            {
                errors.Add(Strings.InvalidLongPeriod);
            }

            // The fast period must be at least 2, within half the bars, and strictly shorter than
            // the slow one. Fast 10 with slow 10 fails, while fast 9 with slow 10 passes, so the
            // smallest valid pair is 2 and 3.
            if (fastPeriod < 2 || fastPeriod > length/2 || fastPeriod >= slowPeriod)
            {
                errors.Add(Strings.InvalidShortPeriod);
            }

            // The checks run independently and append to one list, so a single call can report a
            // bad slow period, a bad fast period and a bad averaging type together.
            if (IsNotMA(indicatorType))
            {
                // MAType dropdown
                errors.Add(Strings.InvalidMAType);
            }

            return errors;
        }
    }
}
