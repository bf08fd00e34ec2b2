using System;

namespace LORRIRIA.Interfaces
{
  /// <summary>A window in which trading is allowed.</summary>
  public abstract class AtsRange
  {
    /// <summary>Gets or sets whether the range matched on the last check.</summary>
    public bool IsActiveRange { get; set; }

    /// <summary>Gets or sets whether positions are closed when the range stops matching.</summary>
    public bool Close { get; set; }
  }

  /// <summary>A time-of-day range; only the time part of From and To counts.</summary>
  public class ActivityRange : AtsRange
  {
    public DateTime From { get; set; }

    public DateTime To { get; set; }

    /// <summary>Gets or sets the id of the time zone the range was set in.</summary>
    public string TimeZone { get; set; }
  }

  /// <summary>A range of week days.</summary>
  public class DaysRange : AtsRange
  {
    public DayOfWeek From { get; set; }

    public DayOfWeek To { get; set; }
  }

  /// <summary>A price range.</summary>
  public class PriceRange : AtsRange
  {
    public decimal From { get; set; }

    public decimal To { get; set; }
  }
}
