namespace LORRIRIA.Broker
{
    /// <summary>
    /// Texts shown to the user in broker results.
    /// </summary>
    internal static class StringTable
    {
        public const string ComunicationError = "Communication error with the trade server. Please try again.";
    }
}
