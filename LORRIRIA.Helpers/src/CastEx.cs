using System;

namespace LORRIRIA.Helpers
{
    /// <summary>
    /// Type switches written as a chain: obj.IsOfType&lt;A&gt;(a => ...).IsOfType&lt;B&gt;(b => ...) runs
    /// the action of every type the object is, and each call hands the object on to the next.
    /// </summary>
    public static class CastEx
    {
        /// <summary>
        /// Runs the action with the object cast to T when it is a T; a null object or another type
        /// runs nothing. Returns the object itself.
        /// </summary>
        public static object IsOfType<T>(this object source, Action<T> action) where T : class
        {
            var typed = source as T;
            if (typed != null)
                action(typed);

            return source;
        }
    }
}
