using System.Windows;
using LORRIRIA.EconomicCalendar.Presentation.ViewModel;

namespace LORRIRIA.EconomicCalendar.Presentation.View
{
    /// <summary>
    /// Dialog over the manual limits of an event trade; a valid OK returns true.
    /// </summary>
    public partial class wndManualSettings : Window
    {
        public wndManualSettings(ManualSettingsVM settings)
        {
            InitializeComponent();
            settings.CloseAction = () => DialogResult = true;
            DataContext = settings;
        }
    }
}
