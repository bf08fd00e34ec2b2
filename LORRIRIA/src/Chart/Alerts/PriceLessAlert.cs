/*
 * Fires on each quote priced strictly below TriggerPrice.
 */
using System.Runtime.Serialization;

namespace LORRIRIA.Chart.Alerts
{
    [DataContract]
    public class PriceLessAlert : PriceBaseAlert
    {
        public override void InitializeInternal()
        {
            base.InitializeInternal();

            Condition = Condition.Less;
            // A quote exactly at TriggerPrice does not fire.
            Comparer = LessComparer;
        }
    }
}
