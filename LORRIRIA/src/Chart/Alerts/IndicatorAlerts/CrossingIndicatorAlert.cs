/*
 * Raises an alert when an indicator's latest value passes CrossingBaseAlert.Crosses against a
 * second series value, and stores that latest value in TriggeredPrice before OnAlert is called.
 */
using System.Runtime.Serialization;

namespace LORRIRIA.Chart.Alerts.IndicatorAlerts
{
    [DataContract]
    public class CrossingIndicatorAlert : SeriesAlert
    {
        public double TriggeredPrice { get; set; }

        public override void InitializeInternal()
        {
            Condition = Condition.Crossing;
        }

        protected override void OnValuesChanged(double? previousValue, double? lastValue, double? secondValue, double? thirdValue)
        {
            // The previous, last and second values must all be present, or the update is skipped
            // with no alert; thirdValue is not used.
            if (!previousValue.HasValue || !lastValue.HasValue || !secondValue.HasValue)
                return;

            // secondValue takes the line-value position in the Crosses call, followed by the
            // previous value and then the latest value.
            if (CrossingBaseAlert.Crosses(secondValue.Value, previousValue.Value, lastValue.Value))
            {
                TriggeredPrice = lastValue.Value;

                OnAlert();
            }
        }
    }
}
