using System;
using System.Collections.Generic;

namespace LORRIRIA.Interfaces.EconomicCalendar
{
  /// <summary>The past values of an Economic Calendar event. </summary>
  public class ECEconomicEventSimpleHistory
  {
    public ECEconomicEventSimpleHistory()
    {
      History = new List<ECEconomicEventSimple>();
    }

    /// <summary>Gets or sets the ID of the event. </summary>
    public string EventId { get; set; }

    /// <summary>Gets or sets the unit of the values, ex. "$" or "%". </summary>
    public string Unit { get; set; }

    /// <summary>Gets or sets the past releases. </summary>
    public List<ECEconomicEventSimple> History { get; set; }
  }

  /// <summary>One past release of an Economic Calendar event. </summary>
  public class ECEconomicEventSimple
  {
    /// <summary>Gets or sets the ID of the event. </summary>
    public string eventId { get; set; }

    /// <summary>Gets or sets the actual value. </summary>
    public double? Actual { get; set; }

    /// <summary>Gets or sets the consensus value. </summary>
    public double? Consensus { get; set; }

    /// <summary>Gets or sets the UTC time of the release. </summary>
    public DateTime DateTimeUTC { get; set; }

    /// <summary>Gets the time of the release in the time zone given to AdjustTimeZone. </summary>
    public DateTime DateTime { get; private set; }

    /// <summary>Sets DateTime from DateTimeUTC in the given time zone. </summary>
    public void AdjustTimeZone(TimeZoneInfo timeZone)
    {
      DateTime = TimeZoneInfo.ConvertTimeFromUtc(System.DateTime.SpecifyKind(DateTimeUTC, DateTimeKind.Utc), timeZone);
    }
  }
}
