using System;
using System.Windows.Threading;

namespace LORRIRIA.BackTest
{
    internal static class DispatcherEx
    {
        /// <summary>
        /// Runs the action at once on the dispatcher's thread, else waits for the dispatcher to run
        /// it at the given priority.
        /// </summary>
        public static void InvokeIfRequired(this Dispatcher dispatcher, Action action, DispatcherPriority priority)
        {
            if (dispatcher.CheckAccess())
                action();
            else
                dispatcher.Invoke(action, priority);
        }
    }
}
