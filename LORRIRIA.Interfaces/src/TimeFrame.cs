namespace LORRIRIA.Interfaces
{
  /// <summary>A bar period, e.g. 15 Minute.</summary>
  public class TimeFrame : ITimeFrame
  {
    public TimeFrame()
    {
    }

    public TimeFrame(int interval, EPeriodicity periodicity)
    {
      Interval = interval;
      Periodicity = periodicity;
    }

    public int Interval { get; set; }

    public EPeriodicity Periodicity { get; set; }

    /// <summary>Returns e.g. "15 Minute"; brokers use it in cache keys.</summary>
    public override string ToString()
    {
      return string.Format("{0} {1}", Interval, Periodicity);
    }
  }
}
