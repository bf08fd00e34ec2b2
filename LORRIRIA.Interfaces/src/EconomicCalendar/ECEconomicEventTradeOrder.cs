using System;
using System.Xml.Serialization;

namespace LORRIRIA.Interfaces.EconomicCalendar
{
  /// <summary>The order of an Economic Calendar trade for one broker account. </summary>
  [Serializable]
  public class ECEconomicEventTradeOrder
  {
    /// <summary>Constructor used for serialization. </summary>
    public ECEconomicEventTradeOrder()
    {
      BrokerID = string.Empty;
    }

    /// <summary>Creates the order of a trade for one broker account, with a copy of the trade's order details. </summary>
    public ECEconomicEventTradeOrder(ECEconomicEventTrade eventTrade, string brokerId)
      : this()
    {
      EventTrade = eventTrade;
      EventIDUnique = eventTrade.EventIDUnique;
      EventName = eventTrade.EconomicEvent.Name;
      Country = eventTrade.EconomicEvent.Country;
      EventDateTime = eventTrade.EconomicEvent.Time;
      EventDateTimeUTC = eventTrade.EconomicEvent.TimeUTC;
      Symbol = eventTrade.Symbol;
      BrokerID = brokerId;
      OrderInfo = eventTrade.OrderInfo.Clone();
    }

    /// <summary>Gets or sets the trade this order belongs to. Not serialized, as the trade holds the order. </summary>
    [XmlIgnore]
    public ECEconomicEventTrade EventTrade { get; set; }

    /// <summary>Gets or sets the unique ID of the Economic Calendar event. </summary>
    public string EventIDUnique { get; set; }

    /// <summary>Gets or sets the name of the Economic Calendar event. </summary>
    public string EventName { get; set; }

    /// <summary>Gets or sets the country of the Economic Calendar event. </summary>
    public ECCountry Country { get; set; }

    /// <summary>Gets or sets the time of the Economic Calendar event. </summary>
    public DateTime EventDateTime { get; set; }

    /// <summary>Gets or sets the UTC time of the Economic Calendar event. </summary>
    public DateTime EventDateTimeUTC { get; set; }

    /// <summary>Gets or sets the symbol of the order. </summary>
    public string Symbol { get; set; }

    /// <summary>Gets or sets the ID of the broker account of the order. </summary>
    public string BrokerID { get; set; }

    /// <summary>Gets or sets the details of the order. </summary>
    public ECOrderInfo OrderInfo { get; set; }

    /// <summary>Gets or sets the ticket of the order placed at the broker. </summary>
    public int FilledOrderID { get; set; }

    /// <summary>Gets or sets the price when the actual value became known; 0 until then. </summary>
    public double PriceAtEventStart { get; set; }

    /// <summary>Gets or sets the side the order is to be placed on. </summary>
    public ECEventOrderPlacingState PlaceSide { get; set; }

    /// <summary>Gets or sets the state of the order. </summary>
    public ECEconomicEventOrderState State { get; set; }
  }
}
