/*
 * Channel-entry alert on an indicator series: the series' second and third values act as channel
 * edges and its last value is the price fed to an EnteringChanelConditionChecker. Start seeds the
 * checker from the previous price and the bounds from GetBounds; stop and pause halt the checker
 * before the base.
 */
using System.Runtime.Serialization;

namespace LORRIRIA.Chart.Alerts
{
    [DataContract]
    public class EnteringChannelIndicatorAlert : ChannelBaseIndicatorAlert
    {
        private EnteringChanelConditionChecker _checker;

        public override void InitializeInternal()
        {
            _checker = new EnteringChanelConditionChecker(OnConditionMet);
            Condition = Condition.EnteringChannel;
        }

        protected override bool InternalStart()
        {
            var result = base.InternalStart();
            if (!result)
                return false;

            // GetBounds builds the starting channel from the two stored earlier values; Item1 and
            // Item2 fill the slots that EnteringChannelAlert fills with LowerBound and UpperBound.
            var localChannel = GetBounds(_2PreviousLastPrice, _3PreviousLastPrice);
            _checker.Start(TryGetPreviousPrice(), localChannel.Item1, localChannel.Item2);
            return true;
        }

        public override void Stop()
        {
            _checker.Stop();
            base.Stop();
        }

        public override void Pause()
        {
            _checker.Stop();
            base.Pause();
        }

        private void OnConditionMet(double price)
        {
            TriggeredPrice = price;
            OnAlert();
        }

        protected override void OnValuesChanged(double? previousValue, double? lastValue, double? secondValue, double? thirdValue)
        {
            // Last, second and third values must all be present; previousValue is not consulted.
            if (!lastValue.HasValue || !secondValue.HasValue || !thirdValue.HasValue)
                return;

            // Edges are taken from the current second and third values on every change, so the
            // channel can move with the indicator.
            _checker.OnNewPrice(lastValue.Value, secondValue.Value, thirdValue.Value);
        }
    }
}
