/*
 * Raises an alert when the price passes CrossingBaseAlert.Crosses against an object's line value,
 * or right away when the caller passes a context of true.
 */
using System.Runtime.Serialization;

namespace LORRIRIA.Chart.Alerts.ObjectAlerts
{
    [DataContract(Name = "CrossesTrendLineAlert")]
    public class CrossesObjectAlert : ObjectBaseAlert
    {
        public override void InitializeInternal()
        {
            Condition = Condition.Crossing;
        }

        protected override void OnNewValue(double lineValue, double? previousValue, double currentValue, object context = null)
        {
            // A boxed true context skips both the previous-value requirement and the cross test,
            // and alerts with currentValue in both OnAlert arguments.
            if (context is bool && (bool)context)
            {
                OnAlert(currentValue, currentValue);
                return;
            }

            if (!previousValue.HasValue)
                return;

            // Without the forced context, the first update has no previous value and returns at
            // the check above.
            if (CrossingBaseAlert.Crosses(lineValue, previousValue.Value, currentValue))
            {
                OnAlert(lineValue, currentValue);
            }
        }
    }
}
