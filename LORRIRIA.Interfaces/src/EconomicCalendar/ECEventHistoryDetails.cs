using System;
using System.Collections.Generic;
using System.Linq;

namespace LORRIRIA.Interfaces.EconomicCalendar
{
  /// <summary>Used for Economic Calendar event historical data. </summary>
  [Serializable]
  public class ECEventHistoryDetails
  {
    /// <summary>Constructor used for serialization. </summary>
    public ECEventHistoryDetails()
    {
      Selection = new ECHistorySelection();
      EventHistory = new List<ECEconomicEvent>();
    }

    /// <summary>Gets or sets details about the amount of stored values and the interval between them. </summary>
    public ECHistorySelection Selection { get; set; }

    /// <summary>Gets or sets the historical events. </summary>
    public List<ECEconomicEvent> EventHistory { get; set; }

    /// <summary>Gets the event with the highest actual value; events without one are skipped. </summary>
    public ECEconomicEvent EventWithHighestValue
    {
      get { return EventHistory.OrderByDescending(e => e.Actual).FirstOrDefault(e => e.Actual != null); }
    }

    /// <summary>Gets the event with the lowest actual value; events without one are skipped. </summary>
    public ECEconomicEvent EventWithLowestValue
    {
      get { return EventHistory.OrderBy(e => e.Actual).FirstOrDefault(e => e.Actual != null); }
    }

    /// <summary>Returns a copy with its own selection and event list. </summary>
    public ECEventHistoryDetails Clone()
    {
      return new ECEventHistoryDetails { Selection = Selection.Clone(), EventHistory = EventHistory.ToList() };
    }
  }
}
