using System;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using LORRIRIA.ActTrader;
using LORRIRIA.GlobalSettings;
using LORRIRIA.Interfaces;
using LORRIRIA.KiBotXignite;
using LORRIRIA.MVVM;
using LORRIRIA.PernissionManager;
using LORRIRIA.UserServer;
using Microsoft.Win32;
using NLog;

namespace LORRIRIA
{
    /// <summary>
    /// The program's login, as the connector of the login dialog (wndLogin). LoginMain signs the
    /// user in to the account server at Core.Host, grants the permissions of the answer's user
    /// groups and opens the forex feed the answer names; LoginAdditional then opens the stock feed
    /// when the answer names it and the user asked for the additional feed. Remembered credentials
    /// are kept encrypted in the user's registry.
    /// </summary>
    public class LoginViewModel : ViewModelBase, IConnector
    {
        #region Variables And Properties

        /// <summary>
        /// The names of the data feeds in the login answer.
        /// </summary>
        public const string PrimaryFeedName = "Primary";
        public const string SecondaryFeedName = "Secondary";
        public const string StockFeedName = "Stock";

        /// <summary>
        /// Protocol version of the secondary feed, as the feed switcher opens it.
        /// </summary>
        private const string SecondaryFeedVersion = UltimateChartSettings.Version;

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private readonly Dispatcher _dispatcher;
        private readonly bool _autoLogin;
        private LoginResult _loginResult;
        private string _user;
        private bool _rememberPassword;
        private string _connectionStatus;

        public string Name
        {
            get { return GlobalSettings.UltimateChartSettings.PlatformName; }
        }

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

        /// <summary>
        /// Set by the view from its password box, which can't be bound.
        /// </summary>
        public string Password { get; set; }

        public bool RememberPassword
        {
            get { return _rememberPassword; }
            set
            {
                if (value == _rememberPassword) return;
                _rememberPassword = value;
                OnPropertyChanged("RememberPassword");
            }
        }

        /// <summary>
        /// Why the last login failed; empty otherwise.
        /// </summary>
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

        /// <summary>
        /// Started with autoLogin and remembered credentials: the view logs in without waiting.
        /// </summary>
        public bool CanAutoLogin
        {
            get { return _autoLogin && !string.IsNullOrEmpty(User) && !string.IsNullOrEmpty(Password); }
        }

        public IDataFeed ForexFeed { get; private set; }

        public IDataFeed StockFeed { get; private set; }

        public ICommand RestorePasswordCommand { get; private set; }

        #endregion

        public LoginViewModel(Dispatcher dispatcher, bool autoLogin)
        {
            _dispatcher = dispatcher;
            _autoLogin = autoLogin;
            RestorePasswordCommand = new DelegateCommand(RestorePassword_Execute);
            LoadCredentials();
        }

        #region IConnector

        /// <summary>
        /// Returns the user when the account server took the login and the forex feed, if the
        /// answer names one, is open; string.Empty otherwise, with the reason in ConnectionStatus.
        /// </summary>
        public string LoginMain()
        {
            ConnectionStatus = string.Empty;
            ForexFeed = null;
            StockFeed = null;
            if (string.IsNullOrWhiteSpace(User) || string.IsNullOrEmpty(Password))
            {
                ConnectionStatus = "Enter your user name and password.";
                return string.Empty;
            }

            var connector = Core.GlobalCore.Connector;
            var version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            try
            {
                _loginResult = connector.Login(Core.Host, User, Password, version);
                if (_loginResult.NeedKickUser)
                {
                    if (!Ask("This user is already logged in elsewhere. Log in here and end the other session?"))
                    {
                        ConnectionStatus = "The other session was kept.";
                        return string.Empty;
                    }
                    _loginResult = connector.Login(Core.Host, User, Password, version, true);
                }
            }
            catch (Exception exception)
            {
                Logger.Warn("Login failed: " + exception.Message);
                ConnectionStatus = exception.Message;
                return string.Empty;
            }

            Core.GlobalCore.PermissionManager.SetUserGroups(_loginResult.UserGroups, _loginResult.SubscriptionGroupDates);
            SaveCredentials();

            if (_loginResult.UpdateNeeded)
                Inform(string.Format("A new version {0} is available at {1}", _loginResult.UpdateVersion, _loginResult.UpdateUrl));
            if (_loginResult.ForcedPasswordChange)
                Inform("Your password has to be changed. Please change it after the program has started.");

            if (IsFeedNamed(PrimaryFeedName) && Core.GlobalCore.PermissionManager[PermissionType.ActTraderDataFeed])
                ForexFeed = new ActTraderDataFeed(Core.GlobalCore.UseNewForexEndPoints);
            else if (IsFeedNamed(SecondaryFeedName))
                ForexFeed = new DataFeed.DataFeed(User, SecondaryFeedVersion);

            if (ForexFeed != null && string.IsNullOrEmpty(ForexFeed.LoginMain()))
            {
                ConnectionStatus = "Connection to the data feed failed.";
                ForexFeed = null;
                connector.Logout();
                return string.Empty;
            }
            return User;
        }

