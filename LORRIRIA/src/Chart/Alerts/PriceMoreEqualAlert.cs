/*
 * Fires on each quote priced at or above TriggerPrice.
 */
using System.Runtime.Serialization;

namespace LORRIRIA.Chart.Alerts
{
    [DataContract]
    public class PriceMoreEqualAlert : PriceBaseAlert
    {
        public override void InitializeInternal()
        {
            base.InitializeInternal();

            Condition = Condition.MoreEqual;
            // A quote exactly at TriggerPrice fires as well.
            Comparer = MoreEqualComparer;
        }
    }
}
