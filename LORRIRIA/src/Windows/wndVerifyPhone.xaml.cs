/*
 * Modal dialog that shows the value passed to SetEmail as the mobile number to verify, and returns
 * the user's OK or Cancel choice as DialogResult.
 */
using System;
using System.Windows;

namespace LORRIRIA.Windows
{
    /// <summary>
    /// Interaction logic for wndVerifyPhone.xaml
    /// </summary>
    public partial class wndVerifyPhone : Window
    {
        public wndVerifyPhone()
        {
            InitializeComponent();
        }
        public void SetEmail(string Email)
        {
            txtEmail.Text = Email;
            txtExplanation.Text = String.Format(" We'll send verification text to {0}. Follow the instructions in the message to verify this mobile phone number", Email);
        }

        private void btnOk_OnClick(object sender, RoutedEventArgs e)
        {
            // True makes ShowDialog return true; on a window not opened with ShowDialog, setting
            // DialogResult throws InvalidOperationException.
            DialogResult = true;
            Close();
        }

        private void btnCancel_OnClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
