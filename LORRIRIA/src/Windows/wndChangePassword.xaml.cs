/*
 * Checks the three password boxes, sends the change to the server without blocking, and shows the
 * outcome when the request ends. BtnOk_OnClick disables OK while the request runs. OnChanged runs
 * back on the UI thread, re-enables OK, and reports a fault, a refused change or success.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using LORRIRIA.Interfaces;

namespace LORRIRIA.Windows
{
    /// <summary>
    /// Changes the password of the user's account on the user server.
    /// </summary>
    public partial class wndChangePassword : Window
    {
        public wndChangePassword()
        {
            InitializeComponent();
        }

        private void BtnOk_OnClick(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(pbOld.Password) || string.IsNullOrEmpty(pbNew.Password))
            {
                MessageBox.Show(this, "Please enter the current and the new password.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Plain string equality, so letter case and spaces must match. An empty confirmation
            // fails here because the new password is known to be non-empty.
            if (pbNew.Password != pbConfirm.Password)
            {
                MessageBox.Show(this, "The new password and its confirmation differ.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            btnOk.IsEnabled = false;
            // The continuation can run on a pool thread and runs whether or not the task faulted.
            // It therefore posts OnChanged to the window's dispatcher, since touching the controls
            // from another thread throws.
            Core.GlobalCore.Connector.ChangePassword(Core.Host, pbOld.Password, pbNew.Password)
                .ContinueWith(task => Dispatcher.BeginInvoke(new Action(() => OnChanged(task))));
        }

        private void OnChanged(Task<TaskResult> task)
        {
            btnOk.IsEnabled = true;
            if (task.IsFaulted)
            {
                // Only the first inner exception's message is shown. A fault with no inner
                // exception shows just "Connection Error.".
                var error = task.Exception != null && task.Exception.InnerException != null ? task.Exception.InnerException.Message : string.Empty;
                MessageBox.Show(this, "Connection Error. " + error, "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            var result = task.Result;
            // A null result is treated as a failure with a generic text; otherwise the server's
            // ErrorMessage is shown.
            if (result == null || !result.Status)
            {
                MessageBox.Show(this, result != null ? result.ErrorMessage : "Failed to change password.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            MessageBox.Show(this, "Password changed.", "Info", MessageBoxButton.OK, MessageBoxImage.Information);
            // Cancel may have closed the window while the request ran; DialogResult on a closed
            // window throws.
            if (IsVisible)
                DialogResult = true;
        }
    }
}
