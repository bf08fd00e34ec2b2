/*
 * Signs in to SmartTrader with remembered or newly entered credentials, uploads every workspace
 * file, and reports the outcome in one message box. ExportToST drives the flow. LoadCredentials or
 * AskCredentials supplies the user and password, and Login opens the session that SendWorkspaces
 * then uses. After a successful sign-in, SaveCredentials stores the pair before any file is sent.
 * The _session field is the shared state, so SendWorkspaces works only after a Login that set it.
 * Every failure, whether from the sign-in or the upload, ends in a single error text chosen by
 * FailureMessage.
 */
using System;
using System.IO;
using System.Windows;
using LORRIRIA.SmartTrader;
using Microsoft.Win32;
using NLog;
using SmartTraderService;

namespace LORRIRIA.SettingsManagers
{
    /// <summary>
    /// Exports the user's workspaces (the workspace files of Core.WorkspaceDirectory, as saved) to
    /// the user's SmartTrader account. The SmartTrader user and password are kept encrypted in the
    /// user's registry after a sign-in that succeeded, as the main login keeps its own; without
    /// them the user is asked.
    /// </summary>
    public class SmartTraderExportManager
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Every Login assigns this field, and a refused sign-in sets it to null. If SignIn throws,
        /// the field keeps its previous value. SendWorkspaces uses it without a check, so it must
        /// follow a Login that returned AllIsOk.
        /// </summary>
        private STSession _session;

