/*
 * Connects economic-calendar events to automatic broker orders. A user attaches a trade to an
 * event, and the trade holds one order per broker account. Trades are kept by unique event id in
 * _eventTrades, and their orders are also kept in _ordersHolder. When an event's actual value
 * arrives, each waiting trade is judged. Cancelled trades go to history, and the orders of met
 * trades are queued by symbol and broker. A one-second timer handles minute-based alerts and tries
 * to place queued orders at market when spread and price-drift limits allow; fills, failures and
 * broker closes all move orders into history. State is written to an XML file on SaveSettings and
 * read back once, when calendar events first become ready.
 */
#region using

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Threading;
using System.Timers;
using Timer = System.Timers.Timer;
using TimeZoneInfo = System.TimeZoneInfo;
using LORRIRIA.Helper;
using LORRIRIA.Interfaces;
using LORRIRIA.Interfaces.EconomicCalendar;
using LORRIRIA.SettingsManagers;
using NLog;
using Order = LORRIRIA.Interfaces.Order;
using LORRIRIA.Helpers;

#endregion

namespace LORRIRIA
{
  internal class EconomicalCalendarManager : IEconomicalCalendarManager, ISettingsManager
  {
    #region Variables

    private static readonly NLog.Logger Logger = LogManager.GetCurrentClassLogger();
    /// <summary>
    /// Shared calendar instance; its events are subscribed in the constructor and never
    /// unsubscribed here.
    /// </summary>
    private EconomicCalendarManager _calendar = EconomicCalendarManager.Instance;
    private TimeZoneInfo _tz;
    private Core _core;
    private readonly Dictionary<string, List<ECEconomicEventTradeOrder>> _tradeOrders = new Dictionary<string, List<ECEconomicEventTradeOrder>>();
    /// <summary>
    /// Active trades keyed by EventIDUnique. The replace logic in SetOrderForEvent and its edit
    /// callback keeps one trade per symbol under each key. This dictionary is also the lock object
    /// that guards _historyTrades.
    /// </summary>
    private readonly Dictionary<string, List<ECEconomicEventTrade>> _eventTrades = new Dictionary<string, List<ECEconomicEventTrade>>();
    /// <summary>
    /// Orders whose event condition was met but which are not yet placed, keyed by symbol and then
    /// by broker account ID. Entries stay until they are placed, rejected or cancelled, and each
    /// timer tick retries them.
    /// </summary>
    private readonly Dictionary<string, Dictionary<string, List<ECEconomicEventTradeOrder>>> _waitForSpreadTrades = new Dictionary<string, Dictionary<string, List<ECEconomicEventTradeOrder>>>();
    /// <summary>
    /// Holds the same active orders as _eventTrades, so they can be looked up by symbol and by
    /// filled ticket.
    /// </summary>
    private readonly TradesOrdersHolder _ordersHolder = new TradesOrdersHolder();
    /// <summary>
    /// Future event times pushed in descending order, so the earliest one is on top for
    /// CheckEventHasCome.
    /// </summary>
    private readonly Stack<DateTime> _economicEvents = new Stack<DateTime>();

    private readonly Dictionary<string, Dictionary<string, ECEconomicEventTrade>> _orders = new Dictionary<string, Dictionary<string, ECEconomicEventTrade>>();
    private readonly Dictionary<string, EventOrder> _ordersOLD = new Dictionary<string, EventOrder>();
    /// <summary>
    /// Finished orders with a reason text; guarded by its own lock and returned to callers as
    /// copies.
    /// </summary>
    private readonly List<HistoricalEventTradeOrder> _historyTradeOrders = new List<HistoricalEventTradeOrder>();
    /// <summary>
    /// Trades with no orders left, moved here when their last order is filled and closed, or
    /// rejected.
    /// </summary>
    private readonly List<ECEconomicEventTrade> _historyTrades = new List<ECEconomicEventTrade>();
    /// <summary>
    /// Makes a timer tick skip queue processing while the previous pass is still running, since
    /// Elapsed handlers can overlap when a pass takes over a second.
    /// </summary>
    private bool _processing;
    /// <summary>
    /// Last UTC minute handled by checkTimerMinute, so its work runs once per minute change.
    /// </summary>
    private int _timerMinute;
    private readonly Timer _spreadTimer;
    private readonly string _settingsFileFullName;
    private const string ECFileName = "EconomicalCalendar.xml";
    /// <summary>
    /// Set once initState has run; filtering by connected brokers waits for both this flag and
    /// _isBrokerConnected.
    /// </summary>
    private bool _isStateInit;
    private bool _isBrokerConnected;
    /// <summary>
    /// Serializes the two-flag check done by the broker and calendar handlers.
    /// </summary>
    private readonly object _refreshOrdersLookObj = new object();
    private IBroker _broker;

    #endregion

    /// <summary>
    /// Raised with empty args; listeners are expected to read the order lists again.
    /// </summary>
    public event EventHandler<EventArgs> ActiveOrdersUpdated;
    public event EventHandler<EventArgs> HistoricalOrdersUpdated;

    #region Properties

    public bool IsCalendarReady
    {
      get { return _calendar.IsCalendarReady; }
    }

    #endregion

