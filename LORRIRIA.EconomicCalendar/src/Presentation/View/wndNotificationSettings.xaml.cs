using System.Windows;
using LORRIRIA.EconomicCalendar.Presentation.ViewModel;

namespace LORRIRIA.EconomicCalendar.Presentation.View
{
    /// <summary>
    /// Dialog over the alert settings of an event trade; OK returns true.
    /// </summary>
    public partial class wndNotificationSettings : Window
    {
        public wndNotificationSettings(ECEconomicEventAlertSettingsVM settings)
        {
            InitializeComponent();
            DataContext = settings;
        }

        private void OK_OnClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
