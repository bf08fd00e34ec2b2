using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows.Controls;
using ActTraderServer;
using LORRIRIA.Interfaces;

namespace LORRIRIA.DataFeed
{
    /// <summary>
    /// The secondary forex feed, opened for the program's user. Its own price servers are not part
    /// of this program, so it takes its prices from the price-server stand-in the primary feed uses
    /// (stubs/ActTraderServer). History is answered through OnBars on a pool thread, after
    /// GetHistory has returned the request id; quotes of the subscribed symbols come through OnQuote.
    /// </summary>
    public class DataFeed : IDataFeed
    {
        #region Fields

        private static readonly string[] ForexSymbols =
        {
            "EUR/USD", "GBP/USD", "USD/JPY", "USD/CHF", "EUR/GBP", "EUR/JPY", "GBP/JPY", "AUD/USD", "USD/CAD", "NZD/USD",
            "EUR/CHF", "EUR/AUD", "EUR/CAD", "GBP/CHF", "AUD/JPY", "CAD/JPY", "CHF/JPY", "NZD/JPY", "XAU/USD", "XAG/USD"
        };

        /// <summary>
        /// Pip sizes other than 0.0001.
        /// </summary>
        private static readonly Dictionary<string, double> OtherPipSizes = new Dictionary<string, double>
        {
            { "USD/JPY", 0.01 }, { "EUR/JPY", 0.01 }, { "GBP/JPY", 0.01 }, { "AUD/JPY", 0.01 }, { "CAD/JPY", 0.01 },
            { "CHF/JPY", 0.01 }, { "NZD/JPY", 0.01 }, { "XAU/USD", 0.01 }, { "XAG/USD", 0.001 }
        };

        private static readonly List<TimeFrame> TimeFrames = new List<TimeFrame>
        {
            new TimeFrame(1, EPeriodicity.Hour),
            new TimeFrame(2, EPeriodicity.Hour),
            new TimeFrame(4, EPeriodicity.Hour),
            new TimeFrame(8, EPeriodicity.Hour),
            new TimeFrame(1, EPeriodicity.Day),
            new TimeFrame(1, EPeriodicity.Week),
            new TimeFrame(1, EPeriodicity.Month)
        };

        private readonly string _version;
        private readonly HashSet<string> _subscribed = new HashSet<string>();
        private readonly Dictionary<string, QuoteData> _lastPrices = new Dictionary<string, QuoteData>();
        private PriceServer _server;

        #endregion

        #region Constructor

        /// <param name="user">The program's user, for whom the session is opened.</param>
        /// <param name="version">Version of the feed's protocol the program speaks.</param>
        public DataFeed(string user, string version)
        {
            User = user;
            _version = version;
            AllowedSymbols = ForexSymbols.Select(s => new Symbol { Name = s, DataFeedName = Name }).ToList().AsReadOnly();
            AllowedSubSymbols = new List<Symbol>().AsReadOnly();
        }

        #endregion

        #region Events

        public event EventHandler<QuoteEventArgs> OnQuote;
        public event EventHandler<BarsEventArgs> OnBars;
        public event EventHandler<DataFeedJournalEventArgs> DataFeedJournal;
        public event EventHandler<ConnectionStatusEventArgs> ConnectionStatus;

        #endregion

        #region Properties

        public string Name
        {
            get { return "DataFeed"; }
        }

        public ReadOnlyCollection<Symbol> AllowedSymbols { get; private set; }

        public ReadOnlyCollection<Symbol> AllowedSubSymbols { get; private set; }

        public ReadOnlyCollection<TimeFrame> SupportedTimeFrames
        {
            get { return TimeFrames.AsReadOnly(); }
        }

        public bool IsConnected
        {
            get { return _server != null; }
        }

        public string User { get; private set; }

        #endregion

        #region Login

        /// <summary>
        /// Opens a session and subscribes again the symbols subscribed so far. Returns the session
        /// id, or string.Empty when the servers can't be reached.
        /// </summary>
        public string LoginMain()
        {
            var server = new PriceServer(false);
            string session;
            try
            {
                session = server.Login();
            }
            catch (Exception e)
            {
                Journal("Connection to the data feed failed.", e);
                return string.Empty;
            }
            server.Quote += ServerOnQuote;
            lock (_subscribed)
                foreach (var symbol in _subscribed)
                    server.Subscribe(symbol);
            _server = server;
            Journal(string.Format("Connected to the data feed as {0} (protocol {1}).", User, _version), null);
            RaiseConnectionStatus(true);
            return session;
        }

