/*
 * Extensions that scale a TimeSpan by multiplying its tick count by an integer or a double.
 */
using System;

namespace LORRIRIA.Helpers
{
    public static class TimeSpanExtension
    {
        public static TimeSpan Multiply(this TimeSpan multiplicand, int multiplier)
        {
            return TimeSpan.FromTicks(multiplicand.Ticks * multiplier);
        }

        public static TimeSpan Multiply(this TimeSpan multiplicand, double multiplier)
        {
            // The cast truncates toward zero, so 3 ticks times 0.5 gives 1 tick.
            return TimeSpan.FromTicks((long)(multiplicand.Ticks * multiplier));
        }
    }
}
