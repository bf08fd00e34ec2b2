using System.Collections.Generic;
using ModulusFE;
using LORRIRIA.Interfaces;

namespace LORRIRIA.Indicators
{
    /// <summary>
    /// Accumulative swing index: the running total of the swing index, with the same parameters.
    /// </summary>
    internal class AccumulativeSwingIndex : SwingIndex
    {
        public AccumulativeSwingIndex(IndicatorManager indicatorManager)
            : base(indicatorManager, IndicatorType.AccumulativeSwingIndex)
        {
        }

        protected override double?[] ProcessHistoryAndCalculate(List<BarData> bars)
        {
            var values = base.ProcessHistoryAndCalculate(bars);
            // Records before the first swing value stay null; a later missing value adds nothing.
            double? total = null;
            for (int i = 0; i < values.Length; i++)
            {
                total = values[i].HasValue ? (total ?? 0) + values[i] : total;
                values[i] = total;
            }
            return values;
        }

        public new static List<string> ValidateParameters(List<object> parameters, int valuesCount)
        {
            return SwingIndex.ValidateParameters(parameters, valuesCount);
        }
    }
}
