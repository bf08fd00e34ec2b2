/*
 * Move-down alert on an indicator series whose TriggerPrice AlertHelper derives from a starting
 * value and PriceRatio; checks use AlertHelper.MoveDownCheckCondition.
 */
using System.Runtime.Serialization;

namespace LORRIRIA.Chart.Alerts
{
    [DataContract]
    public class MoveDownPercentIndicatorAlert : MoveBaseIndicatorAlert
    {
        [DataMember]
        public double PriceRatio { get; set; }

        public override void InitializeInternal()
        {
            Condition = Condition.MoveDownPercent;
        }

        public override double CalculateTriggerPrice(double price)
        {
            // Called by the base at start with the previous price, or later with the first
            // available value.
            return AlertHelper.MoveDownPercentCalculateTriggerPrice(price, PriceRatio);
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
