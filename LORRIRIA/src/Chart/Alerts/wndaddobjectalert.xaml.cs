/*
 * Backs the add-alert window, which takes the global Core when constructed. It hands closing,
 * trading-action editing and initial account selection to AlertWindowHelper; its own logic is a
 * row-click handler that lets plain clicks toggle rows.
 */
using System.Linq.Expressions;
using System.Windows.Media;
using LORRIRIA.Chart.Alerts;
using Xceed.Wpf.Toolkit;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using ModulusFE;
using ModulusFE.Indicators;
using Microsoft.Win32;
using Color = System.Windows.Media.Color;
using Series = ModulusFE.Series;

namespace LORRIRIA.Chart.Alerts
{
    /// <summary>
    /// Interaction logic for wndAddObjectAlert.xaml
    /// </summary>
    public partial class wndAddObjectAlert : Window
    {
        readonly Core _core;

        public wndAddObjectAlert()
        {
            _core = Core.GlobalCore;
            InitializeComponent();
        }
        
        private void AccountRowClick_OnHandler(object sender, MouseButtonEventArgs e)
        {
            // Only plain clicks on a row are handled here; with any modifier key held, the event
            // is left unhandled for other handlers.
            if (sender is DataGridRow && Keyboard.Modifiers == ModifierKeys.None)
            {
                DependencyObject dep = VisualTreeHelper.GetParent((DataGridRow)sender);
                // Walks up the visual tree to the owning DataGrid; if there is none, dep ends as
                // null and only the focus step is skipped.
                while (!(dep is DataGrid) && dep != null)
                {
                    dep = VisualTreeHelper.GetParent(dep);
                }
                DataGrid dtGrd = dep as DataGrid;

                if (dtGrd != null && !dtGrd.IsFocused)
                {
                    dtGrd.Focus();
                }
                ((DataGridRow) sender).IsSelected = !((DataGridRow) sender).IsSelected;
                // Each plain click adds or removes one row rather than replacing the selection,
                // and marking the event handled stops later handlers on its route from processing
                // it.
                e.Handled = true;
            }
        }

        /// <summary>
        /// The window closes with the view model's DialogResult once the view model sets one.
        /// </summary>
        private void WndAddAlert_OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            AlertWindowHelper.CloseOnDialogResult(this, e.NewValue);
        }

        /// <summary>
        /// "Open order..." and "Close positions..." set the alert's trading action.
        /// </summary>
        private void TradingAction_OnClick(object sender, RoutedEventArgs e)
        {
            // Passes true only when the sender is btnCloseAction, so any other sender is treated
            // as the open-order action.
            AlertWindowHelper.EditTradingAction(this, sender == btnCloseAction);
        }

        private void Accounts_OnLoaded(object sender, RoutedEventArgs e)
        {
            AlertWindowHelper.SelectAccounts((DataGrid)sender);
        }
    }
}
