using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using LORRIRIA.Interfaces;

namespace LORRIRIA.Windows
{
    /// <summary>
    /// Lists the accounts saved on this computer without a user (from before accounts were kept
    /// per user) that the current user doesn't have. An account gets the password typed for it,
    /// becomes the current user's and is saved with the user's accounts.
    /// </summary>
    public partial class wndResetAccountsPwd : Window
    {
        private readonly Core _core;
        private readonly ObservableCollection<AccountParams> _accounts;

        public wndResetAccountsPwd(Core core)
        {
            InitializeComponent();
            _core = core;
            _accounts = new ObservableCollection<AccountParams>(
                _core.UnlinkedAccounts.Where(account => !_core.Broker.CurrentBroker.Accounts.Any(p => p.Name.Equals(account.Name))));
            dgAccounts.ItemsSource = _accounts;
        }

        /// <summary>
        /// Read after the window closes: while set, the window is shown again on the next start.
        /// </summary>
        public bool ShowAgain { get; private set; }

        private void BtnAdd_OnClick(object sender, RoutedEventArgs e)
        {
            var account = dgAccounts.SelectedItem as AccountParams;
            if (account == null)
                return;
            if (string.IsNullOrEmpty(pwdPassword.Password))
            {
                MessageBox.Show(this, "Enter the account's password.", "Info", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            account.Password = pwdPassword.Password;
            account.UserName = _core.Connector.UserName;
            _core.Broker.CurrentBroker.Accounts.Add(account);
            _core.UnlinkedAccounts.Remove(account);
            _accounts.Remove(account);
            pwdPassword.Clear();
            _core.SaveAccounts();
        }

        private void BtnClose_OnClick(object sender, RoutedEventArgs e)
        {
            ShowAgain = chkShowAgain.IsChecked == true;
            Close();
        }
    }
}
