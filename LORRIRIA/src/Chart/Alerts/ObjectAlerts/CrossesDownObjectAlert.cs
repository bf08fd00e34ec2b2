/*
 * Raises an alert with the line value and the current value when the price passes
 * CrossingBaseAlert.CrossesDown against an object's line value.
 */
using System.Runtime.Serialization;

namespace LORRIRIA.Chart.Alerts.ObjectAlerts
{
    /// <summary>
    /// The class is serialized under the contract name CrossesDownTrendLineAlert, so stored alerts
    /// depend on that name and not on the class name.
    /// </summary>
    [DataContract(Name = "CrossesDownTrendLineAlert")]
    public class CrossesDownObjectAlert : ObjectBaseAlert
    {
        public override void InitializeInternal()
        {
            Condition = Condition.CrossingDown;
        }

        protected override void OnNewValue(double lineValue, double? previousValue, double currentValue, object context = null)
        {
            // The first update after start has no previous value, so it can never alert.
            if (!previousValue.HasValue)
                return;

            if (CrossingBaseAlert.CrossesDown(lineValue, previousValue.Value, currentValue))
            {
                OnAlert(lineValue, currentValue);
            }
        }
    }
}
