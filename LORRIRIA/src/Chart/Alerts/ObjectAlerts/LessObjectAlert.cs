/*
 * Raises an alert with the line and current values whenever PriceBaseAlert.LessComparer accepts
 * that pair, under the contract name LessTrendLineAlert.
 */
using System.Runtime.Serialization;

namespace LORRIRIA.Chart.Alerts.ObjectAlerts
{
    [DataContract (Name = "LessTrendLineAlert")]
    public class LessObjectAlert : ObjectBaseAlert
    {
        public override void InitializeInternal()
        {
            Condition = Condition.Less;
        }

        protected override void OnNewValue(double lineValue, double? previousValue, double currentValue, object context = null)
        {
            // The first update, which has no previous value, never alerts; the comparison itself
            // uses only the line and current values.
            if (!previousValue.HasValue)
                return;

            if (PriceBaseAlert.LessComparer(lineValue, currentValue))
            {
                OnAlert(lineValue, currentValue);
            }
        }
    }
}
