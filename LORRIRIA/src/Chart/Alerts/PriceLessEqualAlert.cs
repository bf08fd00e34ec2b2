/*
 * Fires on each quote priced at or below TriggerPrice.
 */
using System.Runtime.Serialization;

namespace LORRIRIA.Chart.Alerts
{
    [DataContract]
    public class PriceLessEqualAlert : PriceBaseAlert
    {
        public override void InitializeInternal()
        {
            base.InitializeInternal();

            Condition = Condition.LessEqual;
            // A quote exactly at TriggerPrice fires as well.
            Comparer = LessEqualComparer;
        }
    }
}
