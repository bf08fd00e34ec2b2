using System;
using LORRIRIA.Interfaces.EconomicCalendar;

namespace LORRIRIA.Interfaces
{
  /// <summary>Contains all the trading settings of an Economic Calendar event object. </summary>
  [Serializable]
  public class EventTradeSettings
  {
    /// <summary>
    /// Held from the constructor but never read in this class.
    /// </summary>
    private EconomicalEvent _ecEvent;

    /// <summary>Initializes new instance of EventTradeSettings class for a specific Economic Calendar event. </summary>
    /// <param name="ecEvent"> Economic Calendar event of this trading settings. </param>
    public EventTradeSettings(EconomicalEvent ecEvent)
    {
      _ecEvent = ecEvent;
    }

    /// <summary>Gets or sets value that tells us the type (history or manual) of the trading settings object. </summary>
    public ECCompareTo SettingsType { get; set; }

    /// <summary>Gets or sets the historical data of the Economic Calendar event, used in TradeSettings property. </summary>
    public EventHistoryDetails HistoryDetails { get; set; }

    /// <summary>Gets or sets the "manual" data of the EE event, used in TradeSettings property. </summary>
    public EventTradeManualSettings ManualSettings { get; set; }

    /// <summary>Gets the lowest value among the trade settings object. </summary>
    public double? GetLowest()
    {
      // History mode takes the extreme Actual values from HistoryDetails, which must be set before
      // this is called.
      if (SettingsType == ECCompareTo.Historical)
      {
        EconomicalEvent e = HistoryDetails.EventWithLowestValue;
        // Returns null when no historical event has an Actual value, and the order is then
        // cancelled.
        if (e != null) return e.Actual;
      }
      else return ManualSettings.GeneralLow;
      return null;
    }

    /// <summary>Gets the highest value among the trade settings object. </summary>
    public double? GetHighest()
    {
      if (SettingsType == ECCompareTo.Historical)
      {
        EconomicalEvent e = HistoryDetails.EventWithHighestValue;
        if (e != null) return e.Actual;
      }
      else return ManualSettings.GeneralHigh;
      return null;
    }
  }
}
