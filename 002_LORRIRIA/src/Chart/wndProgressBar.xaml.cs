using System;
using System.ComponentModel;
using System.Windows;

namespace LORRIRIA.Chart
{
    /// <summary>
    /// Modal progress window of a chart scan. Label, Value and Maximum may be set from the worker
    /// thread; the window shows them on its own thread. Cancel (or closing the window) only sets
    /// IsCanceled; the worker polls it and the owner closes the window when the work ends.
    /// </summary>
    public partial class wndProgressBar : Window
    {
        private volatile bool _isCanceled;
        private volatile bool _closedByOwner;
        private string _label;
        private double _value;
        private double _maximum = 100;

        public wndProgressBar()
        {
            InitializeComponent();
        }

        public bool IsCanceled
        {
            get { return _isCanceled; }
        }

        public string Label
        {
            get { return _label; }
            set
            {
                _label = value;
                OnUiThread(() => txtLabel.Text = value);
            }
        }

        public double Value
        {
            get { return _value; }
            set
            {
                _value = value;
                OnUiThread(() => pbProgress.Value = value);
            }
        }

        public double Maximum
        {
            get { return _maximum; }
            set
            {
                _maximum = value;
                OnUiThread(() => pbProgress.Maximum = value);
            }
        }

        public new void Close()
        {
            _closedByOwner = true;
            if (Dispatcher.CheckAccess())
                base.Close();
            else
                Dispatcher.BeginInvoke(new Action(base.Close));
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
            _isCanceled = true;
        }

        /// <summary>
        /// The user closing the window cancels the work but leaves the window open until the
        /// worker has stopped and the owner closes it.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (_closedByOwner)
                return;
            _isCanceled = true;
            e.Cancel = true;
        }
    }
}
