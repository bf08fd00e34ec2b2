/*
 * Move-up alert on raw quotes whose TriggerPrice AlertHelper derives from the initial price and
 * PriceRatio; AlertHelper.MoveUpCheckCondition decides firing.
 */
using System.Runtime.Serialization;

namespace LORRIRIA.Chart.Alerts
{
    [DataContract]
    public class MoveUpPercentAlert : MoveBaseAlert
    {
        /// <summary>
        /// Ratio combined by AlertHelper with the initial price to derive TriggerPrice.
        /// </summary>
        [DataMember]
        public double PriceRatio { get; set; }

        protected override bool CheckCondition(double currentPrice)
        {
            return AlertHelper.MoveUpCheckCondition(currentPrice, TriggerPrice);
        }

        protected override double SetTriggerPrice(double initialPrice)
        {
            return AlertHelper.MoveUpPercentCalculateTriggerPrice(initialPrice, PriceRatio);
        }

        public override void InitializeInternal()
        {
            // The base call comes first so the bar builder and lock exist.
            base.InitializeInternal();

            Condition = Condition.MoveUpPercent;
        }
    }
}
