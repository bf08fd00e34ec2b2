/*
 * Alerts when quote prices move into the LowerBound to UpperBound channel, handing the entry
 * detection to an EnteringChanelConditionChecker. The checker is seeded from the previous quote at
 * start and stopped on stop or pause.
 */
using System.Runtime.Serialization;

using LORRIRIA.Interfaces;

namespace LORRIRIA.Chart.Alerts
{
    [DataContract]
    public class EnteringChannelAlert : ChannelBaseAlert
    {
        private EnteringChanelConditionChecker _checker;

        public override void InitializeInternal()
        {
            base.InitializeInternal();

            // The checker reports a hit through OnConditionMet, which records the price and raises
            // the alert.
            _checker = new EnteringChanelConditionChecker(OnConditionMet);
            Condition = Condition.EnteringChannel;
        }

        protected override bool InternalStart()
        {
            var result = base.InternalStart();
            if (!result)
                return false;

            double? previousPrice = null;
            if (PreviousQuote != null)
                previousPrice = PreviousQuote.Price;

            // Passes the last known quote price, or null when no quote has been seen yet, together
            // with the current bounds.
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
            // Quotes are ignored until a previous quote exists; after that, each price goes to the
            // checker with the bounds as they are now.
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
