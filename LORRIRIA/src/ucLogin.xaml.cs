using System.Windows;
using System.Windows.Controls;

namespace LORRIRIA
{
    /// <summary>
    /// The login fields of the login dialog; the DataContext is the LoginViewModel.
    /// </summary>
    public partial class ucLogin : UserControl
    {
        public ucLogin()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A remembered password is put into the box once it is shown.
        /// </summary>
        private void UcLogin_OnLoaded(object sender, RoutedEventArgs e)
        {
            var vm = DataContext as LoginViewModel;
            if (vm != null && !string.IsNullOrEmpty(vm.Password))
                pwdPassword.Password = vm.Password;
        }

        private void PwdPassword_OnPasswordChanged(object sender, RoutedEventArgs e)
        {
            var vm = DataContext as LoginViewModel;
            if (vm != null)
                vm.Password = pwdPassword.Password;
        }
    }
}
