using System;
using LORRIRIA.Interfaces.EconomicCalendar;

namespace LORRIRIA.Interfaces
{
  /// <summary>Contains the manual trading settings of Economic Calendar trade settings object. </summary>
  [Serializable]
  public class EventTradeManualSettings
  {
    /// <summary>Constructor used for serialization. </summary>
    public EventTradeManualSettings()
    {
      
    }

    /// <summary> Creates a new EventTradeManualSettings class, initialized with the defaults,
    /// taking them from the economicEvent parameter. </summary>
    /// <param name="economicEvent"> Economic Calendar event used to initialize defaults. </param>
    public EventTradeManualSettings(EconomicalEvent economicEvent)
    {
      // Only Previous, Consensus and display text are copied; the thresholds stay at their
      // defaults of null and zero until set.
      Previous = economicEvent.Previous;
      PreviousDisplay = economicEvent.PreviousDisplay;
      Consensus = economicEvent.Consensus;
      ConsensusDisplay = economicEvent.ConsensusDisplay;
      DisplayUnit = economicEvent.Unit;
      DisplayPot = economicEvent.Pot;
    }

    /// <summary> Gets or sets value that tells us on what basis the manual trading will work, ex. Consensus or Previous values. </summary>
    public ECManualTradeOn ManualTradeType { get; set; }

    /// <summary>Gets or sets the previous value of Economic Calendar event that has the manual trading settings object. </summary>
    public double? Previous { get; set; }

    /// <summary>Gets or sets a display version (in string) of Previous property value. </summary>
    public string PreviousDisplay { get; set; }

    /// <summary>Gets or sets the consensus value of Economic Calendar event that has the manual trading settings object. </summary>
    public double? Consensus { get; set; }

    /// <summary>Gets or sets a display version (in string) of Consensus property value. </summary>
    public string ConsensusDisplay { get; set; }

    /// <summary>Gets or sets the value, as string, that tells us the unit of the event. (example: 102.3 pips. "pips" is a unit) </summary>
    public string DisplayUnit { get; set; }

    /// <summary> Gets or sets the value, as string, that tells us the pot of the event value. (example: 102.3 pips. "thousand" is a pot) </summary>
    public string DisplayPot { get; set; }

    /// <summary>Gets or sets the lowest percent value of actual value that tells us which direction an order should be placed in
    /// when its percent value(PercentLow) is lower than actual value. </summary>
    public double? PercentLow { get; set; }

    /// <summary>Gets or sets the highest percent value of actual value that tells us which direction an order should be placed in.
    /// when its percent value(PercentHigh) is higher than actual value. </summary>
    public double? PercentHigh { get; set; }

    /// <summary>Gets or sets the lowest value of actual value that tells us which direction an order should be placed in
    /// when its value(GeneralLow) is higher than actual value. </summary>
    public double GeneralLow { get; set; }

    /// <summary>Gets the display (as string) of the GeneralLow value. </summary>
    public string GeneralLowDisplay
    {
      // With no pot the unit follows the number, as in "102.3%"; with a pot the unit comes first
      // and the pot last, as in "$102.3 thousand".
      get
      {
        // An empty or null pot selects the short format; a null unit formats as empty text.
        if (string.IsNullOrEmpty(DisplayPot))
          return string.Format("{0}{1}", GeneralLow, DisplayUnit);
        return string.Format("{0}{1} {2}", DisplayUnit, GeneralLow, DisplayPot);
      }
    }

    /// <summary>Gets or sets the highest value of actual value that tells us which direction an order should be placed in.
    /// when its value(GeneralHigh) is higher than actual value. </summary>
    public double GeneralHigh { get; set; }

    /// <summary>Gets the display (as string) of the GeneralHigh value. </summary>
    public string GeneralHighDisplay
    {
      get
      {
        if (string.IsNullOrEmpty(DisplayPot))
          return string.Format("{0}{1}", GeneralHigh, DisplayUnit);
        return string.Format("{0}{1} {2}", DisplayUnit, GeneralHigh, DisplayPot);
      }
    }
  }
}
