using System.Windows;

namespace LORRIRIA.Windows
{
    /// <summary>
    /// Chooses who closes orders at their stop loss and take profit: the broker's server, or the
    /// program's secure SL/TP manager on the data feed's quotes (the general setting
    /// UseSecureSLTP, which Core reads when it starts the manager).
    /// </summary>
    public partial class wndSetOrderCloseOption : Window
    {
        private readonly Core _core;

        public wndSetOrderCloseOption()
        {
            InitializeComponent();
            _core = Core.GlobalCore;
            rbSecure.IsChecked = _core.GeneralSettingsManager.UseSecureSLTP;
            rbBroker.IsChecked = !_core.GeneralSettingsManager.UseSecureSLTP;
        }

        /// <summary>
        /// The setting is saved, and the running manager is started or stopped to match it.
        /// </summary>
        private void BtnOK_OnClick(object sender, RoutedEventArgs e)
        {
            var useSecure = rbSecure.IsChecked == true;
            _core.GeneralSettingsManager.UseSecureSLTP = useSecure;
            _core.GeneralSettingsManager.SaveSettings();
            if (_core.SecuteSLTPManager != null)
            {
                if (useSecure && !_core.SecuteSLTPManager.IsManagerStarted)
                    _core.SecuteSLTPManager.Start();
                else if (!useSecure && _core.SecuteSLTPManager.IsManagerStarted)
                    _core.SecuteSLTPManager.Stop();
            }
            DialogResult = true;
        }
    }
}
