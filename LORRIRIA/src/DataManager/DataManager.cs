/*
 * Routes quote subscriptions and history requests between a main feed and an optional additional
 * feed, choosing per symbol with IsAdditionalSymbol, and passes the results to registered
 * subscribers and callbacks. Incoming quotes are stored per symbol, filtered and handed to the
 * QuoteCache. They are then converted from UTC to the core time zone and sent to every
 * IQuoteSubscriber. A history request is answered from the cache when possible; otherwise it joins
 * a matching pending request or goes to a feed, and is tracked in _requests under the Guid the
 * feed returns until OnBars delivers bars with that Id. Switching the main feed takes SetFeed
 * followed by FinishFeedChange, which re-sends every tracked subscription.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using LORRIRIA.Interfaces;
using NLog;
using JetBrains.Annotations;
using LORRIRIA.Indicators;

namespace LORRIRIA.DataManager
{
  // Data manager that uses multiple data providers to get data subscriptions and history. 
  public class DataManager : IDataManager, IDisposable
  {
    /// <summary>
    /// Unsubscribe consults this cache so that symbols it still watches stay subscribed, and
    /// history is looked up here before any feed is asked.
    /// </summary>
    private readonly QuoteCache _cache;
    /// <summary>
    /// Not readonly because SetFeed replaces it; when null, only symbols listed by the additional
    /// feed get data.
    /// </summary>
    private IDataFeed _dataFeed;
    /// <summary>
    /// Optional second feed; it handles the symbols it lists that the main feed does not list.
    /// </summary>
    private readonly IDataFeed _additionalDataFeed;
    /// <summary>
    /// True between SetFeed and FinishFeedChange; while set, Subscribe re-sends symbols that are
    /// already in _symbols instead of ignoring them.
    /// </summary>
    private bool _feedSwitching;
    public event EventHandler<DataFeedStatusEventArgs> DataFeedStatus;

    private readonly Core _core;
    private static readonly Logger _logger = LogManager.GetCurrentClassLogger();
    /// <summary>
    /// Pending history requests, found by the Guid a feed returned; every access takes a lock on
    /// this list.
    /// </summary>
    private readonly List<HistoryRequest> _requests = new List<HistoryRequest>();
    private readonly List<IQuoteSubscriber> _subscribers = new List<IQuoteSubscriber>();
    /// <summary>
    /// Upper-cased symbols currently subscribed; quotes for symbols not listed here are stored as
    /// last quote but not passed on.
    /// </summary>
    private readonly List<string> _symbols = new List<string>();
    /// <summary>
    /// Latest quote per symbol from either feed, recorded before any filtering.
    /// </summary>
    private readonly Dictionary<string, QuoteData> _lastQuote = new Dictionary<string, QuoteData>();

    // list of symbols which always handle by additional feed  
    public List<Symbol> AdditionalSymbols { get; private set; }

    // return all symbols from all feeds
    public IEnumerable<Symbol> AllSymbols
    {
      get
      {
        // A new list is built on every read, with main-feed symbols placed before additional ones.
        if (AdditionalSymbols == null && MainSymbols != null)
          return MainSymbols.ToList();
        if (MainSymbols == null && AdditionalSymbols != null)
          return AdditionalSymbols.ToList();
        if (MainSymbols == null && AdditionalSymbols == null)
          return new List<Symbol>();
        return MainSymbols.Concat(AdditionalSymbols).ToList();
      }
    }
    public bool UseStockFeed { get; private set; }//is the data manager use stock feed
    public bool UseForexFeed { get; private set; } // is the data manager use forex feed
    public IBarsSource BarsSource { get; private set; }
    /// <summary>
    /// Minutes since midnight, compared with a quote's Hour*60+Minute in DataFeed_OnQuote; the
    /// standard pair applies unless _core reports daylight saving time.
    /// </summary>
    private int stdTimeStart = 870;//14:30
    private int stdTimeEnd = 1260;//21:00
    private int dstTimeStart = 810;//13:30
    private int dstTimeEnd = 1200;//20:00

    /// <summary>
    /// The main feed's user, or null when there is no main feed.
    /// </summary>
    public string User
    {
      get { return _dataFeed == null ? null : _dataFeed.User; }
    }

    /// <summary>
    /// Lets the broker handler act only when the demo state changes, and stops Unsubscribe from
    /// releasing main-feed symbols while a demo account is connected.
    /// </summary>
    private bool _isDemoConnected = false;

    

    /// <summary>
    /// All setup sits in one try block: an exception is logged and swallowed, so a failure partway
    /// leaves later members unset, for example BarsSource stays null. Both feeds share the same
    /// four handlers, which tell the feeds apart by sender where needed.
    /// </summary>
    public DataManager(IDataFeed dataFeed, IDataFeed additionalDataFeed, Core core)
    {
      try
      {
        _core = core;
        _core.Broker.ConnectionsCollectionChenged += BrokerOnConnectionsCollectionChenged;//was added due to wrong working an ProfilePanel
        _core.TimeZoneChanged += CoreOnTimeZoneChanged;
        _cache = new QuoteCache(this);
        AdditionalSymbols = new List<Symbol>();
        if (additionalDataFeed != null)
        {
          // Set whenever an additional feed is given; it also gates the additional feed in
          // GetPipSize and GetCompanyName.
          UseStockFeed = true;
          if (additionalDataFeed.AllowedSymbols != null)
          {
            AdditionalSymbols = additionalDataFeed.AllowedSymbols.ToList();
          }
          _additionalDataFeed = additionalDataFeed;
          _additionalDataFeed.DataFeedJournal += DataFeedOnDataFeedJournal;
          _additionalDataFeed.OnQuote += DataFeed_OnQuote;
          _additionalDataFeed.OnBars += DataFeed_OnBars;
          _additionalDataFeed.ConnectionStatus += DataFeedOnConnectionStatus;
        }
        _dataFeed = dataFeed;
        if(_dataFeed != null)
        {
          UseForexFeed = true;
          _dataFeed.DataFeedJournal += DataFeedOnDataFeedJournal;
          _dataFeed.OnQuote += DataFeed_OnQuote;
          _dataFeed.OnBars += DataFeed_OnBars;
          _dataFeed.ConnectionStatus += DataFeedOnConnectionStatus;
        }
        // The cache is initialized only after both feeds are hooked up.
        _cache.Initialize();
        BarsSource = new BarsPool();
      }
      catch (Exception e)
      {
        _logger.ErrorException(e.Message, e);
      }
    }
    /// <summary>
    /// Acts only on transitions. When a connected account of the demo broker appears, every symbol
    /// the main feed allows is subscribed; when none is connected any more, they are all
    /// unsubscribed, although Unsubscribe still keeps symbols that subscribers or the cache watch.
    /// </summary>
    private void BrokerOnConnectionsCollectionChenged(object sender, ConnectionsChangedEventArgs connectionsChangedEventArgs)
    {
      if (_dataFeed == null)
        return;
      if (Core.GlobalCore.Broker.CurrentBroker.Accounts.ToList().Any(p => p.IsConnected && p.BrokerName.Equals(Broker.Broker.FOREX_DEMO_BROKER, StringComparison.InvariantCultureIgnoreCase)))//demo connected, subscribe all
      {
        if (_isDemoConnected)
          return;
        _isDemoConnected = true;
        foreach (var symbol in _dataFeed.AllowedSymbols.ToList())
          Subscribe(symbol.Name);
      }
      else//demo not connected, unsubscribe all
      {
        if (!_isDemoConnected)
          return;
        // Cleared before the loop, because Unsubscribe skips the main feed while the flag is set.
        _isDemoConnected = false;
        foreach (var symbol in _dataFeed.AllowedSymbols.ToList())
          Unsubscribe(symbol.Name);
      }
    }
    /// <summary>
    /// Status from the main feed is reported as Forex and from the additional feed as Stock, the
    /// same names RequestDataFeedStatuses uses; any other sender keeps its connector Name.
    /// </summary>
    private void DataFeedOnConnectionStatus(object sender, ConnectionStatusEventArgs e)
    {
      var name = ((IConnector)sender).Name;
      if (_dataFeed != null && ReferenceEquals(sender, _dataFeed))// forex data feed
        name = "Forex";
      else if (_additionalDataFeed != null && ReferenceEquals(sender, _additionalDataFeed))// stock data feed
        name = "Stock";
      OnDataFeedStatus(new DataFeedStatusEventArgs(name, e.IsConnected));
    }
    protected virtual void OnDataFeedStatus(DataFeedStatusEventArgs e)
    {
      // Copied to a local so that a handler removed between the check and the call cannot cause a
      // null invocation.
      EventHandler<DataFeedStatusEventArgs> handler = DataFeedStatus;
      if (handler != null) handler(this, e);
    }
    private void DataFeedOnDataFeedJournal(object sender, DataFeedJournalEventArgs args)
    {
      _core.AddItemToJournal("Data Feed", args.Msg, args.Exception);
    }

    /// <summary>
    /// Bars handed to the cache already carry times converted to the current zone and are not
    /// converted again when read back, so the cache is cleared.
    /// </summary>
    private void CoreOnTimeZoneChanged(object sender, EventArgs<TimeZoneInfo> eventArgs)
    {
      ClearCaches();
    }

    /// <summary>
    /// Duplicate registrations are ignored; each subscriber receives every dispatched quote, for
    /// all symbols.
    /// </summary>
    void IDataManager.AddSubscriber(IQuoteSubscriber subscriber)
    {
      lock (_subscribers)
      {
        if (!_subscribers.Contains(subscriber))
          _subscribers.Add(subscriber);
      }
    }
    void IDataManager.RemoveSubscriber(IQuoteSubscriber subscriber)
    {
      lock (_subscribers)
        _subscribers.Remove(subscriber);
    }

    /// <summary>
    /// Blank names are ignored and symbols are stored upper-case. A symbol already in _symbols is
    /// not sent to a feed again unless a feed switch is in progress, which FinishFeedChange relies
    /// on. The symbol goes to the additional feed when IsAdditionalSymbol holds, otherwise to the
    /// main feed.
    /// </summary>
    public void Subscribe(string symbol)
    {
      if (string.IsNullOrWhiteSpace(symbol))
        return;
      symbol = symbol.ToUpper();
      lock (_symbols)
      {
        if (!_symbols.Contains(symbol))
          _symbols.Add(symbol);
        else if (!_feedSwitching)
          return;
      }
      if (_additionalDataFeed != null && IsAdditionalSymbol(symbol))
      {
        _additionalDataFeed.Subscribe(symbol);
        return;
      }
      if (_dataFeed != null)
        _dataFeed.Subscribe(symbol);
    }
    /// <summary>
    /// The symbol is released only when no subscriber reports watching it and the cache does not
    /// watch it; otherwise nothing happens. While a demo account is connected, the symbol still
    /// leaves _symbols but the main feed is not told.
    /// </summary>
    public void Unsubscribe(string symbol)
    {
      if (string.IsNullOrWhiteSpace(symbol))
        return;
      List<IQuoteSubscriber> tempSubscribers;
      lock (_subscribers)
      {
        tempSubscribers = _subscribers.ToList();
      }
      if (tempSubscribers.Any(subscriber => subscriber.IsSymbolWatching(symbol)))
        return;
      if (_cache.IsSymbolWatching(symbol))
        return;
      _symbols.Remove(symbol);
      if (_additionalDataFeed != null && IsAdditionalSymbol(symbol))
      {
        _additionalDataFeed.Unsubscribe(symbol);
        return;
      }
      if (_dataFeed != null && !_isDemoConnected)
        _dataFeed.Unsubscribe(symbol);
    }
    /// <summary>
    /// Handles quotes from both feeds. For zero-price quotes and symbols not in _symbols, handling
    /// stops once the last quote is stored. The cache receives the quote with its UTC time, and
    /// subscribers get it after its Date has been converted to the core time zone.
    /// </summary>
    private void DataFeed_OnQuote(object sender, QuoteEventArgs e)
    {
      List<IQuoteSubscriber> tempSubscribers;
      //save last quote even if subscribers doesn't contains this quote
      lock (_lastQuote)
        _lastQuote[e.Quota.Symbol] = e.Quota;
      if(!_symbols.Contains(e.Quota.Symbol) || e.Quota.Price == 0)
        return;
      _cache.OnQuote(e.Quota);
      
      // Quotes from this feed that fall outside the session window are dropped after caching.
      // Example in standard time: 14:29 gives 14*60+29 = 869, below 870, so it is dropped; at
      // 21:05 the end test uses the hour alone, 1260, which reaches the bound.
      if (e.Quota.FeedName == "BarchartsBATS")
      {
        if (_core._estIsDaylightSavingTime)
        {
          if (e.Quota.Date.Hour * 60 + e.Quota.Date.Minute < dstTimeStart || e.Quota.Date.Hour * 60 >= dstTimeEnd )
            return;
        }
        else 
        {
          if (e.Quota.Date.Hour * 60 + e.Quota.Date.Minute < stdTimeStart || e.Quota.Date.Hour * 60 >= stdTimeEnd) 
            return;
        }
      }
        // The Date is overwritten on the event's own quote object.
        e.Quota.Date = TimeZoneInfo.ConvertTimeFromUtc(e.Quota.Date, _core.TimeZone);
        // Subscribers are copied under the lock and called outside it, so a callback can add or
        // remove subscribers without affecting this loop.
        lock (_subscribers)
        {
          tempSubscribers = _subscribers.ToList();
        }
        foreach (var subscriber in tempSubscribers)
        {
          subscriber.OnQuote(e.Quota);
        }
     
    }

    // Ask data manager to resend last quote for symbol.
    void IDataManager.ResendLastQuote(string symbol, Action<QuoteData> callback)
    {
      if (callback == null)
        return;

      QuoteData lastQuote;
      lock (_lastQuote)
      {
        _lastQuote.TryGetValue(symbol, out lastQuote);
      }
      if (lastQuote != null)
        callback.Invoke(lastQuote);
    }

    /// <summary>
    /// Returns null when no quote for the symbol has been seen.
    /// </summary>
    public QuoteData TryGetLastQuote(string symbol)
    {
      QuoteData lastQuote;
      lock (_lastQuote)
      {
        _lastQuote.TryGetValue(symbol, out lastQuote);
      }
      return lastQuote;
    }

    /// <summary>
    /// A missing selection or callback throws. A blank symbol, or a zero interval or bar count, is
    /// answered at once with an empty list through the callback. Otherwise the callback runs
    /// synchronously on a cache hit, or later from DataFeed_OnBars. ignoreCache skips the cache
    /// lookup.
    /// </summary>
    public void GetHistory(Request request, bool ignoreCache = false)
    {
     
      var selection = request.Selection;
      var callback = request.Callback;
      if (selection == null || callback == null)
        throw new NullReferenceException();
      if (string.IsNullOrWhiteSpace(selection.Symbol))
      {
        _logger.Warn("Symbol == null");
     
        callback(request, new List<BarData>());
        return;
      }
      if (selection.Interval == 0 || selection.BarsAmount == 0)
      {
        _logger.Warn("Interval or bars amount == 0");
        callback(request, new List<BarData>());
        return;
      }
      ProcessAndSendHistoryRequest(request, ignoreCache);
    }

    /// <summary>
    /// Processes and Send History Request
    /// </summary>
    /// <param name="request">Request object</param>
    /// <param name="ignoreCache"></param>
    private void ProcessAndSendHistoryRequest(Request request, bool ignoreCache)
    {
      // On a cache hit the callback has already run inside TryGetDataFromCache.
      if (!ignoreCache && TryGetDataFromCache(request))
        return;
      if(request == null)
      return;
      if (request.Selection == null && request.Callback != null)
      {
        request.Callback(request, new List<BarData>());
        return;
      }
      var selection = request.Selection;
      var callback = request.Callback;
      if (selection == null || callback == null)
        return;
      lock (_requests)
      {
        // A pending request matches when symbol, periodicity, interval and gap flag agree and it
        // asks for at least as many bars. Example: a pending 500-bar request absorbs a new 300-bar
        // one, and that caller then receives the list clipped to 500, not 300.
        var requestHistory = _requests.FirstOrDefault(req => req != null && req.RequestSelection.Symbol == selection.Symbol && req.RequestSelection.Periodicity == selection.Periodicity && req.RequestSelection.Interval == selection.Interval && req.RequestSelection.BarsAmount >= selection.BarsAmount && req.RequestSelection.IsGap == selection.IsGap);
      
        if (requestHistory != null && requestHistory.Waiters != null)
        {// there are the same request wairs for response, just add current request in the waiters list
          requestHistory.Waiters.Add(new HistoryWaiter
          {
            Request = request,
            NewBarsAmount = selection.BarsAmount,
            NewInterval = selection.Interval,
            Subscriber = callback
          });
                                                  
          return;
        }
      }
     
      var sendBarsAmount = selection.BarsAmount;
      var sendInterval = selection.Interval;
      var sendChartSelection = new ChartSelection // all will get from additional feed
      {
        Symbol = selection.Symbol,
        Periodicity = selection.Periodicity,
        Interval = sendInterval,
        BarsAmount = sendBarsAmount,
        StockRegularSession = selection.StockRegularSession,
        IsGap = selection.IsGap
      };

      // Tracked under the caller's selection; DataFeed_OnBars finds it by the Guid the chosen feed
      // returns.
      var newRequest = new HistoryRequest
      {
        RequestSelection = selection,
      };
      newRequest.Waiters.Add(new HistoryWaiter // Add HistoryWaiter to our request
      {
        Request = request,
        NewInterval = sendInterval,
        NewBarsAmount = sendBarsAmount,
        Subscriber = callback
      });

      if (_additionalDataFeed != null && IsAdditionalSymbol(selection.Symbol))
      {
        newRequest.Id = _additionalDataFeed.GetHistory(sendChartSelection);
      }
      else if (_dataFeed != null)
      {
        newRequest.Id = _dataFeed.GetHistory(sendChartSelection);
      }
      else
      {
        newRequest.Id = Guid.Empty;
      }
      // Guid.Empty means no feed accepted the request, either because none applies or because the
      // feed returned it; every waiter gets an empty list and nothing is tracked.
      if (newRequest.Id == Guid.Empty)
      {
        SendNoHistory(newRequest);
        return;
      }
      lock (_requests)
      {
        _requests.Add(newRequest);
      }
    }

    /// <summary>
    /// Try Get Data From Cache
    /// </summary>
    /// <param name="request">trader request</param>
    /// <returns>true - success, false - fail</returns>
    private bool TryGetDataFromCache(Request request)
    {
     var selection = request.Selection;
      var callback = request.Callback;
      var newRequest = new HistoryRequest
      {
        RequestSelection = selection,
      };
      newRequest.Waiters.Add(new HistoryWaiter
      {
        Request = request,
        NewInterval = selection.Interval,
        NewBarsAmount = selection.BarsAmount,
        Subscriber = callback
      });
      var bars = _cache.GetCachedHistory(selection);
      if (bars == null || bars.Count == 0)
        return false;
      newRequest.Id = Guid.NewGuid();
      lock (_requests)
      {
        _requests.Add(newRequest);
      }
      ProcessResponse(newRequest, bars, isCacheData: true);
      return true;
    }

    /// <summary>
    /// Bars whose Id matches no tracked request, for example one already answered, are logged and
    /// ignored.
    /// </summary>
    private void DataFeed_OnBars(object sender, BarsEventArgs e)
    {
      HistoryRequest request;
      lock (_requests)
      {
        request = _requests.FirstOrDefault(r => r.Id == e.Id);
      }
      if (request == null)
      {
        _logger.Warn("Datafeed sent request not in the list");
        return;
      }
      ProcessResponse(request, e.Bars);
    }

    /// <summary>
    /// The request is removed from tracking first, so a second delivery with the same Id is
    /// ignored. The bars are then converted and, for some additional-feed selections, folded into
    /// larger bars. Unless they came from the cache, they are stored there. They are clipped to the
    /// request's bar count and sent to every waiter. If no bars arrived, waiters get an empty list;
    /// if no waiters remain, nothing is cached or sent.
    /// </summary>
    private void ProcessResponse(HistoryRequest request, List<BarData> bars, bool isCacheData = false)
    {
      lock (_requests)
      {
        _requests.Remove(request);
      }
      var responceBars = new List<BarData>();
      var newBars = new List<BarData>();
      if (bars.Count != 0 && request.Waiters.Count > 0)
      {
        if (request.RequestSelection.Periodicity == EPeriodicity.Day && request.RequestSelection.Interval == 1 &&
            bars.Count > 1) // database can give a few datas / day and the last day date/time in 'bars' can be obsolete sometimes, so we update date/time of last bar in 'bars' only for Day data
        {
          // Example: if the last two bars both carry a date three days before today,
          // dateDifference is 3 and the last bar moves to today while keeping its time of day.
          if (bars[bars.Count -1].Date == bars[bars.Count - 2].Date)
          {
            DateTime date = bars[bars.Count - 1].Date;
            date = new DateTime(date.Year, date.Month, date.Day);
            DateTime dateEnd = DateTime.Now;
            dateEnd = new DateTime(dateEnd.Year, dateEnd.Month, dateEnd.Day);
            double dateDifference = (dateEnd - date).TotalDays;

            bars[bars.Count - 1].Date = bars[bars.Count - 1].Date.AddDays(dateDifference);
          }
        }
        // Starting reference for IsNextBar, which receives it by ref; it is read before the loop
        // converts the first bar's time.
        var barDate = bars.First().Date;
        foreach (var bar in bars)
        {
          // take data in local time zone only for stock charts. as now we always use utc time zone for forex charts. because with daylight saving forex charts are wrong if use data in local time zone
          if (_core.TimeZone != null && !isCacheData)
          {
            // Main-feed symbols are always converted from UTC; additional-feed symbols are
            // converted only for minute and hour data.
            if (!IsAdditionalSymbol(request.RequestSelection.Symbol) ||
                (IsAdditionalSymbol(request.RequestSelection.Symbol) && (request.RequestSelection.Periodicity == EPeriodicity.Minute || request.RequestSelection.Periodicity == EPeriodicity.Hour)))
              bar.Date = TimeZoneInfo.ConvertTime(bar.Date, TimeZoneInfo.Utc, _core.TimeZone); // utc to local time zone
          }

          var sendInterval = request.RequestSelection.Interval;

          if (IsAdditionalSymbol(request.RequestSelection.Symbol))
          {
            // Folding applies only to a non-minute periodicity with an interval other than 1, or a
            // minute interval outside 1, 5, 10, 15 and 30. Example: bars arriving for a 3-minute
            // request are folded, while bars for 5-minute or 1-day requests pass through as sent.
            if ((request.RequestSelection.Periodicity != EPeriodicity.Minute && request.RequestSelection.Interval != 1) || //to get by minute dirrectly from barcharts
                (request.RequestSelection.Periodicity == EPeriodicity.Minute && sendInterval != 1 && sendInterval != 5 && sendInterval != 10 && sendInterval != 15 && sendInterval != 30)
               )
            {
              var state = GlobalHelper.IsNextBar(bar.Date, request.RequestSelection.Periodicity,
                                                 request.RequestSelection.Interval, ref barDate,
                                                 Core.GlobalCore.DataManager.MainSymbols.Any(p => p.Name.Equals(request.RequestSelection.Symbol, StringComparison.InvariantCultureIgnoreCase)));
              // Bars in the current period are folded into the last merged bar. Bars that
              // IsNextBar marks as neither current nor next are dropped. A merged bar starts as a
              // copy, so the feed's bars reach the cache unchanged.
              if (state == BarState.Current)
              {
                if (newBars.Count != 0)
                  UpdateBar(newBars.Last(), bar);
                else
                  newBars.Add(CopyBar(bar));
              }
              else if (state == BarState.Next)
                newBars.Add(CopyBar(bar));
              else
                continue;
            }
            else
              newBars.Add(bar);
          }
          else
            newBars.Add(bar);
        }
        // A cache failure is only logged; the response is still sent.
        try
        {
          if (!isCacheData)
            _cache.FillCache(request.RequestSelection, bars);
        }
        catch (Exception e)
        {
          _logger.Error("Failed to add data into cache.", e);
        }
      }
      // Example: 120 prepared bars for a 100-bar request give skipValue 20, so the newest 100
      // bars, indexes 20 to 119, are returned; with 80 bars skipValue clamps to 0 and all 80 are
      // sent.
      var skipValue = newBars.Count - request.RequestSelection.BarsAmount;
      var valueToGet = request.RequestSelection.BarsAmount;
      if (skipValue < 0)
        skipValue = 0;
      if (skipValue != 0 && (valueToGet + skipValue <= newBars.Count))
      {
        try
        {
          var clippedData = newBars.GetRange(skipValue, valueToGet);
          responceBars.AddRange(clippedData);
        }
        catch
        {
          responceBars.AddRange(newBars);
        }
      }
      else
        responceBars.AddRange(newBars);

      // Every waiter, including those merged in later, receives the same responceBars list.
      foreach (var waiter in request.Waiters)
      {
        waiter.Subscriber(waiter.Request, responceBars);
      }
    }

    /// <summary>
    /// Updates bar
    /// </summary>
    /// <param name="bar">Old bar which will be updated</param>
    /// <param name="updateBar">New bar</param>
    private void UpdateBar(BarData bar, BarData updateBar)
    {
      if (updateBar.High > bar.High)
        bar.High = updateBar.High;
      if (updateBar.Low < bar.Low)
        bar.Low = updateBar.Low;
      bar.Close = updateBar.Close;
      bar.Volume += updateBar.Volume;
    }

    private static BarData CopyBar(BarData bar)
    {
      return new BarData { Date = bar.Date, Open = bar.Open, High = bar.High, Low = bar.Low, Close = bar.Close, Volume = bar.Volume, IsPostMarketData = bar.IsPostMarketData };
    }

    /// <summary>
    /// Each waiter gets its own new empty list.
    /// </summary>
    private void SendNoHistory(HistoryRequest request)
    {
      lock (_requests)
      {
        _requests.Remove(request);
      }
      request.Waiters.ForEach(waiter => waiter.Subscriber(waiter.Request, new List<BarData>()));
    }

    /// <summary>
    /// One caller attached to a HistoryRequest; Subscriber is invoked with Request as its first
    /// argument, and NewInterval and NewBarsAmount record that caller's own values.
    /// </summary>
    private class HistoryWaiter
    {
      public Request Request { get; set; }
      public int NewInterval { get; set; }
      public int NewBarsAmount { get; set; }
      public Indicators.HistoryCallback Subscriber { get; set; }
    }
    /// <summary>
    /// One pending feed or cache request. Id is Guid.Empty until a feed accepts it, and the
    /// constructor creates Waiters, which is never replaced.
    /// </summary>
    private class HistoryRequest
    {
      public Guid Id { get; set; }
      public ChartSelection RequestSelection { get; set; }
      public List<HistoryWaiter> Waiters { get; private set; }
      public HistoryRequest()
      {
        Waiters = new List<HistoryWaiter>();
      }
    }

    /// <summary>
    /// A new sorted read-only copy on every read, using Symbol's own ordering; it is empty, never
    /// null, when there is no main feed or that feed lists nothing.
    /// </summary>
    public ReadOnlyCollection<Symbol> MainSymbols
    {
      get
      {
        if (_dataFeed == null || _dataFeed.AllowedSymbols == null)
          return new List<Symbol>().AsReadOnly();
        return _dataFeed.AllowedSymbols.OrderBy(s => s).ToList().AsReadOnly();
      }
    }

    public ReadOnlyCollection<Symbol> MainSubSymbols
    {
      get
      {
        if (_dataFeed == null || _dataFeed.AllowedSubSymbols == null)
          return new List<Symbol>().AsReadOnly();
        return _dataFeed.AllowedSubSymbols.OrderBy(s => s).ToList().AsReadOnly();
      }
    }

    /// <summary>
    /// Logs out of both feeds; the event handlers stay attached.
    /// </summary>
    public void Dispose()
    {
      if (_cache != null)
        _cache.Dispose();
      if (_dataFeed != null)
        _dataFeed.Logout();
      if (_additionalDataFeed != null)
        _additionalDataFeed.Logout();
    }

    /// <summary>
    /// The main feed answers for symbols it lists. Otherwise, if UseStockFeed is set, the
    /// additional feed is asked for any symbol, listed or not. A NaN answer, or no applicable feed,
    /// yields the fixed default 0.00001.
    /// </summary>
    double IDataManager.GetPipSize(string symbol)
    {
      if (_dataFeed != null && _dataFeed.AllowedSymbols.Any(s => s.Name == symbol))
      {
        var size = _dataFeed.GetPipSize(symbol);
        if (!double.IsNaN(size))
          return size;
        return 0.00001;
      }
      if (_additionalDataFeed != null && UseStockFeed)
      {
        var size = _additionalDataFeed.GetPipSize(symbol);
        if (!double.IsNaN(size))
          return size;
        return 0.00001;
      }
      return 0.00001;
    }

    /// <summary>
    /// Same routing as GetPipSize; returns an empty string when no feed applies.
    /// </summary>
    public string GetCompanyName(string symbol)
    {
      if (_dataFeed != null && _dataFeed.AllowedSymbols.Any(s => s.Name == symbol))
        return _dataFeed.GetCompanyName(symbol);
      if (_additionalDataFeed != null && _additionalDataFeed != null && UseStockFeed)
        return _additionalDataFeed.GetCompanyName(symbol);
      return string.Empty;
    }

    public void ClearCaches()
    {
      if (_cache != null)
        _cache.ClearCache();
    }

    /// <summary>
    /// With a main feed present, returns false whenever that feed lists the symbol; otherwise the
    /// result is whether the additional feed lists it. Names are compared exactly, case included.
    /// </summary>
    public bool IsAdditionalSymbol(string symbol)
    {
      if (_dataFeed != null && (_dataFeed.AllowedSymbols.Any(s => s.Name == symbol) || _additionalDataFeed == null || !UseStockFeed))
        return false;

      if (_additionalDataFeed != null && _additionalDataFeed.AllowedSymbols.Any(s => s.Name == symbol))
        return true;

      return false;
    }

    public IDataFeed GetFeed()
    {
      return _dataFeed;
    }

    public IDataFeed GetAdditionalFeed()
    {
      return _additionalDataFeed;
    }

    /// <summary>
    /// Both the current and the new feed must be non-null. The four handlers move to the new feed
    /// and _feedSwitching is set; FinishFeedChange must follow. History requests sent to the old
    /// feed stay in _requests, but its replies are no longer received.
    /// </summary>
    public void SetFeed(IDataFeed feed)
    {
      _feedSwitching = true;
      _dataFeed.DataFeedJournal -= DataFeedOnDataFeedJournal;
      _dataFeed.OnQuote -= DataFeed_OnQuote;
      _dataFeed.OnBars -= DataFeed_OnBars;
      _dataFeed.ConnectionStatus -= DataFeedOnConnectionStatus;
      _dataFeed = feed;
      _dataFeed.DataFeedJournal += DataFeedOnDataFeedJournal;
      _dataFeed.OnQuote += DataFeed_OnQuote;
      _dataFeed.OnBars += DataFeed_OnBars;
      _dataFeed.ConnectionStatus += DataFeedOnConnectionStatus;
    }

    /// <summary>
    /// Re-subscribes a snapshot of _symbols. Because the switching flag is still set, Subscribe
    /// sends symbols it already knows instead of returning early, and this includes re-sending
    /// additional-feed symbols to that feed.
    /// </summary>
    public void FinishFeedChange()
    {
      var symbols = new List<string>();
      lock (_symbols)
      {
        symbols = _symbols.ToList();
      }
      foreach (var symbol in symbols)
      {
        Subscribe(symbol);
      }
      _feedSwitching = false;
    }

    /// <summary>
    /// Raises DataFeedStatus once for each present feed with its current IsConnected value.
    /// </summary>
    public void RequestDataFeedStatuses()
    {
      if (_dataFeed != null)
        OnDataFeedStatus(new DataFeedStatusEventArgs("Forex", _dataFeed.IsConnected));
      if (_additionalDataFeed != null)
        OnDataFeedStatus(new DataFeedStatusEventArgs("Stock", _additionalDataFeed.IsConnected));
    }

    [CanBeNull]
    public Symbol ResolveSymbolByName(string symbolName)
    {
      // When both feeds list the same name, the main feed's symbol is returned.
      return AllSymbols.FirstOrDefault(symbol => symbol.Name == symbolName);
    }

    /// <summary>
    /// Detaches every waiter whose original callback matches, but leaves its request tracked. When
    /// bars arrive for a request with no waiters left, ProcessResponse removes it without caching
    /// or sending anything.
    /// </summary>
    public void ClearHistoryCallbacksHistory(Indicators.HistoryCallback onHistoryCallBack)
    {
      lock (_requests)
      {
        foreach (var requestHistory in _requests.ToList())
        {
          foreach (var requestWaiter in requestHistory.Waiters.Where(p => p.Request.Callback == onHistoryCallBack).ToList())
          {
            requestHistory.Waiters.Remove(requestWaiter);
          }
        }
      }
    }

    /// <summary>
    /// Passes the symbols in use to the cache, which decides what to keep.
    /// </summary>
    public void ClearCache(List<string> symbolsInUse)
    {
      _cache.ClearCache(symbolsInUse);
    }
  }
}
