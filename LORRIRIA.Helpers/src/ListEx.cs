/*
 * Extensions for IList: one replaces an element in place at its position, the other tests for a
 * non-null, non-empty list.
 */
using System;
using System.Collections.Generic;

namespace LORRIRIA.Helpers
{
    public static class ListEx
    {
        public static bool Replace<T>(this IList<T> list, T oldElement, T newElement, bool throwOnFail = true)
        {
            // IndexOf uses the list's equality and finds the first match, so only that first
            // occurrence is replaced.
            var idx = list.IndexOf(oldElement);
            if (idx == -1)
                if (throwOnFail)
                    throw new ArgumentException("oldElement is not in the collection");
                else
                    return false;
            // Removing and then inserting at the same index keeps every other element in its
            // position.
            list.RemoveAt(idx);
            list.Insert(idx, newElement);
            return true;
        }

        /// <summary>
        /// True when the list exists and holds at least one element.
        /// </summary>
        public static bool HasData<T>(this IList<T> list)
        {
            return list != null && list.Count > 0;
        }
    }
}
