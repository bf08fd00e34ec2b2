/*
 * Watches quotes for a single symbol. Start registers the instance with the global data manager
 * and subscribes to the symbol, and Stop undoes both. OnQuote receives incoming quotes and
 * re-raises, as the Quote event, only those whose symbol matches the watched one, ignoring case.
 */
using System;
using LORRIRIA.DataManager;
using LORRIRIA.Interfaces;
 
namespace LORRIRIA.Chart.Alerts
{
    public class QuoteSubscriber : IQuoteSubscriber
    {
        private string _symbol;

        public event EventHandler<QuoteEventArgs> Quote;

        public void Start(string symbol)
        {
            _symbol = symbol;
            Core.GlobalCore.DataManager.AddSubscriber(this);
            Core.GlobalCore.DataManager.Subscribe(_symbol);
        }

        public void Stop()
        {
            Core.GlobalCore.DataManager.Unsubscribe(_symbol);
            // Cleared only after Unsubscribe has used it; from then until the next Start,
            // IsSymbolWatching returns false for every symbol.
            _symbol = null;
            Core.GlobalCore.DataManager.RemoveSubscriber(this);
        }

        public bool IsSymbolWatching(string symbol)
        {
            return symbol != null && string.Equals(_symbol, symbol, StringComparison.InvariantCultureIgnoreCase);
        }

        public void OnQuote(QuoteData quote)
        {
            if (!IsSymbolWatching(quote.Symbol))
                return;

            OnQuote(new QuoteEventArgs{Quote = quote});
        }

        protected virtual void OnQuote(QuoteEventArgs e)
        {
            EventHandler<QuoteEventArgs> handler = Quote;
            if (handler != null) handler(this, e);
        }
    }

    public class QuoteEventArgs : EventArgs
    {
        public QuoteData Quote { get; set; }
    }
}
