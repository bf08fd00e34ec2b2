using System;
using System.Windows;

namespace LORRIRIA
{
    /// <summary>
    /// Message boxes that can be asked for from any thread: a call off the UI thread is posted to
    /// the application's dispatcher.
    /// </summary>
    public static class MessageBoxHelper
    {
        public static void ShowError(string message, string caption)
        {
            Show(message, caption, MessageBoxImage.Error);
        }

        public static void ShowWarning(string message, string caption)
        {
            Show(message, caption, MessageBoxImage.Warning);
        }

        private static void Show(string message, string caption, MessageBoxImage image)
        {
            var dispatcher = Application.Current == null ? null : Application.Current.Dispatcher;
            if (dispatcher == null || dispatcher.CheckAccess())
            {
                MessageBox.Show(message, caption, MessageBoxButton.OK, image);
                return;
            }
            dispatcher.BeginInvoke(new Action(() => MessageBox.Show(message, caption, MessageBoxButton.OK, image)));
        }
    }
}
