using System;
using System.Collections.Generic;
using System.Linq;

namespace LORRIRIA.Interfaces.EconomicCalendar
{
  /// <summary>A trade (or alert) set on an Economic Calendar event for one symbol, with one order per selected broker account. </summary>
  [Serializable]
  public class ECEconomicEventTrade
  {
    /// <summary>Constructor used for serialization. </summary>
    public ECEconomicEventTrade()
    {
      EconomicEventTradeSettings = new ECEventTradeSettings();
      AlertSettings = new ECEconomicEventAlertSettings();
      SelectedBrokers = new List<STuple<string, bool>>();
      TradeOrdersSet = new List<ECEconomicEventTradeOrder>();
      RemovedTradeOrders = new List<ECEconomicEventTradeOrder>();
      ReplacedTradeOrders = new List<ECEconomicEventTradeOrder>();
    }

    /// <summary>Creates a trade on the event for the symbol. </summary>
    public ECEconomicEventTrade(ECEconomicEvent economicEvent, string symbol)
      : this()
    {
      EconomicEvent = economicEvent;
      EventIDUnique = economicEvent.EventIDUnique;
      Symbol = symbol;
      OrderInfo = new ECOrderInfo { Symbol = symbol };
      EconomicEventTradeSettings = new ECEventTradeSettings(economicEvent);
    }

    /// <summary>Gets or sets the Economic Calendar event of the trade. </summary>
    public ECEconomicEvent EconomicEvent { get; set; }

    /// <summary>Gets or sets the unique ID of the Economic Calendar event. </summary>
    public string EventIDUnique { get; set; }

    /// <summary>Gets or sets the symbol of the trade. </summary>
    public string Symbol { get; set; }

    /// <summary>Gets or sets the state of the trade. </summary>
    public ECEconomicEventOrderState State { get; set; }

    /// <summary>Gets or sets the trade settings (the thresholds the actual value is compared with). </summary>
    public ECEventTradeSettings EconomicEventTradeSettings { get; set; }

    /// <summary>Gets or sets the details the orders of the trade are created with. </summary>
    public ECOrderInfo OrderInfo { get; set; }

    /// <summary>Gets or sets value that tells us whether the sides of the trade are swapped. </summary>
    public bool InvertLogic { get; set; }

    /// <summary>Gets or sets value that tells us whether the trade only alerts and places no orders. </summary>
    public bool AlertMode { get; set; }

    /// <summary>Gets or sets the alert settings of the trade. </summary>
    public ECEconomicEventAlertSettings AlertSettings { get; set; }

    /// <summary>Gets or sets the broker accounts selected for the trade: account ID and whether it is selected. </summary>
    public List<STuple<string, bool>> SelectedBrokers { get; set; }

    /// <summary>Gets or sets the active orders of the trade. </summary>
    public List<ECEconomicEventTradeOrder> TradeOrdersSet { get; set; }

    /// <summary>Gets or sets the orders the last change took out of the trade. </summary>
    public List<ECEconomicEventTradeOrder> RemovedTradeOrders { get; set; }

    /// <summary>Gets or sets the orders the last CreateTradeOrders replaced by new ones. </summary>
    public List<ECEconomicEventTradeOrder> ReplacedTradeOrders { get; set; }

    /// <summary>Gets value that tells us whether the trade has no active orders left. </summary>
    public bool IsFullEmpty
    {
      get { return TradeOrdersSet.Count == 0; }
    }

