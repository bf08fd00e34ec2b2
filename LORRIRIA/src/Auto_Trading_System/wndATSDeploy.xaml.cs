/*
 * A dialog tied to one chart that starts a stored trading system on it, or stops the system
 * running there. The dialog starts from the chart's running system and its launch settings,
 * including the e-mail list. Start loads the chosen system from storage, attaches the chosen
 * account and execution type, and replaces whatever runs on the chart. Edit and New only return a
 * choice to the caller. Backtest runs while the dialog stays open.
 */
using System;
using System.Linq;
using System.Windows;
using LORRIRIA.Chart;
using LORRIRIA.EconomicCalendar.Presentation.ViewModel;

namespace LORRIRIA.Auto_Trading_System
{
    /// <summary>
    /// Starts a saved trading system on a chart (account, execution type, e-mails) or stops the
    /// running one. Edit and New close it with true: SelectedSystem names the system to edit, null
    /// for a new one.
    /// </summary>
    public partial class wndATSDeploy : Window
    {
        private readonly ucChart _chart;

        public string SelectedSystem { get; private set; }

        public bool ShowOrders
        {
            get { return chkShowOrders.IsChecked == true; }
            set { chkShowOrders.IsChecked = value; }
        }

        public wndATSDeploy(ucChart chart, ATSSystem running)
        {
            InitializeComponent();
            _chart = chart;
            var core = Core.GlobalCore;
            cbSystems.ItemsSource = core.TradingSystemsList;
            // A chart with no running system starts with nothing selected.
            cbSystems.SelectedItem = running != null ? running.Name : null;
            cbAccounts.ItemsSource = core.Broker.CurrentBroker.Accounts.Where(a => a.IsActive).ToList();
            // The account is the running system's tradable account, or else the default one. It is
            // chosen only among active accounts, so an inactive account leaves no selection.
            cbAccounts.SelectedItem = cbAccounts.Items.Cast<Interfaces.AccountParams>().FirstOrDefault(a => running != null ? a.AccountID == running.UserSettings.TradableAccount : a.IsDefault);
            cbExecution.ItemsSource = Enum.GetValues(typeof(EExecutionType));
            // A new deployment defaults to Auto execution.
            cbExecution.SelectedItem = running != null ? running.UserSettings.ExecutionType : EExecutionType.Auto;
            tbRunning.Text = running != null ? "Running: " + running.Name : "No system is running on this chart";
            // Stop is available only while a system runs on the chart.
            btnStop.IsEnabled = running != null;

            var settings = chart.AtsLaunchSettings;
            // Verified addresses missing from the chart's settings are added; the settings stay on
            // the chart, so reopening the dialog does not repeat them.
            foreach (var email in core.Connector.Emails.Where(e => e.Verified && settings.Emails.All(m => m.Email != e.Email)))
                settings.Emails.Add(new EmailSelectableVM { Email = email.Email });
            lbEmails.ItemsSource = settings.Emails;
            chkEmail.IsChecked = settings.UseEmail;
            chkOnOpen.IsChecked = settings.SendOnOpen;
            chkOnClose.IsChecked = settings.SendOnClose;
        }

        private string SystemName
        {
            get { return cbSystems.SelectedItem as string; }
        }

        /// <summary>
        /// A protected system runs without its password, which guards only its editing; the chart
        /// hides the indicators it uses.
        /// </summary>
        private void Start_OnClick(object sender, RoutedEventArgs e)
        {
            if (SystemName == null)
            {
                MessageBox.Show(this, "Please select trading system", "Warning", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }
            // The system is loaded from storage, so only its saved state is deployed.
            var system = Core.GlobalCore.LoadTradingSystem(SystemName);
            if (system == null)
            {
                MessageBox.Show(this, "Failed to load ATS system: " + SystemName, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            var account = cbAccounts.SelectedItem as Interfaces.AccountParams;
            system.UserSettings = new ATSUserSettings
            {
                TradableAccount = account != null ? account.AccountID : string.Empty,
                ExecutionType = (EExecutionType)cbExecution.SelectedItem
            };
            var settings = _chart.AtsLaunchSettings;
            settings.UseEmail = chkEmail.IsChecked == true;
            settings.SendOnOpen = chkOnOpen.IsChecked == true;
            settings.SendOnClose = chkOnClose.IsChecked == true;
            _chart.ShowOrdersTable = ShowOrders;

            // The running system is stopped before the new one starts, so the chart never holds
            // two.
            system.InvalidateTimeZone();
            _chart.StopAndRemoveATSSystem();
            _chart.StartAndSetATSSystem(system);
            // False closes the dialog but tells the caller there is nothing to open for editing.
            DialogResult = false;
        }

        private void Stop_OnClick(object sender, RoutedEventArgs e)
        {
            _chart.StopAndRemoveATSSystem();
            DialogResult = false;
        }

        private void Edit_OnClick(object sender, RoutedEventArgs e)
        {
            if (SystemName == null)
                return;
            SelectedSystem = SystemName;
            // True hands SelectedSystem to the caller, which opens it in the editor.
            DialogResult = true;
        }

        private void New_OnClick(object sender, RoutedEventArgs e)
        {
            SelectedSystem = null;
            DialogResult = true;
        }

        private void Backtest_OnClick(object sender, RoutedEventArgs e)
        {
            if (SystemName == null)
                return;
            // The chart is passed along with the name, and the dialog stays open.
            Core.GlobalCore.MainWindow.BacktestATS(SystemName, this, _chart);
        }
    }
}
