/*
 * After the base initialization, sets the condition to Equal and uses EqualComparer as the alert's
 * price comparison.
 */
using System.Runtime.Serialization;
using LORRIRIA.Interfaces;
 
namespace LORRIRIA.Chart.Alerts
{
    [DataContract]
    public class PriceEqualAlert : PriceBaseAlert
    {
        public override void InitializeInternal()
        {
            base.InitializeInternal();
            Condition = Condition.Equal;

            Comparer = EqualComparer;
        }
    }
}
