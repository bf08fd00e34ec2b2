using System;

namespace LORRIRIA.Interfaces.EconomicCalendar
{
  /// <summary>Contains the manual trading settings of Economic Calendar trade settings object. </summary>
  [Serializable]
  public class ECEventTradeManualSettings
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

    /// <summary>Gets or sets the previous value of the event. </summary>
    public double? Previous { get; set; }

    /// <summary>Gets or sets a display version (in string) of Previous property value. </summary>
    public string PreviousDisplay { get; set; }

    /// <summary>Gets or sets the consensus value of the event. </summary>
    public double? Consensus { get; set; }

    /// <summary>Gets or sets a display version (in string) of Consensus property value. </summary>
    public string ConsensusDisplay { get; set; }

    /// <summary>Gets or sets the unit of the event values. (example: 102.3 pips. "pips" is a unit) </summary>
    public string DisplayUnit { get; set; }

    /// <summary>Gets or sets the pot of the event values. (example: 102.3 thousand. "thousand" is a pot) </summary>
    public string DisplayPot { get; set; }

    /// <summary>Gets or sets the percent of the base value GeneralLow was set from. </summary>
    public double? PercentLow { get; set; }

    /// <summary>Gets or sets the percent of the base value GeneralHigh was set from. </summary>
    public double? PercentHigh { get; set; }

    /// <summary>Gets or sets the value an actual value below which places an order. </summary>
    public double GeneralLow { get; set; }

    /// <summary>Gets the display (as string) of the GeneralLow value. </summary>
    public string GeneralLowDisplay
    {
      get { return Display(GeneralLow); }
    }

    /// <summary>Gets or sets the value an actual value above which places an order. </summary>
    public double GeneralHigh { get; set; }

    /// <summary>Gets the display (as string) of the GeneralHigh value. </summary>
    public string GeneralHighDisplay
    {
      get { return Display(GeneralHigh); }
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

    private string Display(double value)
    {
      // "102.3%" without a pot, "$102.3 thousand" with one.
      if (string.IsNullOrEmpty(DisplayPot))
        return string.Format("{0}{1}", value, DisplayUnit);
      return string.Format("{0}{1} {2}", DisplayUnit, value, DisplayPot);
    }
  }
}
