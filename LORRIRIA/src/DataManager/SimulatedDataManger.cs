/*
 * Implements IDataManager on top of a QuoteGenerator, with one main symbol, EUR/USD. Each quote
 * the generator raises is pushed straight to every registered subscriber, and history requests are
 * answered at once with the generator's bar list. Feed, subscription and cache members do nothing
 * or return fixed values. TryGetLastQuote and RequestDataFeedStatuses throw
 * NotImplementedException.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using LORRIRIA.Indicators;
using LORRIRIA.Interfaces;

namespace LORRIRIA.DataManager
{
    class SimulatedDataManger : IDataManager
    {
        /// <summary>
        /// A set, so adding the same subscriber twice still delivers each quote to it once.
        /// </summary>
        private readonly HashSet<IQuoteSubscriber> _subscribers = new HashSet<IQuoteSubscriber>();

        private QuoteGenerator _quoteGenerator;
        private bool _useForexFeed;
        public ReadOnlyCollection<Symbol> MainSymbols { get; private set; }
        public ReadOnlyCollection<Symbol> MainSubSymbols { get; private set; }
        public List<Symbol> AdditionalSymbols { get; private set; }
        /// <summary>
        /// Evaluated on each read, so it reflects later changes to AdditionalSymbols.
        /// </summary>
        public IEnumerable<Symbol> AllSymbols { get { return MainSymbols.Concat(AdditionalSymbols); } }

        public SimulatedDataManger(QuoteGenerator generator)
        {
            _quoteGenerator = generator;

            AdditionalSymbols = new List<Symbol>();
            _quoteGenerator.NewQuote += QuoteGeneratorOnNewQuote;
            MainSymbols = new ReadOnlyCollection<Symbol>(new List<Symbol> { new Symbol { Name = "EUR/USD" } });
            MainSubSymbols = new List<Symbol>().AsReadOnly();
        }

        private void QuoteGeneratorOnNewQuote(object sender, EventArgs<QuoteData> e)
        {
            // Runs on whatever thread raised NewQuote; for the test window's timer, that is a
            // thread-pool thread.
            foreach (var quoteSubscriber in _subscribers)
            {
                quoteSubscriber.OnQuote(e.Value);
            }
        }

        public void GetHistory(Request request, bool ignoreCache = false)
        {
            request.Id = Guid.NewGuid();
            // Apart from the new Id, only the request's callback is used. It runs synchronously
            // with the generator's own Bars list rather than a copy, so it also sees bars that
            // later quotes add.
            request.Callback(request, _quoteGenerator.Bars);
        }

        public void Dispose()
        {
        }

        public bool UseStockFeed { get; private set; }
        public bool UseForexFeed { get { return _useForexFeed; } }
        public IBarsSource BarsSource { get; private set; }
        public void AddSubscriber(IQuoteSubscriber subscriber)
        {
            _subscribers.Add(subscriber);
        }

        public void RemoveSubscriber(IQuoteSubscriber subscriber)
        {
            _subscribers.Remove(subscriber);
        }

        public void Subscribe(string symbol)
        {
        }

        public void Unsubscribe(string symbol)
        {
        }

        public void ResendLastQuote(string symbol, Action<QuoteData> callback)
        {
        }

        public QuoteData TryGetLastQuote(string symbol)
        {
            throw new NotImplementedException();
        }

        public double GetPipSize(string symbol)
        {
            // The same value is returned for every symbol.
            return 0.0001;
        }

        public string GetCompanyName(string symbol)
        {
            return string.Empty;
        }

        public void ClearCaches()
        {
        }

        public bool IsAdditionalSymbol(string symbol)
        {
            return false;
        }

        public IDataFeed GetFeed()
        {
            return null;
        }

        public void FinishFeedChange()
        {
        }

        public void SetFeed(IDataFeed feed)
        {
        }

        public IDataFeed GetAdditionalFeed()
        {
            return null;
        }

        public event EventHandler<DataFeedStatusEventArgs> DataFeedStatus;

        public void RequestDataFeedStatuses()
        {
            throw new NotImplementedException();
        }

        public Symbol ResolveSymbolByName(string symbolName)
        {
          // Matches the exact name, with case, and returns null when nothing matches.
          // SingleOrDefault throws if two symbols share the name.
          return AllSymbols.SingleOrDefault(symbol =>symbol.Name == symbolName);
        }

        public void ClearHistoryCallbacksHistory(HistoryCallback onHistoryCallBack)
        {
       
        }

        public void ClearCache(List<string> symbolsInUse)
        {
        }
    }
}
