/*
 * Fires on each quote priced strictly above TriggerPrice.
 */
using System.Runtime.Serialization;

namespace LORRIRIA.Chart.Alerts
{
    [DataContract]
    public class PriceMoreAlert : PriceBaseAlert
    {
        public override void InitializeInternal()
        {
            base.InitializeInternal();

            Condition = Condition.More;
            // A quote exactly at TriggerPrice does not fire.
            Comparer = MoreComparer;
        }
    }
}
