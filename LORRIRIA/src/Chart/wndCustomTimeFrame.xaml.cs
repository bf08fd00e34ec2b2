using System;
using System.Windows;
using LORRIRIA.Interfaces;

namespace LORRIRIA.Chart
{
    /// <summary>
    /// Edits a time frame in place: OK writes the interval and periodicity entered into the time
    /// frame passed in; Cancel leaves it as it was.
    /// </summary>
    public partial class wndCustomTimeFrame : Window
    {
        private readonly TimeFrame _timeFrame;

        public wndCustomTimeFrame(TimeFrame timeFrame)
        {
            InitializeComponent();
            _timeFrame = timeFrame;
            cbPeriodicity.ItemsSource = Enum.GetValues(typeof(EPeriodicity));
            cbPeriodicity.SelectedItem = timeFrame.Periodicity;
            txtInterval.Text = Math.Max(timeFrame.Interval, 1).ToString();
        }

        private void BtnOk_OnClick(object sender, RoutedEventArgs e)
        {
            int interval;
            if (!int.TryParse(txtInterval.Text, out interval) || interval < 1)
            {
                MessageBox.Show(this, "Interval must be a whole number above 0.");
                return;
            }
            _timeFrame.Interval = interval;
            _timeFrame.Periodicity = (EPeriodicity)cbPeriodicity.SelectedItem;
            DialogResult = true;
        }
    }
}
