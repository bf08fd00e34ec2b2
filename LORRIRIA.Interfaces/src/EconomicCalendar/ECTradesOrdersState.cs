using System;
using System.Collections.Generic;

namespace LORRIRIA.Interfaces.EconomicCalendar
{
  /// <summary>Contains the complete state of Economic Calendar related orders(current and historical). </summary>
  [Serializable]
  public class ECTradesOrdersState
  {
    /// <summary>Default costructor, used for serialization. </summary>
    public ECTradesOrdersState()
    {
      // Lists are created here so a fresh or deserialized state with no elements still exposes
      // empty lists instead of null.
      EconomicalEvents = new List<ECEconomicEvent>();
      // Trades holds one trade per event, but nothing here enforces that pairing with
      // EconomicalEvents.
      Trades = new List<ECEconomicEventTrade>();
      HistoricalOrders = new List<HistoricalEventTradeOrder>();
    }

    /// <summary>Gets or sets list of Economic Calendar event selected for trading. </summary>
    public List<ECEconomicEvent> EconomicalEvents { get; set; }

    /// <summary>Gets or sets  the list of created Trades, one trade per event. </summary>
    public List<ECEconomicEventTrade> Trades { get; set; }

    /// <summary>Gets or sets the list of orders that are no longer active. Also called Historical Orders. </summary>
    public List<HistoricalEventTradeOrder> HistoricalOrders { get; set; }
  }
}