    /// <summary>
    /// The broker is captured once, so OrderUpdate and connection changes come from that broker
    /// instance, while order placement reads _core.Broker.CurrentBroker each time. LoadSettings
    /// only requests calendar events; the saved state is loaded later in
    /// CalendarOnActualEventsAreReady. The timer is started last, after all handlers are attached.
    /// </summary>
    public EconomicalCalendarManager(TimeZoneInfo timezone, string settings, Core core)
    {
      _core = core;
      _broker = _core.Broker.CurrentBroker;
      _settingsFileFullName = Path.Combine(settings, ECFileName);
      _calendar.ActualEventsAreReady += CalendarOnActualEventsAreReady;
      _calendar.EventActualValueKnown += CalendarOnEventActualValueKnown;
      _calendar.AddToJournal += Calendar_AddToJournal;
      _core.TimeZoneChanged += GlobalCoreOnTimeZoneChanged;
      _core.AllBrokersConnected += CoreOnBrokerConnected;
      _broker.OrderUpdate += BrokerOnOrderUpdate;
      _broker.ConnectionsCollectionChenged += BrokerConnectedAccountsChanged;
      _broker.SymbolUpdateNeeded += BrokerOnSymbolUpdateNeeded;
      _tz = timezone;
      LoadSettings();

      _spreadTimer = new Timer(1000);
      _spreadTimer.Elapsed += _spreadTimer_Elapsed;
      _spreadTimer.Start();
    }

    private void Calendar_AddToJournal(string obj)
    {
      _core.AddItemToJournal("Economic Events Connector", obj);
    }

    /// <summary>
    /// Only forwards to the calendar; _tz itself is updated by GlobalCoreOnTimeZoneChanged.
    /// </summary>
    public void ChangeTimeZone(TimeZoneInfo timeZone)
    {
      _calendar.SetTimeZone(timeZone);
    }

    public List<ECEconomicEvent> GetEvents()
    {
      return _calendar.GetEvents().ToList();
    }

    public List<ECEconomicEvent> GetEvents(string symbol)
    {
      return _calendar.GetEvents(symbol).ToList();
    }

    /// <summary>
    /// Gathers the events behind this symbol's trades whose UTC time has passed, from both active
    /// and emptied trades. A linear search on EventIDUnique keeps one entry per event, so an active
    /// trade and a history trade of the same event yield a single item.
    /// </summary>
    public List<ECEconomicEvent> GetHistoricalEvents(string symbol)
    {
      var historyevents = new List<ECEconomicEvent>();
      lock (_eventTrades)
      {
        foreach (var val in _eventTrades.Values)
        {
          foreach (var trade in val)
          {
            if (trade.Symbol == symbol && trade.EconomicEvent.TimeUTC <= DateTime.UtcNow)
            {
              if (historyevents.FirstOrDefault(a => a.EventIDUnique == trade.EventIDUnique) == null)
                historyevents.Add(trade.EconomicEvent);
            }
          }
        }

        foreach (var trade in _historyTrades.Where(a => a.Symbol == symbol).ToList())
        {
          if (historyevents.FirstOrDefault(a => a.EventIDUnique == trade.EventIDUnique) == null)
            historyevents.Add(trade.EconomicEvent);
        }
      }
      return historyevents;
    }

    /// <summary>
    /// History trades are searched only when the event key still exists in _eventTrades; for an
    /// absent key the result is false even if a history trade exists.
    /// </summary>
    public bool IsOrderForEventExisting(string symbol, string eventIdUnique)
    {
      bool retVal;
      lock (_eventTrades)
      {
        if (_eventTrades.ContainsKey(eventIdUnique))
        {
          var orders = _eventTrades[eventIdUnique];
          retVal = orders.FirstOrDefault(a => a.Symbol == symbol) != null;
          if (!retVal)
            retVal = _historyTrades.FirstOrDefault(a => a.Symbol == symbol && a.EventIDUnique == eventIdUnique) != null;

          return retVal;
        }
      }
      return false;
    }

    /// <summary>
    /// Takes snapshots of connected accounts and verified e-mails for the calendar's order dialog.
    /// The callback stores the resulting trade, replacing any trade for the same symbol under the
    /// event, then registers its orders and notifies listeners.
    /// </summary>
    public void SetOrderForEvent(string symbol, string eventIdUnique)
    {
      var activeAccounts = _core.Broker.CurrentBroker.Accounts.Where(a => a.IsConnected).ToList();
      var emails = _core.Connector.Emails.Where(a => a.Verified).Select(a => a.Email).ToList();
      _calendar.CreateOrder(eventIdUnique, symbol, activeAccounts, emails, (trade) =>
      {
        lock (_eventTrades)
        {
          if (_eventTrades.ContainsKey(eventIdUnique))
          {
            List<ECEconomicEventTrade> orders = _eventTrades[eventIdUnique];
            var orderold = orders.FirstOrDefault(a => a.Symbol == trade.Symbol);
            if (orderold != null)
              orders.Remove(orderold);
            orders.Add(trade);
          }
          else
          {
            _eventTrades.Add(eventIdUnique, new List<ECEconomicEventTrade>() { trade });
          }
        }
        _ordersHolder.AddTradeOrders(trade.TradeOrdersSet);
        OnActiveOrdersUpdated();
      });
    }