        /// <summary>
        /// Opens the stock feed when the answer names it and the user asked for the additional
        /// feed. False when it fails, or when no feed at all is open.
        /// </summary>
        public bool LoginAdditional(string credentials)
        {
            if (IsFeedNamed(StockFeedName) && Properties.Settings.Default.UseAdditionalFeed)
            {
                var feed = new KibotXigniteDataFeed();
                if (feed.LoginAdditional(Core.KibotCredentials))
                    StockFeed = feed;
                else
                    ConnectionStatus = "Connection to the stock data feed failed.";
            }
            else if (ForexFeed == null)
                ConnectionStatus = "No data feed is available for this user.";

            if (StockFeed != null || (ForexFeed != null && string.IsNullOrEmpty(ConnectionStatus)))
                return true;

            Logout();
            return false;
        }

        public void Logout()
        {
            if (ForexFeed != null)
                ForexFeed.Logout();
            ForexFeed = null;
            Core.GlobalCore.Connector.Logout();
        }

        public UserControl GetLoginControl()
        {
            return new ucLogin { DataContext = this };
        }

        #endregion

        #region Commands

        private void RestorePassword_Execute(object o)
        {
            new wndRestorePassword { DataContext = new RestorePasswordViewModel { User = User } }.ShowDialog();
        }

        #endregion

        private bool IsFeedNamed(string name)
        {
            return _loginResult != null && _loginResult.DataFeeds != null
                   && _loginResult.DataFeeds.Any(p => p != null && name.Equals(p.Name, StringComparison.InvariantCultureIgnoreCase));
        }

        private bool Ask(string question)
        {
            var answer = MessageBoxResult.No;
            _dispatcher.Invoke(new Action(() => answer = MessageBox.Show(question, "Question", MessageBoxButton.YesNo, MessageBoxImage.Question)));
            return answer == MessageBoxResult.Yes;
        }

        private void Inform(string message)
        {
            _dispatcher.Invoke(new Action(() => MessageBox.Show(message, "Info", MessageBoxButton.OK, MessageBoxImage.Information)));
        }

        #region Remembered credentials

        private void LoadCredentials()
        {
            try
            {
                using (var key = Registry.CurrentUser.OpenSubKey(CredentialsKey))
                {
                    if (key == null)
                        return;
                    var user = key.GetValue(Core.UserNameValueKey) as string;
                    var password = key.GetValue(Core.PwdValueKey) as string;
                    if (!string.IsNullOrEmpty(user))
                        User = GlobalHelper.Decrypt(Core.UserdDX_KEY, user);
                    if (!string.IsNullOrEmpty(password))
                    {
                        Password = GlobalHelper.Decrypt(Core.PasswordDX_KEY, password);
                        RememberPassword = true;
                    }
                }
            }
            catch (Exception exception)
            {
                Logger.WarnException("Failed to read the remembered credentials.", exception);
            }
        }

        /// <summary>
        /// The user is always remembered, the password only when asked.
        /// </summary>
        private void SaveCredentials()
        {
            try
            {
                using (var key = Registry.CurrentUser.CreateSubKey(CredentialsKey))
                {
                    key.SetValue(Core.UserNameValueKey, GlobalHelper.Encrypt(Core.UserdDX_KEY, User));
                    if (RememberPassword)
                        key.SetValue(Core.PwdValueKey, GlobalHelper.Encrypt(Core.PasswordDX_KEY, Password));
                    else
                        key.DeleteValue(Core.PwdValueKey, false);
                }
            }
            catch (Exception exception)
            {
                Logger.WarnException("Failed to remember the credentials.", exception);
            }
        }

        private static string CredentialsKey
        {
            get { return @"Software\" + Core.PwdSubKey; }
        }

        #endregion
    }
}
