using System.Collections.Generic;

namespace LORRIRIA.Helpers
{
    public static class Helpers
    {
        /// <summary>
        /// Sets the values from index from to index to (both included) on the straight line from
        /// fromValue to toValue. Nothing is set when either value is null.
        /// Example: from 0, to 3, values 1 and 4 give 1, 2, 3, 4.
        /// </summary>
        static void Fillbetween(IList<double?> values, int from, int to, double? fromValue, double? toValue)
        {
            if (fromValue == null || toValue == null)
                return;
            for (int i = from; i <= to; i++)
                values[i] = fromValue + (toValue - fromValue) * (i - from) / (to - from);
        }

        /// <summary>
        /// Puts the positions fromPos to toPos (both included, those outside the list skipped) on the
        /// straight line from the value at index from to the value at index to, both read first.
        /// Example: 0, 4, null, null, null with from 0, to 1, positions 1 to 4 give 0, 0, 1.33, 2.67, 4.
        /// </summary>
        public static void Fillbetween(IList<double?> values, int from, int to, int fromPos, int toPos)
        {
            double? fromValue = values[from], toValue = values[to];
            if (fromValue == null || toValue == null || toPos <= fromPos)
                return;
            for (int i = System.Math.Max(fromPos, 0); i <= toPos && i < values.Count; i++)
                values[i] = fromValue + (toValue - fromValue) * (i - fromPos) / (toPos - fromPos);
        }

        /// <summary>
        /// Fills the null gap that ends just before index to: the values between the last
        /// non-null value before from and the value at to are put on the straight line between
        /// those two. Example: 1, null, null, 4 with from 2 and to 3 becomes 1, 2, 3, 4.
        /// </summary>
        public static void Fillbetween(IList<double?> values, int from, int to)
        {
            int start = from - 1;
            while (start > 0 && values[start] == null)
                start--;
            Fillbetween(values, start, to, values[start], values[to]);
        }
    }
}
