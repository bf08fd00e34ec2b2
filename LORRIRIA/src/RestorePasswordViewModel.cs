/*
 * Backs a dialog that asks the server to restore a user's password. The OK command calls the
 * connector's RestorePassword with the core host and the entered user. A continuation then reports
 * the outcome in a message box and clears IsConnecting. Only a successful result closes the dialog
 * with a true result, while cancel sets it to false.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using LORRIRIA.MVVM;

namespace LORRIRIA
{
    public class RestorePasswordViewModel : DialogViewModel
    {
        #region Variables And Properties

        private bool _isConnecting;
        private string _connectionStatus;

        private string _user;
        public string User
        {
            get { return _user; }
            set
            {
                if (value == _user) return;
                _user = value;
                OnPropertyChanged("User");
            }
        }

        public bool IsConnecting
        {
            get { return _isConnecting; }
            set
            {
                if (value.Equals(_isConnecting)) return;
                _isConnecting = value;
                OnPropertyChanged("IsConnecting");
            }
        }

        public string ConnectionStatus
        {
            get { return _connectionStatus; }
            set
            {
                if (value == _connectionStatus) return;
                _connectionStatus = value;
                OnPropertyChanged("ConnectionStatus");
            }
        }

        #endregion

        public RestorePasswordViewModel()
        {
            OkCommand = new DelegateCommand(Ok_Execute, Ok_CanExecute);
            CancelCommand = new DelegateCommand(Cancel_Execute);
        }

        #region Commands

        private bool Ok_CanExecute(object o)
        {
            // Both conditions must hold. A blank or whitespace-only user such as "  " disables OK,
            // and so does a restore that is already in flight.
            return !string.IsNullOrWhiteSpace(User) && !IsConnecting;
        }

        private void Ok_Execute(object o)
        {
            // Status text and the busy flag are set before the request starts, so the pending
            // state is visible while it runs.
            ConnectionStatus = "Restoring...";
            IsConnecting = true;

            Core.GlobalCore.Connector.RestorePassword(Core.Host, User).ContinueWith(task =>
            {
                if (!task.IsCompleted)
                {
                    MessageBox.Show("Connection Error", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                    IsConnecting = false;
                    return;
                }
                // A faulted task wraps its error in an AggregateException. The inner exception's
                // message is shown if there is one, and otherwise no box appears.
                if (task.Status == TaskStatus.Faulted)
                {
                    if (task.Exception != null && task.Exception.InnerException != null)
                        MessageBox.Show("Connection Error. " + task.Exception.InnerException.Message, "Warning",
                                        MessageBoxButton.OK, MessageBoxImage.Warning);
                    IsConnecting = false;
                    return;
                }
                // The result is read only after the fault check, because reading Result on a
                // faulted task would rethrow the failure.
                var result = task.Result;
                if (result.Status)
                {
                    MessageBox.Show("Password was restored. Please check you email account for details", "Info", MessageBoxButton.OK,
                                            MessageBoxImage.Information);
                    // On a refused restore DialogResult is left as it was, so the dialog's outcome
                    // changes only on success.
                    DialogResult = true;
                }
                else
                    MessageBox.Show("Password was not restored. Reason: " + result.ErrorMessage, "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                // Cleared after both success and refusal, so a later attempt can pass
                // Ok_CanExecute again.
                IsConnecting = false;
            });
        }

        private void Cancel_Execute(object o)
        {
            DialogResult = false;
        }

        #endregion
    }
}
