namespace LORRIRIA.ActTrader
{
    /// <summary>
    /// How the bars of a history request are rebuilt from the platform's bars. None means the
    /// platform serves the asked interval itself.
    /// </summary>
    enum ArtificialInterval
    {
        None,
        Custom,
        FiveMinutesTo10Minutes,
        HourTo2Hours,
        HourTo3Hours,
        HourTo4Hours,
        HourTo8Hours,
        MonthToYear
    }
}
