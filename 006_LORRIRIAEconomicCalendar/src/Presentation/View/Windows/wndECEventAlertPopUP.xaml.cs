using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using LORRIRIA.Interfaces.EconomicCalendar;
using LORRIRIA;

namespace LORRIRIA.EconomicCalendar.Presentation.View.Windows
{
    /// <summary>
    /// Lists the economic event alerts, newest first. Closing only hides it unless IsClosing is
    /// set, so it keeps its alerts for the next one. As the program's other pop-ups, it is shown
    /// and hidden through its PopupManager, which stacks the pop-ups down the screen.
    /// </summary>
    public partial class wndECEventAlertPopUP : Window, IPopupWindow
    {
        private readonly ObservableCollection<ECEventAlert> _alerts = new ObservableCollection<ECEventAlert>();

        public wndECEventAlertPopUP()
        {
            InitializeComponent();
            lbAlerts.ItemsSource = _alerts;
        }

        public bool IsClosing { get; set; }

        public bool IsShown
        {
            get { return Visibility == Visibility.Visible; }
            set
            {
                if ((Visibility == Visibility.Visible) == value)
                    return;
                if (value)
                    Manager.ShowPopup(this);
                else
                    Manager.HidePopup(this);
            }
        }

        public PopupManager Manager { get; set; }

        public new void Show()
        {
            IsShown = true;
        }

        public new void Hide()
        {
            IsShown = false;
        }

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