    /// <summary>
    /// Looks for an active trade first and falls back to the emptied history trades. A history
    /// trade is edited with an empty callback, so the result is not stored.
    /// </summary>
    public void EditOrderForEvent(string symbol, string eventIdUnique)
    {
      ECEconomicEventTrade trade = null;
      bool isHist = false;
      lock (_eventTrades)
      {
        if (_eventTrades.ContainsKey(eventIdUnique))
        {
          trade = _eventTrades[eventIdUnique].FirstOrDefault(a => a.Symbol == symbol);
        }
        if (trade == null)
        {
          trade = _historyTrades.FirstOrDefault(a => a.Symbol == symbol && a.EventIDUnique == eventIdUnique);
          isHist = true;
        }
      }
      if (trade == null)
        return;
      var activeAccounts = _core.Broker.CurrentBroker.Accounts.Where(a => a.IsConnected).ToList();
      var emails = _core.Connector.Emails.Where(a => a.Verified).Select(a => a.Email).ToList();

      if (isHist)
      {
        _calendar.EditOrder(trade, activeAccounts, emails, (t) => { });
      }
      else
      _calendar.EditOrder(trade, activeAccounts, emails, (t) =>
      {
        lock (_eventTrades)
        {
          if (_eventTrades.ContainsKey(eventIdUnique))
          {
            var orders = _eventTrades[eventIdUnique];
            var orderold = orders.FirstOrDefault(a => a.Symbol == t.Symbol);
            if (orderold != null)
              orders.Remove(orderold);
            orders.Add(t);
          }
          else
            return;
        }
        _ordersHolder.RemoveTradeOrders(t.RemovedTradeOrders);
        _ordersHolder.RemoveTradeOrders(t.ReplacedTradeOrders);
        _ordersHolder.AddTradeOrders(t.TradeOrdersSet);
        AddToHistorical(t.CreateHistoricalOrdersFromRemoved("Order removed manually"));
        OnActiveOrdersUpdated();
      });
    }

    /// <summary>
    /// Removes only this broker's order from the symbol's trade. The trade leaves the list only
    /// once it has no orders; unlike the fill and close paths, it is not moved to _historyTrades
    /// here.
    /// </summary>
    public void RemoveOrderForEvent(string symbol, string eventIdUnique, string BrokerID)
    {
      ECEconomicEventTrade order = null;

      lock (_eventTrades)
      {
        if (_eventTrades.ContainsKey(eventIdUnique))
        {
          var orders = _eventTrades[eventIdUnique];
          order = orders.FirstOrDefault(a => a.Symbol == symbol);
          if (order == null)
            return;
          order.RemoveOrderForBroker(BrokerID, true);
          if (order.IsFullEmpty)
            orders.Remove(order);
        }
        else
          return;
      }
      // Runs outside the lock, using the trade found inside it.
      _ordersHolder.RemoveTradeOrders(order.RemovedTradeOrders);
      AddToHistorical(order.CreateHistoricalOrdersFromRemoved("Order removed manually"));
      OnActiveOrdersUpdated();
      OnHistoricalOrdersUpdated();
    }

    public void ViewHistoricalDetails(HistoricalEventTradeOrder order)
    {
      _calendar.ViewHistoricalDetails(order);
    }

    public List<ECEconomicEventTradeOrder> GetActivEventOrders(string symbol)
    {
      return _ordersHolder.GetActivEventOrders(symbol);
    }

    /// <summary>
    /// A null symbol asks the holder for orders of every symbol.
    /// </summary>
    public List<ECEconomicEventTradeOrder> GetActivEventOrders()
    {
      return _ordersHolder.GetActivEventOrders(null);
    }

    /// <summary>
    /// Returns a copy taken under the lock, so callers can enumerate it while the timer adds
    /// entries.
    /// </summary>
    public List<HistoricalEventTradeOrder> GetHistoricalEventOrders()
    {
      lock (_historyTradeOrders)
      {
        return _historyTradeOrders.ToList();
      }
    }

    public void LoadSettings()
    {
      _calendar.RequestActualEvents(_tz);
    }

    /// <summary>
    /// Builds the state under _historyTradeOrders and then _eventTrades, the same nesting used
    /// nowhere else in reverse. Each event is stored once, checked with Contains. For active trades
    /// the event is taken from the first trade under a key, since all trades there share it. Trades
    /// in _historyTrades are not saved; only their history orders are.
    /// </summary>
    public void SaveSettings()
    {
      string settings;

      try
      {
        ECTradesOrdersState state = new ECTradesOrdersState();
        lock (_historyTradeOrders)
        {
          state.HistoricalOrders.AddRange(_historyTradeOrders);
          foreach (var order in _historyTradeOrders)
          {
            if (state.EconomicalEvents.Contains(order.EconomicEvent) == false)
              state.EconomicalEvents.Add(order.EconomicEvent);
          }

          lock (_eventTrades)
          {
            foreach (var kvp in _eventTrades)
            {
              if (kvp.Value.Count > 0)
              {
                if (state.EconomicalEvents.Contains(kvp.Value[0].EconomicEvent) == false)
                  state.EconomicalEvents.Add(kvp.Value[0].EconomicEvent);
                foreach (var trade in kvp.Value)
                {
                  state.Trades.Add(trade);
                }
              }
            }
          }

        }
        settings = SerializerHelper.XmlSerialize(state);
      }
      catch (Exception ex)
      {
        Logger.ErrorException(null, ex);
        File.WriteAllText(_settingsFileFullName, String.Empty);
        return;
      }
      try
      {
        File.WriteAllText(_settingsFileFullName, settings);
      }
      catch (Exception ex)
      {
        Logger.ErrorException(null, ex);
      }
    }

