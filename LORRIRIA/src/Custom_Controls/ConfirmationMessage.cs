using System.Windows;

namespace LORRIRIA.Custom_Controls
{
    /// <summary>
    /// Asks the user to confirm an order action before it is sent.
    /// </summary>
    public static class ConfirmationMessage
    {
        /// <summary>
        /// True when the user answers Yes to the question; the caption names the action.
        /// </summary>
        public static bool ProcessConfirm(string message, string caption)
        {
            var owner = Application.Current == null ? null : Application.Current.MainWindow;
            var result = owner == null
                ? MessageBox.Show(message, caption, MessageBoxButton.YesNo, MessageBoxImage.Question)
                : MessageBox.Show(owner, message, caption, MessageBoxButton.YesNo, MessageBoxImage.Question);
            return result == MessageBoxResult.Yes;
        }
    }
}
