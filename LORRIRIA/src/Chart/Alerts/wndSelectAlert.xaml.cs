using System.Collections.Generic;
using System.Windows;

namespace LORRIRIA.Chart.Alerts
{
    /// <summary>
    /// Lets the user pick which of several alerts to edit.
    /// </summary>
    public partial class wndSelectAlert : Window
    {
        public wndSelectAlert(List<Alert> alerts)
        {
            InitializeComponent();
            lbAlerts.ItemsSource = alerts;
            lbAlerts.SelectedIndex = 0;
        }

        /// <summary>
        /// The chosen alert, once the window closed with OK.
        /// </summary>
        public Alert AlertForEditing { get; private set; }

        private void BtnOk_OnClick(object sender, RoutedEventArgs e)
        {
            AlertForEditing = lbAlerts.SelectedItem as Alert;
            if (AlertForEditing != null)
                DialogResult = true;
        }
    }
}
