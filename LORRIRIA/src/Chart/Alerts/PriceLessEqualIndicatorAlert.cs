/*
 * Alerts when an indicator series' last value is at or below its second value.
 */
using System.Runtime.Serialization;

namespace LORRIRIA.Chart.Alerts
{
    [DataContract]
    public class PriceLessEqualIndicatorAlert : SeriesAlert
    {
        public double TriggeredPrice { get; set; }

        public override void InitializeInternal()
        {
            Condition = Condition.LessEqual;
        }

        protected override void OnValuesChanged(double? previousValue, double? lastValue, double? secondValue, double? thirdValue)
        {
            // Only lastValue and secondValue are needed; previousValue and thirdValue are not
            // consulted.
            if (!lastValue.HasValue || !secondValue.HasValue)
                return;

            // The second value is the reference: second 10 with last 10 or 9 fires, last 10.1 does
            // not.
            if (PriceBaseAlert.LessEqualComparer(secondValue.Value, lastValue.Value))
            {
                TriggeredPrice = lastValue.Value;
                OnAlert();
            }
        }
    }
}
