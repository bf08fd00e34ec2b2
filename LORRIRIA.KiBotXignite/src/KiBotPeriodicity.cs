/*
 * Holds the interval strings sent in Kibot history requests: minute counts as digit strings, and
 * longer periods as lower-case words.
 */
namespace LORRIRIA.KiBotXignite
{
    /// <summary>
    /// Interval values of Kibot history requests
    /// </summary>
    static class KiBotPeriodicity
    {
        public const string Minute = "1";
        public const string Minute_5 = "5";
        public const string Minute_10 = "10";
        public const string Minute_15 = "15";
        public const string Minute_30 = "30";
        public const string Minute_60 = "60";
        public const string Daily = "daily";
        public const string Weekly = "weekly";
        public const string Monthly = "monthly";
        public const string Yearly = "yearly";
    }
}
