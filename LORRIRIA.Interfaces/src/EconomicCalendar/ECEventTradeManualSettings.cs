using System;

namespace LORRIRIA.Interfaces.EconomicCalendar
{
  /// <summary>Contains the manual trading settings of Economic Calendar trade settings object:
  /// the settings of EventTradeManualSettings, taken from an ECEconomicEvent. </summary>
  [Serializable]
  public class ECEventTradeManualSettings : EventTradeManualSettings
  {
    /// <summary>Constructor used for serialization. </summary>
    public ECEventTradeManualSettings()
    {
    }

    /// <summary> Creates a new ECEventTradeManualSettings class, initialized with the defaults,
    /// taking them from the economicEvent parameter. </summary>
    /// <param name="economicEvent"> Economic Calendar event used to initialize defaults. </param>
    public ECEventTradeManualSettings(ECEconomicEvent economicEvent)
    {
      Previous = economicEvent.Previous;
      PreviousDisplay = economicEvent.PreviousDisplay;
      Consensus = economicEvent.Consensus;
      ConsensusDisplay = economicEvent.ConsensusDisplay;
      DisplayUnit = economicEvent.Unit;
      DisplayPot = economicEvent.Pot;
    }

    /// <summary>Sets GeneralLow from the text; false when it does not parse. </summary>
    public bool TryParseLow(string text)
    {
      double value;
      if (!double.TryParse(text, out value))
        return false;
      GeneralLow = value;
      return true;
    }

    /// <summary>Sets GeneralHigh from the text; false when it does not parse. </summary>
    public bool TryParseHigh(string text)
    {
      double value;
      if (!double.TryParse(text, out value))
        return false;
      GeneralHigh = value;
      return true;
    }
  }
}
