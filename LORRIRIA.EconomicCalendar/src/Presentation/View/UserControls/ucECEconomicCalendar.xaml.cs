using System.Windows;
using System.Windows.Controls;
using LORRIRIA.EconomicCalendar.Presentation.ViewModel;

namespace LORRIRIA.EconomicCalendar.Presentation.View.UserControls
{
    /// <summary>
    /// The economic calendar panel: the events of the chosen period, filtered, with the figures
    /// updated as they are released.
    /// </summary>
    public partial class ucECEconomicCalendar : UserControl
    {
        private readonly ECEconomicCalendarVM _calendar;

        public ucECEconomicCalendar()
        {
            InitializeComponent();
            DataContext = _calendar = new ECEconomicCalendarVM(null);
            // The selected event shows its description, link and history below its row.
            _calendar.RowDetailsVisible = DataGridRowDetailsVisibilityMode.VisibleWhenSelected;
            Reload();
        }

        /// <summary>
        /// The window the panel is shown in.
        /// </summary>
        public ContentControl ParentWindow { get; set; }

        /// <summary>
        /// Loads the chosen period again, e.g. after the time zone changed.
        /// </summary>
        public void Reload()
        {
            _calendar.Update();
        }

        private void UcECEconomicCalendar_OnLoaded(object sender, RoutedEventArgs e)
        {
            EconomicCalendarManager.Instance.EventActualValueKnown += _calendar.UpdateEvent;
        }

        private void UcECEconomicCalendar_OnUnloaded(object sender, RoutedEventArgs e)
        {
            EconomicCalendarManager.Instance.EventActualValueKnown -= _calendar.UpdateEvent;
        }
    }
}
