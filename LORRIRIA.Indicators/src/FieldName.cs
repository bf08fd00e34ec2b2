namespace LORRIRIA.Indicators
{
    /// <summary>
    /// Names of the Tasdk fields the indicators build and read back: the bar prices going in and
    /// the result columns coming out.
    /// </summary>
    internal static class FieldName
    {
        public const string Open = "Open";
        public const string High = "High";
        public const string Low = "Low";
        public const string Close = "Close";
        public const string Volume = "Volume";
        public const string Basis = "Basis";
        public const string Source = "Source";

        /// <summary>
        /// Result columns. Top and Bottom are the envelope bands and OutReal/OutReal2 the prime
        /// number bands, as the library names them; the others are chosen by the caller.
        /// </summary>
        public const string OutReal = "OutReal";
        public const string OutReal2 = "OutReal2";
        public const string Top = "Top";
        public const string Bottom = "Bottom";
        public const string RelativeStrengthIndex = "RelativeStrengthIndex";
        public const string SchaffTrendCycle = "SchaffTrendCycle";
        public const string SentimentStrengthLine = "SentimentStrengthLine";
        public const string NegativeVolumeIndex = "NegativeVolumeIndex";
        public const string OnBalanceVolume = "OnBalanceVolume";
        public const string Performance = "Performance";
    }
}
