/*
 * Alerts on every update whose latest indicator value lies between the second and third series
 * values, and records that value in TriggeredPrice.
 */
using System.Runtime.Serialization;

namespace LORRIRIA.Chart.Alerts.IndicatorAlerts
{
    [DataContract]
    public class InsideChannelIndicatorAlert : ChannelBaseIndicatorAlert
    {
        public override void InitializeInternal()
        {
            Condition = Condition.InsideChannel;
        }

        protected override void OnValuesChanged(double? previousValue, double? lastValue, double? secondValue, double? thirdValue)
        {
            // The last, second and third values must all be present; previousValue is not used.
            if (!lastValue.HasValue || !secondValue.HasValue || !thirdValue.HasValue)
                return;

            var currentValue = lastValue.Value;

            // Both ends count as inside: with bounds 10 and 20, the values 10, 15 and 20 alert. If
            // secondValue is greater than thirdValue, no value can pass.
            if (secondValue.Value <= currentValue && currentValue <= thirdValue.Value)
            {
                TriggeredPrice = currentValue;

                OnAlert();
            }
        }
    }
}