    #region Private
    /// <summary>
    /// None produces no alert, Cancel reports the condition as unmet, and any other state reports
    /// its name as the side. Pop-up and e-mails follow the trade's own settings. E-mails are sent
    /// one address at a time inside the caller's call, which holds the _eventTrades lock.
    /// </summary>
    private void ProcessAlert(ECEconomicEventTrade trade, ECEventOrderPlacingState result)
    {
      if (result == ECEventOrderPlacingState.None)
        return;
      string res = String.Empty;
      if (result == ECEventOrderPlacingState.Cancel)
      {
        res = "Trade condition was not met";
      }
      else
      {
        res = "Trade condition was met. Side: " + result.ToString();
      }

      var time = TimeZoneInfo.ConvertTime(DateTime.UtcNow, _core.TimeZone);
      ECEventAlert alert = new ECEventAlert(res)
      {
        Country = trade.EconomicEvent.Country.FullName,
        EventName = trade.EconomicEvent.Name,
        Message = res,
        Symbol = trade.Symbol,
        Time = time
      };
      if (trade.AlertSettings.ShowAlertPopUp)
        _core.MainWindow.AddECEventNotification(alert);

      if (trade.AlertSettings.SendEmails && trade.AlertSettings.Emails != null)
        foreach (var email in trade.AlertSettings.Emails)
        {
          MailHelper.SendEmail(Core.SenderMailOptions, email, "Economic Event Notification", alert.ToString(), new Attachment[0]);
        }
    }

    /// <summary>
    /// Skips updates with no actual value. Only trades still in WaitForEvent are judged, and
    /// SetActualIsReady decides None, Cancel or a side. The loop runs over a copy because cancelled
    /// trades are removed from the live list.
    /// </summary>
    private void CalendarOnEventActualValueKnown(ECEconomicEvent ecEconomicEvent)
    {
      if (ecEconomicEvent.Actual == null)
        return;
      var resp = false;
      var traderes = new List<ECEconomicEventTradeOrder>();
      lock (_eventTrades)
      {
        if (!_eventTrades.ContainsKey(ecEconomicEvent.EventIDUnique))
          return;

        List<ECEconomicEventTrade> orders = _eventTrades[ecEconomicEvent.EventIDUnique];
        foreach (ECEconomicEventTrade order in orders.ToList())
        {
          if (order.State != ECEconomicEventOrderState.WaitForEvent)
            continue;

          ECEventOrderPlacingState result = order.SetActualIsReady(ecEconomicEvent);
          if (result == ECEventOrderPlacingState.None)
            continue;
          ProcessAlert(order, result);
          if (result == ECEventOrderPlacingState.Cancel)
          {
            // Cancelled trades leave the holder and the list, and their orders are logged to
            // history.
            _ordersHolder.RemoveTradeOrders(order.RemovedTradeOrders);
            AddToHistorical(order.CreateHistoricalOrdersFromRemoved("Order canceled by actual condition"));
            orders.Remove(order);
            resp = true;
            continue;
          }
          // Orders of met trades are collected here and queued only after the _eventTrades lock is
          // released, so the two locks are not nested.
          traderes.AddRange(order.TradeOrdersSet);
          resp = true;

        }
      }
      // Builds the symbol and broker buckets on demand; for example, a met EURUSD trade for two
      // accounts adds one order under each account ID.
      if (traderes.Count > 0)
      {
        lock (_waitForSpreadTrades)
        {
          foreach (var o in traderes)
          {
            if (!_waitForSpreadTrades.ContainsKey(o.Symbol))
              _waitForSpreadTrades.Add(o.Symbol, new Dictionary<string, List<ECEconomicEventTradeOrder>>());
            if (!_waitForSpreadTrades[o.Symbol].ContainsKey(o.BrokerID))
              _waitForSpreadTrades[o.Symbol].Add(o.BrokerID, new List<ECEconomicEventTradeOrder>());

            _waitForSpreadTrades[o.Symbol][o.BrokerID].Add(o);
          }
        }
      }

      // Listeners are notified only if at least one trade was cancelled or met.
      if (resp == true)
      {
        OnActiveOrdersUpdated();
        OnHistoricalOrdersUpdated();
      }
    }

    /// <summary>
    /// Does its work only when the UTC minute changes, so it runs about once per minute on a
    /// one-second timer.
    /// </summary>
    private void checkTimerMinute()
    {
      if (_timerMinute != DateTime.UtcNow.Minute)
      {
        _timerMinute = DateTime.UtcNow.Minute;
        CheckEventHasCome();
        List<ECEventAlert> alerts = new List<ECEventAlert>();
        lock (_eventTrades)
        {
          List<ECEconomicEventTrade> trades = new List<ECEconomicEventTrade>();
          foreach (var tradesOfEvent in _eventTrades.Values)
          {
            foreach (var tr in tradesOfEvent)
            {
              if (tr.AlertSettings.ShowAlertPopUpBeforeEvent)
                trades.Add(tr);
            }
          }

          foreach (var trade in trades)
          {
            // Trades of the same event share one alert, and later symbols are appended, giving
            // text like "EURUSD, GBPUSD".
            var ecEventAlert = alerts.FirstOrDefault(a => a.EventIdUnique == trade.EventIDUnique);
            if (ecEventAlert != null)
            {
              ecEventAlert.Symbol += ", " + trade.Symbol;
              continue;
            }
            // Only the open window between 14 and 15 minutes before the event qualifies, which a
            // once-a-minute check hits about once. For an event at 12:30:00, a check at 12:15:20
            // gives 14.67 and alerts, while 12:14:20 gives 15.67 and 12:16:20 gives 13.67, so
            // neither alerts.
            var i = (trade.EconomicEvent.TimeUTC - DateTime.UtcNow).TotalMinutes;
            if (i < 15 && i > 14)
              alerts.Add(new ECEventAlert("15 minutes before economical event.")
              {
                EventIdUnique = trade.EconomicEvent.EventIDUnique,
                Country = trade.EconomicEvent.Country.FullName,
                EventName = trade.EconomicEvent.Name,
                Symbol = trade.Symbol,
                Time = TimeZoneInfo.ConvertTime(DateTime.UtcNow, _core.TimeZone)
              });
          }
        }
        // Notifications are shown after the lock is released.
        foreach (var ecEventAlert in alerts)
        {
          _core.MainWindow.AddECEventNotification(ecEventAlert);
        }
      }
    }