        /// <summary>
        /// This feed is only a main one.
        /// </summary>
        public bool LoginAdditional(string credentials)
        {
            throw new NotSupportedException();
        }

        public void Logout()
        {
            var server = _server;
            if (server == null)
                return;
            _server = null;
            server.Quote -= ServerOnQuote;
            server.Logout();
            Journal("Disconnected from the data feed.", null);
            RaiseConnectionStatus(false);
        }

        /// <summary>
        /// The feed needs no login fields.
        /// </summary>
        public UserControl GetLoginControl()
        {
            throw new NotSupportedException();
        }

        #endregion

        #region Quotes

        public void Subscribe(string symbol)
        {
            lock (_subscribed)
                _subscribed.Add(symbol);
            var server = _server;
            if (server != null)
                server.Subscribe(symbol);
        }

        public void Unsubscribe(string symbol)
        {
            lock (_subscribed)
                _subscribed.Remove(symbol);
            var server = _server;
            if (server != null)
                server.Unsubscribe(symbol);
        }

        /// <summary>
        /// The last quote of the symbol, or null before its first quote.
        /// </summary>
        public QuoteData GetLastPrice(string symbol)
        {
            QuoteData quote;
            lock (_lastPrices)
                return _lastPrices.TryGetValue(symbol, out quote) ? quote : null;
        }

        /// <summary>
        /// NaN for a symbol the feed doesn't serve.
        /// </summary>
        public double GetPipSize(string symbol)
        {
            if (!ForexSymbols.Contains(symbol))
                return double.NaN;
            double pipSize;
            return OtherPipSizes.TryGetValue(symbol, out pipSize) ? pipSize : 0.0001;
        }

        /// <summary>
        /// Currency pairs have no company.
        /// </summary>
        public string GetCompanyName(string symbol)
        {
            return string.Empty;
        }

        private void ServerOnQuote(string symbol, DateTime time, double bid, double ask)
        {
            var quote = new QuoteData { Symbol = symbol, Date = time, BidPrice = bid, AskPrice = ask, Price = bid, PipSize = GetPipSize(symbol), FeedName = Name };
            lock (_lastPrices)
                _lastPrices[symbol] = quote;
            var handler = OnQuote;
            if (handler != null)
                handler(this, new QuoteEventArgs(quote));
        }

        #endregion

        #region History

        public Guid GetHistory(ChartSelection chartSelection)
        {
            var id = Guid.NewGuid();
            ThreadPool.QueueUserWorkItem(state => SendHistory(id, chartSelection));
            return id;
        }

        /// <summary>
        /// Hours come in any number of hours; days, weeks and months one at a time.
        /// </summary>
        private void SendHistory(Guid id, ChartSelection selection)
        {
            var server = _server;
            var bars = new List<BarData>();
            string error = null;
            if (!ForexSymbols.Contains(selection.Symbol))
                error = "Unknown symbol " + selection.Symbol;
            else if (server == null)
                error = "Not connected to the data feed";
            else if (!TimeFrames.Any(t => t.Periodicity == selection.Periodicity && (t.Interval == selection.Interval || selection.Periodicity == EPeriodicity.Hour)))
                error = string.Format("Unsupported time frame {0} {1}", selection.Interval, selection.Periodicity);
            else
            {
                var period = (BarPeriod)Enum.Parse(typeof(BarPeriod), selection.Periodicity.ToString());
                bars.AddRange(server.GetBars(selection.Symbol, period, selection.Interval, selection.BarsAmount)
                                    .Select(bar => new BarData { Date = bar.Time, Open = bar.Open, High = bar.High, Low = bar.Low, Close = bar.Close, Volume = bar.Volume }));
            }
            var handler = OnBars;
            if (handler != null)
                handler(this, new BarsEventArgs(id, bars, error));
        }

        #endregion

        #region Journal

        private void Journal(string message, Exception exception)
        {
            var handler = DataFeedJournal;
            if (handler != null)
                handler(this, new DataFeedJournalEventArgs(message, exception));
        }

        private void RaiseConnectionStatus(bool isConnected)
        {
            var handler = ConnectionStatus;
            if (handler != null)
                handler(this, new ConnectionStatusEventArgs(isConnected));
        }

        #endregion
    }
}
