namespace LORRIRIA.FXCM
{
    /// <summary>
    /// Bar periods of a history request. HistoryDispatcher turns each into an FXCM code such as
    /// "m5" or "H4".
    /// </summary>
    public enum FXCMTimeFrame
    {
        Min_1,
        Min_5,
        Min_15,
        Min_30,
        Hour_1,
        Hour_2,
        Hour_3,
        Hour_4,
        Hour_6,
        Hour_8,
        Day_1,
        Week_1,
        Month_1
    }
}