        public void ExportToST(Window owner)
        {
            string user, password;
            // Remembered credentials are tried first. The dialog opens only when none are stored
            // or they can't be read. Closing the dialog gives Canceled without any sign-in.
            // Remembered credentials that are refused do not fall back to the dialog here; that
            // case is handled after the upload block.
            var result = LoadCredentials(out user, out password) || AskCredentials(owner, out user, out password)
                             ? Login(user, password)
                             : STLoginResult.Canceled;
            if (result == STLoginResult.AllIsOk)
            {
                // The pair is saved on every successful sign-in, remembered ones included, which
                // are re-encrypted and rewritten. Saving happens before the upload, so the
                // credentials stay stored even if the upload then fails.
                SaveCredentials(user, password);
                try
                {
                    // Only files directly in the workspace folder that end in the workspace
                    // extension are sent; subfolders are not searched. An empty folder sends
                    // nothing and the message reports 0.
                    var sent = SendWorkspaces(Directory.GetFiles(Core.WorkspaceDirectory, "*" + WorkspaceSettingsManager.WorkspaceExtension));
                    MessageBox.Show(owner, string.Format("{0} workspace(s) exported to SmartTrader.", sent), "Info",
                                    MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }
                catch (Exception exception)
                {
                    Logger.ErrorException("Failed to send the workspaces to SmartTrader.", exception);
                    // An upload error is reported as ConnectionIssue, whose text says the
                    // workspaces were not all exported, because files before the failing one may
                    // already have been sent.
                    result = STLoginResult.ConnectionIssue;
                }
            }
            // Remembered credentials that SmartTrader refuses are forgotten, so the next export asks.
            if (result == STLoginResult.WrongCredentials)
                Registry.CurrentUser.DeleteSubKey(CredentialsKey, false);
            // Canceled also reaches this line, so closing the login dialog still shows an error
            // box.
            MessageBox.Show(owner, FailureMessage(result), "Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }

        /// <summary>
        /// Signs in to SmartTrader, which serves only programs of at least the version it answers.
        /// </summary>
        internal STLoginResult Login(string user, string password)
        {
            try
            {
                _session = STService.SignIn(user, password);
                if (_session == null)
                    return STLoginResult.WrongCredentials;
                // The two versions are compared part by part, as System.Version does. For example,
                // a program version of 2.1 against a minimum of 2.10 is older, since 1 < 10, and
                // gives NeedUpgrade. A version string that can't be parsed throws and becomes
                // ConnectionIssue in the catch below.
                return new Version(GlobalSettings.UltimateChartSettings.Version) < new Version(_session.MinimumVersion)
                           ? STLoginResult.NeedUpgrade
                           : STLoginResult.AllIsOk;
            }
            catch (Exception exception)
            {
                Logger.ErrorException("Failed to connect to SmartTrader.", exception);
                return STLoginResult.ConnectionIssue;
            }
        }

        /// <summary>
        /// Sends each workspace file as it is saved; returns how many went.
        /// </summary>
        internal int SendWorkspaces(string[] files)
        {
            // Files go one by one in array order. The first read or send failure throws out of the
            // loop, so the count is never returned for a partial export.
            foreach (var file in files)
                _session.SaveWorkspace(Path.GetFileName(file), File.ReadAllBytes(file));
            // The array length is returned, not a count of confirmed saves; reaching this line
            // means no file threw.
            return files.Length;
        }

        private static string FailureMessage(STLoginResult result)
        {
            switch (result)
            {
                case STLoginResult.Canceled:
                    return "The export to SmartTrader was canceled.";
                case STLoginResult.WrongCredentials:
                    return "Wrong SmartTrader user name or password. The workspaces were not exported.";
                case STLoginResult.NeedUpgrade:
                    return "SmartTrader needs a newer version of the program. The workspaces were not exported.";
                // ConnectionIssue, and any other value, gets the connection text.
                default:
                    return "Failed to connect to SmartTrader. The workspaces were not all exported.";
            }
        }

        #region Remembered credentials

        /// <summary>
        /// Returns true only when both values exist as non-empty strings. A missing key, a
        /// non-string value or an empty value gives false, with both outputs left null. Registry or
        /// decryption errors are logged as warnings and also give false, which sends ExportToST to
        /// the login dialog.
        /// </summary>
        private static bool LoadCredentials(out string user, out string password)
        {
            user = password = null;
            try
            {
                using (var key = Registry.CurrentUser.OpenSubKey(CredentialsKey))
                {
                    var savedUser = key == null ? null : key.GetValue(Core.UserNameValueKeyST) as string;
                    var savedPassword = key == null ? null : key.GetValue(Core.PwdValueKeyST) as string;
                    if (string.IsNullOrEmpty(savedUser) || string.IsNullOrEmpty(savedPassword))
                        return false;
                    user = GlobalHelper.Decrypt(Core.UserdDX_KEY, savedUser);
                    password = GlobalHelper.Decrypt(Core.PasswordDX_KEY, savedPassword);
                    return true;
                }
            }
            catch (Exception exception)
            {
                Logger.WarnException("Failed to read the remembered SmartTrader credentials.", exception);
                return false;
            }
        }

        /// <summary>
        /// False when the user closes the dialog.
        /// </summary>
        private static bool AskCredentials(Window owner, out string user, out string password)
        {
            // User and Password are read even when the dialog is closed, but ExportToST ignores
            // them in that case because the result is then Canceled.
            var dialog = new wndSTLogin { Owner = owner };
            var entered = dialog.ShowDialog() == true;
            user = dialog.User;
            password = dialog.Password;
            return entered;
        }

        /// <summary>
        /// Overwrites any stored pair. A failure is only logged, so the export continues without
        /// the credentials being remembered.
        /// </summary>
        private static void SaveCredentials(string user, string password)
        {
            try
            {
                using (var key = Registry.CurrentUser.CreateSubKey(CredentialsKey))
                {
                    key.SetValue(Core.UserNameValueKeyST, GlobalHelper.Encrypt(Core.UserdDX_KEY, user));
                    key.SetValue(Core.PwdValueKeyST, GlobalHelper.Encrypt(Core.PasswordDX_KEY, password));
                }
            }
            catch (Exception exception)
            {
                Logger.WarnException("Failed to remember the SmartTrader credentials.", exception);
            }
        }

        /// <summary>
        /// Loading, saving and deleting all use this one path under HKEY_CURRENT_USER.
        /// </summary>
        private static string CredentialsKey
        {
            get { return @"Software\" + Core.STPwdSubKey; }
        }

        #endregion
    }
}
