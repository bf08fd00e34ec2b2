/*
 * Static helpers for move alerts. Each direction turns a starting price and an absolute or
 * fractional move into a trigger price, and the checks compare strictly.
 */
namespace LORRIRIA.Chart.Alerts
{
    public class AlertHelper
    {
        public static double MoveUpCalculateTriggerPriceFor(double initialPrice, double priceDelta)
        {
            return initialPrice + priceDelta;
        }

        /// <summary>
        /// A price equal to the trigger satisfies neither check.
        /// </summary>
        public static bool MoveUpCheckCondition(double price, double triggerPrice)
        {
            return price > triggerPrice;
        }

        public static double MoveDownCalculateTriggerPriceFor(double initialPrice, double priceDelta)
        {
            return initialPrice - priceDelta;
        }

        public static bool MoveDownCheckCondition(double price, double triggerPrice)
        {
            return price < triggerPrice;
        }

        /// <summary>
        /// With 100 and a ratio of 0.05, up gives 105 and down gives 95.
        /// </summary>
        public static double MoveUpPercentCalculateTriggerPrice(double initialPrice, double priceRatio)
        {
            return initialPrice*priceRatio + initialPrice;
        }

        public static double MoveDownPercentCalculateTriggerPrice(double initialPrice, double priceRatio)
        {
            return initialPrice - initialPrice*priceRatio;
        }
    }
}
