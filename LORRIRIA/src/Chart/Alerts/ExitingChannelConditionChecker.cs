/*
 * Tracks whether a price has been strictly inside a channel and calls back with each later price
 * that falls outside the inclusive bounds. Start and Stop reset that state; OnNewPrice does the
 * tracking, using the bounds supplied on each call.
 */
using System;

namespace LORRIRIA.Chart.Alerts
{
    public class ExitingChannelConditionChecker
    {
        /// <summary>
        /// Armed flag, set only by a price strictly between the bounds.
        /// </summary>
        private bool _wasInsideChannel;

        private readonly Action<double> _onPriceCallback;

        public ExitingChannelConditionChecker(Action<double> onPriceCallback)
        {
            _onPriceCallback = onPriceCallback;
        }

        public void Start(double? previousValue, double? lowerBound, double? upperBound)
        {
            _wasInsideChannel = false;
            if (previousValue.HasValue && lowerBound.HasValue && upperBound.HasValue)
                CheckIfInsideChannel(previousValue.Value, lowerBound.Value, upperBound.Value);
        }

        public void Stop()
        {
            _wasInsideChannel = false;
        }

        private void CheckIfInsideChannel(double price, double lowerBound, double upperBound)
        {
            // Strict test: a price equal to a bound does not arm the checker.
            if (lowerBound < price && price < upperBound)
            {
                _wasInsideChannel = true;
                return;
            }

            _wasInsideChannel = false;
        }

        public void OnNewPrice(double price, double? lowerBound, double? upperBound)
        {
            // Missing bounds skip the price without changing the armed state.
            if (!lowerBound.HasValue || !upperBound.HasValue)
                return;

            // While not armed, a price can only arm the checker, never fire it.
            if (!_wasInsideChannel)
            {
                CheckIfInsideChannel(price, lowerBound.Value, upperBound.Value);
                return;
            }

            // Bounds are inclusive here: after arming on 10 with bounds 5 and 15, a price of 15
            // stays quiet and 15.5 fires.
            if (lowerBound.Value <= price && price <= upperBound.Value)
                return;

            // The flag stays set after firing, so every further outside price calls back again
            // until Stop or Start resets it.
            _onPriceCallback(price);
        }
    }
}
