using System.Collections.Generic;

namespace LORRIRIA.Interfaces
{
  /// <summary>The time, day and price ranges that limit trading on a symbol.</summary>
  public class RangeSettings
  {
    public RangeSettings()
    {
      Symbol = string.Empty;
      TimeFrequency = new List<ActivityRange>();
      DaysFrequency = new List<DaysRange>();
      PriceFrequency = new List<PriceRange>();
    }

    public string Symbol { get; set; }

    /// <summary>Gets or sets whether trading is allowed around the clock, so no range is checked.</summary>
    public bool Is24 { get; set; }

    public List<ActivityRange> TimeFrequency { get; set; }

    public List<DaysRange> DaysFrequency { get; set; }

    public List<PriceRange> PriceFrequency { get; set; }
  }
}
