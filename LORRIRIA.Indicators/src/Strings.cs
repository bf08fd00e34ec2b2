/*
 * Keeps the indicator texts as constants: validation messages, labels for the pivot and three
 * resistance and support levels, a font name and a time zone name.
 */
namespace LORRIRIA.Indicators
{
    /// <summary>
    /// Texts of the indicators: parameter validation messages, pivot labels and the names of the
    /// font and time zone they use.
    /// </summary>
    internal static class Strings
    {
        public const string InvalidParametersCount = "Invalid number of parameters.";
        public const string InvalidParameterPeriod = "Invalid period.";
        public const string InvalidShortPeriod = "Invalid short period.";
        public const string InvalidLongPeriod = "Invalid long period.";
        public const string InvalidMethod = "Invalid method.";
        public const string InvalidMAType = "Invalid moving average type.";
        /// <summary>
        /// The text names 0 to 100 as the range, so changing the range a check enforces means
        /// changing this text too.
        /// </summary>
        public const string InvalidPercent = "Percent must be from 0 to 100.";
        public const string ParametersMustBeDiff = "Price and volume sources must be different.";

        public const string PivotID = "P";
        public const string Resistance1ID = "R1";
        public const string Resistance2ID = "R2";
        public const string Resistance3ID = "R3";
        public const string Support1ID = "S1";
        public const string Support2ID = "S2";
        public const string Support3ID = "S3";

        public const string ArialName = "Arial";
        /// <summary>
        /// Has the form of a Windows time zone ID, which on Windows also covers daylight saving
        /// despite its name.
        /// </summary>
        public const string EasternTimeZoneName = "Eastern Standard Time";
    }
}
