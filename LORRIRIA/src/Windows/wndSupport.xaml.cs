using System;
using System.Diagnostics;
using System.Windows;
using static LORRIRIA.Core;

namespace LORRIRIA.Windows
{
    /// <summary>
    /// Interaction logic for wndSupport.xaml
    /// </summary>
    public partial class wndSupport : Window
    {
        public wndSupport()
        {
            InitializeComponent();
        }
        private void Hyperlink_OnClick(object sender, RoutedEventArgs e)
        {

            // Marking the click handled stops it routing further before the window closes.
            GlobalCore.MainWindow.NavigateTo("http://www.tradingdesk.example/support");
            e.Handled = true;
            this.Close();
        }
        private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
        {
            // Process.Start opens the address in the default browser; any failure is shown in a
            // message box instead of propagating.
            try
            {
                Process.Start("https://secure.logmeinrescue.com/Customer/Download.aspx?ChannelName=UCS+Chat&CompanyID=YOUR_COMPANY_ID");
            }
            catch (Exception exception)
            {
                MessageBox.Show(exception.Message);
            }
        }
    }
}
