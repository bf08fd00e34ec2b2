using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Windows.Controls;
using ActTraderServer;
using LORRIRIA.Interfaces;

namespace LORRIRIA.ActTrader
{
    /// <summary>
    /// A data feed that takes its prices from the ActTrader price servers (stubs/ActTraderServer):
    /// the session, the subscriptions, the quotes and the answer of history requests. What each
    /// feed serves (name, symbols, pip sizes, time frames, how its bars are read) and the title
    /// its journal texts give the servers are its own.
    /// </summary>
    public abstract class PriceServerDataFeed : IDataFeed
    {
        #region Fields

        private readonly bool _useNewForexEndPoints;
        private readonly HashSet<string> _subscribed = new HashSet<string>();
        private readonly Dictionary<string, QuoteData> _lastPrices = new Dictionary<string, QuoteData>();
        private PriceServer _server;

        #endregion

        #region Constructor

        protected PriceServerDataFeed(bool useNewForexEndPoints)
        {
            _useNewForexEndPoints = useNewForexEndPoints;
        }

        #endregion

        #region Events

        public event EventHandler<QuoteEventArgs> OnQuote;
        public event EventHandler<BarsEventArgs> OnBars;
        public event EventHandler<DataFeedJournalEventArgs> DataFeedJournal;
        public event EventHandler<ConnectionStatusEventArgs> ConnectionStatus;

        #endregion

        #region Properties

        public abstract string Name { get; }

        public ReadOnlyCollection<Symbol> AllowedSymbols { get; protected set; }

        public ReadOnlyCollection<Symbol> AllowedSubSymbols { get; protected set; }

        public abstract ReadOnlyCollection<TimeFrame> SupportedTimeFrames { get; }

        public bool IsConnected
        {
            get { return _server != null; }
        }

        public string User { get; protected set; }

        /// <summary>
        /// How the journal texts name the servers.
        /// </summary>
        protected abstract string ServerTitle { get; }

        protected virtual string ConnectedMessage
        {
            get { return "Connected to " + ServerTitle + "."; }
        }

        #endregion

        #region Login

        /// <summary>
        /// Opens a session and subscribes again the symbols subscribed so far. Returns the session
        /// id, or string.Empty when the servers can't be reached.
        /// </summary>
        public string LoginMain()
        {
            var server = new PriceServer(_useNewForexEndPoints);
            string session;
            try
            {
                session = server.Login();
            }
            catch (Exception e)
            {
                Journal("Connection to " + ServerTitle + " failed.", e);
                return string.Empty;
            }
            OnSessionOpened(session);
            server.Quote += ServerOnQuote;
            lock (_subscribed)
                foreach (var symbol in _subscribed)
                    server.Subscribe(symbol);
            _server = server;
            Journal(ConnectedMessage, null);
            RaiseConnectionStatus(true);
            return session;
        }

        /// <summary>
        /// Called with the session id the servers gave, before the subscriptions are sent again.
        /// </summary>
        protected virtual void OnSessionOpened(string session)
        {
        }

        /// <summary>
        /// These feeds are only main ones.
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
            Journal("Disconnected from " + ServerTitle + ".", null);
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

        public abstract double GetPipSize(string symbol);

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

        public abstract Guid GetHistory(ChartSelection chartSelection);

        /// <summary>
        /// True for a symbol whose history the feed serves.
        /// </summary>
        protected abstract bool IsServed(string symbol);

        /// <summary>
        /// Answers the request through OnBars on a pool thread. An unknown symbol or a closed
        /// session is an error; else readBars adds the bars from the servers to the list and
        /// returns null, or returns the error. An error also goes to the journal.
        /// </summary>
        protected void SendHistory(Guid id, ChartSelection selection, Func<PriceServer, List<BarData>, string> readBars)
        {
            ThreadPool.QueueUserWorkItem(state =>
            {
                var server = _server;
                var bars = new List<BarData>();
                string error;
                if (!IsServed(selection.Symbol))
                    error = "Unknown symbol " + selection.Symbol;
                else if (server == null)
                    error = "Not connected to " + ServerTitle;
                else
                    error = readBars(server, bars);
                if (error != null)
                    Journal(error, null);
                var handler = OnBars;
                if (handler != null)
                    handler(this, new BarsEventArgs(id, bars, error));
            });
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
