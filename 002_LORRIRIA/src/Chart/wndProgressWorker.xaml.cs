using System;
using System.ComponentModel;
using System.Windows;
using LORRIRIA.Interfaces;

namespace LORRIRIA.Chart
{
    /// <summary>
    /// Modal progress window handed to work running on another thread as its IProgressWorker.
    /// Cancel asks the work to end (IsStopped); Stop, called by the work when it ends, closes the
    /// window.
    /// </summary>
    public partial class wndProgressWorker : Window, IProgressWorker
    {
        private volatile bool _isStopped;
        private volatile bool _isFinished;

        public wndProgressWorker(string title)
        {
            InitializeComponent();
            Title = title;
            txtInfo.Text = title;
        }

        public bool IsStopped
        {
            get { return _isStopped; }
        }

        /// <param name="i">Percent done, 0 to 100.</param>
        public void SetProgress(int i)
        {
            OnUiThread(() => pbProgress.Value = i);
        }

        public void SetAdditionalInfo(string info)
        {
            OnUiThread(() => txtInfo.Text = info);
        }

        public void Stop()
        {
            _isStopped = true;
            _isFinished = true;
            OnUiThread(Close);
        }

        private void OnUiThread(Action update)
        {
            if (Dispatcher.CheckAccess())
                update();
            else
                Dispatcher.BeginInvoke(update);
        }

        private void BtnCancel_OnClick(object sender, RoutedEventArgs e)
        {
            _isStopped = true;
        }

        /// <summary>
        /// The window stays open until the work calls Stop; closing it by hand only asks the work
        /// to stop.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (_isFinished)
                return;
            _isStopped = true;
            e.Cancel = true;
        }
    }
}
