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
        private readonly ProgressWindowState _state;
        private string _label;
        private double _value;
        private double _maximum = 100;

        public wndProgressBar()
        {
            _state = new ProgressWindowState(this);
            InitializeComponent();
        }

        public bool IsCanceled
        {
            get { return _state.IsCanceled; }
        }

        public string Label
        {
            get { return _label; }
            set
            {
                _label = value;
                _state.OnUiThread(() => txtLabel.Text = value);
            }
        }

        public double Value
        {
            get { return _value; }
            set
            {
                _value = value;
                _state.OnUiThread(() => pbProgress.Value = value);
            }
        }

        public double Maximum
        {
            get { return _maximum; }
            set
            {
                _maximum = value;
                _state.OnUiThread(() => pbProgress.Maximum = value);
            }
        }

        public new void Close()
        {
            _state.Close();
        }

        private void BtnCancel_OnClick(object sender, RoutedEventArgs e)
        {
            _state.Cancel();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            _state.OnClosing(e);
        }
    }
}
