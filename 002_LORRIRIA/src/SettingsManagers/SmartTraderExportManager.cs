using System.Windows;
using LORRIRIA.SmartTrader;

namespace LORRIRIA.SettingsManagers
{
    /// <summary>
    /// Exports the workspaces to the user's SmartTrader account. The export needs a SmartTrader
    /// sign-in, whose service is not part of this program and can't be reached from it, so the
    /// sign-in reports a connection issue and nothing is exported.
    /// </summary>
    public class SmartTraderExportManager
    {
        public void ExportToST(Window owner)
        {
            var result = Login();
            if (result != STLoginResult.AllIsOk)
            {
                MessageBox.Show(owner, "Failed to connect to SmartTrader. The workspaces were not exported.", "Error",
                                MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private STLoginResult Login()
        {
            return STLoginResult.ConnectionIssue;
        }
    }
}
