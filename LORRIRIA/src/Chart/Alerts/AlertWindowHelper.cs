using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using LORRIRIA.Auto_Trading_System;
using LORRIRIA.Interfaces;

namespace LORRIRIA.Chart.Alerts
{
    /// <summary>
    /// What the windows that add or modify an alert share.
    /// </summary>
    internal static class AlertWindowHelper
    {
        /// <summary>
        /// The window closes with the view model's DialogResult once the view model, given as the
        /// window's new data context, sets one.
        /// </summary>
        public static void CloseOnDialogResult(Window window, object dataContext)
        {
            var viewModel = dataContext as AddAlertBaseViewModel;
            if (viewModel == null)
                return;

            viewModel.PropertyChanged += (o, args) =>
            {
                if (args.PropertyName == "DialogResult" && viewModel.DialogResult.HasValue && window.IsVisible)
                    window.DialogResult = viewModel.DialogResult;
            };
        }

        /// <summary>
        /// Sets the alert's trading action as the trading system editor sets a system alert's: the
        /// order to open, edited in wndAtsNewPosition (a market order on the alert's own symbol to
        /// start with), or the positions to close, chosen in wndCloseAction. A cancelled dialog
        /// keeps the action.
        /// </summary>
        public static void EditTradingAction(Window window, bool closePositions)
        {
            var viewModel = window.DataContext as AddAlertBaseViewModel;
            if (viewModel == null)
                return;

            if (closePositions)
            {
                var dialog = new wndCloseAction { Owner = window };
                var action = viewModel.TradingAction as ClosePositionAction;
                if (action != null)
                    dialog.AllBuys = action.AllBuys;
                if (dialog.ShowDialog() == true)
                    viewModel.TradingAction = new ClosePositionAction { AllBuys = dialog.AllBuys };
            }
            else
            {
                var action = viewModel.TradingAction as OpenOrderAction;
                var order = action != null && action.Order is AtsOrder ? (AtsOrder)action.Order.Clone() : new AtsOrder { Symbol = "[Auto]", Type = EOrderType.Market };
                var dialog = new wndAtsNewPosition(order) { Owner = window };
                if (dialog.ShowDialog() == true)
                    viewModel.TradingAction = new OpenOrderAction { Order = dialog.Order };
            }

            // Validate, run as the buttons' can-execute, enables the accounts grid for the new action.
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// The accounts grid, once loaded, starts with the view model's DefSelectedAccounts
        /// selected, and its selection is the view model's SelectedAccounts from then on.
        /// </summary>
        public static void SelectAccounts(DataGrid grid)
        {
            var viewModel = grid.DataContext as AddAlertBaseViewModel;
            if (viewModel == null)
                return;

            grid.SelectedItems.Clear();
            if (viewModel.DefSelectedAccounts != null)
            {
                foreach (var account in viewModel.DefSelectedAccounts)
                    grid.SelectedItems.Add(account);
            }
            viewModel.SelectedAccounts = grid.SelectedItems;
        }
    }
}
