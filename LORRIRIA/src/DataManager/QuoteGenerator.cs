/*
 * Produces simulated EUR/USD quotes and folds them into one-minute bars. On construction it builds
 * a random walk covering the last day and runs it through ProcessQuote, so Bars starts with a day
 * of history. Later quotes, such as those from the test window, go through the same ProcessQuote
 * and are announced on NewQuote.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using LORRIRIA.Interfaces;

namespace LORRIRIA.DataManager
{
    class QuoteGenerator
    {
        /// <summary>
        /// Starts with an empty handler so raising the event never needs a null check. During
        /// construction only this handler runs, because no subscriber can attach yet.
        /// </summary>
        public event EventHandler<EventArgs<QuoteData>> NewQuote = (a, b) => { };

        public readonly List<BarData> Bars = new List<BarData>();
        private readonly Random _random= new Random();
        private DateTime _lastBarTime = DateTime.MinValue;

        public QuoteGenerator()
        {
            foreach (var quote in GenerateQuotes())
            {
                ProcessQuote(quote);
            }
        }

        public void ProcessQuote(QuoteData quote)
        {
            // _lastBarTime carries the current bar's start time across calls, and it dates each
            // newly opened bar.
            var barstate = GlobalHelper.IsNextBar(quote.Date,EPeriodicity.Minute,1, ref _lastBarTime,
                                                  Core.GlobalCore.DataManager.MainSymbols.Any(p=>p.Name.Equals(quote.Symbol, StringComparison.InvariantCultureIgnoreCase))
                                                  );
            if (barstate == BarState.Current)
            {
                Bars.Last().UpdateBar(quote.Price, quote.TradedVolume);
            }
            else if (barstate == BarState.Next)
            {
                Bars.Add(new BarData
                {Date = _lastBarTime, Open = quote.Price, High = quote.Price, Low = quote.Price, Close = quote.Price, Volume = quote.TradedVolume});
            }
            NewQuote(this, new EventArgs<QuoteData>(quote));
        }

        private IEnumerable<QuoteData> GenerateQuotes()
        {
            var startDate = DateTime.UtcNow.AddDays(-1);
            var endData = DateTime.UtcNow;
            var time = startDate;
            double lastPrice = 1.2;
            var list = new List<QuoteData>();
            while (time < endData)
            {
                // Next(3) returns 0 to 2, so each simulated second holds one to three quotes.
                var quotesPerSecond = _random.Next(3) + 1;
                for (var i = 0; i < quotesPerSecond; i++)
                {
                    // Quotes are spread across the first 900 ms of each second: with three quotes
                    // the offsets are 0, 300 and 600 ms.
                    var quote = GenerateRandomQuote(time.AddMilliseconds((double)i/quotesPerSecond * 900), lastPrice);
                    lastPrice = quote.Price;
                    list.Add(quote);
                }
                time = time.AddSeconds(1);
            }

            return list;
        }


        private QuoteData GenerateRandomQuote(DateTime dateTime, double lastPrice)
        {
            return new QuoteData
            {
                Symbol = "EUR/USD", Date = dateTime,
                Price = RandomSign()*_random.NextDouble()/10000 + lastPrice,
                TradedVolume = _random.Next(100)
            };
        }

        private int RandomSign()
        {
            return _random.NextDouble() > 0.5 ? 1 : -1;
        }
    }
}
