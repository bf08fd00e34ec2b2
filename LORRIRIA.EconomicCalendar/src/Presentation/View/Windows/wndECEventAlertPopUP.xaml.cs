using System.Collections.ObjectModel;
using LORRIRIA.Interfaces.EconomicCalendar;
using LORRIRIA;

namespace LORRIRIA.EconomicCalendar.Presentation.View.Windows
{
    /// <summary>
    /// Lists the economic event alerts, newest first. Closing only hides it unless IsClosing is
    /// set, so it keeps its alerts for the next one. As the program's other pop-ups, it is shown
    /// and hidden through its PopupManager, which stacks the pop-ups down the screen.
    /// </summary>
    public partial class wndECEventAlertPopUP : PopupWindow
    {
        private readonly ObservableCollection<ECEventAlert> _alerts = new ObservableCollection<ECEventAlert>();

        public wndECEventAlertPopUP()
        {
            InitializeComponent();
            lbAlerts.ItemsSource = _alerts;
        }

        public void AddNewAlert(ECEventAlert alert)
        {
            _alerts.Insert(0, alert);
        }
    }
}
