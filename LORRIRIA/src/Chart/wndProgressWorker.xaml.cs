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
        private readonly ProgressWindowState _state;

        public wndProgressWorker(string title)
        {
            _state = new ProgressWindowState(this);
            InitializeComponent();
            Title = title;
            txtInfo.Text = title;
        }

        public bool IsStopped
        {
            get { return _state.IsCanceled; }
        }

        /// <param name="i">Percent done, 0 to 100.</param>
        public void SetProgress(int i)
        {
            _state.OnUiThread(() => pbProgress.Value = i);
        }

        public void SetAdditionalInfo(string info)
        {
            _state.OnUiThread(() => txtInfo.Text = info);
        }

        public void Stop()
        {
            _state.Cancel();
            _state.Close();
        }

        private void BtnCancel_OnClick(object sender, RoutedEventArgs e)
        {
            _state.Cancel();
        }

        /// <summary>
        /// The window stays open until the work calls Stop; closing it by hand only asks the work
        /// to stop.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            _state.OnClosing(e);
        }
    }
}
