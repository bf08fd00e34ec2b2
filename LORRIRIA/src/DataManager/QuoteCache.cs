/*
 * Keeps recent bar histories per symbol, periodicity, interval and session, and keeps them current
 * from live quotes. FillCache stores the newest bars of a history, and GetCachedHistory returns a
 * copy when a cached entry covers the request. OnQuote queues quotes for cached symbols, and a
 * background thread drains the queue once a second and folds each quote into the matching caches.
 * Initialize must be called to start that thread and the idle-eviction timer, and Dispose stops
 * both. All access to the cache list and its LastAccess stamps goes through a lock on _caches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Timers;
using LORRIRIA.Interfaces;
using NLog;
using Timer = System.Timers.Timer;

namespace LORRIRIA.DataManager
{
    class QuoteCache : IQuoteSubscriber, IDisposable
    {
        static Logger _logger = LogManager.GetCurrentClassLogger();

        public QuoteCache(IDataManager dataManager)
        {
            _dataManager = dataManager;
        }

        /// <summary>
        /// One cached history. Amount is the bar count it was filled with, while Bars can grow past
        /// it as quotes open new bars.
        /// </summary>
        private class SymbolCache
        {
            public SymbolCache(string symbol, EPeriodicity periodicity, int interval, int amount)
            {
                Amount = amount;
                Symbol = symbol;
                Periodicity = periodicity;
                Interval = interval;
                LastAccess = DateTime.UtcNow;
                Bars = new List<BarData>();
                RegularSession = true;
            }

            public string Symbol { get; private set; }
            public EPeriodicity Periodicity { get; private set; }
            public int Interval { get; private set; }
            public int Amount { get; set; }
            public DateTime LastAccess { get; set; }
            public List<BarData> Bars { get; set; }
            public bool RegularSession { get; set; }
        }

        private readonly IDataManager _dataManager;
        private readonly List<SymbolCache> _caches = new List<SymbolCache>();
        /// <summary>
        /// Every 30 minutes, caches that have not been read or refilled for more than four hours
        /// are dropped.
        /// </summary>
        private readonly Timer _cacheCleaningTimer = new Timer(TimeSpan.FromMinutes(30).TotalMilliseconds);
        private Thread _quoteProcessingThread;
        /// <summary>
        /// Filled by OnQuote on the caller's thread and emptied by the processing thread, under its
        /// own lock.
        /// </summary>
        private readonly Queue<QuoteData> _incomeQuotes = new Queue<QuoteData>();

        internal void Initialize()
        {
            _quoteProcessingThread = new Thread(QuoteProcessingLoop);
            _quoteProcessingThread.Start();
            _cacheCleaningTimer.Elapsed += CacheCleaningTimerOnElapsed;
            _cacheCleaningTimer.Start();
        }

        private void CacheCleaningTimerOnElapsed(object sender, ElapsedEventArgs elapsedEventArgs)
        {
            lock (_caches)
            {
                foreach (var cache in _caches.Where(p => DateTime.UtcNow - p.LastAccess > TimeSpan.FromHours(4)).ToList())
                {
                    _caches.Remove(cache);
                }
            }
        }
        internal List<BarData> GetCachedHistory(ChartSelection selection)
        {
            if (selection == null)
            {
                return new List<BarData>();
            }
            if (string.IsNullOrEmpty(selection.Symbol))
            {
                return new List<BarData>();
            }
            try
            {
                SymbolCache cache;
                lock (_caches)
                {
                    // A cache only serves requests up to the bar count it was filled with, and the
                    // symbol match ignores case. For example, a cache filled with 500 bars answers
                    // a 200-bar request but not a 600-bar one.
                    cache = _caches.FirstOrDefault(p => p.Symbol.Equals(selection.Symbol, StringComparison.InvariantCultureIgnoreCase) && selection.Periodicity == p.Periodicity && selection.Interval == p.Interval && selection.BarsAmount <= p.Amount && p.RegularSession == selection.StockRegularSession);
                }
                if (cache == null)
                {
                    return new List<BarData>();
                }
                lock (_caches)
                {
                    cache.LastAccess = DateTime.UtcNow;
                }
                // Returns a copy of every cached bar, which can be more than selection.BarsAmount
                // asked for. Adding to or removing from the returned list does not touch the
                // cache.
                return cache.Bars.ToList();
            }
            catch
            {
                // Any failure drops every cache, not just the one being read, and the caller gets
                // an empty list.
                ClearCache();
                return new List<BarData>();
            }
        }

        internal void FillCache(ChartSelection selection, List<BarData> bars)
        {
            // Histories of under 100 bars, or shorter than the requested amount, are never cached.
            if (selection == null || bars == null || bars.Count < 100 || selection.BarsAmount > bars.Count)
            {
                return;
            }
            if (string.IsNullOrEmpty(selection.Symbol))
            {
                return;
            }

            SymbolCache cache;
            lock (_caches)
            {
                cache = _caches.FirstOrDefault(p => p.Symbol.Equals(selection.Symbol, StringComparison.InvariantCultureIgnoreCase) && selection.Periodicity == p.Periodicity && selection.Interval == p.Interval && p.RegularSession == selection.StockRegularSession);
            }
            if (cache != null)
            {
                lock (_caches)
                {
                    // An existing entry is only replaced by a request at least as large. For
                    // example, with Amount 500, a 300-bar fill is ignored and a 600-bar fill
                    // replaces the bars.
                    if (cache.Amount <= selection.BarsAmount)
                    {
                        cache.Amount = selection.BarsAmount;
                        cache.LastAccess = DateTime.UtcNow;
                        cache.Bars.Clear();
                        // Keeps the newest BarsAmount bars: with 1000 bars and BarsAmount 300,
                        // this copies indices 700 through 999.
                        cache.Bars.AddRange(bars.GetRange(bars.Count - selection.BarsAmount, selection.BarsAmount));
                    }
                }
            }
            else
            {
                lock (_caches)
                {
                    // GetRange yields a new list, so later quote updates do not change the
                    // caller's bars list.
                    _caches.Add(new SymbolCache(selection.Symbol, selection.Periodicity, selection.Interval, selection.BarsAmount) { Bars = bars.GetRange(bars.Count - selection.BarsAmount, selection.BarsAmount), RegularSession = selection.StockRegularSession});
                }
            }
        }

        public bool IsSymbolWatching(string symbol)
        {
            lock (_caches)
            {
                return _caches.Any(p => p.Symbol.Equals(symbol, StringComparison.InvariantCultureIgnoreCase));
            }
        }

        public void OnQuote(QuoteData quote)
        {
            lock (_caches)
            {
                // Quotes for symbols with no cache are dropped here. This test compares symbols
                // case-sensitively, unlike the cache lookups.
                if (!_caches.Any(cache => cache.Symbol.Equals(quote.Symbol)))
                {
                    return;
                }
            }
            lock (_incomeQuotes)
            {
                _incomeQuotes.Enqueue(quote);
            }
        }
        /// <summary>
        /// Runs until the thread is aborted in Dispose, so quotes reach the caches up to about a
        /// second after OnQuote queued them.
        /// </summary>
        private void QuoteProcessingLoop()
        {
            while (true)
            {
                List<QuoteData> quotes = null;

                lock (_incomeQuotes)
                {
                    if (_incomeQuotes.Count > 0)
                    {
                        // Takes the whole backlog in one step, so the queue lock is held only
                        // briefly and OnQuote is not blocked while quotes are processed.
                        quotes = _incomeQuotes.ToList();
                        _incomeQuotes.Clear();
                    }
                }

                if (quotes != null)
                {
                    foreach (var quote in quotes)
                    {
                        lock (_caches)
                        {
                            ProcessQuote(quote);
                        }
                    }
                    quotes.Clear();
                }

                Thread.Sleep(1000);
            }
        }

        private void ProcessQuote(QuoteData quote)
        {
            // Called with _caches locked. Every cache of the quote's symbol gets the quote,
            // whatever its periodicity.
            foreach (var cache in _caches.ToList().Where(p => p.Symbol == quote.Symbol))
            {
                var bars = cache.Bars;
                var price = quote.Price;
                var lastBarTime = bars.Count > 0 ? bars.Last().Date : DateTime.MinValue;
                // IsNextBar decides whether the quote belongs to the last bar or starts a new one,
                // and it can update lastBarTime by ref; that value then dates any bar created
                // below. The last argument says whether the symbol is one of the data manager's
                // main symbols.
                var barstate = GlobalHelper.IsNextBar(quote.Date, cache.Periodicity,
                                                      cache.Interval, ref lastBarTime,
                                                      Core.GlobalCore.DataManager.MainSymbols.Any(
                                                          p => p.Name.Equals(quote.Symbol, StringComparison.InvariantCultureIgnoreCase)));

                BarData bar;
                if (barstate == BarState.Current)
                {
                    // An empty cache first gets a bar seeded with the quote's price, and the
                    // update below then applies to it.
                    if (bars.Count == 0)
                    {
                        bar = new BarData
                        {
                            Date = lastBarTime,
                            Open = price,
                            High = price,
                            Low = price,
                            Close = price
                        };
                        bars.Add(bar);
                    }
                    else
                    {
                        bar = bars.Last();
                    }
                    bar.Close = price;
                    if (price > bar.High)
                    {
                        bar.High = price;
                    }
                    if (price < bar.Low)
                    {
                        bar.Low = price;
                    }
                    bar.Volume += quote.TradedVolume;
                }
                else if (barstate == BarState.Next)
                {
                    double open = quote.Price;
                    if (bars.Count != 0)
                    {
                        // A new bar opens at the previous bar's close rather than at the quote
                        // price. Only a bar that starts an empty list opens at the quote price.
                        open = bars.Last().Close;
                    }
                    bars.Add(new BarData { Date = lastBarTime, Open = open, High = price, Low = price, Close = price, Volume = quote.TradedVolume });
                }
            }
        }

        public void ClearCache()
        {
            lock (_caches)
            {
                _caches.Clear();
            }
        }

        public void ClearCache(List<string> symbolsInUse)
        {
            lock (_caches)
            {
                // Keeps only caches whose symbol appears in symbolsInUse, compared without regard
                // to case.
                foreach (var cache in _caches.ToList().Where(q => !symbolsInUse.Exists(p => p.Equals(q.Symbol, StringComparison.InvariantCultureIgnoreCase))))
                {
                    _caches.Remove(cache);
                }
            }
        }

        public void Dispose()
        {
            if (_quoteProcessingThread != null)
            {
                // Ends the otherwise endless processing loop.
                _quoteProcessingThread.Abort();
            }
            _cacheCleaningTimer.Stop();
        }
    }
}
