/*
 * Dialog that lists trading system names and lets the user delete, rename or pick one. Picking one
 * returns its name in TradingSystemName, with DialogResult true. The list box is bound directly to
 * Core.TradingSystemsList when the window loads. Delete and rename therefore refresh no list here,
 * and the box shows whatever that collection reports.
 */
using System.Windows;
using System.Windows.Input;

namespace LORRIRIA.Auto_Trading_System
{
    /// <summary>
    /// Interaction logic for wndManageTradingSystem.xaml
    /// </summary>
    public partial class wndManageTradingSystem : Window
    {
        private readonly Core _core;

        public string TradingSystemName { get; set; }
        public wndManageTradingSystem(Core core)
        {
            InitializeComponent();
            _core = core;
        }

        private void FrameworkElement_OnLoaded(object sender, RoutedEventArgs e)
        {
            // The binding is made in Loaded, not in the constructor, and uses Core's collection
            // itself rather than a copy.
            lbItems.ItemsSource = _core.TradingSystemsList;
        }

        private void BtnDelete_OnClick(object sender, RoutedEventArgs e)
        {
            if (lbItems.SelectedItem == null) return;

            // Only a failure gets feedback. On success the displayed list changes only if Core's
            // collection reports the removal.
            if (_core.DeleteTradingSystem(lbItems.SelectedItem as string) == false)
                MessageBox.Show("Failed to delete trading system");
        }

        private void btnRename_Click(object sender, RoutedEventArgs e)
        {
            if (lbItems.SelectedItem == null) return;

            // The new name is checked with Core's TradingSystemNameChecker inside the name dialog.
            var dlg = new Chart.wndSetName("")
            {
                Title = "Enter New Name",
                NameValidator = _core.TradingSystemNameChecker
            };
            var dr = dlg.ShowDialog();
            // A null or false result from ShowDialog means cancel, and nothing is renamed.
            if (dr == null || dr == false) return;

            if (_core.RenameTradingSystem(lbItems.SelectedItem as string, dlg.txtName.Text) == false)
                MessageBox.Show("Failed to rename trading system");
        }

        private void BtnCancel_OnClick(object sender, RoutedEventArgs e)
        {
            // Cancel sets TradingSystemName to empty before closing.
            this.TradingSystemName = string.Empty;
            this.DialogResult = false;
        }

        private void BtnLoad_OnClick(object sender, RoutedEventArgs e)
        {
            if (lbItems.SelectedItem == null)
            {
                MessageBox.Show("Please select trading system to load", "Warning", MessageBoxButton.OK,
                              MessageBoxImage.Exclamation);
                return;
            }
            this.TradingSystemName = lbItems.SelectedItem as string;
            this.DialogResult = true;
        }

        /// <summary>
        /// A double-click acts like Load but ignores an empty selection without a warning.
        /// </summary>
        private void LbItems_OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (lbItems.SelectedItem == null) return;
            this.TradingSystemName = lbItems.SelectedItem as string;
            this.DialogResult = true;
        }

        private void WndManageTradingSystem_OnLoaded(object sender, RoutedEventArgs e)
        {
            // A second Loaded handler, which forces a layout pass.
            UpdateLayout();
        }
    }
}