    /// <summary>
    /// Tries to place every queued order. An order that is rejected or cancelled by the zone check
    /// goes to history and is removed from its trade. A filled order leaves the queue but stays
    /// active in its trade until the broker reports it closed. An order blocked only by spread
    /// stays queued for the next tick.
    /// </summary>
    private void CheckWaitingOrdersStates()
    {
      if (_processing)
        return;
      try
      {
        _processing = true;
        bool updated = false;
        List<HistoricalEventTradeOrder> historyTradeOrders = new List<HistoricalEventTradeOrder>();
        List<ECEconomicEventTradeOrder> removedOrderTrades = new List<ECEconomicEventTradeOrder>();
        HistoricalEventTradeOrder resultTradeOrder = null;
        lock (_waitForSpreadTrades)
        {
          foreach (var symbol in _waitForSpreadTrades.Keys.ToList())
          {
            bool fail = false;
            string err = string.Empty;
            Dictionary<string, List<ECEconomicEventTradeOrder>> orders = _waitForSpreadTrades[symbol];
            string sbl = Core.GlobalCore.SymbolToBrokerFormat(symbol);
            var op = _core.Broker.CurrentBroker.GetOrderParams(sbl);
            // Missing symbol parameters fail every broker of this symbol, because the per-broker
            // reset below only happens when parameters exist.
            if (op == null)
            {
              fail = true;
              err = symbol + " - Symbol parameters not available";
            }

            // A pip is ten points; for example, Point 0.00001 gives a pip of 0.0001. The value 1
            // is only a placeholder for the failure path, where no price math runs.
            double pipSize = fail ? 1 : op.Point * 10;

            foreach (var broker in orders.Keys.ToList())
            {
              if (op != null)
              {
                err = string.Empty;
                fail = false;
              }
              var brokerOrders = orders[broker].ToList();
              var filerSymbol = SymbolToBrokerFormat(symbol, broker);

              // Null means the account was found but has no matching symbol. An unknown account
              // yields an empty string, which passes this check and is sent to GetQuote.
              if (filerSymbol == null)
              {
                fail = true;
                if (string.IsNullOrEmpty(err))
                  err = String.Format("Symbol not supported; Broker:{0}; Symbol: {1};", broker, symbol);
              }

              QuoteData cq = fail ? null : _core.Broker.CurrentBroker.GetQuote(filerSymbol, broker);
              if (cq == null)
              {
                fail = true;
                if (string.IsNullOrEmpty(err))
                  err = String.Format("Market price not available; Broker:{0}; Symbol: {1};", broker, symbol);
              }

              // Spread in pips. For example, ask 1.10025 and bid 1.10010 with a pip of 0.0001 give
              // 1.5.
              double spread = fail ? 0 : Math.Abs(cq.AskPrice - cq.BidPrice) / pipSize;

              foreach (var order in brokerOrders.ToList())
              {
                // Orders cancelled elsewhere are dropped from the queue without a history record.
                if (order.State == ECEconomicEventOrderState.Canceled)
                {
                  _waitForSpreadTrades[symbol][broker].Remove(order);
                  if (_waitForSpreadTrades[symbol][broker].Count == 0)
                    _waitForSpreadTrades[symbol].Remove(broker);
                  continue;
                }
                if (fail)
                {
                  resultTradeOrder = new HistoricalEventTradeOrder(order, err);
                  historyTradeOrders.Add(resultTradeOrder);
                  removedOrderTrades.Add(order);
                  _waitForSpreadTrades[symbol][broker].Remove(order);
                  if (_waitForSpreadTrades[symbol][broker].Count == 0)
                    _waitForSpreadTrades[symbol].Remove(broker);
                  updated = true;
                  continue;
                }
                resultTradeOrder = null;

                // False with no history record means the spread was too wide, so the order stays
                // queued.
                if (!ProcessTradeOrder(order, cq, spread, pipSize, ref resultTradeOrder)
                  && resultTradeOrder == null)
                  continue;

                if (resultTradeOrder != null)
                {
                  historyTradeOrders.Add(resultTradeOrder);
                  removedOrderTrades.Add(order);
                }
                _waitForSpreadTrades[symbol][broker].Remove(order);
                if (_waitForSpreadTrades[symbol][broker].Count == 0)
                  _waitForSpreadTrades[symbol].Remove(broker);
                updated = true;
              }
            }
            if (_waitForSpreadTrades[symbol].Keys.Count == 0)
              _waitForSpreadTrades.Remove(symbol);
          }
        }

        // Orders removed with a history record are also taken out of their trades. A trade left
        // empty moves to _historyTrades, and its removed orders leave the holder.
        if ((historyTradeOrders.Count > 0) | updated)
        {
          lock (_eventTrades)
          {
            foreach (var trade in removedOrderTrades)
            {
              if (_eventTrades.ContainsKey(trade.EventIDUnique))
              {
                var orders = _eventTrades[trade.EventIDUnique];
                var key = orders.FirstOrDefault(a => a.Symbol == trade.Symbol);
                if (key != null)
                {
                  key.RemoveOrderForBroker(trade.BrokerID, false);
                  if (key.IsFullEmpty)
                  {
                    orders.Remove(key);
                    _historyTrades.Add(key);
                  }
                  _ordersHolder.RemoveTradeOrders(key.RemovedTradeOrders);

                }
              }
            }
          }
          AddToHistorical(historyTradeOrders);
          OnActiveOrdersUpdated();
          OnHistoricalOrdersUpdated();
        }
        return;
      }
      catch (Exception ex)
      {
        Logger.Error("Check Waiting Orders " + ex.Message);
        return;
      }
      finally
      {
        // Cleared in every case, even after an exception, so the next tick can run.
        _processing = false;
      }
    }

