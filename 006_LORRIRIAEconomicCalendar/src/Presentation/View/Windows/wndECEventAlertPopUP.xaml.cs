using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using LORRIRIA.Interfaces.EconomicCalendar;

namespace LORRIRIA.EconomicCalendar.Presentation.View.Windows
{
    /// <summary>
    /// Lists the economic event alerts, newest first. Closing only hides it unless IsClosing is
    /// set, so it keeps its alerts for the next one.
    /// </summary>
    public partial class wndECEventAlertPopUP : Window
    {
        private readonly ObservableCollection<ECEventAlert> _alerts = new ObservableCollection<ECEventAlert>();

        public wndECEventAlertPopUP()
        {
            InitializeComponent();
            lbAlerts.ItemsSource = _alerts;
        }

        public bool IsClosing { get; set; }

        public void AddNewAlert(ECEventAlert alert)
        {
            _alerts.Insert(0, alert);
        }

        private void WndECEventAlertPopUP_OnClosing(object sender, CancelEventArgs e)
        {
            if (!IsClosing)
            {
                e.Cancel = true;
                Hide();
            }
        }
    }
}
