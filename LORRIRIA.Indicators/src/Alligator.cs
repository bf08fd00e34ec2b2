using System;
using System.Collections.Generic;
using System.Linq;
using ModulusFE;
using ModulusFE.Tasdk;
using LORRIRIA.Interfaces;

namespace LORRIRIA.Indicators
{
    /// <summary>
    /// Bill Williams' alligator: jaw, teeth and lips are smoothed averages of the median price,
    /// each shifted forward by its own number of bars. The jaw is returned, the teeth and lips go
    /// to the twin series.
    /// </summary>
    public class Alligator : CustomCalculatedIndicator
    {
        /// <summary>
        /// Parameter slot 0 is not read; slots 1 to 6 hold the period and shift of the jaw, the
        /// teeth and the lips.
        /// </summary>
        private const int InputIndex_JawPeriods = 1;
        private const int InputIndex_Count = 7;

        public Alligator(IndicatorManager indicatorManager)
            : base(indicatorManager, IndicatorType.Alligator)
        {
        }

        protected override double?[] ProcessHistoryAndCalculate(List<BarData> bars)
        {
            var median = ToField("Median", bars.Select(b => (b.High + b.Low) / 2).Cast<double?>().ToArray());

            Twins[0].Values = ShiftedAverage(median, ParamInt(InputIndex_JawPeriods + 2), ParamInt(InputIndex_JawPeriods + 3));
            Twins[1].Values = ShiftedAverage(median, ParamInt(InputIndex_JawPeriods + 4), ParamInt(InputIndex_JawPeriods + 5));
            return ShiftedAverage(median, ParamInt(InputIndex_JawPeriods), ParamInt(InputIndex_JawPeriods + 1));
        }

        /// <summary>
        /// The value averaged at bar i is drawn at bar i + shift; values shifted past the last bar
        /// are dropped.
        /// </summary>
        public static double?[] ShiftedAverage(Field median, int periods, int shift)
        {
            var average = FromField(MovingAverage.WellesWilderSmoothing(median, periods, "SMMA").GetField("SMMA"),
                                    (index, value) => RemoveExtraPrePeriods(index, value, periods));
            var shifted = new double?[average.Length];
            Array.Copy(average, 0, shifted, Math.Min(shift, average.Length), Math.Max(average.Length - shift, 0));
            return shifted;
        }

        public static List<string> ValidateParameters(List<object> parameters, int valuesCount)
        {
            if (parameters.Count != InputIndex_Count) throw new ArgumentException(Strings.InvalidParametersCount);

            var result = new List<string>();
            // Periods sit in slots 1, 3 and 5; each must fit twice into the bars.
            for (int i = InputIndex_JawPeriods; i < InputIndex_Count; i += 2)
            {
                var periods = (int)parameters[i];
                if (periods < 1 || periods > valuesCount / 2) result.Add(Strings.InvalidParameterPeriod);
            }

            return result;
        }
    }
}
