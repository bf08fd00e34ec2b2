/*
 * Serializable enum of history intervals: Day, Week, Month, Year, numbered zero upward.
 */
using System;

namespace LORRIRIA.Interfaces.EconomicCalendar
{
    #region Other Enums

    [Serializable]
    public enum ECHistoryInterval
    {
        Day,
        Week,
        Month,
        Year
    }
    #endregion

}