    /// <summary>Creates the orders anew from OrderInfo, one per selected broker account.
    /// Once the actual value is known, the orders are left as they are. </summary>
    public void CreateTradeOrders()
    {
      RemovedTradeOrders = new List<ECEconomicEventTradeOrder>();
      if (State != ECEconomicEventOrderState.WaitForEvent)
      {
        // Replaced by themselves, so a holder that drops ReplacedTradeOrders and adds TradeOrdersSet keeps them once.
        ReplacedTradeOrders = TradeOrdersSet.ToList();
        return;
      }

      var brokers = SelectedBrokers.Select(b => b.Item1).ToList();
      ReplacedTradeOrders = TradeOrdersSet.Where(o => brokers.Contains(o.BrokerID)).ToList();
      RemovedTradeOrders = TradeOrdersSet.Where(o => !brokers.Contains(o.BrokerID)).ToList();
      foreach (var order in ReplacedTradeOrders.Concat(RemovedTradeOrders))
        order.State = ECEconomicEventOrderState.Canceled;

      var now = DateTime.UtcNow;
      OrderInfo.CreateTimeUTC = now;
      OrderInfo.CreateTime = EconomicEvent.AppTimeZone == null ? now.ToLocalTime() : TimeZoneInfo.ConvertTimeFromUtc(now, EconomicEvent.AppTimeZone);
      TradeOrdersSet = brokers.Select(b => new ECEconomicEventTradeOrder(this, b)).ToList();
    }

    /// <summary>Compares the actual value of the event with the trade settings and returns the side to place
    /// the orders on, Cancel when the condition is not met, or None when the event is another one or has no actual value yet.
    /// On Cancel the orders move to RemovedTradeOrders. </summary>
    public ECEventOrderPlacingState SetActualIsReady(ECEconomicEvent economicEvent)
    {
      if (economicEvent.EventIDUnique != EventIDUnique)
        return ECEventOrderPlacingState.None;

      EconomicEvent = economicEvent;
      if (economicEvent.Actual == null)
        return ECEventOrderPlacingState.None;

      var result = GetPlaceSide((double)economicEvent.Actual);
      RemovedTradeOrders = new List<ECEconomicEventTradeOrder>();
      if (result == ECEventOrderPlacingState.Cancel)
      {
        State = ECEconomicEventOrderState.Canceled;
        RemovedTradeOrders = TradeOrdersSet;
        TradeOrdersSet = new List<ECEconomicEventTradeOrder>();
      }
      else
        State = ECEconomicEventOrderState.WaitForFill;

      foreach (var order in TradeOrdersSet.Concat(RemovedTradeOrders))
      {
        order.PlaceSide = result;
        order.State = State;
      }
      return result;
    }

    private ECEventOrderPlacingState GetPlaceSide(double actual)
    {
      double? lowest = EconomicEventTradeSettings.GetLowest();
      double? highest = EconomicEventTradeSettings.GetHighest();
      if (lowest == null || highest == null)
        return ECEventOrderPlacingState.Cancel;

      // When the symbol starts with the event currency, a value above the highest buys and one below the lowest sells;
      // otherwise, or with InvertLogic, the sides swap. Values between the two cancel.
      bool direct = (Symbol.IndexOf(EconomicEvent.Country.Currency) == 0) != InvertLogic;
      if (actual < lowest)
        return direct ? ECEventOrderPlacingState.Sell : ECEventOrderPlacingState.Buy;
      if (actual > highest)
        return direct ? ECEventOrderPlacingState.Buy : ECEventOrderPlacingState.Sell;
      return ECEventOrderPlacingState.Cancel;
    }

    /// <summary>Moves the orders of the broker account to RemovedTradeOrders; cancel marks them canceled,
    /// so orders waiting to be placed are dropped. </summary>
    public void RemoveOrderForBroker(string brokerId, bool cancel)
    {
      RemovedTradeOrders = TradeOrdersSet.Where(o => o.BrokerID == brokerId).ToList();
      TradeOrdersSet.RemoveAll(o => o.BrokerID == brokerId);
      if (cancel)
        foreach (var order in RemovedTradeOrders)
          order.State = ECEconomicEventOrderState.Canceled;
    }

    /// <summary>Creates the historical orders of RemovedTradeOrders. </summary>
    public List<HistoricalEventTradeOrder> CreateHistoricalOrdersFromRemoved(string comment)
    {
      return RemovedTradeOrders.Select(o => new HistoricalEventTradeOrder(o, comment)).ToList();
    }
  }
}
