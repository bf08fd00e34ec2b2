/*
 * Dialog that lists the trading script names from Core and lets the user delete, rename or pick
 * one. Picking one with Load or a double-click returns its name in TradingScriptName, with
 * DialogResult true. The list box shows a local copy of Core's list. A delete removes the entry
 * from that copy once Core reports success, and a rename rebuilds the copy from Core.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;

namespace LORRIRIA.Auto_Trading_System
{
    /// <summary>
    /// Interaction logic for wndManageTradingScripts.xaml
    /// </summary>
    public partial class wndManageTradingScripts : Window
    {
        private readonly Core _core;
        private ObservableCollection<string> _scriptList;
        public string TradingScriptName { get; private set; }

        public wndManageTradingScripts(Core core)
        {
            _core = core;
            // The script names are copied, so changes made in Core later do not show here until
            // the list is rebuilt.
            _scriptList = new ObservableCollection<string>(_core.TradingScriptsList);
            InitializeComponent();
            lbItems.ItemsSource = _scriptList;
        }

        private void FrameworkElement_OnLoaded(object sender, RoutedEventArgs e)
        {
            
        }

        private void BtnDelete_OnClick(object sender, RoutedEventArgs e)
        {
            if (lbItems.SelectedItem == null) return;

            // The entry is removed from the displayed list only after Core confirms the delete. On
            // failure the list stays as it was.
            if(_core.DeleteTradingScript(lbItems.SelectedItem as string) == false)
            {
                MessageBox.Show("Failed to delete trading script");
                return;
            }

            _scriptList.Remove(lbItems.SelectedItem as string);
        }

        private void btnRename_Click(object sender, RoutedEventArgs e)
        {
            if (lbItems.SelectedItem == null) return;

            // The name entered is checked with Core's TradingScriptNameChecker before the rename
            // is attempted.
            var dlg = new Chart.wndSetName("")
                          {
                              Title = "Enter New Name",
                              NameValidator = _core.TradingScriptNameChecker
                          };
            var dr = dlg.ShowDialog();
            // ShowDialog returns bool?, and both null and false mean the user cancelled.
            if (dr == null || dr == false) return;

            if(_core.RenameTradingScript(lbItems.SelectedItem as string, dlg.txtName.Text) == false)
            {
                MessageBox.Show("Failed to rename script");
                return;
            }
            // The list is rebuilt from Core and assigned again because the renamed entry now has a
            // different string. This clears the current selection.
            _scriptList = new ObservableCollection<string>(_core.TradingScriptsList);
            lbItems.ItemsSource = _scriptList;
        }

        private void BtnCancel_OnClick(object sender, RoutedEventArgs e)
        {
            // Cancel leaves TradingScriptName empty, so a caller reading it gets no script.
            TradingScriptName = string.Empty;
            this.DialogResult = false;
        }

        private void BtnLoad_OnClick(object sender, RoutedEventArgs e)
        {
            if (lbItems.SelectedItem == null)
            {
                MessageBox.Show("Please select script to load", "Warning", MessageBoxButton.OK,
                              MessageBoxImage.Exclamation);
                return;
            }
            this.TradingScriptName = lbItems.SelectedItem as string;
            this.DialogResult = true;
        }

        /// <summary>
        /// Works like Load without the warning: a double-click with nothing selected does nothing.
        /// </summary>
        private void LbItems_OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (lbItems.SelectedItem == null) return;
            this.TradingScriptName = lbItems.SelectedItem as string;
            this.DialogResult = true;
        }
    }
}
