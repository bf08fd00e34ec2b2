/*
 * Move-up alert on raw quotes: TriggerPrice is derived by AlertHelper from the initial price and
 * PriceDelta, and AlertHelper.MoveUpCheckCondition decides firing.
 */
using System.Runtime.Serialization;

namespace LORRIRIA.Chart.Alerts
{
    [DataContract]
    public class MoveUpAlert : MoveBaseAlert
    {
        /// <summary>
        /// Amount passed with the initial price to AlertHelper to derive TriggerPrice.
        /// </summary>
        [DataMember]
        public double PriceDelta { get; set; }

        protected override bool CheckCondition(double currentPrice)
        {
            return AlertHelper.MoveUpCheckCondition(currentPrice, TriggerPrice);
        }

        protected override double SetTriggerPrice(double initialPrice)
        {
            return AlertHelper.MoveUpCalculateTriggerPriceFor(initialPrice, PriceDelta);
        }

        public override void InitializeInternal()
        {
            // The base call comes first so the bar builder and lock exist.
            base.InitializeInternal();

            Condition = Condition.MoveUp;
        }
    }
}
