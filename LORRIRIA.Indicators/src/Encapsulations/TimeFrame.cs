using System;
using LORRIRIA.Indicators.Helper;
using LORRIRIA.Interfaces;

namespace LORRIRIA.Indicators.Encapsulations;

/// <summary>
/// A window runs from StartInclusive up to, but not including, EndExclusive, and may wrap past the
/// end of the week.
/// </summary>
[Serializable]
[System.Diagnostics.DebuggerDisplay("StartInclusive: {StartInclusive}; EndExclusive: {EndExclusive}")]
public class TimeFrame :  IDeepClone<TimeFrame>, IEquatable<TimeFrame>
{
    /// <summary>
    /// Time trading is allowed for. True for month encapsulation
    /// </summary>
    public bool IsMonthEncapsulation;

    public TimeFrame()
    {
 
    }

    /// <summary>
    /// Start of time window for trading
    /// </summary>
    public TimeFrameItem? StartInclusive { get; set; }

    /// <summary>
    /// End of time window for trading
    /// </summary>
    public TimeFrameItem? EndExclusive { get; set; }

    /// <summary>
    /// Logic to check if the parameter day is during active time for strategy execution using time frame properties
    /// </summary>
    /// <param name="time">time of day</param>
    /// <param name="day">Day of the week</param>
    /// <returns>true if during active time, false ir not</returns>
    public bool Contains(TimeSpan time, DayOfWeek day)
    {
        // The month flag overrides both items, so they may be left null only when it is set.
        if (IsMonthEncapsulation)
        {
            return true;
        }

        // This also means the window is across the whole day; always open for trading.
        if (this.StartInclusive!.Day == this.EndExclusive!.Day && this.StartInclusive.Time == this.EndExclusive.Time)
        {
            // Equal day and time opens every day of the week, not an empty window; reaching the
            // check above with a null item throws.
            return true;
        }

        // First, check if today falls between start and end day
        if (!DayOfWeekEx.IsBetween(this.StartInclusive.Day, this.EndExclusive.Day, day)) return false;

        // if start and end day are the same day,...
        if (day == this.StartInclusive.Day && day == this.EndExclusive.Day)
        {
            // and start time is before end time,...
            if (this.StartInclusive.Time < this.EndExclusive.Time)
            {
                // For example, Monday 09:00 to 17:00 is open from 09:00 up to, but not at, 17:00.
                return this.StartInclusive.Time <= time && this.EndExclusive.Time > time;
            }

            // Here the start time is after the end time, so the window wraps the whole week:
            // Monday 22:00 to Monday 02:00 is open at 23:00 and 01:00 but closed at 12:00.
            return this.StartInclusive.Time <= time || this.EndExclusive.Time > time;
        }

        if (day == this.StartInclusive.Day)
        {
            // On the start day only, the window stays open from the start time until midnight.
            return this.StartInclusive.Time <= time;
        }

        if (day == this.EndExclusive.Day)
        {
            // End is exclusive: a Friday 17:00 end is already closed at exactly 17:00.
            return this.EndExclusive.Time > time;
        }

        // Days strictly between the start and end day are open all day.
        return true;

    }

    /// <summary>
    /// Clones a time frame
    /// </summary>
    /// <returns>A time encapsulation cloned baby!</returns>
    public TimeFrame Clone()
    {
        // Items are cloned as well, so editing the copy's start or end leaves this window
        // unchanged.
        return new TimeFrame
        {
            StartInclusive = this.StartInclusive == null ? null : this.StartInclusive.Clone(),
            EndExclusive = this.EndExclusive == null ? null : this.EndExclusive.Clone(),
            IsMonthEncapsulation = this.IsMonthEncapsulation
        };
    }

    /// <summary>
    /// Equality comparer. this and other
    /// </summary>
    /// <param name="other">Other TimeFrame to compare to</param>
    /// <returns>True if equal, false if not</returns>
    public bool Equals(TimeFrame? other)
    {
        if (other == null) return false;
        if (ReferenceEquals(this, other)) return true;

        // The static Equals handles null items and otherwise uses the item's value equality.
        return Equals(StartInclusive, other.StartInclusive)
               && Equals(EndExclusive, other.EndExclusive)
               && Equals(IsMonthEncapsulation, other.IsMonthEncapsulation);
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
        // Exact type match keeps a derived instance from equalling a base one.
        if (obj.GetType() != GetType()) return false;
        return Equals((TimeFrame)obj);
    }

    /// <summary>
    /// Hash code interpretation
    /// </summary>
    /// <returns>Hash value</returns>
    public override int GetHashCode()
    {
        // Multiply binds tighter than XOR, so only the start hash is scaled; the hash follows
        // settable members, so don't change a window used as a key.
        return IsMonthEncapsulation.GetHashCode()
               ^ (StartInclusive != null ? StartInclusive.GetHashCode() : 0) * 397
               ^ (EndExclusive != null ? EndExclusive.GetHashCode() : 0);
    }
}
