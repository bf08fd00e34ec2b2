using System;

namespace LORRIRIA.Interfaces.EconomicCalendar
{
  /// <summary>Tells us which historical data of an Economic Calendar event to request. </summary>
  [Serializable]
  public class ECHistorySelection
  {
    /// <summary>Gets or sets the amount of intervals to go back. </summary>
    public int Amount { get; set; }

    /// <summary>Gets or sets the interval. </summary>
    public ECHistoryInterval Interval { get; set; }

    /// <summary>Gets or sets the Economic Calendar event ID for historical events. </summary>
    public string EventID { get; set; }

    /// <summary>Gets or sets the country of events for historical events. </summary>
    public ECCountry Country { get; set; }

    /// <summary>Gets or sets the Economic Calendar event category of events for historical events. </summary>
    public ECEconomicEventCategory Category { get; set; }

    /// <summary>Returns a copy of this object. </summary>
    public ECHistorySelection Clone()
    {
      return (ECHistorySelection)MemberwiseClone();
    }

    /// <summary> Gets the string representation of amount and interval </summary>
    public override string ToString()
    {
      return string.Format("Amount:{0}, Interval:{1}", Amount, Interval);
    }
  }
}
