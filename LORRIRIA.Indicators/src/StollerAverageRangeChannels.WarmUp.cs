namespace LORRIRIA.Indicators
{
    public partial class StollerAverageRangeChannels
    {
        /// <summary>
        /// Blanks both channels until a full averaging window exists, as the Keltner channel does:
        /// with 10 periods, records 0 to 9 are null.
        /// </summary>
        private double? ConvertField(int index, double? value)
        {
            return RemoveExtraPrePeriods(index, value, ParamInt(InputIndex_Periods));
        }
    }
}
