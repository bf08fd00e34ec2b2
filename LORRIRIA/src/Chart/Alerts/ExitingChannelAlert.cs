/*
 * Alerts when quote prices leave the LowerBound to UpperBound channel after having been inside it,
 * using an ExitingChannelConditionChecker seeded from the previous quote at start and reset on
 * stop or pause.
 */
using LORRIRIA.Interfaces;

namespace LORRIRIA.Chart.Alerts
{
    public class ExitingChannelAlert : ChannelBaseAlert
    {
        private ExitingChannelConditionChecker _checker;

        public override void InitializeInternal()
        {
            base.InitializeInternal();

            // The checker calls OnConditionMet with the offending price, which records it and
            // raises the alert.
            _checker = new ExitingChannelConditionChecker(OnConditionMet);
            Condition = Condition.ExitingChannel;
        }

        protected override bool InternalStart()
        {
            var result = base.InternalStart();
            if (!result)
                return false;

            double? previousPrice = null;
            if (PreviousQuote != null)
                previousPrice = PreviousQuote.Price;

            // If the previous price lies strictly inside the channel, the checker starts armed, so
            // the very next quote beyond the bounds fires.
            _checker.Start(previousPrice, LowerBound, UpperBound);
            return true;
        }

        public override void Stop()
        {
            base.Stop();
            _checker.Stop();
        }

        public override void Pause()
        {
            base.Pause();
            _checker.Stop();
        }

        protected override void ProcessNewQuote(QuoteData quote)
        {
            // Quotes are ignored until a previous quote exists.
            if (PreviousQuote == null)
                return;

            _checker.OnNewPrice(quote.Price, LowerBound, UpperBound);
        }

        private void OnConditionMet(double price)
        {
            TriggeredPrice = price;
            OnAlert();
        }
    }
}
