#region using

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Timers;
using LORRIRIA.Helpers;
using LORRIRIA.Interfaces;
using LORRIRIA.KiBotXignite;
using LORRIRIA.KiBotXignite.Properties;
using RemoteNASDAQLastSale = LORRIRIA.KiBotXignite.RemoteNASDAQLastSale;
using Timer = System.Timers.Timer;

#endregion

#region Classes

/// <summary>
/// Represents a class with data reading logic from Kibot service
/// </summary>
sealed class HistoricalBarFeed
{
    #region Fields

    private ReadOnlyCollection<TimeFrame> _timeFrames;
    private bool _isConnected;

    /// <summary>
    /// Just a stamp, init as unique ID
    /// </summary>
    private readonly string _stamp = Guid.NewGuid().ToString();
    private readonly Timer _timer = new Timer(TimeSpan.FromSeconds(5).TotalMilliseconds);
    private readonly TimeZoneInfo _easternZone = TimeZoneInfo.FindSystemTimeZoneById("Eastern Standard Time");
    private readonly CultureInfo _ci = CultureInfo.InvariantCulture;

    #endregion //Fields

    #region Constructor

    public HistoricalBarFeed()
    {
        _timer.Elapsed += _timer_Elapsed;
        SetTimeFrames(new ReadOnlyCollection<TimeFrame>(new[]
                {
                    new TimeFrame(1, EPeriodicity.Minute), new TimeFrame(5, EPeriodicity.Minute),
                    new TimeFrame(10, EPeriodicity.Minute), new TimeFrame(15, EPeriodicity.Minute),
                    new TimeFrame(30, EPeriodicity.Minute), new TimeFrame(1, EPeriodicity.Hour),
                    new TimeFrame(1, EPeriodicity.Day), new TimeFrame(1, EPeriodicity.Week),
                    new TimeFrame(1, EPeriodicity.Month), new TimeFrame(1, EPeriodicity.Year)
                    }));
    }

    #endregion //Constructor

    #region Properties

    /// <summary>
    /// Returns the time frames supported by the feed
    /// </summary>
    public ReadOnlyCollection<TimeFrame> GetTimeFrames()
    {
        return _timeFrames;
    }

    private void SetTimeFrames(ReadOnlyCollection<TimeFrame> value)
    {
        _timeFrames = value;
    }

    /// <summary>
    /// Returns true while the service is reachable
    /// </summary>
    public bool IsLoggedIn()
    {
        return _isConnected;
    }

    private void SetConnected(bool value)
    {
        _isConnected = value;
    }

    #endregion //Properties

    #region Public Methods

    /// <summary>
    /// registers the client with the server we are talking with
    /// </summary>
    /// <returns></returns>
    public bool Login(string user, string password)
    {
        string XigniteClientCreationURL = string.Format(Settings.Default.KiBotClientCreationFormat, user, password);
        string XigniteReturnCode = SynchGetText(XigniteClientCreationURL);

        // The service is treated as connected only when the reply starts with one of these two
        // prefixes. An empty reply from a failed request counts as not connected.
        bool isConnected = XigniteReturnCode.StartsWith("1:") || XigniteReturnCode.StartsWith("CREATED");

        //Start tracking connection
        if (isConnected)
            _timer.Start();
        SetConnected(isConnected);
        return isConnected;
    }

    /// <summary>
    /// Stops tracking the connection
    /// </summary>
    public void StopRefresh()
    {
        _timer.Stop();
    }

