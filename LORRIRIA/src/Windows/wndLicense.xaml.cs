using System.Windows;

namespace LORRIRIA.Windows
{
    /// <summary>
    /// Shows the licence; the dialog result is true when it is accepted and false when declined or
    /// closed.
    /// </summary>
    public partial class wndLicense : Window
    {
        public wndLicense()
        {
            InitializeComponent();
        }

        public string License
        {
            get { return txtLicense.Text; }
            set { txtLicense.Text = value; }
        }

        public bool DontShowAgain
        {
            get { return cbxDontShowAgain.IsChecked == true; }
        }

        private void BtnAccept_OnClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void BtnDecline_OnClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
