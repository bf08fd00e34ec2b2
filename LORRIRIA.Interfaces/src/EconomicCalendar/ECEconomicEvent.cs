using System;
using System.Xml.Serialization;

namespace LORRIRIA.Interfaces.EconomicCalendar
{
  /// <summary>Represents an Economic Calendar event. </summary>
  [Serializable]
  public class ECEconomicEvent
  {
    /// <summary>Constructor used for serialization. </summary>
    public ECEconomicEvent()
    {
    }

    /// <summary>Gets or sets the ID of the event. </summary>
    public string EventID { get; set; }

    /// <summary>Gets or sets the unique ID of the event: one release of the event on one date. </summary>
    public string EventIDUnique { get; set; }

    /// <summary>Gets or sets the time of the event in AppTimeZone. </summary>
    public DateTime Time { get; set; }

    /// <summary>Gets or sets the UTC time of the event. </summary>
    public DateTime TimeUTC { get; set; }

    /// <summary>Gets or sets the day of the event in AppTimeZone. </summary>
    public DateTime Day { get; set; }

    /// <summary>Gets or sets the time zone Time and Day are given in. </summary>
    [XmlIgnore]
    public TimeZoneInfo AppTimeZone { get; set; }

    /// <summary>Gets or sets the country of the event. </summary>
    public ECCountry Country { get; set; }

    /// <summary>Gets or sets the unit of the event values. </summary>
    public string Unit { get; set; }

    /// <summary>Gets or sets the pot of the event values. </summary>
    public string Pot { get; set; }

    /// <summary>Gets or sets the category of the event. </summary>
    public ECEconomicEventCategory Category { get; set; }

    /// <summary>Gets or sets the volatility of the event. </summary>
    public ECEconomicEventVolatility Volatility { get; set; }

    /// <summary>Gets or sets whether the actual value is better or worse than expected. </summary>
    public ECEconomicEventRelativity ActualValueRelativity { get; set; }

    /// <summary>Gets or sets the actual value of the event. </summary>
    public double? Actual { get; set; }

    /// <summary>Gets or sets a display version (in string) of Actual property value. </summary>
    public string ActualDisplay { get; set; }

    /// <summary>Gets or sets the consensus value of the event. </summary>
    public double? Consensus { get; set; }

    /// <summary>Gets or sets a display version (in string) of Consensus property value. </summary>
    public string ConsensusDisplay { get; set; }

    /// <summary>Gets or sets the previous value of the event. </summary>
    public double? Previous { get; set; }

    /// <summary>Gets or sets a display version (in string) of Previous property value. </summary>
    public string PreviousDisplay { get; set; }

    /// <summary>Gets or sets the revised value of the event. </summary>
    public double? Revision { get; set; }

    /// <summary>Gets or sets a display version (in string) of Revision property value. </summary>
    public string RevisionDisplay { get; set; }

    /// <summary>Gets or sets the name of the event. </summary>
    public string Name { get; set; }

    /// <summary>Gets or sets the description of the event. </summary>
    public string Description { get; set; }

    /// <summary>Gets or sets the description of the event link. </summary>
    public string LinkDescription { get; set; }

    /// <summary>Gets or sets the link of the event. </summary>
    public string Link { get; set; }

    /// <summary>Gets or sets value that tells us whether the time of the event is not yet fixed. </summary>
    public bool Tentative { get; set; }

    /// <summary>Gets or sets value that tells us whether the event lasts the whole day. </summary>
    public bool is24Hour { get; set; }

    /// <summary>Sets Time and Day from TimeUTC in the given time zone. </summary>
    public void AdjustTimeZone(TimeZoneInfo timeZone)
    {
      AppTimeZone = timeZone;
      Time = TimeZoneInfo.ConvertTimeFromUtc(DateTime.SpecifyKind(TimeUTC, DateTimeKind.Utc), timeZone);
      Day = Time.Date;
    }

    /// <summary>Fills each empty display string from its value with Unit and Pot. </summary>
    public void updateUnits()
    {
      ActualDisplay = WithUnits(ActualDisplay, Actual);
      ConsensusDisplay = WithUnits(ConsensusDisplay, Consensus);
      PreviousDisplay = WithUnits(PreviousDisplay, Previous);
      RevisionDisplay = WithUnits(RevisionDisplay, Revision);
    }

    private string WithUnits(string display, double? value)
    {
      if (!string.IsNullOrEmpty(display) || value == null)
        return display;
      // As in the manual settings: "2.5%" without a pot, "$102.3 thousand" with one.
      if (string.IsNullOrEmpty(Pot))
        return string.Format("{0}{1}", value, Unit);
      return string.Format("{0}{1} {2}", Unit, value, Pot);
    }
  }
}
