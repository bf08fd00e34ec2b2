/*
 * Raises an alert with the line value and the current value when the price passes
 * CrossingBaseAlert.Crosses against the line value; only the Condition distinguishes it from
 * ExitingChannelObjectAlert.
 */
using System.Runtime.Serialization;

namespace LORRIRIA.Chart.Alerts.ObjectAlerts
{
    [DataContract]
    public class EnteringChannelObjectAlert : ObjectBaseAlert
    {
        public override void InitializeInternal()
        {
            Condition = Condition.EnteringChannel;
        }

        protected override void OnNewValue(double lineValue, double? previousValue, double currentValue, object context = null)
        {
            // The first update has no previous value, so it cannot alert.
            if (!previousValue.HasValue)
                return;

            if (CrossingBaseAlert.Crosses(lineValue, previousValue.Value, currentValue))
            {
                OnAlert(lineValue, currentValue);
            }
        }
    }
}
