using System;

namespace LORRIRIA.Chart.Alerts
{
    /// <summary>
    /// The twin of ExitingChannelConditionChecker with inside and outside swapped: fires when a
    /// price comes into the channel after one was seen strictly outside it. Prices arriving before
    /// that only arm the checker.
    /// </summary>
    public class EnteringChanelConditionChecker
    {
        /// <summary>
        /// True once a price fell strictly beyond a bound. It is cleared by Start, by Stop, and by
        /// any unarmed check that falls on or inside the bounds.
        /// </summary>
        private bool _wasOutsideChannel;

        private readonly Action<double> _onPriceCallback;

        public EnteringChanelConditionChecker(Action<double> onPriceCallback)
        {
            _onPriceCallback = onPriceCallback;
        }

        /// <summary>
        /// The previous value seeds the state, so a price that was already outside counts toward
        /// an entry on the very next price. With any null argument the checker starts unarmed.
        /// </summary>
        public void Start(double? previousValue, double? lowerBound, double? upperBound)
        {
            _wasOutsideChannel = false;
            if (previousValue.HasValue && lowerBound.HasValue && upperBound.HasValue)
                CheckIfOutsideChannel(previousValue.Value, lowerBound.Value, upperBound.Value);
        }

        public void Stop()
        {
            _wasOutsideChannel = false;
        }

        /// <summary>
        /// Arming uses strict bounds. A price equal to a bound does not arm.
        /// </summary>
        private void CheckIfOutsideChannel(double price, double lowerBound, double upperBound)
        {
            if (price < lowerBound || upperBound < price)
            {
                _wasOutsideChannel = true;
                return;
            }

            _wasOutsideChannel = false;
        }

        public void OnNewPrice(double price, double? lowerBound, double? upperBound)
        {
            if (!lowerBound.HasValue || !upperBound.HasValue)
                return;

            // While unarmed, each price is only used to try to arm. This price can never fire.
            if (!_wasOutsideChannel)
            {
                CheckIfOutsideChannel(price, lowerBound.Value, upperBound.Value);
                return;
            }

            // Once armed, a price touching a bound counts as inside and fires. The flag is not
            // cleared after firing, so every later inside price fires again.
            if (price < lowerBound.Value || upperBound.Value < price)
                return;

            _onPriceCallback(price);
        }
    }
}
