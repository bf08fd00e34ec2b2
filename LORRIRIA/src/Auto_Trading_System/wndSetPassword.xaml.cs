/*
 * Dialog for creating a new password or changing an existing one. The caller reads NewPassword
 * after a true DialogResult. On OK the checks run in order: the current password, for Change only;
 * then the minimum length; then the confirmation. The first check that fails shows a warning and
 * keeps the dialog open.
 */
using System;
using System.Windows;

namespace LORRIRIA.Auto_Trading_System
{
    public partial class wndSetPassword
    {
        private readonly PasswordAction _action;
        private readonly string _old;
        private readonly int _minSymbols;

        public string NewPassword
        {
            get { return pbNew.Password; }
        }

        /// <summary>
        /// Change needs a non-empty old password, and the constructor throws otherwise. minSymbols
        /// defaults to 6.
        /// </summary>
        public wndSetPassword(PasswordAction action = PasswordAction.New, string old = "", int minSymbols = 6)
        {
            if (action == PasswordAction.Change && string.IsNullOrEmpty(old)) throw new ArgumentException("ola password must be set");

            _action = action;
            _old = old;
            _minSymbols = minSymbols;
            InitializeComponent();
            // The current-password field shows only for Change.
            spOldGroup.Visibility = _action == PasswordAction.New ? Visibility.Collapsed : Visibility.Visible;
            
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            if (_action == PasswordAction.Change)
                if (_old.Equals(pbOld.Password, StringComparison.Ordinal) == false)
                {
                    MessageBox.Show("Current password is not correct.", "Warning", MessageBoxButton.OK,
                                  MessageBoxImage.Exclamation);
                    return;
                }

            // The length counts characters, so with the default of 6 a five-character password is
            // rejected.
            if (pbNew.Password.Length < _minSymbols)
            {
                MessageBox.Show(string.Format("Minimum password length must be at least {0} characters.",_minSymbols), "Warning", MessageBoxButton.OK,
                              MessageBoxImage.Exclamation);
                return;
            }

            // The new password and its confirmation are compared with String.Equals, which is
            // case-sensitive.
            if (!pbNew.Password.Equals(pbNew2.Password))
            {
                MessageBox.Show("New password doesn`t match.", "Warning", MessageBoxButton.OK,
                              MessageBoxImage.Exclamation);
                return;
            }
            DialogResult = true;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
        #region Nested type: PasswordAction

        public enum PasswordAction
        {
            New,
            Change
        }

        #endregion
    }
}
