namespace System
{
    /// <summary>
    /// Comparison of doubles that tolerates rounding noise; in namespace System so that any file
    /// using System sees it.
    /// </summary>
    public static class DoubleEx
    {
        public const double Tolerance = 1e-9;

        /// <summary>
        /// True when the two values differ by no more than Tolerance.
        /// </summary>
        public static bool NearEquals(this double value1, double value2)
        {
            return Math.Abs(value1 - value2) <= Tolerance;
        }
    }
}
