using System;

namespace LORRIRIA.Interfaces
{
  public static class Converters
  {
    /// <summary>Length of a time frame. A month counts as 30 days, a year as 365, and a tick as zero.</summary>
    public static TimeSpan TimeFrameToTimeSpan(EPeriodicity periodicity, int interval)
    {
      switch (periodicity)
      {
        case EPeriodicity.Second:
          return TimeSpan.FromSeconds(interval);
        case EPeriodicity.Minute:
          return TimeSpan.FromMinutes(interval);
        case EPeriodicity.Hour:
          return TimeSpan.FromHours(interval);
        case EPeriodicity.Day:
          return TimeSpan.FromDays(interval);
        case EPeriodicity.Week:
          return TimeSpan.FromDays(7 * interval);
        case EPeriodicity.Month:
          return TimeSpan.FromDays(30 * interval);
        case EPeriodicity.Year:
          return TimeSpan.FromDays(365 * interval);
        default:
          return TimeSpan.Zero;
      }
    }
  }
}
