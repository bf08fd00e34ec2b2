/*
 * Raises an alert when a quote price crosses a fixed TriggerPrice relative to the previous quote's
 * price. Subclasses choose the direction by assigning CrossStrategyType to one of the static cross
 * tests.
 */
using System.Runtime.Serialization;

using LORRIRIA.Interfaces;

namespace LORRIRIA.Chart.Alerts
{
    [DataContract]
    public abstract class CrossingBaseAlert : QuoteAlert
    {
        public delegate bool CrossStrategy(double price, double previousPrice, double currentPrice);

        /// <summary>
        /// Invoked with TriggerPrice, the previous quote's price and the current price for each
        /// quote after the first.
        /// </summary>
        protected CrossStrategy CrossStrategyType;

        [DataMember]
        public double TriggerPrice { get; set; }

        public double TriggeredPrice { get; set; }

        protected override void ProcessNewQuote(QuoteData quote)
        {
            if (ValidateAndSavePreviousValue(quote.Price))
            {
                TriggeredPrice = quote.Price;
                OnAlert();
            }
        }

        private bool ValidateAndSavePreviousValue(double price)
        {
            // With no previous quote there is nothing to cross from, so the first quote never
            // triggers.
            if (PreviousQuote == null)
                return false;

            return CrossStrategyType(TriggerPrice, PreviousQuote.Price, price);
        }

        public static bool Crosses(double price, double previousPrice, double currentPrice)
        {
            return CrossesUp(price, previousPrice, currentPrice) || CrossesDown(price, previousPrice, currentPrice);
        }

        public static bool CrossesUp(double price, double previousPrice, double currentPrice)
        {
            // Equality counts only on the arriving side: with price 10, previous 9.5 and current
            // 10 it crosses up, but previous 10 and current 10.5 does not.
            return previousPrice < price && price <= currentPrice;
        }

        public static bool CrossesDown(double price, double previousPrice, double currentPrice)
        {
            return currentPrice <= price && price < previousPrice;
        }
    }
}
