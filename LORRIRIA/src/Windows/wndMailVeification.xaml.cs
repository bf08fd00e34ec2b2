/*
 * A dialog that confirms an email address with a code through the shared UserServerConnector. The
 * user can enter a code and press OK, or click a text block to have a new code sent. Each request
 * disables the window, starts a connector task and, when it finishes, moves to the UI thread,
 * where a result handler re-enables the window and shows the outcome. A successful check marks the
 * matching entry in the connector's Emails as verified and closes with DialogResult true. Cancel
 * closes with false.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using LORRIRIA.Interfaces;
using LORRIRIA.SettingsManagers;

namespace LORRIRIA.Windows
{
    /// <summary>
    /// Interaction logic for wndMailVeification.xaml
    /// </summary>
    public partial class wndMailVeification : Window
    {
        private readonly UserServerConnector _connector;
        /// <summary>
        /// The address given to the constructor, used both for the server requests and to find the
        /// entry in the connector's Emails.
        /// </summary>
        private string _email;

        public wndMailVeification(string email, UserServerConnector connector)
        {
            _connector = connector;
            _email = email;
            InitializeComponent();

            txtEmail.Text = email;
        }

        private void TextBlock_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Disabling the whole window stops a second request while one is pending; every path
            // below, or the result handler, enables it again.
            IsEnabled = false;

            Task<TaskResult> task = _connector.SendVerificationCodeAgain(_email);
            // A null task means no request was started and no continuation will run, so the window
            // is re-enabled here.
            if (task == null)
            {
                IsEnabled = true;
                MessageBox.Show(this, "Failed to send verification code.", "Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            // The continuation may run off the UI thread, so the result handler is sent through
            // the Dispatcher before it touches any controls.
            task.ContinueWith(t =>
                              {
                                  if (Dispatcher.CheckAccess())
                                      ProcessVerificationSendAgainResult(t);
                                  else
                                      Dispatcher.BeginInvoke(new Action(() => ProcessVerificationSendAgainResult(t)));
                              });
        }

        private void btnOk_OnClick(object sender, RoutedEventArgs e)
        {
            // Only empty text is rejected; a code made only of spaces is still sent to the server.
            if (String.IsNullOrEmpty(tbxVerificationCode.Text))
            {
                MessageBox.Show(this, "Enter verification code.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            IsEnabled = false;

            Task<TaskResult> task = _connector.VerifyEmail(_email, tbxVerificationCode.Text);
            if (task == null)
            {
                IsEnabled = true;
                MessageBox.Show(this, "Failed to verify email.", "Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            task.ContinueWith(t =>
            {
                if (Dispatcher.CheckAccess())
                    ProcessVerificationResult(t);
                else
                    Dispatcher.BeginInvoke(new Action(() => ProcessVerificationResult(t)));
            });
        }

        private void btnCancel_OnClick(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window opened with ShowDialog and returns false to the
            // caller.
            DialogResult = false;
        }

        private void ProcessVerificationResult(Task<TaskResult> task)
        {
            IsEnabled = true;

            // Faulted and cancelled tasks also count as completed, so this branch catches only a
            // task that is still running.
            if (!task.IsCompleted)
            {
                MessageBox.Show(this, "Connection Error", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // The AggregateException's inner exception supplies the message; if there is none, the
            // method returns without telling the user anything.
            if (task.Status == TaskStatus.Faulted)
            {
                if (task.Exception != null && task.Exception.InnerException != null)
                {
                    MessageBox.Show(this, "Connection Error. " + task.Exception.InnerException.Message, "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
                return;
            }

            if (task.Result.Status)
            {
                MessageBox.Show(this, "Verification was successful.", "Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);

                // The comparison is case-sensitive and only the first match is updated, so an
                // address that differs only in case stays unverified.
                UserAdditionalEmail email = _connector.Emails.FirstOrDefault(p => p.Email.Equals(_email, StringComparison.InvariantCulture));
                if (email != null)
                    email.Verified = true;

                // Emails is updated before the dialog closes, so the caller already sees the
                // verified state.
                DialogResult = true;
            }
            else
            {
                MessageBox.Show(this, "Incorrect verification code.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void ProcessVerificationSendAgainResult(Task<TaskResult> task)
        {
            IsEnabled = true;

            if (!task.IsCompleted)
            {
                MessageBox.Show(this, "Connection Error", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            if (task.Status == TaskStatus.Faulted)
            {
                if (task.Exception != null && task.Exception.InnerException != null)
                {
                    MessageBox.Show(this, "Connection Error. " + task.Exception.InnerException.Message, "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
                return;
            }

            TaskResult result = task.Result;
            if (result.Status)
            {
                MessageBox.Show(this, "Verification code was sent.", "Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                // A successful resend keeps the dialog open so the new code can be entered.
                tbxVerificationCode.Focus();
            }
            else
            {
                // If ErrorMessage is null, the concatenation shows just the prefix.
                MessageBox.Show(this, "Verification code was not sent: " + result.ErrorMessage, "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }
    }
}
