using System.Collections.Generic;

namespace LORRIRIA.Interfaces.EconomicCalendar
{
  /// <summary>The events of the Economic Calendar received for a request. </summary>
  public class ECEconomicCalendar
  {
    public ECEconomicCalendar()
    {
      EconomicEvents = new List<ECEconomicEvent>();
    }

    /// <summary>Gets or sets the events. </summary>
    public List<ECEconomicEvent> EconomicEvents { get; set; }
  }
}
