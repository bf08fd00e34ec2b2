using System.Windows;
using LORRIRIA.EconomicCalendar.Presentation.ViewModel;

namespace LORRIRIA.EconomicCalendar.Presentation.View
{
    /// <summary>
    /// Dialog over a trade (or a past order, read-only) on an economic event; a valid OK returns
    /// true.
    /// </summary>
    public partial class wndEconomicEventTrade : Window
    {
        public wndEconomicEventTrade(EconomicEventTradeVM trade)
        {
            InitializeComponent();
            trade.SetOKCommand(() => DialogResult = true);
            DataContext = trade;
        }
    }
}
