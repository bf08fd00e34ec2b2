#region using

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Windows.Controls;
using LORRIRIA.Interfaces;

#endregion

namespace LORRIRIA.KiBotXignite
{
    /// <summary>
    /// Stock data feed: history from Kibot, last sales from Xignite
    /// </summary>
    public sealed class KibotXigniteDataFeed : IDataFeed
    {
        #region Fields

        private readonly HistoricalBarFeed _historyFeed = new HistoricalBarFeed();
        private readonly LastSaleQuoteFeed _quoteFeed = new LastSaleQuoteFeed();
        private readonly Dictionary<string, QuoteData> _lastPrices = new Dictionary<string, QuoteData>();
        private static readonly ReadOnlyCollection<Symbol> NoSymbols = new ReadOnlyCollection<Symbol>(new Symbol[0]);

        #endregion //Fields

        #region Constructor

        public KibotXigniteDataFeed()
        {
            _historyFeed.AddJournalHandler(OnJournal);
            _quoteFeed.AddJournalHandler((EventHandler<DataFeedJournalEventArgs>)OnJournal);
            _quoteFeed.AddJournalHandler((EventHandler<QuoteEventArgs>)OnQuoteFeedQuote);
        }

        #endregion //Constructor

        #region Events

        public event EventHandler<QuoteEventArgs> OnQuote;

        public event EventHandler<BarsEventArgs> OnBars;

        public event EventHandler<DataFeedJournalEventArgs> DataFeedJournal;

        public event EventHandler<ConnectionStatusEventArgs> ConnectionStatus;

        #endregion //Events

        #region Properties

        public string Name
        {
            get { return _quoteFeed.GetFeedName(); }
        }

        /// <summary>
        /// The stocks Xignite lists; empty until the login
        /// </summary>
        public ReadOnlyCollection<Symbol> AllowedSymbols
        {
            get { return _quoteFeed.GetSymbols() ?? NoSymbols; }
        }

        /// <summary>
        /// Stocks have no sub-symbols
        /// </summary>
        public ReadOnlyCollection<Symbol> AllowedSubSymbols
        {
            get { return NoSymbols; }
        }

        public ReadOnlyCollection<TimeFrame> SupportedTimeFrames
        {
            get { return _historyFeed.GetTimeFrames(); }
        }

        public bool IsConnected
        {
            get { return _historyFeed.IsLoggedIn(); }
        }

        public string User { get; private set; }

        #endregion //Properties

        #region Public Methods

        /// <summary>
        /// This feed is only an additional one
        /// </summary>
        public string LoginMain()
        {
            return string.Empty;
        }

        /// <summary>
        /// Logs in to Kibot, then connects to Xignite
        /// </summary>
        /// <param name="credentials">"user,password,key": the Kibot user and password, and the Xignite user</param>
        public bool LoginAdditional(string credentials)
        {
            var parts = credentials.Split(',');
            User = parts[0];
            bool connected = _historyFeed.Login(parts[0], parts[1]) && _quoteFeed.Connect(parts[2]);
            var handler = ConnectionStatus;
            if (handler != null)
            {
                handler(this, new ConnectionStatusEventArgs(connected));
            }
            return connected;
        }

        public void Logout()
        {
            _historyFeed.StopRefresh();
            _quoteFeed.Disconnect();
        }

        public UserControl GetLoginControl()
        {
            throw new NotSupportedException();
        }

        public void Subscribe(string symbol)
        {
            _quoteFeed.Subscribe(symbol);
        }

        public void Unsubscribe(string symbol)
        {
            _quoteFeed.Unsubscribe(symbol);
        }

        /// <summary>
        /// Downloads the bars on a worker thread and raises them through OnBars under the returned id
        /// </summary>
        public Guid GetHistory(ChartSelection chartSelection)
        {
            var id = Guid.NewGuid();
            ThreadPool.QueueUserWorkItem(state =>
                {
                    var handler = OnBars;
                    var bars = _historyFeed.GetBars(chartSelection);
                    if (handler != null)
                    {
                        handler(this, new BarsEventArgs(id, bars, null));
                    }
                });
            return id;
        }

        public double GetPipSize(string symbol)
        {
            return _quoteFeed.GetPipSize(symbol);
        }

        /// <summary>
        /// The last quote received for the symbol, or null
        /// </summary>
        public QuoteData GetLastPrice(string symbol)
        {
            QuoteData quote;
            lock (_lastPrices)
            {
                return _lastPrices.TryGetValue(symbol, out quote) ? quote : null;
            }
        }

        public string GetCompanyName(string symbol)
        {
            return _quoteFeed.GetCompanyName(symbol);
        }

        /// <summary>
        /// Keeps the stocks a demo client or a rates panel watches subscribed; an empty list drops them
        /// </summary>
        /// <param name="clientId">Id of the client</param>
        /// <param name="symbols">Stocks the client watches</param>
        public void SpecialForStockDemoTrading(string clientId, List<string> symbols)
        {
            _quoteFeed.SetSubscriptions(clientId, symbols);
        }

        #endregion //Public Methods

        #region Private Methods

        private void OnJournal(object sender, DataFeedJournalEventArgs e)
        {
            var handler = DataFeedJournal;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        private void OnQuoteFeedQuote(object sender, QuoteEventArgs e)
        {
            lock (_lastPrices)
            {
                _lastPrices[e.Quota.Symbol] = e.Quota;
            }
            var handler = OnQuote;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        #endregion //Private Methods
    }
}
