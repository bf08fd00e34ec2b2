using System.Windows;

namespace LORRIRIA.Auto_Trading_System
{
    public partial class wndEnterPassword : Window
    {
        private readonly string _password;
        public wndEnterPassword(string password)
        {
            _password = password;
            InitializeComponent();
        }

        /// <summary>
        /// Asks for a password without checking it; the caller compares Password.
        /// </summary>
        public wndEnterPassword() : this(null)
        {
        }

        public string Password
        {
            get { return pbPassword.Password; }
        }

        /// <summary>
        /// With a password given, the dialog closes only when the entry exactly matches it, case
        /// included; a mismatch keeps it open.
        /// </summary>
        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            if (_password != null && pbPassword.Password.Equals(_password) == false)
            {
                MessageBox.Show("Invalid password", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            this.DialogResult = true;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a dialog opened with ShowDialog.
            this.DialogResult = false;
        }
    }
}
