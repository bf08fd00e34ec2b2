/*
 * Alerts when an indicator series' last value exactly equals its second value, using the shared
 * equality comparer.
 */
using System.Runtime.Serialization;

namespace LORRIRIA.Chart.Alerts
{
    [DataContract]
    public class PriceEqualIndicatorAlert : SeriesAlert
    {
        public double TriggeredPrice { get; set; }

        public override void InitializeInternal()
        {
            Condition = Condition.Equal;
        }

        protected override void OnValuesChanged(double? previousValue, double? lastValue, double? secondValue, double? thirdValue)
        {
            // previousValue, lastValue and secondValue must all be present, otherwise the update
            // is skipped.
            if (!previousValue.HasValue || !lastValue.HasValue || !secondValue.HasValue)
                return;

            // The second value is the reference: second 10.0 with last 10.0 fires, last 10.0000001
            // does not.
            if (PriceBaseAlert.EqualComparer(secondValue.Value, lastValue.Value))
            {
                TriggeredPrice = lastValue.Value;
                OnAlert();
            }
        }
    }
}
