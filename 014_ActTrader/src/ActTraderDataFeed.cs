using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows.Controls;
using ActTraderServer;
using LORRIRIA.Interfaces;

namespace LORRIRIA.ActTrader
{
    /// <summary>
    /// Forex and crypto data feed of the ActTrader platform. History is answered through OnBars
    /// on a pool thread, after GetHistory has returned the request id; quotes of the subscribed
    /// symbols come through OnQuote.
    /// </summary>
    public class ActTraderDataFeed : IDataFeed
    {
        #region Fields

        /// <summary>
        /// Weeks and other groups of bars are counted from this Sunday midnight.
        /// </summary>
        private static readonly DateTime GroupsOrigin = new DateTime(1, 1, 7);

        private readonly bool _useNewForexEndPoints;
        private readonly HashSet<string> _subscribed = new HashSet<string>();
        private readonly Dictionary<string, QuoteData> _lastPrices = new Dictionary<string, QuoteData>();
        private PriceServer _server;

        #endregion

        #region Constructor

        public ActTraderDataFeed(bool useNewForexEndPoints)
        {
            _useNewForexEndPoints = useNewForexEndPoints;
            AllowedSymbols = ActTraderHelper.AllowedSymbols.Select(s => new Symbol { Name = s, DataFeedName = Name }).ToList().AsReadOnly();
            // The crypto symbols are the sub-symbols. They are the same objects as in AllowedSymbols,
            // so callers can take them out of that list.
            AllowedSubSymbols = AllowedSymbols.Where(s => ActTraderHelper.AllowedCryptoSymbols.Contains(s.Name)).ToList().AsReadOnly();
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
            get { return "ActTrader"; }
        }

        public ReadOnlyCollection<Symbol> AllowedSymbols { get; private set; }

        public ReadOnlyCollection<Symbol> AllowedSubSymbols { get; private set; }

        public ReadOnlyCollection<TimeFrame> SupportedTimeFrames
        {
            get { return ActTraderHelper.SupportedTimeFrames.AsReadOnly(); }
        }

        public bool IsConnected
        {
            get { return _server != null; }
        }

        /// <summary>
        /// The session id the servers gave at login.
        /// </summary>
        public string User { get; private set; }

        #endregion

        #region Login

        /// <summary>
        /// Opens a session and subscribes again the symbols subscribed so far. Returns the session
        /// id, or string.Empty when the servers can't be reached.
        /// </summary>
        public string LoginMain()
        {
            var server = new PriceServer(_useNewForexEndPoints);
            try
            {
                User = server.Login();
            }
            catch (Exception e)
            {
                Journal("Connection to ActTrader failed.", e);
                return string.Empty;
            }
            server.Quote += ServerOnQuote;
            lock (_subscribed)
                foreach (var symbol in _subscribed)
                    server.Subscribe(symbol);
            _server = server;
            Journal("Connected to ActTrader.", null);
            RaiseConnectionStatus(true);
            return User;
        }

        /// <summary>
        /// ActTrader is always the main feed.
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
            Journal("Disconnected from ActTrader.", null);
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
        /// NaN for a symbol without a known pip size.
        /// </summary>
        public double GetPipSize(string symbol)
        {
            double pipSize;
            return ActTraderHelper.SymbolsPipSize.TryGetValue(symbol, out pipSize) ? pipSize : double.NaN;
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
            var request = new HistoryRequestParams(Guid.NewGuid(), chartSelection);
            ThreadPool.QueueUserWorkItem(state => SendHistory(request));
            return request.Guid;
        }

        private void SendHistory(HistoryRequestParams request)
        {
            var selection = request.Selection;
            var server = _server;
            var bars = new List<BarData>();
            string error = null;
            if (ActTraderHelper.SymbolIdByName(selection.Symbol) == string.Empty)
                error = "Unknown symbol " + selection.Symbol;
            else if (server == null)
                error = "Not connected to ActTrader";
            else
            {
                var period = (BarPeriod)Enum.Parse(typeof(BarPeriod), selection.Periodicity.ToString());
                foreach (var bar in server.GetBars(selection.Symbol, period, selection.Interval, selection.BarsAmount))
                    AddToGroup(bars, bar, request);
            }
            var handler = OnBars;
            if (handler != null)
                handler(this, new BarsEventArgs(request.Guid, bars, error));
        }

        /// <summary>
        /// Adds the platform's bar to the list, or folds it into the last bar when both fall in one
        /// bar of the interval the user asked for.
        /// </summary>
        private static void AddToGroup(List<BarData> bars, Bar bar, HistoryRequestParams request)
        {
            var date = request.ArtificialInterval == ArtificialInterval.None ? bar.Time : GroupStart(bar.Time, request);
            var last = bars.LastOrDefault();
            if (last != null && last.Date == date)
            {
                last.UpdateBar(bar.High, bar.Volume);
                last.UpdateBar(bar.Low, 0);
                last.UpdateBar(bar.Close, 0);
            }
            else
                bars.Add(new BarData { Date = date, Open = bar.Open, High = bar.High, Low = bar.Low, Close = bar.Close, Volume = bar.Volume });
        }

        /// <summary>
        /// Opening time of the asked bar that holds the given time. The request's selection is in
        /// the platform's interval by now: minutes, hours, days, weeks or months.
        /// </summary>
        private static DateTime GroupStart(DateTime time, HistoryRequestParams request)
        {
            int size;
            switch (request.ArtificialInterval)
            {
                case ArtificialInterval.FiveMinutesTo10Minutes: size = 10; break;
                case ArtificialInterval.HourTo2Hours: size = 2; break;
                case ArtificialInterval.HourTo3Hours: size = 3; break;
                case ArtificialInterval.HourTo4Hours: size = 4; break;
                case ArtificialInterval.HourTo8Hours: size = 8; break;
                case ArtificialInterval.MonthToYear: size = 12; break;
                default: size = request.OriginalInterval; break;
            }
            var periodicity = request.Selection.Periodicity;
            if (periodicity == EPeriodicity.Month)
            {
                var months = (time.Year * 12 + time.Month - 1) / size * size;
                return new DateTime(months / 12, months % 12 + 1, 1);
            }
            var span = size * (periodicity == EPeriodicity.Minute ? TimeSpan.TicksPerMinute
                : periodicity == EPeriodicity.Hour ? TimeSpan.TicksPerHour
                : periodicity == EPeriodicity.Week ? 7 * TimeSpan.TicksPerDay : TimeSpan.TicksPerDay);
            var ticks = (time - GroupsOrigin).Ticks;
            return GroupsOrigin.AddTicks(ticks - ticks % span);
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
