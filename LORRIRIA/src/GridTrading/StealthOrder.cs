/*
 * Models a price level that is watched locally instead of being sent to the broker. PriceCrossed
 * is fed successive prices and reports the tick on which the price moves through the level in
 * either direction. The description methods produce the log text used when a level is created or
 * crossed.
 */
namespace LORRIRIA.GridTrading
{
    public class StealthOrder
    {
        private bool checkStarted;
        private double prevPrice;

        public bool Above { get; set; }
        public int Level { get; set; }
        public double Price { get; set; }
        public bool Placed { get; set; }

        public bool PriceCrossed(double price)
        {
            // The first price only sets the starting point, because a crossing needs two prices to
            // compare.
            if (!checkStarted)
            {
                checkStarted = true;
                prevPrice = price;
                return false;
            }

            // Example: with Price 1.1000, a previous price of 1.0995 and a current price of
            // 1.1000, the second clause is true. If the previous price equals Price exactly,
            // neither strict comparison holds and no crossing is reported.
            bool isPassed = (prevPrice > Price && price <= Price) ||
                            (prevPrice < Price && price >= Price);
            // Overwritten on every call, so Placed is true only after the call that detected the
            // crossing.
            Placed = isPassed;
            prevPrice = price;
            return isPassed;
        }

        public string CalculateStealthDescription()
        {
            return string.Format("Create stealth order on level {0} {1}; price - {2}", Level, Above ? "above" : "below",
                string.Format("{0:0.#####}", Price));
        }

        public string CrossedStealthDescription()
        {
            return string.Format("Stealth order on level {0} {1} crossed", Level, Above ? "above" : "below");

        }
    }
}
