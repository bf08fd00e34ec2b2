using System;
using LORRIRIA.Interfaces;

namespace LORRIRIA.Indicators.Encapsulations;

[System.Diagnostics.DebuggerDisplay("Time: {Time}; Day: {Day}")]
public class TimeFrameItem :  IDeepClone<TimeFrameItem>, IEquatable<TimeFrameItem>
{

    private TimeSpan time;
    private DayOfWeek day;

    public TimeFrameItem()
    {
 
    }

    /// <summary>
    /// Time of day (24 hour) format
    /// </summary>
    public TimeSpan Time
    {
        get { return time; }
        set { time = value; }
    }

    /// <summary>
    /// Day of the week
    /// </summary>
    public DayOfWeek Day
    {
        get { return day; }
        set { day = value; }
    }

    /// <summary>
    /// Equality comparer. this and other
    /// </summary>
    /// <param name="other">Other TimeFrameItem to compare to</param>
    /// <returns>True if equal, false if not</returns>
    public bool Equals(TimeFrameItem? other)
    {
        if (other == null) return false;
        if (ReferenceEquals(this, other)) return true;
        return Time.Equals(other.Time) && Day == other.Day;
    }

    /// <summary>
    /// Equality comparer. this and obj
    /// </summary>
    /// <param name="obj">Other object to compare to</param>
    /// <returns>True if equal, false if not</returns>
    public override bool Equals(object? obj)
    {
        if (obj == null) return false;
        if (ReferenceEquals(this, obj)) return true;
        if (obj.GetType() != GetType()) return false;
        return Equals((TimeFrameItem)obj);
    }

    /// <summary>
    /// Hash code interpretation
    /// </summary>
    /// <returns>Hash value</returns>
    public override int GetHashCode()
    {
        // Built from the same fields as Equals, so equal items hash alike; the multiply wraps on
        // overflow in the default unchecked context. Changing Time or Day changes the hash, so
        // don't modify an item held as a key.
        return (time.GetHashCode() * 397) ^ (int)day;
    }

    /// <summary>
    /// Clones a time item
    /// </summary>
    /// <returns>A time encapsulation cloned baby!</returns>
    public TimeFrameItem Clone()
    {
        // Both fields are value types, so the copy shares no state with this item.
        return new TimeFrameItem { Time = this.Time, Day = this.Day };
    }
}
