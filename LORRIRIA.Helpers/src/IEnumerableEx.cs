using System;
using System.Collections.Generic;
using System.Linq;

namespace LORRIRIA.Helper
{
    public static class IEnumerableEx
    {
        /// <summary>
        /// The sequence without the given element (and without its repeats).
        /// </summary>
        public static IEnumerable<T> Except<T>(this IEnumerable<T> source, T element)
        {
            return source.Except(new[] { element });
        }

        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (var item in source)
                action(item);
        }
    }
}