    /// <summary>
    /// Returns true only when the broker accepts the order. A history record set through the ref
    /// parameter means the order is finished without a fill. False with no record means it should
    /// be retried.
    /// </summary>
    private bool ProcessTradeOrder(ECEconomicEventTradeOrder tradeOrder, QuoteData quote, double spread,
      double pipSize, ref HistoricalEventTradeOrder historical)
    {
      bool retVal = false;
      // Buys are priced at the ask and sells at the bid.
      double currentPrice = tradeOrder.PlaceSide == ECEventOrderPlacingState.Buy ? quote.AskPrice : quote.BidPrice;
      // Zero marks the first attempt, so the first quote seen becomes the reference price for
      // measuring drift on later retries.
      if (tradeOrder.PriceAtEventStart == 0)
        tradeOrder.PriceAtEventStart = currentPrice;
      double spredFormEventStart = Math.Abs(currentPrice - tradeOrder.PriceAtEventStart) / pipSize;
      // Drift beyond the limit cancels the order. For example, a start of 1.1000, a current price
      // of 1.1030 and a pip of 0.0001 give 30 pips, which exceeds a limit of 20. A limit of 0
      // turns the check off.
      if (tradeOrder.OrderInfo.ZoneEntryProtector != 0 && spredFormEventStart > tradeOrder.OrderInfo.ZoneEntryProtector)
      {
        historical = new HistoricalEventTradeOrder(tradeOrder, "Canceled by Zone Entry Protector");
        return retVal;
      }
      // Spread at or above the limit returns false with no record, so the order is retried; a
      // limit of 0 turns the check off.
      if (tradeOrder.OrderInfo.SpreadProtector != 0 && spread >= tradeOrder.OrderInfo.SpreadProtector) return retVal;
      // Distances are given in pips. For a buy at 1.1000 with SL 20 and TP 40, the levels are
      // 1.0980 and 1.1040; a sell mirrors them. A setting of 0 sends 0, meaning no level.
      double stoploss = currentPrice - tradeOrder.OrderInfo.StopLoss * pipSize;
      double takeProfit = currentPrice + tradeOrder.OrderInfo.TakeProfit * pipSize;
      if (tradeOrder.PlaceSide == ECEventOrderPlacingState.Sell)
      {
        stoploss = currentPrice + tradeOrder.OrderInfo.StopLoss * pipSize;
        takeProfit = currentPrice - tradeOrder.OrderInfo.TakeProfit * pipSize;
      }
      if (tradeOrder.OrderInfo.StopLoss == 0)
      {
        stoploss = 0;
      }
      if (tradeOrder.OrderInfo.TakeProfit == 0)
      {
        takeProfit = 0;
      }

      try
      {
        var result = _core.Broker.CurrentBroker.PlaceOrder(
          new Order
          {
            Symbol = SymbolToBrokerFormat(tradeOrder.OrderInfo.Symbol, tradeOrder.BrokerID),
            Side = tradeOrder.PlaceSide == ECEventOrderPlacingState.Buy ? EOrderSide.Buy : EOrderSide.Sell,
            BrokerID = tradeOrder.BrokerID,
            Comment = "Economic event",
            PlacedBy = EPlaceBy.API,
            Size = tradeOrder.OrderInfo.Amount,
            Type = EOrderType.Market,
            SL = stoploss,
            TP = takeProfit
          });
        if (!result.State)
        {
          historical = new HistoricalEventTradeOrder(tradeOrder, result.Msg);
        }
        else
        {
          retVal = true;
          // The ticket is stored so BrokerOnOrderUpdate can match the later close to this order.
          tradeOrder.FilledOrderID = result.Obj.Ticket;
          tradeOrder.State = ECEconomicEventOrderState.Filled;
          // Trailing gets its own copy of the filled order and trails only the stop loss.
          if (tradeOrder.OrderInfo.TrailingType != ETrailingType.None)
            _core.TrailingManager.AddOrder(result.Obj.Clone(),
              new TrailingDescription
              {
                OrderSide = result.Obj.Side,
                PipSize = (decimal)pipSize,
                SLTrailingType = tradeOrder.OrderInfo.TrailingType,
                TPTrailingType = ETrailingType.None,
                SLMgn = (decimal)tradeOrder.OrderInfo.TrailingMargin
              });

        }
      }
      catch (Exception ex)
      {
        historical = new HistoricalEventTradeOrder(tradeOrder, ex.Message);
      }
      return retVal;
    }

