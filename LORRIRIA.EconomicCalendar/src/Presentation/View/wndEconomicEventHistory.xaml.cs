using System.Windows;
using LORRIRIA.EconomicCalendar.Presentation.ViewModel;
using LORRIRIA.EconomicCalendar.Presentation.ViewModel.Command;

namespace LORRIRIA.EconomicCalendar.Presentation.View
{
    /// <summary>
    /// Dialog over the history selection of an event trade; OK returns true.
    /// </summary>
    public partial class wndEconomicEventHistory : Window
    {
        public wndEconomicEventHistory(EconomicEventHistoryVM history)
        {
            InitializeComponent();
            history.OKCommand = new DelegateCommand(o => DialogResult = true);
            DataContext = history;
        }
    }
}
