namespace LORRIRIA.Interfaces.EconomicCalendar
{
    #region Period enum

    /// <summary>
    /// Time period for events
    /// </summary>
    public enum ECPeriod
    {
        /// <summary>
        /// Current is zero, so an unset ECPeriod field defaults to it.
        /// </summary>
        Current,
        Today,
        Tomorrow,
        ThisWeek,
        NextWeek,
        Yesterday,
        LastWeek
    }
    #endregion

}
