using System;
using System.Xml.Serialization;

namespace LORRIRIA.Interfaces.EconomicCalendar
{
  /// <summary>Represents an Economic Calendar trade order that has been filled by MT4 server and is no longer active. </summary>
  [Serializable]
  public class HistoricalEventTradeOrder
  {
    /// <summary>
    /// Stored only from the copy constructor and never exposed, so the UTC time is lost when this
    /// object is serialized and read back.
    /// </summary>
    private DateTime _eventDateTimeUTC;

    /// <summary>Constructor used for serialization. </summary>
    public HistoricalEventTradeOrder()
    {
      // Empty strings rather than null, so a deserialized order with no broker or comment still
      // gives non-null text.
      BrokerID = string.Empty;
      Comment = string.Empty;
    }

    /// <summary> Constructor for creation from EconomicEventTradeOrder. </summary>
    /// <param name="tradeOrder"> Active Economic Event trade order </param>
    /// <param name="comment"> Closing trade comment. </param>
    public HistoricalEventTradeOrder(ECEconomicEventTradeOrder tradeOrder, string comment = null)
      : this()
    {
      EventIDUnique = tradeOrder.EventIDUnique;
      Country = tradeOrder.Country;
      // Country is shared with the source order, not copied, so setting its flag here also changes
      // the active order's country.
      Country.SetFlagByCountry();
      EventName = tradeOrder.EventName;
      // OrderInfo is cloned so later changes to the live order do not alter the historical record.
      OrderInfo = tradeOrder.OrderInfo.Clone();
      EventDateTime = tradeOrder.EventDateTime;
      _eventDateTimeUTC = tradeOrder.EventDateTimeUTC;
      // EconomicEvent is marked XmlIgnore, so it is lost after an XML round trip; only the plain
      // fields like EventIDUnique and EventName survive.
      EconomicEvent = tradeOrder.EventTrade.EconomicEvent;
      // Only the simple form of the trade settings is kept, which is the part stored with the
      // history.
      EconomicEventTradeSettings = tradeOrder.EventTrade.EconomicEventTradeSettings.GetSimpleSettings();
      InvertLogic = tradeOrder.EventTrade.InvertLogic;
      FilledOrderID = tradeOrder.FilledOrderID;
      BrokerID = tradeOrder.BrokerID;
      // Overrides the empty-string default, so a call without a comment leaves Comment null.
      Comment = comment;
    }

    /// <summary>Gets or sets the Economic Calendar event the order is based on. </summary>
    [XmlIgnore]
    public ECEconomicEvent EconomicEvent { get; set; }

    /// <summary>Gets or sets the Unique ID of the Economic Calendar event.
    /// Combination of event name and date (without time). </summary>
    public string EventIDUnique { get; set; }

    /// <summary>Gets or sets the name of the Economic Calendar event the trade order is based on. </summary>
    public string EventName { get; set; }

    /// <summary>Gets or sets the place of origin of the Economic Calendar event that the order is based on. </summary>
    public ECCountry Country { get; set; }

    /// <summary>Gets or sets time of the Economic Calendar event the order is based on. </summary>
    public DateTime EventDateTime { get; set; }

    /// <summary>Gets or sets value that tells us whether the order is inverted
    /// (is supposed to do opposite of what its trade strategy tells to do). 
    /// For example, if an event is pending order type and InvertLogic is true, an event with a buy strategy 
    /// will fire a sell pending order. </summary>
    public bool InvertLogic { get; set; }

    /// <summary>Gets or sets trade settings used for this trade order. </summary>
    public ECEventTradeSimpleSettings EconomicEventTradeSettings { get; set; }

    /// <summary>Gets or sets the details of the order, including price, SL/TP, ticket number and others. </summary>
    public ECOrderInfo OrderInfo { get; set; }

    /// <summary>Gets or sets trade order ticket of the order that is done by the server. </summary>
    public int FilledOrderID { get; set; }

    /// <summary> Gets or sets the ID of the broker to which this order belongs. </summary>
    public string BrokerID { get; set; }

    /// <summary>Gets or sets the state of the event order. </summary>
    public ECEconomicEventOrderState State { get; set; }

    /// <summary>Gets or sets the open price of the order.</summary>
    public double OpenPrice { get; set; }

    /// <summary>Gets or sets the close price of the order.</summary>
    public double ClosePrice { get; set; }

    /// <summary>Gets or sets the pip size of the order.</summary>
    public double PipSize { get; set; }

    /// <summary>Gets or sets the net profit/loss value for the order.</summary>
    public double NetPL { get; set; }

    /// <summary>Gets or sets the net profit/loss value for the order in pips.</summary>
    public double PipPL { get; set; }

    /// <summary>Gets or sets the trading side of the order.</summary>
    public EOrderSide Side { get; set; }

    /// <summary>Gets or sets the stop-loss of the order.</summary>
    public double SL { get; set; }

    /// <summary>Gets or sets the take-profit of the order.</summary>
    public double TP { get; set; }

    /// <summary>Gets or sets the comment placed on the order.</summary>
    public string Comment { get; set; }

    /// <summary>Gets or sets the time of the execution of the order.</summary>
    public DateTime OpenTime { get; set; }

    /// <summary>Gets or sets the time of the closing of the order.</summary>
    public DateTime CloseTime { get; set; }
  }
}
