/*
 * Runs an action only on a non-null object and returns that object, or null, so calls can be
 * chained.
 */
using System;

namespace LORRIRIA.Helpers
{
    public static class ObjectEx
    {
        public static T NotNull<T>(this T obj, Action<T> action) where T : class
        {
            if (obj == null) return null;
            action(obj);
            return obj;
        }
    }
}
