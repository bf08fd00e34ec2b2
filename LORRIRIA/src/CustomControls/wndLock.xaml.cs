using System.Windows;

namespace LORRIRIA.CustomControls
{
    /// <summary>
    /// Asks for the password that locks a custom indicator set, and whether the locked set still
    /// shows its indicators' values.
    /// </summary>
    public partial class wndLock : Window
    {
        public wndLock()
        {
            InitializeComponent();
        }

        public string Password { get; private set; }

        public bool ShowValues { get; private set; }

        private void BtnOK_OnClick(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(pbPassword.Password) || pbPassword.Password != pbRepeat.Password)
            {
                MessageBox.Show(this, "Enter the same password twice.", "Info", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            Password = pbPassword.Password;
            ShowValues = chkShowValues.IsChecked == true;
            DialogResult = true;
        }
    }
}
