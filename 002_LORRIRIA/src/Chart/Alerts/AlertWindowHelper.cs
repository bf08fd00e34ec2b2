using System.Windows;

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
    }
}
