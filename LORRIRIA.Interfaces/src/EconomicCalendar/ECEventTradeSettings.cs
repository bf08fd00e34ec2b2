using System;

namespace LORRIRIA.Interfaces.EconomicCalendar
{
  /// <summary>Contains all the trading settings of an Economic Calendar trade. </summary>
  [Serializable]
  public class ECEventTradeSettings
  {
    /// <summary>Constructor used for serialization. </summary>
    public ECEventTradeSettings()
    {
      HistoryDetails = new ECEventHistoryDetails();
      ManualSettings = new ECEventTradeManualSettings();
    }

    /// <summary>Initializes new instance of ECEventTradeSettings class for a specific Economic Calendar event. </summary>
    /// <param name="ecEvent"> Economic Calendar event of this trading settings. </param>
    public ECEventTradeSettings(ECEconomicEvent ecEvent)
      : this()
    {
      HistoryDetails.Selection.EventID = ecEvent.EventID;
      HistoryDetails.Selection.Country = ecEvent.Country;
      HistoryDetails.Selection.Category = ecEvent.Category;
      ManualSettings = new ECEventTradeManualSettings(ecEvent);
    }

    /// <summary>Gets or sets value that tells us the type (history or manual) of the trading settings object. </summary>
    public ECCompareTo SettingsType { get; set; }

    /// <summary>Gets or sets the historical data of the Economic Calendar event. </summary>
    public ECEventHistoryDetails HistoryDetails { get; set; }

    /// <summary>Gets or sets the "manual" data of the Economic Calendar event. </summary>
    public ECEventTradeManualSettings ManualSettings { get; set; }

    /// <summary>Gets the lowest value among the trade settings object; null when the history has no actual value. </summary>
    public double? GetLowest()
    {
      if (SettingsType == ECCompareTo.Historical)
        return HistoryDetails.EventWithLowestValue?.Actual;
      return ManualSettings.GeneralLow;
    }

    /// <summary>Gets the highest value among the trade settings object; null when the history has no actual value. </summary>
    public double? GetHighest()
    {
      if (SettingsType == ECCompareTo.Historical)
        return HistoryDetails.EventWithHighestValue?.Actual;
      return ManualSettings.GeneralHigh;
    }

    /// <summary>Gets the settings type with the display of the lowest and highest values, as kept with historical orders. </summary>
    public ECEventTradeSimpleSettings GetSimpleSettings()
    {
      var simple = new ECEventTradeSimpleSettings { SettingsType = SettingsType };
      if (SettingsType == ECCompareTo.Historical)
      {
        simple.LowestDisplay = HistoryDetails.EventWithLowestValue?.ActualDisplay;
        simple.HighestDisplay = HistoryDetails.EventWithHighestValue?.ActualDisplay;
      }
      else
      {
        simple.LowestDisplay = ManualSettings.GeneralLowDisplay;
        simple.HighestDisplay = ManualSettings.GeneralHighDisplay;
      }
      return simple;
    }
  }

  /// <summary>The trading settings of an Economic Calendar trade as kept with historical orders. </summary>
  [Serializable]
  public class ECEventTradeSimpleSettings
  {
    /// <summary>Gets or sets value that tells us the type (history or manual) of the trading settings. </summary>
    public ECCompareTo SettingsType { get; set; }

    /// <summary>Gets or sets the display of the lowest value. </summary>
    public string LowestDisplay { get; set; }

    /// <summary>Gets or sets the display of the highest value. </summary>
    public string HighestDisplay { get; set; }
  }
}
