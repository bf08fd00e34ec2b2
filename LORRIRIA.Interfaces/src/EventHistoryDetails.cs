using System;
using System.Collections.Generic;
using System.Linq;

namespace LORRIRIA.Interfaces
{
  /// <summary>Used for Economic Calendar event historical data. </summary>
  [Serializable]
  public class EventHistoryDetails
  {
    /// <summary>Constructor used for serialization. </summary>
    public EventHistoryDetails()
    {
      Selection = new HistorySelection();
      EventHistory = new List<EconomicalEvent>();
    }

    /// <summary>Gets or sets details about the amount of stored values and the interval between them. </summary>
    public HistorySelection Selection { get; set; }

    /// <summary>Gets or sets actual market values of historical events. </summary>
    public List<EconomicalEvent> EventHistory { get; set; }

    /// <summary>Gets the event with the highest actual value. </summary>
    public EconomicalEvent EventWithHighestValue
    {
      // Ordering puts null Actual values last, and FirstOrDefault skips them, so the result is
      // null only when every event lacks an Actual value or the list is empty.
      get { return EventHistory.OrderByDescending(e => e.Actual).FirstOrDefault(e => e.Actual != null); } // skip null values
    }

    /// <summary>Gets the event with the lowest actual value. </summary>
    public EconomicalEvent EventWithLowestValue
    {
      // Ascending order puts nulls first, so the null filter is needed here to reach the lowest
      // real value.
      get { return EventHistory.OrderBy(e => e.Actual).FirstOrDefault(e => e.Actual != null); } // skip null values
    }
  }
}
