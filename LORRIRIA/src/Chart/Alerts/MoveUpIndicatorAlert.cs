/*
 * Move-up alert on an indicator series: TriggerPrice comes from AlertHelper with PriceDelta, and
 * checks are delegated to AlertHelper.MoveUpCheckCondition.
 */
using System.Runtime.Serialization;

namespace LORRIRIA.Chart.Alerts
{
    [DataContract]
    public class MoveUpIndicatorAlert : MoveBaseIndicatorAlert
    {
        [DataMember]
        public double PriceDelta { get; set; }

        public override void InitializeInternal()
        {
            Condition = Condition.MoveUp;
        }

        public override double CalculateTriggerPrice(double price)
        {
            // Called by the base at start with the previous price, or later with the first
            // available value.
            return AlertHelper.MoveUpCalculateTriggerPriceFor(price, PriceDelta);
        }

        public override bool CheckCondition(double last)
        {
            // TriggerPrice is null when no previous price existed at start, so nothing fires until
            // one is computed.
            if (!TriggerPrice.HasValue)
                return false;

            return AlertHelper.MoveUpCheckCondition(last, TriggerPrice.Value);
        }
    }
}
