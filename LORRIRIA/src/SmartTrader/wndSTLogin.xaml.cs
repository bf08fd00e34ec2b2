using System.Windows;

namespace LORRIRIA.SmartTrader
{
    /// <summary>
    /// Asks for the SmartTrader user and password; closing it or Cancel leaves DialogResult false.
    /// </summary>
    public partial class wndSTLogin : Window
    {
        public wndSTLogin()
        {
            InitializeComponent();
        }

        public string User
        {
            get { return tbUser.Text; }
        }

        public string Password
        {
            get { return pbPassword.Password; }
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
