/*
 * After the base initialization, sets the condition to CrossingUp and wraps the inherited
 * CrossesUp method as the cross strategy.
 */
using System.Runtime.Serialization;
using LORRIRIA.Interfaces;
 
namespace LORRIRIA.Chart.Alerts
{
    [DataContract]
    public class CrossingUpAlert : CrossingBaseAlert
    {
        public override void InitializeInternal()
        {
            base.InitializeInternal();
            Condition = Condition.CrossingUp;

            CrossStrategyType = new CrossStrategy(CrossesUp);
        }
    }
}
