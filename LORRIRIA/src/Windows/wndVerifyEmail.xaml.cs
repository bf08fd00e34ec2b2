/*
 * Confirmation dialog that shows an e-mail address with an explanation and reports OK or Cancel
 * through DialogResult; call SetEmail before showing it with ShowDialog.
 */
using System;
using System.Windows;

namespace LORRIRIA.Windows
{
    /// <summary>
    /// Interaction logic for wndVerifyEmail.xaml
    /// </summary>
    public partial class wndVerifyEmail : Window
    {
        public wndVerifyEmail()
        {
            InitializeComponent();
        }

        public void SetEmail(string Email)
        {
            txtEmail.Text = Email;
            // A null Email leaves an empty gap in the sentence rather than failing.
            txtExplanation.Text = String.Format("We'll send verification instructions to  {0}. Follow the instructions in the message to verify this e-mail address", Email);
        }
        

        private void bntOk_OnClick(object sender, RoutedEventArgs e)
        {
            // On a window opened with ShowDialog, setting DialogResult closes it and becomes
            // ShowDialog's return value.
            DialogResult = true;
        }

        private void btnCancel_OnClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

    }
}
