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
        /// The dialog closes only when the entry exactly matches the given password, case included;
        /// a mismatch keeps it open.
        /// </summary>
        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            if (pbPassword.Password.Equals(_password) == false)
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
