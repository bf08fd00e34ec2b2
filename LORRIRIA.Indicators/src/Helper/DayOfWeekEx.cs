/*
 * Tests whether a day falls in an inclusive range that wraps past Saturday when min comes after
 * max, so Friday to Monday includes Saturday.
 */
using System;

namespace LORRIRIA.Indicators.Helper
{
    public static class DayOfWeekEx
    {
        public static bool IsBetween(DayOfWeek min, DayOfWeek max, DayOfWeek toCheck)
        {
            if (min <= max)
            {
                return (toCheck >= min && toCheck <= max);
            }
            else
            {
                return (toCheck >= min || toCheck <= max);
            }
        }
    }
}
