/*
 * Alerts when an indicator series' last value is strictly above its second value.
 */
using System.Runtime.Serialization;

namespace LORRIRIA.Chart.Alerts
{
    [DataContract]
    public class PriceMoreIndicatorAlert : SeriesAlert
    {
        public double TriggeredPrice { get; set; }

        public override void InitializeInternal()
        {
            Condition = Condition.More;
        }

        protected override void OnValuesChanged(double? previousValue, double? lastValue, double? secondValue, double? thirdValue)
        {
            // Only lastValue and secondValue are needed; previousValue and thirdValue are not
            // consulted.
            if (!lastValue.HasValue || !secondValue.HasValue)
                return;

            // The second value is the reference: second 10 with last 10.1 fires, last 10 does not.
            if (PriceBaseAlert.MoreComparer(secondValue.Value, lastValue.Value))
            {
                TriggeredPrice = lastValue.Value;
                OnAlert();
            }
        }
    }
}
