/*
 * Compares each quote's price with a fixed TriggerPrice through a comparer chosen by a subclass,
 * and raises the alert with that price whenever the comparer holds. The static comparers are also
 * used by the indicator price alerts.
 */
using System;
using System.Runtime.Serialization;

using LORRIRIA.Interfaces;

namespace LORRIRIA.Chart.Alerts
{
    [DataContract]
    public abstract class PriceBaseAlert : QuoteAlert
    {
        public delegate bool PriceComparer(double alertPrice, double newPrice);

        [DataMember]
        public double TriggerPrice { get; set; }

        public double TriggeredPrice { get; set; }

        /// <summary>
        /// Assigned by subclasses in InitializeInternal; ProcessNewQuote invokes it on every quote.
        /// </summary>
        protected PriceComparer Comparer { get; set; }

        protected override void ProcessNewQuote(QuoteData quote)
        {
            if (Comparer(TriggerPrice, quote.Price))
            {
                TriggeredPrice = quote.Price;
                OnAlert();
            }
        }

        public static bool EqualComparer(double price, double newPrice)
        {
            // A difference below double.Epsilon, the smallest positive double, means only exactly
            // equal prices match.
            return Math.Abs(price - newPrice) < double.Epsilon;
        }

        public static bool LessComparer(double price, double newPrice)
        {
            // The first argument is the reference price and the second the new price: with 10 and
            // 9.5 this returns true.
            return newPrice < price;
        }

        public static bool LessEqualComparer(double price, double newPrice)
        {
            return newPrice <= price;
        }

        public static bool MoreComparer(double price, double newPrice)
        {
            return newPrice > price;
        }

        public static bool MoreEqualComparer(double price, double newPrice)
        {
            return newPrice >= price;
        }
    }
}