    /// <summary>
    /// Minute-based checks run before the placement pass on each tick.
    /// </summary>
    private void _spreadTimer_Elapsed(object sender, ElapsedEventArgs e)
    {
      checkTimerMinute();
      CheckWaitingOrdersStates();
    }

    private void BrokerOnSymbolUpdateNeeded(object sender, SymbolUpdateNeadedEventArgs args)
    {

    }

    /// <summary>
    /// Returns the symbol unchanged if the account allows it, otherwise the first allowed symbol
    /// that CurrencyHelper.AreSymbolsEqual matches, or null if none matches. An unknown account ID
    /// gives String.Empty.
    /// </summary>
    private string SymbolToBrokerFormat(string symbol, string brokerID)
    {
      var brok = Core.GlobalCore.Broker.CurrentBroker.Accounts.FirstOrDefault(p => p.AccountID == brokerID);

      if (brok != null)
      {
        if (!brok.AccountInfo.AllowedSymbols.Contains(symbol))
          return brok.AccountInfo.AllowedSymbols.FirstOrDefault(p => CurrencyHelper.AreSymbolsEqual(p, symbol));

        return symbol;
      }
      return String.Empty;
    }

    private void BrokerConnectedAccountsChanged(object sender, EventArgs eventArgs)
    {
      lock (_refreshOrdersLookObj)
      {
        if (_isStateInit && _isBrokerConnected)
        {
          filterOrdersByBrokerConnected();
        }
      }
    }

    private void CoreOnBrokerConnected(object sender, EventArgs eventArgs)
    {
      // Set before taking the lock, so a concurrent check may already see it.
      _isBrokerConnected = true;
      lock (_refreshOrdersLookObj)
      {
        if (_isStateInit && _isBrokerConnected)
        {
          filterOrdersByBrokerConnected();
        }
      }
    }

    /// <summary>
    /// Reacts only to closes. The broker symbol is converted to data-feed format to match the
    /// holder, and the order is identified by its filled ticket.
    /// </summary>
    private void BrokerOnOrderUpdate(object sender, OrderUpdateEventArgs orderUpdateEventArgs)
    {
      if (orderUpdateEventArgs != null && orderUpdateEventArgs.Order != null)
      {
        if (orderUpdateEventArgs.Action == EUpdateAction.Closed)
        {
          string filteredSymbol = _core.SymbolToDataFeedFormat(orderUpdateEventArgs.Order.Symbol);
          List<ECEconomicEventTradeOrder> tradeOrders = _ordersHolder.GetActivEventOrders(filteredSymbol);
          ECEconomicEventTrade trade = null;
          var tradeOrder = tradeOrders.FirstOrDefault(a => a.FilledOrderID == orderUpdateEventArgs.Order.Ticket);
          if (tradeOrder != null)
          {
            lock (_eventTrades)
            {
              if (_eventTrades.ContainsKey(tradeOrder.EventIDUnique))
              {
                var lst = _eventTrades[tradeOrder.EventIDUnique];
                trade = lst.FirstOrDefault(a => a.Symbol == filteredSymbol);
                if (trade == null)
                  return;
                // Removes this broker's order from the trade; a trade left empty moves to
                // _historyTrades.
                trade.RemoveOrderForBroker(orderUpdateEventArgs.Order.BrokerID, false);
                if (trade.IsFullEmpty)
                {
                  lst.Remove(trade);
                  _historyTrades.Add(trade);
                }
              }
              else
                return;
            }
          }
          else
            return;
          _ordersHolder.RemoveTradeOrders(trade.RemovedTradeOrders);
          AddToHistorical(trade.CreateHistoricalOrdersFromRemoved("Order Closed"));
          OnActiveOrdersUpdated();
          OnHistoricalOrdersUpdated();
        }
      }
    }

    /// <summary>
    /// Stores the new zone and recomputes the display time of each history order from its UTC time;
    /// listeners of both lists are told to refresh.
    /// </summary>
    private void GlobalCoreOnTimeZoneChanged(object sender, EventArgs<TimeZoneInfo> eventArgs)
    {
      _tz = eventArgs.Value;
      lock (_historyTradeOrders)
      {
        foreach (var order in _historyTradeOrders)
        {
          OrderChangeTimeZone(_tz, order.OrderInfo);
        }
      }
      OnActiveOrdersUpdated();
      OnHistoricalOrdersUpdated();
    }

    /// <summary>
    /// State is loaded first, before the broker filter and the event-time stack are built. Times
    /// are pushed latest-first, so the earliest future time is on top. A repeated call pushes them
    /// again, and duplicates are popped together.
    /// </summary>
    private void CalendarOnActualEventsAreReady(string s)
    {
      initState();
      lock (_refreshOrdersLookObj)
      {
        if (_isStateInit && _isBrokerConnected)
        {
          filterOrdersByBrokerConnected();
        }
      }

      foreach (var eventTime in _calendar.GetEvents().Select(a => a.TimeUTC).Distinct().OrderByDescending(a => a).ToList())
      {
        if (eventTime > DateTime.UtcNow)
          _economicEvents.Push(eventTime);
      }
    }

    /// <summary>
    /// Pops every time that has passed. For example, with 12:30 on top and 13:00 below, a check at
    /// 12:31 pops only 12:30. One ActiveOrdersUpdated signal is raised so views refresh once an
    /// event starts.
    /// </summary>
    private void CheckEventHasCome()
    {

      if (_economicEvents.Count == 0)
        return;
      var update = false;
      var eventTime = _economicEvents.Peek();

      while (eventTime <= DateTime.UtcNow)
      {
        _economicEvents.Pop();
        update = true;
        if (_economicEvents.Count == 0)
          break;
        eventTime = _economicEvents.Peek();
      }


      if (update)
      {
        OnActiveOrdersUpdated();
      }
    }

