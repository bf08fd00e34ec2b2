/*
 * Alerts on each quote whose price lies within the channel, bounds included.
 */
using LORRIRIA.Interfaces;

namespace LORRIRIA.Chart.Alerts
{
    public class InsideChannelAlert : ChannelBaseAlert
    {
        protected override void ProcessNewQuote(QuoteData quote)
        {
            // Fires on every qualifying quote, not only on entry; with bounds 5 and 15, a price of
            // 15 triggers.
            if (LowerBound <= quote.Price && quote.Price <= UpperBound)
            {
                TriggeredPrice = quote.Price;
                OnAlert();
            }
        }

        public override void InitializeInternal()
        {
            base.InitializeInternal();

            Condition = Condition.InsideChannel;
        }
    }
}
