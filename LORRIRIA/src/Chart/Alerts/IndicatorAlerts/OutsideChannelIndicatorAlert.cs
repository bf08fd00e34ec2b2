/*
 * Alerts on every update whose latest indicator value lies outside the range from the second to
 * the third series value, and records that value in TriggeredPrice.
 */
using System.Runtime.Serialization;

namespace LORRIRIA.Chart.Alerts.IndicatorAlerts
{
    [DataContract]
    public class OutsideChannelIndicatorAlert : ChannelBaseIndicatorAlert
    {
        public override void InitializeInternal()
        {
            Condition = Condition.OutsideChannel;
        }

        protected override void OnValuesChanged(double? previousValue, double? lastValue, double? secondValue, double? thirdValue)
        {
            // The last, second and third values must all be present; previousValue is not used.
            if (!lastValue.HasValue || !secondValue.HasValue || !thirdValue.HasValue)
                return;

            var currentValue = lastValue.Value;

            // Values on a boundary count as inside: with bounds 10 and 20, 9 and 21 alert but 10
            // does not. If secondValue exceeds thirdValue, every value alerts.
            if (secondValue.Value <= currentValue && currentValue <= thirdValue.Value)
                return;

            TriggeredPrice = currentValue;

            OnAlert();
        }
    }
}
