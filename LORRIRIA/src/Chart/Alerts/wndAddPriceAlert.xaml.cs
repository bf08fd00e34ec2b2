/*
 * Code-behind for a dialog window. It toggles account grid rows on plain clicks itself, and passes
 * data-context changes, trading action clicks and account grid loading to AlertWindowHelper.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace LORRIRIA.Chart.Alerts
{
    public partial class wndAddPriceAlert
    {
        private readonly Core _core;

        public wndAddPriceAlert()
        {
            _core = Core.GlobalCore;

            InitializeComponent();
        }

        private void AccountRowClick_OnHandler(object sender, MouseButtonEventArgs e)
        {
            var dataGridRow = sender as DataGridRow;
            // Only a click with no modifier keys is handled here; other clicks keep the grid's own
            // selection behavior.
            if (dataGridRow == null || Keyboard.Modifiers != ModifierKeys.None) return;

            // Walks up the visual tree to the owning DataGrid so it can take focus; the loop stops
            // at the root if there is none.
            DependencyObject parent = VisualTreeHelper.GetParent(dataGridRow);
            while (!(parent is DataGrid) && parent != null)
                parent = VisualTreeHelper.GetParent(parent);

            var g = parent as DataGrid;
            if (g != null && !g.IsFocused)
                g.Focus();

            dataGridRow.IsSelected = !dataGridRow.IsSelected;
            // Marking the click handled keeps the default row click handling from undoing the
            // toggle.
            e.Handled = true;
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
            // The flag is true only when the clicked button is btnCloseAction.
            AlertWindowHelper.EditTradingAction(this, sender == btnCloseAction);
        }

        private void Accounts_OnLoaded(object sender, RoutedEventArgs e)
        {
            // The sender is cast directly, so this handler must only be attached to a DataGrid.
            AlertWindowHelper.SelectAccounts((DataGrid)sender);
        }
    }
}
