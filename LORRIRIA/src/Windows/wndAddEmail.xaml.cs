/*
 * Backs a dialog that lists the signed-in user's extra email addresses and lets the user add,
 * remove and verify them through the shared server connector. The window binds to itself, exposing
 * the primary address, the selected entry and a flag for the verify control. Adding, whether typed
 * or from the phone-number dialog, and removing each disable the window and start a connector
 * task. The task's outcome is handed back to the UI thread, where a result handler re-enables the
 * window, reports the outcome and updates the connector's email list. A newly added address is
 * offered for verification straight away when nothing is selected.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using LORRIRIA.Interfaces;
using LORRIRIA.SettingsManagers;

namespace LORRIRIA.Windows
{
    /// <summary>
    /// Interaction logic for wndAddEmail.xaml
    /// </summary>
    public partial class wndAddEmail : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// _emailToAdd keeps the address being added, so the result handler can record it after the
        /// text box has already been cleared.
        /// </summary>
        private string _primaryEmail;
        private UserAdditionalEmail _selectedEmail;
        private bool _verifyTxtEnabled;
        private string _emailToAdd;

        public string PrimaryEmail
        {
            get => _primaryEmail;
            set
            {
                if (_primaryEmail != value)
                {
                    _primaryEmail = value;
                    RaisePropertyChanged(nameof(PrimaryEmail));
                }
            }
        }

        /// <summary>
        /// Taken from the global core in the constructor. Every add, remove and verify call goes
        /// through it, and its Emails list is updated after a successful add or remove.
        /// </summary>
        public UserServerConnector Connector { get; set; }

        public UserAdditionalEmail SelectedEmail
        {
            get => _selectedEmail;
            set
            {
                if (_selectedEmail != value)
                {
                    _selectedEmail = value;
                    // A null selection leaves the verify flag unchanged; otherwise the verify
                    // control is enabled only for an address that is not yet verified.
                    if (value != null)
                    {
                        VerifyTxtEnabled = !value.Verified;
                    }
                    RaisePropertyChanged(nameof(SelectedEmail));
                }
            }
        }

        public bool VerifyTxtEnabled
        {
            get => _verifyTxtEnabled;
            set
            {
                if (_verifyTxtEnabled != value)
                {
                    _verifyTxtEnabled = value;
                }
                RaisePropertyChanged(nameof(VerifyTxtEnabled));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Notifies WPF bindings of a property change; when there are no subscribers nothing is
        /// raised.
        /// </summary>
        private void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }


        public wndAddEmail()
        {
            // The connector must be read before PrimaryEmail, which comes from it. The data
            // context is set before InitializeComponent so that bindings created from the markup
            // resolve against this window.
            Connector = Core.GlobalCore.Connector;
            PrimaryEmail = Connector.UserEmail;

            DataContext = this;
            InitializeComponent();
        }

        /// <summary>
        /// Swaps the button row for the new-address input panel; btnShowAddingEmail_OnClick does
        /// the same.
        /// </summary>
        private void txtAddNewEmail_OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            StackPanelAddButtons.Visibility = Visibility.Hidden;
            StackPanelAddNewEmail.Visibility = Visibility.Visible;
        }

        private void btnAddEmail_OnClick(object sender, RoutedEventArgs e)
        {
            // The address is first checked locally and then confirmed in the verification dialog;
            // the server is asked to add it only when that dialog returns true.
            if (IsValidEmail(txtNewEmail.Text))
            {
                var wndVerify = new wndVerifyEmail();
                wndVerify.SetEmail(txtNewEmail.Text);
                wndVerify.Owner = this;
                if (wndVerify.ShowDialog() == true)
                {
                    IsEnabled = false;
                    // Stored because ResetView below clears the text box before the server task
                    // finishes.
                    _emailToAdd = txtNewEmail.Text;
                    var task = Connector.AddEmail(txtNewEmail.Text);
                    // A null task means the connector did not start a request. The window is
                    // re-enabled here at once because no continuation will do it.
                    if (task == null)
                    {
                        MessageBox.Show(this,
                            "Failed to add email.",
                            "Info",
                            MessageBoxButton.OK,
                            MessageBoxImage.Information);
                        IsEnabled = true;
                        ResetView();
                        return;
                    }
                    // The continuation may run on a worker thread, so the handler is posted to the
                    // window's dispatcher when needed. UI elements and message boxes owned by this
                    // window must be touched on the UI thread.
                    task.ContinueWith(t =>
                    {
                        if (Dispatcher.CheckAccess())
                        {
                            ProcessAddEmailResult(t);
                        }
                        else
                        {
                            Dispatcher.BeginInvoke((Action)(()=> ProcessAddEmailResult(t)));
                        }
                    });
                }
                else
                {
                    txtNewEmail.Text = string.Empty;
                }

                // Runs whether the dialog was confirmed or not, restoring the button row right
                // after the request starts, without waiting for its result.
                ResetView();
            }
            else
            {
                MessageBox.Show(this, "Invalid e-mail address", "Validation", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        /// <summary>
        /// Returns the panel to its starting state, with the buttons shown and the input hidden and
        /// empty.
        /// </summary>
        private void ResetView()
        {
            StackPanelAddButtons.Visibility = Visibility.Visible ;
            StackPanelAddNewEmail.Visibility = Visibility.Hidden;
            txtNewEmail.Text = string.Empty ;
        }

        private void btnCancel_OnClick(object sender, RoutedEventArgs e)
        {
            ResetView();
        }

        private void btnDel_OnClick(object sender, RoutedEventArgs e)
        {
            // Nothing happens unless an entry is selected and the user confirms with Yes.
            if (SelectedEmail != null)
            {
                var result = MessageBox.Show(this, "Are you sure you want to remove this Email?",
                    "Remove", MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (result == MessageBoxResult.Yes)
                {
                    IsEnabled = false;
                    // The window stays disabled until ProcessDeleteResult runs, which blocks a
                    // second request in the meantime.
                    var task = Connector.RemoveEmail(SelectedEmail.Email);
                    if (task == null)
                    {
                        MessageBox.Show(this, "Failed to remove email.", "Info",
                            MessageBoxButton.OK, MessageBoxImage.Information);
                        IsEnabled = true;
                        return;
                    }
                    task.ContinueWith(t =>
                    {
                        if (Dispatcher.CheckAccess())
                        {
                            ProcessDeleteResult(t);
                        }
                        else
                        {
                            Dispatcher.BeginInvoke((Action)(() => ProcessDeleteResult(t)));
                        }
                    });
                }
            }
        }

        private void btnClose_OnClick(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the modal window and makes ShowDialog return true to the
            // caller.
            DialogResult = true;
        }

        private void btnVerify_OnClick(object sender, RoutedEventArgs e)
        {
            // Opens the verification dialog modally for the selected address, then clears the
            // selection once it closes.
            if (SelectedEmail == null) return;

            var wnd = new wndMailVeification(SelectedEmail.Email, Connector);
            wnd.Owner = this;
            wnd.ShowDialog();
            SelectedEmail = null;
        }

        private void btnShowAddingEmail_OnClick(object sender, RoutedEventArgs e)
        {
            StackPanelAddButtons.Visibility = Visibility.Hidden;
            StackPanelAddNewEmail.Visibility = Visibility.Visible;
        }

        private void btnOpenAddPhoneNumber_OnClick(object sender, RoutedEventArgs e)
        {
            var wnd = new wndAddPhoneNumber();
            wnd.Owner = this;
            var result = wnd.ShowDialog();
            if (result == true)
            {
                // The phone dialog's PhoneEmail value is added like a typed address, but without
                // local validation, the verification dialog or ResetView. An empty value starts no
                // request.
                if (!string.IsNullOrEmpty(wnd.PhoneEmail))
                {
                    IsEnabled = false;
                    _emailToAdd = wnd.PhoneEmail;
                    var task = Connector.AddEmail(wnd.PhoneEmail);
                    if (task == null)
                    {
                        MessageBox.Show(this,
                            "Failed to add phone number.",
                            "Info",
                            MessageBoxButton.OK,
                            MessageBoxImage.Information);
                        IsEnabled = true;
                        return;
                    }
                    task.ContinueWith(t =>
                    {
                        if (Dispatcher.CheckAccess())
                        {
                            ProcessAddEmailResult(t);
                        }
                        else
                        {
                            Dispatcher.BeginInvoke((Action) (() => ProcessAddEmailResult(t)));
                        }
                    });
                }
            }
        }


        /// <summary>
        /// Runs on the UI thread and re-enables the window first, so every exit path leaves it
        /// usable. A faulted task shows the inner exception's message when there is one and changes
        /// nothing; otherwise the TaskResult Status decides success.
        /// </summary>
        private void ProcessDeleteResult(System.Threading.Tasks.Task<TaskResult> task)
        {
            IsEnabled = true;

            if (!task.IsCompleted)
            {
                MessageBox.Show(this, "Connection Error", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            if (task.Status == System.Threading.Tasks.TaskStatus.Faulted)
            {
                if (task.Exception != null && task.Exception.InnerException != null)
                {
                    MessageBox.Show(this, "Connection Error. " + task.Exception.InnerException.Message, "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                }

                return;
            }

            var result = task.Result;

            if (result.Status)
            {
                // The entry is taken out of the connector's list only after the server reports
                // success, and the one removed is whichever entry is selected at this moment.
                Connector.Emails.Remove(SelectedEmail);
                MessageBox.Show(this, "Email was removed." , "Info",  MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else
            {
                MessageBox.Show(this, "Email was not added. removed: " + result.ErrorMessage, "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Follows the same steps as ProcessDeleteResult, but for additions. On success it appends
        /// a new entry built from _emailToAdd rather than from the text box, which may already be
        /// empty.
        /// </summary>
        private void ProcessAddEmailResult(System.Threading.Tasks.Task<TaskResult> task)
        {
            IsEnabled = true;

            if (!task.IsCompleted)
            {
                MessageBox.Show(this, "Connection Error", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            if (task.Status == System.Threading.Tasks.TaskStatus.Faulted)
            {
                if (task.Exception != null && task.Exception.InnerException != null)
                {
                    MessageBox.Show(this, "Connection Error. " + task.Exception.InnerException.Message, "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                }

                return;
            }

            var result = task.Result;

            if (result.Status)
            {
                Connector.Emails.Add(new UserAdditionalEmail() {Email = _emailToAdd});
                MessageBox.Show(this, "Email was added." , "Info",  MessageBoxButton.OK, MessageBoxImage.Information);
                // When nothing is selected and the window is still loaded, the last entry is
                // offered for verification. For example, with two addresses before the add, count
                // becomes 3 and index 2 is selected.
                if (SelectedEmail == null && IsLoaded)
                {
                    var count = Connector.Emails.Count;
                    if (count > 0)
                    {
                        SelectedEmail = Connector.Emails[count - 1];
                        var wnd = new wndMailVeification(SelectedEmail.Email, Connector);
                        wnd.Owner = this;
                        wnd.ShowDialog();
                        // Cleared after the dialog closes, as in btnVerify_OnClick.
                        SelectedEmail = null;
                    }
                }
            }
            else
            {
                MessageBox.Show(this, result.ErrorMessage, "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            // Reached on both success and server-reported failure, but not on the faulted or
            // incomplete paths that return early.
            txtNewEmail.Text = string.Empty;
        }

        /// <summary>
        /// Any exception thrown while MailAddress parses the text, including for null or empty
        /// input, is treated as an invalid address.
        /// </summary>
        private bool IsValidEmail(string email)
        {
            try
            {
                var addr = new System.Net.Mail.MailAddress(email);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
