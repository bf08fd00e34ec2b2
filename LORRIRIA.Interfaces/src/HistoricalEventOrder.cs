using System;
using LORRIRIA.Interfaces.EconomicCalendar;

namespace LORRIRIA.Interfaces
{
  /// <summary>Represents an Economic Calendar trade order that has been filled by MT4 server and is no longer active. </summary>
  [Serializable]
  public class HistoricalEventOrder
  {
    /// <summary>Constructor used for serialization. </summary>
    public HistoricalEventOrder()
    {
      // Empty strings rather than null for BrokerID and Comment after construction or
      // deserialization.
      BrokerID = string.Empty;
      Comment = string.Empty;
    }

    /// <summary>Gets or sets the Economic Calendar event the order is based on. </summary>
    public EconomicalEvent EconomicalEvent { get; set; }

    /// <summary>Gets or sets the trade settings that have been used for the trading of the economic calendar event. </summary>
    public EventTradeSettings EconomicEventTradeSettings { get; set; }

    /// <summary>Gets or sets the details of the order, including price, SL/TP, ticket number and others. </summary>
    public ECOrderInfo OrderInfo { get; set; }

    /// <summary>Gets or sets the ticket number of the order. </summary>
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
