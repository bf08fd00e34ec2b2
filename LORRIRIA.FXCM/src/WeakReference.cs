using System;

namespace LORRIRIA.FXCM
{
    /// <summary>
    /// A weak reference with a typed Target, null once the object is collected.
    /// </summary>
    internal class WeakReference<T> : WeakReference where T : class
    {
        public WeakReference(T target)
            : base(target)
        {
        }

        public new T Target
        {
            get { return (T)base.Target; }
        }
    }
}
