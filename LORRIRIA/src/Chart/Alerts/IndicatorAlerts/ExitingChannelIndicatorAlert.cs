/*
 * Hands the channel-exit test to an ExitingChannelConditionChecker. InitializeInternal creates the
 * checker with OnConditionMet as its callback. InternalStart seeds it with the previous price and
 * the channel bounds. OnValuesChanged feeds it each new value, and Stop and Pause stop it. When
 * the checker reports a price, that price becomes TriggeredPrice and OnAlert fires.
 */
using System.Runtime.Serialization;

namespace LORRIRIA.Chart.Alerts.IndicatorAlerts
{
    [DataContract]
    public class ExitingChannelIndicatorAlert : ChannelBaseIndicatorAlert
    {
        private ExitingChannelConditionChecker _checker;

        public override void InitializeInternal()
        {
            // InitializeInternal must run before InternalStart, Stop or Pause, because all three
            // use _checker without a null check.
            _checker = new ExitingChannelConditionChecker(OnConditionMet);
            Condition = Condition.ExitingChannel;
        }

        protected override bool InternalStart()
        {
            if (!base.InternalStart())
                return false;

            // The bounds come from the base's _2PreviousLastPrice and _3PreviousLastPrice, and
            // Item1 and Item2 are handed to the checker in that order.
            var bounds = GetBounds(_2PreviousLastPrice, _3PreviousLastPrice);

            // If the base start fails, the method returns false before this point and the checker
            // is never started.
            _checker.Start(TryGetPreviousPrice(), bounds.Item1, bounds.Item2);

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
            if (!lastValue.HasValue)
                return;

            // Only a missing lastValue drops the update; secondValue and thirdValue go to the
            // checker as they are, even when null.
            _checker.OnNewPrice(lastValue.Value, secondValue, thirdValue);
        }
    }
}