    /// <summary>
    /// Runs once. The flag is set even when loading fails, so a bad file is not retried.
    /// </summary>
    private void initState()
    {
      if (_isStateInit)
        return;
      try
      {
        if (File.Exists(_settingsFileFullName))
        {
          ECTradesOrdersState state = SerializerHelper.XmlDeserialize<ECTradesOrdersState>(File.ReadAllText(_settingsFileFullName));
          // The events of the history orders are kept in the state; a trade takes the live event of its date.
          foreach (var order in state.HistoricalOrders)
            order.EconomicEvent = state.EconomicalEvents.FirstOrDefault(a => a.EventIDUnique == order.EventIDUnique);
          AddToHistorical(state.HistoricalOrders);
          lock (_eventTrades)
          {
            foreach (var trade in state.Trades)
            {
              // A trade is pointed at the live calendar event only when both the event ID and the
              // unique ID match; otherwise it keeps the saved event.
              var economicEvent = GetECEconomicEventByID(trade.EconomicEvent.EventID);
              if (economicEvent != null && economicEvent.EventIDUnique == trade.EventIDUnique)
                trade.EconomicEvent = economicEvent;
              // Each order's link back to its trade is restored after deserialization.
              foreach (var order in trade.TradeOrdersSet)
                order.EventTrade = trade;
              if (!_eventTrades.ContainsKey(trade.EventIDUnique))
                _eventTrades.Add(trade.EventIDUnique, new List<ECEconomicEventTrade>());
              _eventTrades[trade.EventIDUnique].Add(trade);
              _ordersHolder.AddTradeOrders(trade.TradeOrdersSet);
            }
          }
        }
      }
      catch (Exception ex)
      {
        Logger.ErrorException(null, ex);
      }
      _isStateInit = true;
      OnActiveOrdersUpdated();
      OnHistoricalOrdersUpdated();
    }

    private void InitStateOld()
    {
    }

    private void filterOrdersByBrokerConnected()
    {
    }

    private void AddToHistorical(List<HistoricalEventTradeOrder> history)
    {
      if (history != null)
      {
        lock (_historyTradeOrders)
        {
          _historyTradeOrders.AddRange(history);
        }
      }
    }

    private void AddToHistorical(HistoricalEventTradeOrder historicalTradeOrder)
    {
      if (historicalTradeOrder != null)
      {
        lock (_historyTradeOrders)
        {
          _historyTradeOrders.Add(historicalTradeOrder);
        }
      }
    }

    private void AddTOHistorical(ECEconomicEventTradeOrder order, string comment = "")
    {
    }

    /// <summary>
    /// Returns the first event with this ID; callers that need a specific event must also compare
    /// EventIDUnique.
    /// </summary>
    private ECEconomicEvent GetECEconomicEventByID(string id)
    {
      return _calendar.GetEvents().ToList().FirstOrDefault(p => p.EventID == id);
    }

    /// <summary>
    /// The value is marked as UTC before conversion, so a time read back with Unspecified kind is
    /// treated as UTC.
    /// </summary>
    private void OrderChangeTimeZone(TimeZoneInfo to, ECOrderInfo order)
    {if(order == null)
      return;
        var convertTo = DateTime.SpecifyKind(order.CreateTimeUTC, DateTimeKind.Utc);
        order.CreateTime = TimeZoneInfo.ConvertTimeFromUtc(convertTo, to);
    }

    /// <summary>
    /// Copies fields one by one, building a new ECCountry so the result shares no country object
    /// with the source.
    /// </summary>
    private ECEconomicEvent ConvertToExternalEvent(EconomicalEvent economicEvent)
    {

      return new ECEconomicEvent
      {
        EventID = economicEvent.Id,
        Name = economicEvent.Name,
        Time = economicEvent.Time,
        TimeUTC = economicEvent.UtcTime,
        Description = economicEvent.Description,
        Country = new ECCountry
        {
          ShortName = economicEvent.Country.ShortName,
          FullName = economicEvent.Country.FullName,
          Currency = economicEvent.Country.Currency
        },
        Category = economicEvent.Category,
        Volatility = economicEvent.Volatility,
        Actual = economicEvent.Actual,
        Previous = economicEvent.Previous,
        Consensus = economicEvent.Consensus,
        Revision = economicEvent.Revision,
        ConsensusDisplay = economicEvent.ConsensusDisplay,
        PreviousDisplay = economicEvent.PreviousDisplay,
        ActualDisplay = economicEvent.ActualDisplay,
        RevisionDisplay = economicEvent.RevisionDisplay,
        Link = economicEvent.Link,
        LinkDescription = economicEvent.LinkDescription,
        Pot = economicEvent.Pot,
        Unit = economicEvent.Unit
      };
    }

    /// <summary>
    /// The handler is copied to a local first, so an unsubscribe on another thread between the null
    /// check and the call cannot null it.
    /// </summary>
    protected virtual void OnActiveOrdersUpdated()
    {
      var handler = ActiveOrdersUpdated;
      if (handler != null) handler(this, EventArgs.Empty);
    }

    protected virtual void OnHistoricalOrdersUpdated()
    {
      var handler = HistoricalOrdersUpdated;
      if (handler != null) handler(this, EventArgs.Empty);
    }

    #endregion
  }
}
