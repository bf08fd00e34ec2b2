/*
 * Base for alerts driven by live quotes of one symbol. InitializeInternal creates a
 * QuoteSubscriber and hooks its Quote event, InternalStart subscribes to the symbol, and Pause and
 * Stop unsubscribe. Each incoming quote is handed to the subclass's ProcessNewQuote and then
 * stored as PreviousQuote.
 */
using System.Runtime.Serialization;
using LORRIRIA.DataManager;
using LORRIRIA.Interfaces;
 
namespace LORRIRIA.Chart.Alerts
{
    [DataContract]
    public abstract class QuoteAlert : SymbolAlert
    {
        private QuoteSubscriber _quoteSubscriber;
        protected abstract void ProcessNewQuote(QuoteData quote);

        public override void InitializeInternal()
        {
            // Must run before InternalStart, Pause or Stop, all of which use this subscriber.
            _quoteSubscriber = new QuoteSubscriber();
            _quoteSubscriber.Quote += QuoteSubscriberOnQuote;
        }

        protected override bool InternalStart()
        {
            // The last known quote is loaded before subscribing, so the first ProcessNewQuote
            // already has a prior quote in PreviousQuote.
            PreviousQuote = Core.GlobalCore.DataManager.TryGetLastQuote(Symbol);

            _quoteSubscriber.Start(Symbol);
            base.InternalStart();
            
            return true;
        }

        public override void Pause()
        {
            _quoteSubscriber.Stop();
            base.Pause();
        }

        public override void Stop()
        {
            _quoteSubscriber.Stop();
            base.Stop();
        }

        protected QuoteData PreviousQuote { get; private set; }

        private void QuoteSubscriberOnQuote(object sender, QuoteEventArgs e)
        {
            if (IsStopped || IsPaused)
                return;

            ProcessNewQuote(e.Quote);
            // Set only after processing, so during ProcessNewQuote PreviousQuote still holds the
            // quote before this one.
            PreviousQuote = e.Quote;
        }

        public override string GetDescription()
        {
            return string.Format("Price alert '{0}': Symbol - {1}; Comments: {2}", Name, Symbol, Comment);
        }
    }
}
