using System.Windows;
using System.Windows.Controls.Primitives;

namespace LORRIRIA
{
    /// <summary>
    /// The login dialog with a LoginViewModel as its DataContext, which is the dialog's connector.
    /// With autoLogin and remembered credentials the login starts as soon as the dialog is shown.
    /// </summary>
    public class LoginView : wndLogin
    {
        public LoginView()
        {
            Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            var vm = DataContext as LoginViewModel;
            if (vm != null && vm.CanAutoLogin)
                btnLogin.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
        }
    }
}
