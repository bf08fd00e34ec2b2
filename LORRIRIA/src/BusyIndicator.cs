using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace LORRIRIA
{
    /// <summary>
    /// Shows the wait cursor while a blocking call runs on the UI thread: from construction until
    /// Dispose, so it is used in a using block. Indicators may nest; the cursor comes back when the
    /// outermost one is disposed. With showAtOnce the cursor is drawn before the call starts,
    /// since a blocked UI thread would not draw it.
    /// </summary>
    public sealed class BusyIndicator : IDisposable
    {
        [ThreadStatic]
        private static int _depth;

        private readonly bool _onUiThread;
        private bool _disposed;

        public BusyIndicator()
            : this(false)
        {
        }

        public BusyIndicator(bool showAtOnce)
        {
            var application = Application.Current;
            _onUiThread = application != null && application.Dispatcher.CheckAccess();
            if (!_onUiThread)
                return;

            if (_depth++ == 0)
                Mouse.OverrideCursor = Cursors.Wait;

            if (showAtOnce)
                application.Dispatcher.Invoke(DispatcherPriority.Render, new Action(() => { }));
        }

        public void Dispose()
        {
            if (_disposed || !_onUiThread)
                return;
            _disposed = true;

            if (--_depth == 0)
                Mouse.OverrideCursor = null;
        }
    }
}
