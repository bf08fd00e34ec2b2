/*
 * Alerts on each quote whose price lies outside the channel, bounds excluded.
 */
using LORRIRIA.Interfaces;

namespace LORRIRIA.Chart.Alerts
{
    public class OutsideChannelAlert : ChannelBaseAlert
    {
        public override void InitializeInternal()
        {
            base.InitializeInternal();

            Condition = Condition.OutsideChannel;
        }

        protected override void ProcessNewQuote(QuoteData quote)
        {
            // A price equal to either bound is not outside: with bounds 5 and 15, 4.9 fires and 5
            // does not.
            if (!(LowerBound <= quote.Price && quote.Price <= UpperBound))
            {
                TriggeredPrice = quote.Price;
                OnAlert();
            }
        }
    }
}
