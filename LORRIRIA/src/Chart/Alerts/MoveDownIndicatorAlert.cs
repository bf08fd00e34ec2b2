/*
 * Move-down alert on an indicator series: TriggerPrice comes from AlertHelper with PriceDelta, and
 * checks are delegated to AlertHelper.MoveDownCheckCondition.
 */
using System.Runtime.Serialization;

namespace LORRIRIA.Chart.Alerts
{
    [DataContract]
    public class MoveDownIndicatorAlert : MoveBaseIndicatorAlert
    {
        [DataMember]
        public double PriceDelta { get; set; }

        public override void InitializeInternal()
        {
            Condition = Condition.MoveDown;
        }

        public override double CalculateTriggerPrice(double price)
        {
            // Called by the base at start with the previous price, or later with the first
            // available value.
            return AlertHelper.MoveDownCalculateTriggerPriceFor(price, PriceDelta);
        }

        public override bool CheckCondition(double last)
        {
            // TriggerPrice is null when no previous price existed at start, so nothing fires until
            // one is computed.
            if (!TriggerPrice.HasValue)
                return false;

            return AlertHelper.MoveDownCheckCondition(last, TriggerPrice.Value);
        }
    }
}