    /// <summary>
    /// Retrieves history bars for the chart selection
    /// </summary>
    /// <param name="chartSelection"></param>
    /// <returns></returns>
    public List<BarData> GetBars(ChartSelection chartSelection)
    {
        int days;
        string period = string.Empty;
        days = chartSelection.BarsAmount;
        switch (chartSelection.Periodicity)
        {
            case EPeriodicity.Minute:
                {
                    period = KiBotPeriodicity.Minute;
                    if (chartSelection.Interval == 1)
                    {
                        // This is a rough estimate of days from bars per day, plus one so the span
                        // is never zero. For example, 250 one-minute bars gives 250/100+1 = 3
                        // days.
                        days = chartSelection.BarsAmount / 100 + 1;
                    }
                    else if (chartSelection.Interval == 5)
                    {
                        days = chartSelection.BarsAmount / 40 + 1;
                        period = KiBotPeriodicity.Minute_5;
                    }
                    else if (chartSelection.Interval == 10)
                    {
                        days = chartSelection.BarsAmount / 20 + 1;
                        period = KiBotPeriodicity.Minute_10;
                    }
                    else if (chartSelection.Interval == 15)
                    {
                        days = chartSelection.BarsAmount / 10 + 1;
                        period = KiBotPeriodicity.Minute_15;
                    }
                    else if (chartSelection.Interval == 30)
                    {
                        period = KiBotPeriodicity.Minute_30;
                        days = chartSelection.BarsAmount / 5 + 1;
                    }
                    else
                    {
                        // Any other minute interval falls back to the 1-minute period string with
                        // a wider day span. For example, 30 bars gives 30/3+1 = 11 days.
                        days = chartSelection.BarsAmount / 3 + 1;
                    }
                    break;
                }
            case EPeriodicity.Hour:
                {
                    period = KiBotPeriodicity.Minute_60;
                    // Unlike the minute cases there is no +1 here, so one bar at Interval 1 gives
                    // 1*1/2 = 0 days.
                    days = chartSelection.BarsAmount * chartSelection.Interval / 2;
                    break;
                }
            case EPeriodicity.Day:
                {
                    period = KiBotPeriodicity.Daily;
                    days = chartSelection.BarsAmount * chartSelection.Interval * 3;
                    break;
                }
            case EPeriodicity.Week:
                {
                    period = KiBotPeriodicity.Weekly;
                    // The extra days are padding so enough whole periods are requested. For
                    // example, 10 weekly bars gives 10*1*7+14 = 84 days.
                    days = chartSelection.BarsAmount * chartSelection.Interval * 7 + 14;
                    break;
                }
            case EPeriodicity.Month:
                {
                    period = KiBotPeriodicity.Monthly;
                    days = chartSelection.BarsAmount * chartSelection.Interval * 31 + 60;
                    break;
                }
            case EPeriodicity.Year:
                {
                    period = KiBotPeriodicity.Yearly;
                    days = chartSelection.BarsAmount * chartSelection.Interval * 365 + 365;
                    break;
                }
        }
        string csv;
        int count = 1;
        string[] barsData;
        do
        {
            var url = string.Format(Settings.Default.KiBotDownloadFormat, chartSelection.Symbol,
                    period, days * count, chartSelection.StockRegularSession ? "bars" : "ebars");
            csv = SynchGetText(url);
            if (Settings.Default.LogHistory)
            {
                try
                {
                    var sb = new StringBuilder();
                    sb.AppendLine(@"URL: " + url);
                    sb.AppendLine();
                    sb.AppendLine(csv);
                    var fileName = DateTime.Now.ToString(@"yyyyMMddHHmmss") + @" " + chartSelection.Symbol + @" " + chartSelection.Periodicity + @" " + chartSelection.Interval +
                                   @".txt";
                    // The logs are written under a relative path, so they end up below the
                    // process's current directory.
                    Directory.CreateDirectory(@"Logs");
                    Directory.CreateDirectory(@"Logs\KiBotXignite\");
                    File.WriteAllText(@"Logs\KiBotXignite\" + fileName, sb.ToString());
                }
                catch (Exception)
                {
                    //it's just a logging. silence.
                }
            }

            bool parsed = false;
            DateTime date;
            // A reply counts as data only when it starts with a date in "yyyy-MM-dd" form, which
            // intraday rows follow with their time and daily, weekly and monthly rows with their
            // prices. Any other reply, including the empty string SynchGetText returns on failure,
            // is sent to the journal and yields an empty list.
            if (csv.Length >= 10 && DateTime.TryParseExact(csv.Substring(0, 10), @"yyyy-MM-dd", _ci, DateTimeStyles.None, out date))
            {
                parsed = true;
            }

            if (!parsed)
            {
                OnJournalMessage(new DataFeedJournalEventArgs(csv, null));
                return new List<BarData>();
            }

            barsData = csv.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
        }
        while (barsData.Count() < chartSelection.BarsAmount && count++ < 3);
        // Rows are walked newest first so that the newest ones are the ones parsed, then the list
        // is reversed back to oldest first. The barsAmount argument is not used inside
        // ParseBarsData, so more bars than requested can come back.
        List<BarData> returnSeries = ParseBarsData(barsData.Reverse(), chartSelection.BarsAmount);
        returnSeries.Reverse();
        return returnSeries;
    }

    /// <summary>
    /// Event to raise errors in Kibot provider
    /// </summary>
    private event EventHandler<DataFeedJournalEventArgs> DataFeedNotification;

    /// <summary>
    /// Adds a handler for provider messages
    /// </summary>
    public void AddJournalHandler(EventHandler<DataFeedJournalEventArgs> handler)
    {
        DataFeedNotification += handler;
    }

    /// <summary>
    /// Removes a handler for provider messages
    /// </summary>
    public void RemoveJournalHandler(EventHandler<DataFeedJournalEventArgs> handler)
    {
        DataFeedNotification -= handler;
    }

    #endregion //Public Methods

    #region Private Methods

    protected void OnJournalMessage(DataFeedJournalEventArgs e)
    {
        var handler = DataFeedNotification;
        if (handler != null)
        {
            handler(this, e);
        }
    }

    /// <summary>
    /// Synchronous call to webget.  We need to block during call to get an orderly return.
    /// </summary>
    /// <param name="uri">fully qualified URL.</param>
    /// <returns>string return from call</returns>
    private string SynchGetText(string uri)
    {
        // Every failure, including a network error, is turned into an empty string. Callers treat
        // an empty string as "no data" or "disconnected".
        try
        {
            string ReturnString = string.Empty;
            var client = new WebClient();
            client.Proxy = GlobalProxySelection.GetEmptyWebProxy();
            using (Stream strm = client.OpenRead(uri))
            {
                if (strm == null)
                    return string.Empty;

                var objReader = new StreamReader(strm, Encoding.UTF8);
                ReturnString = objReader.ReadToEnd();
                strm.Close();
                objReader.Close();
            }
            client.Dispose();
            return ReturnString;
        }
        catch (Exception)
        {
            return string.Empty;
        }
    }

    private void _timer_Elapsed(object sender, ElapsedEventArgs e)
    {
        const string versionUrl = @"http://kibot.com/version.aspx?Account=web";
        // Every 5 seconds, any non-empty reply from the version page counts as connected. A failed
        // request returns empty and clears the flag.
        SetConnected(!string.IsNullOrEmpty(SynchGetText(versionUrl)));
    }

    #endregion //Private Methods

    #region Internal Methods

    /// <summary>
    /// Converts string bars into <see cref="BarData"/> list
    /// </summary>
    /// <param name="rows">Bars rows in string format</param>
    /// <param name="barsAmount">Maximum bar amount to convert</param>
    private List<BarData> ParseBarsData(IEnumerable<string> rows, int barsAmount)
    {
        var barItems = new List<BarData>();
        foreach (string row in rows)
        {
            var barVals = row.Split(',');
            var isIntraday = false;
            DateTime date;

            // Six fields means a daily, weekly or monthly row: barVals[0] holds its date alone.
            if (barVals.Count() == 6)
            {
                isIntraday = true;
                if (!DateTime.TryParseExact(barVals[0], @"yyyy-MM-dd", _ci, DateTimeStyles.None, out date))
                    continue;
            }
            else if (barVals.Count() != 7 ||
                     !DateTime.TryParseExact(barVals[0] + " " + barVals[1], @"yyyy-MM-dd HH:mm", _ci,
                                             DateTimeStyles.None, out date))
                continue;

            int shift = (barVals.Count() == 6) ? 0 : 1;

            double open, high, low, close, volume;
            if (double.TryParse(barVals[1 + shift], NumberStyles.Any, _ci, out open)
                && double.TryParse(barVals[2 + shift], NumberStyles.Any, _ci, out high)
                && double.TryParse(barVals[3 + shift], NumberStyles.Any, _ci, out low)
                && double.TryParse(barVals[4 + shift], NumberStyles.Any, _ci, out close)
                && double.TryParse(barVals[5 + shift], NumberStyles.Any, _ci, out volume))
            {
                barItems.Add(new BarData
                                {
                                    Open = open,
                                    High = high,
                                    Low = low,
                                    Close = close,
                                    Volume = volume,
                                    IsPostMarketData = !isIntraday && IsPreOrPostMarketData(date),
                                    Date =
                                        (isIntraday)
                                            ? DateTime.SpecifyKind(date, DateTimeKind.Utc)
                                            : TimeZoneInfo.ConvertTime(date, _easternZone, TimeZoneInfo.Utc)
                                }
                    );
            }
        }
        return barItems;
    }

    private bool IsPreOrPostMarketData(DateTime time)
    {
        var start = new TimeSpan(9, 30, 0);
        var end = new TimeSpan(16, 0, 0);
        // The start is inclusive and the end exclusive, so 09:30 counts as the regular session and
        // 16:00 counts as post-market.
        return time.TimeOfDay < start || time.TimeOfDay >= end;
    }

    #endregion //Internal Methods
}

/// <summary>
/// Represents a class that contains logic of Xignite services
/// </summary>
sealed partial class LastSaleQuoteFeed
{
    #region Fields

    private RemoteNASDAQLastSale.Header _header;
    private RemoteNASDAQLastSale.XigniteNASDAQLastSaleSoapClient _wsClient;
    private readonly Dictionary<string, List<string>> _subsciptions = new Dictionary<string, List<string>>();
    private readonly HashSet<string> _preciseSubscriptions = new HashSet<string>();
    private Thread _thread;
    private ReadOnlyCollection<Symbol> _symbols;

    private readonly TimeZoneInfo _easternZone = TimeZoneInfo.FindSystemTimeZoneById("Eastern Standard Time");
    private readonly Dictionary<string, string> _stocksDescritions = new Dictionary<string, string>();
    static readonly TimeSpan TimesOut = TimeSpan.FromSeconds(1);

    #endregion //Fields

    #region Public Methods

    /// <summary>
    /// Sends notification to subscribers
    /// </summary>
    private event EventHandler<DataFeedJournalEventArgs> DataFeedNotification;

    /// <summary>
    /// Adds a handler for provider messages
    /// </summary>
    public void AddJournalHandler(EventHandler<DataFeedJournalEventArgs> handler)
    {
        DataFeedNotification += handler;
    }

    /// <summary>
    /// Removes a handler for provider messages
    /// </summary>
    public void RemoveJournalHandler(EventHandler<DataFeedJournalEventArgs> handler)
    {
        DataFeedNotification -= handler;
    }

    /// <summary>
    /// Returns description of data feed
    /// </summary>
    /// <returns><see cref="string"/></returns>
    public string GetFeedName()
    {
        return @"NASDAQ Last Sale";
    }

    /// <summary>
    /// Try to establish a connection to the data feed services
    /// </summary>
    /// <param name="userName">User name</param>
    /// <returns>
    ///  True, if connedcion was successfull
    ///  False, otherwise.
    /// </returns>
    public bool Connect(string userName)
    {
        _wsClient = new RemoteNASDAQLastSale.XigniteNASDAQLastSaleSoapClient();
        _header = new RemoteNASDAQLastSale.Header { Username = userName };
        try
        {
            // The symbol list is fetched only on the first connect. Later connects reuse the
            // cached symbols but still start a new worker thread, which replaces the last one.
            if (GetSymbols() == null || GetSymbols().Count == 0)
            {
                RemoteNASDAQLastSale.SymbolList csvSymbolResult = _wsClient.ListTradedSymbols(_header, 100000, "UserAndPassword", "<xignite-key>");
                if (csvSymbolResult.Outcome != RemoteNASDAQLastSale.OutcomeTypes.Success)
                    return false;
                SetSymbols(
                    new ReadOnlyCollection<Symbol>(
                        csvSymbolResult.SecurityDescriptions.Select(ParseSecurityDescription).ToList()));
                // This replaces the shared stock list with the symbol names from this feed.
                CurrencyHelper.StocksList.Clear();
                CurrencyHelper.StocksList.AddRange(GetSymbols().Select(k => k.Name));
            }
        }
        catch (Exception)
        {
            return false;
        }
        _thread = new Thread(QuotesWorker);
        _thread.Start();
        return true;
    }


    /// <summary>
    /// Stops the data retrieving
    /// </summary>
    public void Disconnect()
    {
        _wsClient = null;   // Signal background thread to stop (very crude)
    }


    /// <summary>
    /// Returns list of available stocks for the feed
    /// </summary>
    /// <returns>List of available symbols</returns>
    public ReadOnlyCollection<Symbol> GetSymbols()
    {
        return _symbols;
    }

    private void SetSymbols(ReadOnlyCollection<Symbol> value)
    {
        _symbols = value;
    }

    /// <summary>
    /// Fires when Quote came
    /// </summary>
    private event EventHandler<QuoteEventArgs> DataFeedTickEvent;

    /// <summary>
    /// Adds a handler for incoming quotes
    /// </summary>
    public void AddJournalHandler(EventHandler<QuoteEventArgs> handler)
    {
        DataFeedTickEvent += handler;
    }

    /// <summary>
    /// Removes a handler for incoming quotes
    /// </summary>
    public void RemoveJournalHandler(EventHandler<QuoteEventArgs> handler)
    {
        DataFeedTickEvent -= handler;
    }

    /// <summary>
    /// Appends symbol for subscription list
    /// </summary>
    /// <param name="symbol">Symbol to subscribe</param>
    public void Subscribe(string symbol)
    {
        lock (_preciseSubscriptions)
            _preciseSubscriptions.Add(symbol);
    }

    /// <summary>
    /// Removes symbol from subscription list
    /// </summary>
    /// <param name="symbol">Symbol to remove</param>
    public void Unsubscribe(string symbol)
    {
        lock (_preciseSubscriptions)
            _preciseSubscriptions.Remove(symbol);
    }

    /// <summary>
    /// Returns symbol pip size.
    /// </summary>
    /// <param name="symbol">symbol</param>
    /// <returns>Symbol pip size.</returns>
    public double GetPipSize(string symbol)
    {
        return 0.1;
    }

    /// <summary>
    /// Retrieves instrument description
    /// </summary>
    /// <param name="symbol">Instrument</param>
    /// <returns>Instrument description</returns>
    public string GetCompanyName(string symbol)
    {
        lock (_stocksDescritions)
        {
            if (_stocksDescritions.ContainsKey(symbol))
            {
                return _stocksDescritions[symbol];
            }
        }
        return string.Empty;
    }

    #endregion //Public Methods

    #region Internal Methods

    /// <summary>
    /// Polls last sales of the subscribed symbols and raises quotes that changed
    /// </summary>
    private void QuotesWorker()
    {
        List<RemoteNASDAQLastSale.LastSaleQuote> changedQuotes;
        var lastQuotes = new Dictionary<string, RemoteNASDAQLastSale.LastSaleQuote>();
        // Setting _wsClient to null stops the worker, and so does a later Connect, which starts
        // the next one. The loop notices it at the next pass, which can be up to 15 seconds later
        // after an error.
        while (_wsClient != null && _thread == Thread.CurrentThread)
        {
            try
            {
                // These counts are read without taking the locks. This is only an idle check: if
                // nothing is subscribed, the worker sleeps one second and checks again.
                if (_preciseSubscriptions.Count == 0 && _subsciptions.Count == 0)
                {
                    Thread.Sleep(TimesOut);
                    continue;
                }

                RemoteNASDAQLastSale.LastSaleQuote[] quotes;
                try
                {
                    var symbols = new List<string>();
                    lock (_preciseSubscriptions)
                    {
                        symbols.AddRange(_preciseSubscriptions);
                    }
                    lock (_subsciptions)
                    {
                        foreach (var subscription in _subsciptions)
                        {
                            symbols.AddRange(subscription.Value);
                        }
                    }
                    // Symbols from both subscription sets are merged and duplicates removed before
                    // the single GetLastSales request.
                    string symbolList = string.Join(",", symbols.Distinct());
                    quotes = _wsClient.GetLastSales(_header, symbolList);
                }
                catch (Exception)
                {
                    // When the request fails, the worker waits 15 seconds before retrying, which
                    // is longer than the normal 1-second poll.
                    Thread.Sleep(TimeSpan.FromSeconds(15));
                    continue;
                }

                changedQuotes = new List<RemoteNASDAQLastSale.LastSaleQuote>();
                foreach (var quote in quotes)
                {
                    if (quote != null && quote.Symbol != null)
                    {
                        RemoteNASDAQLastSale.LastSaleQuote previous;
                        // A quote is raised the first time a symbol is seen, and afterwards only
                        // when it differs from the last one stored for that symbol. lastQuotes
                        // lives only for the life of this worker thread.
                        if (!lastQuotes.TryGetValue(quote.Symbol, out previous))
                        {
                            lastQuotes.Add(quote.Symbol, quote);
                            changedQuotes.Add(quote);
                        }
                        else if (!previous.Equals(quote))
                        {
                            lastQuotes[quote.Symbol] = quote;
                            changedQuotes.Add(quote);
                        }
                    }
                }

                // LastSaleFilter and QuoteFilter are applied after the change tracking, so a quote
                // they drop has still replaced the stored previous quote.
                changedQuotes = changedQuotes.Where(LastSaleFilter).ToList();
                foreach (var quoteData in changedQuotes.Select(ParseLastSaleData).Where(QuoteFilter))
                {
                    OnQuote(new QuoteEventArgs(quoteData));
                }
                Thread.Sleep(TimesOut);
            }
            catch (Exception)
            {
                Thread.Sleep(TimesOut);
            }
        }
    }

    protected void OnQuote(QuoteEventArgs e)
    {
        var handler = DataFeedTickEvent;
        if (handler != null)
        {
            handler(this, e);
        }
    }

    protected void OnJournalMessage(DataFeedJournalEventArgs e)
    {
        var handler = DataFeedNotification;
        if (handler != null)
        {
            handler(this, e);
        }
    }

    /// <summary>
    /// Converts <see cref="RemoteNASDAQLastSale.LastSaleQuote"/> to <see cref="QuoteData"/>
    /// </summary>
    /// <param name="quote">Data containing <see cref="RemoteNASDAQLastSale.LastSaleQuote"/></param>
    /// <returns><see cref="QuoteData"/></returns>
    private QuoteData ParseLastSaleData(RemoteNASDAQLastSale.LastSaleQuote quote)
    {
        lock (_stocksDescritions)
        {
            // The first company name seen for a symbol is kept and is never updated by later
            // quotes.
            if (!_stocksDescritions.ContainsKey(quote.Symbol))
            {
                _stocksDescritions.Add(quote.Symbol, quote.CompanyName);
            }
        }
        // NoCurrentDateDefault means that if the date is missing, the date part falls back to
        // 0001-01-01 instead of today.
        var dt = DateTime.Parse(quote.Date + " " + quote.Time, CultureInfo.InvariantCulture,
                                DateTimeStyles.NoCurrentDateDefault);
        return new QuoteData
        {
            Date = TimeZoneInfo.ConvertTime(dt, _easternZone, TimeZoneInfo.Utc),
            Symbol = quote.Symbol,
            Price = quote.Last,
            TotalVolume = (long)quote.Volume,
            Open = quote.Open,
            High = quote.High,
            Low = quote.Low,
            Close = quote.PreviousClose,
            Change = quote.Change,
            ChangePercent = quote.PercentChange,
            TradedVolume = (long)quote.Volume,
            PipSize = 0.0100,
            FeedName = GetFeedName(),
            BidPrice = quote.Last,
            AskPrice = quote.Last
        };
    }

    /// <summary>
    /// Retrieves minute bars of the last hours and returns <see cref="BarData"/> result
    /// </summary>
    /// <param name="symbol">Symbol to retrieve</param>
    public List<BarData> GetRecentBars(string symbol)
    {
        RemoteNASDAQLastSale.GlobalBars globalBars;
        try
        {
            // This is UTC, not New York time. The request asks for the calendar dates spanning the
            // past 12 hours, so it covers one or two whole days.
            DateTime newYorkTime = DateTime.UtcNow;
            DateTime prevTime = newYorkTime.AddHours(-12);
            globalBars = _wsClient.GetBars(_header, symbol, prevTime.ToString("yyyy-MM-dd"), newYorkTime.ToString("yyyy-MM-dd"),
                                RemoteNASDAQLastSale.TickPrecisions.Minutes, 1);
        }
        catch (Exception)
        {
            return new List<BarData>();
        }
        if (globalBars.Outcome != RemoteNASDAQLastSale.OutcomeTypes.Success)
        {
            OnJournalMessage(new DataFeedJournalEventArgs(@"CSV failure: " + globalBars.Message + ".", null));
            return new List<BarData>();
        }

        try
        {
            if (globalBars.Bars == null)
            {
                OnJournalMessage(new DataFeedJournalEventArgs("Bars is null.", null));
                return new List<BarData>();
            }
            // A FormatException thrown by ParseBars on any bar drops the whole result and is
            // reported to the journal.
            return globalBars.Bars.Select(ParseBars).ToList();
        }
        catch (FormatException ex)
        {
            OnJournalMessage(new DataFeedJournalEventArgs(@"Parse error: " + ex.Message + ".", null));
            return new List<BarData>();
        }
    }

    /// <summary>
    /// Converts <see cref="RemoteNASDAQLastSale.Bar"/> data into <see cref="BarData"/>
    /// </summary>
    /// <param name="bars">Data containing <see cref="RemoteNASDAQLastSale.Bar"/></param>
    /// <returns><see cref="BarData"/></returns>
    static BarData ParseBars(RemoteNASDAQLastSale.Bar bars)
    {
        var dt = DateTime.Parse(bars.StartDate + " " + bars.StartTime + " ", CultureInfo.InvariantCulture);
        return new BarData
        {
            Date = dt.AddHours(-bars.UTCOffset),
            Open = bars.Open,
            High = bars.High,
            Low = bars.Low,
            Close = bars.Close,
            Volume = bars.Volume
        };
    }

    /// <summary>
    /// Replaces or removes the subscription list stored under a key
    /// </summary>
    /// <param name="symbol">Subscription key</param>
    /// <param name="chartSelections">Values to subscribe; an empty list removes the key</param>
    public void SetSubscriptions(string symbol, List<string> chartSelections)
    {
        lock (_subsciptions)
        {
            // A copy of the list is stored, so later changes to the caller's list do not affect
            // it. An empty list removes the key, or adds nothing if the key is absent.
            if (_subsciptions.ContainsKey(symbol))
            {
                if (chartSelections.Count > 0)
                    _subsciptions[symbol] = chartSelections.ToList();
                else
                    _subsciptions.Remove(symbol);
            }
            else
            {
                if (chartSelections.Count > 0)
                    _subsciptions.Add(symbol, chartSelections.ToList());

            }
        }
    }

    /// <summary>
    /// Converts <see cref="RemoteNASDAQLastSale.SecurityDescription"/> to <see cref="Symbol"/>
    /// </summary>
    /// <param name="value">Data containing <see cref="RemoteNASDAQLastSale.SecurityDescription"/></param>
    private Symbol ParseSecurityDescription(RemoteNASDAQLastSale.SecurityDescription value)
    {
        return new Symbol
        {
            Name = value.Symbol,
            Company = value.Name,
            DataFeedName = GetFeedName(),
            IsStock = true
        };
    }

    #endregion //Internal Methods
}

#endregion //Classes
