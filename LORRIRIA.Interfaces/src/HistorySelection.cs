using System;
using LORRIRIA.Interfaces.EconomicCalendar;

namespace LORRIRIA.Interfaces
{
  /// <summary>Tells us about the Economic Calendar event historical data. </summary>
  [Serializable]
  public class HistorySelection
  {
    /// <summary> Constructor, used for serialization. </summary>
    public HistorySelection()
    {
      
    }

    /// <summary>Gets or sets the amount of historical events. </summary>
    public int Amount { get; set; }

    /// <summary>Gets or sets the intervar between the events. </summary>
    public ECHistoryInterval Interval { get; set; }

    /// <summary>Gets or sets the Economic Calendar event ID for historical events. </summary>
    public string EventID { get; set; }

    /// <summary>Gets or sets the country of events for historical events. </summary>
    public ECCountry Country { get; set; }

    /// <summary>Gets or sets the Economic Calendar event category of events for historical events. </summary>
    public ECEconomicEventCategory Category { get; set; }

    /// <summary> Gets the string representation of amount and interval </summary>
    public override string ToString()
    {
      // Only Amount and Interval appear; EventID, Country and Category are left out of the text.
      return string.Format("Amount:{0}, Interval:{1}", Amount, Interval);
    }
  }
}
