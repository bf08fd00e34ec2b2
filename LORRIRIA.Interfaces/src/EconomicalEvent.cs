using System;
using LORRIRIA.Interfaces.EconomicCalendar;

namespace LORRIRIA.Interfaces
{
  /// <summary>Represents an Economic Calendar event. </summary>
  [Serializable]
  public class EconomicalEvent
  {
    /// <summary>Constructor used for serialization. </summary>
    public EconomicalEvent()
    {
    }

    /// <summary>Gets or sets the ID of the event. </summary>
    public string Id { get; set; }

    /// <summary>Gets or sets the time of the event. </summary>
    public DateTime Time { get; set; }

    /// <summary>Gets or sets the UTC time of the event. </summary>
    public DateTime UtcTime { get; set; }

    /// <summary>Gets or sets the day of the event. </summary>
    public DateTime Day { get; set; }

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

    /// <summary>Gets or sets value that tells us whether trading is configured for the event. </summary>
    public bool IsTradeConfigured { get; set; }
  }
}
