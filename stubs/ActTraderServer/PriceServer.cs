// Stand-in for the ActTrader price servers that LORRIRIA.ActTrader.ActTraderDataFeed talks to.
// Their wire protocol is not in the source tree and the servers can't be had here, so a session
// answers in-process from a sample file of hourly bars named by DataFile: history is built from
// the file's bars, and quotes replay the file's closes as bids with a fixed spread, stamped an hour
// apart after the file's last hour, so that they go on from the history.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;

namespace ActTraderServer
{
    public enum BarPeriod
    {
        Minute,
        Hour,
        Day,
        Week,
        Month
    }

    /// <summary>One bar; Time is its opening time.</summary>
    public class Bar
    {
        public DateTime Time;
        public double Open, High, Low, Close, Volume;
    }

    /// <summary>A session with the price servers.</summary>
    public class PriceServer
    {
        /// <summary>
        /// The sample data (CSV: Symbol,Time,Open,High,Low,Close,Volume, hourly bars). A relative
        /// path is taken from the application's folder.
        /// </summary>
        public static string DataFile = Path.Combine("MarketData", "bars.csv");

        /// <summary>Time between two replayed quotes of a symbol.</summary>
        private static readonly TimeSpan QuoteInterval = TimeSpan.FromMilliseconds(200);

        /// <summary>Ask minus bid, in steps of the data's last decimal.</summary>
        private const int SpreadPoints = 20;

        private readonly Dictionary<string, int> _subscriptions = new Dictionary<string, int>();
        private List<Row> _rows;
        private Timer _timer;

        /// <summary>Raised with symbol, time, bid and ask for every replayed quote.</summary>
        public event Action<string, DateTime, double, double> Quote;

        /// <summary>The platform has an old and a new set of forex servers; here both serve the sample.</summary>
        public PriceServer(bool newEndPoints)
        {
        }

        /// <summary>Opens the session and returns its id; throws when the data can't be read.</summary>
        public string Login()
        {
            _rows = File.ReadLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, DataFile)).Skip(1)
                .Select(line => new Row(line.Split(','))).ToList();
            _timer = new Timer(state => SendQuotes(), null, QuoteInterval, QuoteInterval);
            return Guid.NewGuid().ToString("N");
        }

        public void Logout()
        {
            _timer.Dispose();
        }

        /// <summary>
        /// The symbol's last count bars of the period; size counts hours for BarPeriod.Hour. The
        /// sample holds hourly bars, so minute bars are never served.
        /// </summary>
        public List<Bar> GetBars(string symbol, BarPeriod period, int size, int count)
        {
            if (period == BarPeriod.Minute)
                return new List<Bar>();
            var bars = _rows.Where(r => r.Symbol == symbol).GroupBy(r => Start(r.Time, period, size)).Select(g => new Bar
            {
                Time = g.Key,
                Open = g.First().Open,
                High = g.Max(r => r.High),
                Low = g.Min(r => r.Low),
                Close = g.Last().Close,
                Volume = g.Sum(r => r.Volume)
            }).ToList();
            return bars.Skip(bars.Count - count).ToList();
        }

        public void Subscribe(string symbol)
        {
            lock (_subscriptions)
                if (!_subscriptions.ContainsKey(symbol))
                    _subscriptions.Add(symbol, 0);
        }

        public void Unsubscribe(string symbol)
        {
            lock (_subscriptions)
                _subscriptions.Remove(symbol);
        }

        private static DateTime Start(DateTime time, BarPeriod period, int size)
        {
            switch (period)
            {
                case BarPeriod.Hour:
                    return time.Date.AddHours(time.Hour - time.Hour % size);
                case BarPeriod.Day:
                    return time.Date;
                case BarPeriod.Week:
                    return time.Date.AddDays(-(int)time.DayOfWeek);
                default:
                    return new DateTime(time.Year, time.Month, 1);
            }
        }

        /// <summary>
        /// Sends each subscribed symbol's next close, starting again after its last bar; the n-th
        /// quote of a symbol is stamped n hours after the file's last hour.
        /// </summary>
        private void SendQuotes()
        {
            var quotes = new List<KeyValuePair<Row, int>>();
            lock (_subscriptions)
                foreach (var symbol in _subscriptions.Keys.ToList())
                {
                    var rows = _rows.Where(r => r.Symbol == symbol).ToList();
                    var sent = _subscriptions[symbol]++;
                    if (rows.Count > 0)
                        quotes.Add(new KeyValuePair<Row, int>(rows[sent % rows.Count], sent + 1));
                }
            var handler = Quote;
            if (handler == null || quotes.Count == 0)
                return;
            var end = _rows.Max(r => r.Time);
            foreach (var quote in quotes)
                handler(quote.Key.Symbol, end.AddHours(quote.Value), quote.Key.Close, quote.Key.Close + SpreadPoints * quote.Key.Point);
        }

        private class Row : Bar
        {
            public readonly string Symbol;
            public readonly double Point;

            public Row(string[] fields)
            {
                Symbol = fields[0];
                Time = DateTime.ParseExact(fields[1], "yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture);
                Open = double.Parse(fields[2], CultureInfo.InvariantCulture);
                High = double.Parse(fields[3], CultureInfo.InvariantCulture);
                Low = double.Parse(fields[4], CultureInfo.InvariantCulture);
                Close = double.Parse(fields[5], CultureInfo.InvariantCulture);
                Volume = double.Parse(fields[6], CultureInfo.InvariantCulture);
                var dot = fields[5].IndexOf('.');
                Point = dot < 0 ? 1 : Math.Pow(10, dot + 1 - fields[5].Length);
            }
        }
    }
}
