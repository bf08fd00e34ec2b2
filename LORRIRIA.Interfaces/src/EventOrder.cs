using System;
using LORRIRIA.Interfaces.EconomicCalendar;

namespace LORRIRIA.Interfaces
{
  /// <summary>Represents the Eonomic Calendar trade order which has already been filled by the server (not pending). </summary>
  [Serializable]
  public class EventOrder
  {
    /// <summary>Constructor used for serialization. </summary>
    public EventOrder()
    {
      BrokerID = string.Empty;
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

    /// <summary>Gets or sets the price at the beginning of the Economic Calendar event the trade is based on. </summary>
    public double PriceAtEventStart { get; set; }

    /// <summary>Gets or sets the trading side of the order. </summary>
    public ECEventOrderPlacingState PlaceSide { get; set; }

    /// <summary>Gets or sets the state of the event order. </summary>
    public ECEconomicEventOrderState State { get; set; }

    /// <summary>Check the orders</summary>
    /// <param name="economicalEvent">Economic Calendar event to check.</param>
    public ECEventOrderPlacingState SetActualIsReady(EconomicalEvent economicalEvent)
    {
      // A release for a different event leaves this order unchanged and places nothing.
      if (EconomicalEvent.Id != economicalEvent.Id)
        return ECEventOrderPlacingState.None;

      // The incoming event replaces the stored one before the null check, so a release without an
      // Actual value is still kept.
      EconomicalEvent = economicalEvent;
      if (EconomicalEvent.Actual == null) return ECEventOrderPlacingState.None;
      double actual = (double)EconomicalEvent.Actual;
      double? lowest = EconomicEventTradeSettings.GetLowest();
      double? highest = EconomicEventTradeSettings.GetHighest();

      // Missing history values cancel the order rather than waiting.
      if (lowest == null || highest == null)
        return ECEventOrderPlacingState.Cancel;

      double low = (double)lowest;
      double high = (double)highest;

      // When the symbol starts with the event currency, a high figure buys and a low one sells;
      // otherwise the sides swap. Example: with low 1.0, high 2.0 and actual 2.5, EURUSD buys for
      // a EUR event, and USDJPY sells.
      if (IsCorrectSymbol)
      {
        if (actual < low)
          return ECEventOrderPlacingState.Sell;
        if (actual > high)
          return ECEventOrderPlacingState.Buy;
        // Values between low and high, including equal to either bound, cancel.
        return ECEventOrderPlacingState.Cancel;
      }

      if (actual < low)
        return ECEventOrderPlacingState.Buy;
      if (actual > high)
        return ECEventOrderPlacingState.Sell;
      return ECEventOrderPlacingState.Cancel;
    }

    private bool IsCorrectSymbol
    {
      // Only a match at the start of the symbol counts, so the event currency must be the base
      // currency; an ordinal comparison is not forced here.
      get { return OrderInfo.Symbol.IndexOf(EconomicalEvent.Country.Currency) == 0; }
    }
  }
}
