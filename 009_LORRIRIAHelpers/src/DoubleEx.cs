namespace System
{
    /// <summary>
    /// Comparisons of doubles that tolerate the rounding left by price arithmetic.
    /// </summary>
    public static class DoubleEx
    {
        private const double Tolerance = 1e-10;

        /// <summary>
        /// True when the two values differ by no more than 1e-10, far below any price step.
        /// </summary>
        public static bool NearEquals(this double value, double other)
        {
            return Math.Abs(value - other) <= Tolerance;
        }
    }
}
