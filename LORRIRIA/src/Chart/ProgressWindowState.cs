using System;
using System.ComponentModel;
using System.Windows;

namespace LORRIRIA.Chart
{
    /// <summary>
    /// Cancel and close rules of a modal progress window whose work runs on another thread. Cancel
    /// (or the user closing the window) only sets IsCanceled, which the work polls; the window
    /// closes when its owner or its work calls Close. Updates are shown on the window's own
    /// thread.
    /// </summary>
    internal class ProgressWindowState
    {
        private readonly Window _window;
        private volatile bool _isCanceled;
        private volatile bool _closedByOwner;

        public ProgressWindowState(Window window)
        {
            _window = window;
        }

        public bool IsCanceled
        {
            get { return _isCanceled; }
        }

        public void Cancel()
        {
            _isCanceled = true;
        }

        public void OnUiThread(Action update)
        {
            if (_window.Dispatcher.CheckAccess())
                update();
            else
                _window.Dispatcher.BeginInvoke(update);
        }

        public void Close()
        {
            _closedByOwner = true;
            OnUiThread(_window.Close);
        }

        /// <summary>
        /// The user closing the window cancels the work but leaves the window open until the
        /// work has stopped and the window is closed through Close.
        /// </summary>
        public void OnClosing(CancelEventArgs e)
        {
            if (_closedByOwner)
                return;
            _isCanceled = true;
            e.Cancel = true;
        }
    }
}
