/*
 * Move-down alert on raw quotes: TriggerPrice is derived by AlertHelper from the initial price and
 * PriceDelta, and AlertHelper.MoveDownCheckCondition decides firing against it.
 */
using System.Runtime.Serialization;

namespace LORRIRIA.Chart.Alerts
{
    [DataContract]
    public class MoveDownAlert : MoveBaseAlert
    {
        /// <summary>
        /// Amount passed with the initial price to AlertHelper to derive TriggerPrice.
        /// </summary>
        [DataMember]
        public double PriceDelta { get; set; }

        protected override bool CheckCondition(double currentPrice)
        {
            return AlertHelper.MoveDownCheckCondition(currentPrice, TriggerPrice);
        }

        protected override double SetTriggerPrice(double initialPrice)
        {
            return AlertHelper.MoveDownCalculateTriggerPriceFor(initialPrice, PriceDelta);
        }

        public override void InitializeInternal()
        {
            // The base call comes first so the bar builder and lock exist.
            base.InitializeInternal();

            Condition = Condition.MoveDown;
        }
    }
}
