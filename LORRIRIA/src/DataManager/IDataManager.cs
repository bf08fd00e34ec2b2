/*
 * Contract for the central market-data service: it holds the main, sub and additional symbol
 * lists, routes quotes to registered subscribers, serves history requests and per-symbol metadata
 * such as pip size, and handles switching between data feeds. IQuoteSubscriber is the receiving
 * side, stating through IsSymbolWatching which symbols it wants and taking quotes in OnQuote.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using LORRIRIA.Indicators;
using LORRIRIA.Interfaces;

namespace LORRIRIA.DataManager
{
    /// <summary>
    /// Extends IDisposable, so whoever owns the manager disposes it when finished.
    /// </summary>
    public interface IDataManager : IDisposable
    {
        ReadOnlyCollection<Symbol> MainSymbols { get; }
        ReadOnlyCollection<Symbol> MainSubSymbols { get; }
        /// <summary>
        /// A mutable List, unlike the read-only main collections, so callers can change it
        /// directly.
        /// </summary>
        List<Symbol> AdditionalSymbols { get; }
        IEnumerable<Symbol> AllSymbols { get; }

        bool UseStockFeed { get; }
        bool UseForexFeed { get; }

        IBarsSource BarsSource { get; }

        //add/remove quote collector subscriber
        void AddSubscriber(IQuoteSubscriber subscriber);
        void RemoveSubscriber(IQuoteSubscriber subscriber);

        //Add/remove symbols to the table
        void Subscribe(string symbol);
        void Unsubscribe(string symbol);

        //Refresh column data by symbol
        void ResendLastQuote(string symbol, Action<QuoteData> callback);

        //Returns column last data
        QuoteData TryGetLastQuote(string symbol);

        //Gets historical data from the data feed
        void GetHistory(Request request, bool ignoreCache = false);

        double GetPipSize(string symbol);
        string GetCompanyName(string symbol);

        void ClearCaches();

        bool IsAdditionalSymbol(string symbol);

        /// <summary>
        /// Switching feeds is split into two calls, SetFeed followed by FinishFeedChange.
        /// </summary>
        void SetFeed(IDataFeed dataFeed);
        void FinishFeedChange();

        IDataFeed GetFeed();
        IDataFeed GetAdditionalFeed();

        event EventHandler<DataFeedStatusEventArgs> DataFeedStatus;
        void RequestDataFeedStatuses();
        Symbol ResolveSymbolByName(string symbolName);
        void ClearHistoryCallbacksHistory(HistoryCallback onHistoryCallBack);
        /// <summary>
        /// Unlike ClearCaches, this receives the symbols still in use.
        /// </summary>
        void ClearCache(List<string> symbolsInUse);
    }

    public interface IQuoteSubscriber
    {
        bool IsSymbolWatching(string symbol);
        void OnQuote(QuoteData quote);
    }
}
