/*
 * A WPF control that edits one trading system held in _system, which is also its DataContext. The
 * trading ranges are edited as copies, and Apply writes them back before any save, cloud upload or
 * preview. Creating and opening a system both go through SetSystem, which resets every editor.
 * Saving goes through Save, which SaveAs, Backtest and Deploy all depend on. _savedName records
 * the name last loaded or saved, so that Save can tell a rename from a resave. Each alert's
 * condition is edited in a wizard of rows rebuilt on selection, and a preview runs a clone of the
 * system against a simulated broker until StopPreview.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using LORRIRIA.Auto_Trading_System.BreakOut;
using LORRIRIA.BackTest;
using LORRIRIA.Chart;
using LORRIRIA.Classes;
using LORRIRIA.Interfaces;
using LORRIRIA.Interfaces.CloudEntities;
using LORRIRIA.MwiWindows;
using ModulusFE;

namespace LORRIRIA.Auto_Trading_System
{
    /// <summary>
    /// The trading system manager: creates, opens, edits, protects and saves systems (locally and
    /// to the cloud), deploys one on a chart, previews it on a chart's history and backtests it.
    /// </summary>
    public partial class ucAutoTradingSystemView : UserControl, IMwiChildContent
    {
        /// <summary>
        /// Every marker ShowPreview places on a chart carries this prefix.
        /// </summary>
        private const string PreviewPrefix = "PreviewTradingArrow_";

        /// <summary>
        /// The height a window hosting the view is given.
        /// </summary>
        public double parentHeight = 650;

        /// <summary>
        /// All loading, saving, chart lookup and cloud upload go through this shared core.
        /// </summary>
        private readonly Core _core = Core.GlobalCore;
        /// <summary>
        /// The system under edit, replaced only by SetSystem; its range lists are stale until Apply
        /// copies the editor's collections back.
        /// </summary>
        private ATSSystem _system;
        /// <summary>
        /// True only while LbAlerts_OnSelectionChanged rebuilds the wizard rows.
        /// WizardRowOnNewScript and WizardOnScriptChanged return at once while it is set.
        /// </summary>
        private bool _restoringWizard;
        /// <summary>
        /// Name of the stored copy of _system, or null for a system never saved. Save compares it
        /// with _system.Name to decide whether a stored system is about to be replaced, and
        /// SaveState hands it to the host.
        /// </summary>
        private string _savedName;
        /// <summary>
        /// Non-null exactly while a preview is live; StopPreview clears it.
        /// </summary>
        private PreviewTradingManager _preview;
        /// <summary>
        /// The clone being previewed; it is read only while _preview is non-null.
        /// </summary>
        private ATSSystem _previewSystem;

        /// <summary>
        /// Opens the named system, or a new one when system is null or can't be opened.
        /// </summary>
        public ucAutoTradingSystemView(string system)
        {
            // The named controls exist only after InitializeComponent, so this comes before any
            // use of them.
            InitializeComponent();
            // Each combo offers every value of its enum.
            cbEntry.ItemsSource = Enum.GetValues(typeof(EntryFrequency));
            cbConflict.ItemsSource = Enum.GetValues(typeof(SignalConflict));
            cbMode.ItemsSource = Enum.GetValues(typeof(CalculationMode));
            // Open returns false when loading fails or the password dialog is not passed, so
            // either case falls back to a fresh system.
            if (string.IsNullOrEmpty(system) || !Open(system))
                NewSystem();
            // In the chart's own window, not a workspace child, the preview stops when it closes.
            Unloaded += (sender, e) =>
            {
                // Inside a workspace child, OnClosing stops the preview instead.
                if (ParentWindow == null)
                    StopPreview();
            };
        }

        #region System

        private void NewSystem()
        {
            // This is cleared before SetSystem because SetSystem reads it for the status text.
            _savedName = null;
            // The name is built by GenerateSequentialName from "New System" and the names of the
            // stored systems.
            SetSystem(new ATSSystem { Name = GlobalHelper.GenerateSequentialName("New System", _core.TradingSystemsList, " ") });
        }

        /// <summary>
        /// A protected system opens only with its password.
        /// </summary>
        private bool Open(string name)
        {
            // A null result means the system could not be loaded.
            var system = _core.LoadTradingSystem(name);
            if (system == null)
            {
                MessageBox.Show("Failed to load ATS system: " + name, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
            // Cancelling or failing the password dialog leaves the current system in place and
            // returns false.
            if (!string.IsNullOrEmpty(system.Password) && new wndEnterPassword(system.Password).ShowDialog() != true)
                return false;
            // This is set before SetSystem, which reports it in the status line.
            _savedName = name;
            SetSystem(system);
            return true;
        }

        /// <summary>
        /// Loads every editor from the given system; the ranges are copied into new collections, so
        /// edits reach the system only through Apply.
        /// </summary>
        private void SetSystem(ATSSystem system)
        {
            _system = system;
            // Bound fields read the new system through the DataContext.
            DataContext = system;
            rangeTrading.Is24H = system.Is24;
            rangeTrading.TimeFrequency = new ObservableCollection<ActivityRange>(system.TimeFrequency);
            rangeTrading.DaysFrequency = new ObservableCollection<DaysRange>(system.DaysFrequency);
            rangeTrading.PriceFrequency = new ObservableCollection<PriceRange>(system.PriceFrequency);
            pgAddToPosition.SelectedObject = system.AddToPositionSettings;
            // The checkbox shows whether the system has day break-out settings.
            chkDayBreak.IsChecked = system.DayBreak != null;
            pgDayBreak.SelectedObject = system.DayBreak;
            lbAlerts.ItemsSource = system.AlertsList;
            // Refresh rebuilds the list from AlertsList, as the alert handlers below also do after
            // changing it.
            lbAlerts.Items.Refresh();
            // Selecting the first alert raises LbAlerts_OnSelectionChanged, which builds that
            // alert's wizard.
            lbAlerts.SelectedIndex = system.AlertsList.Count > 0 ? 0 : -1;
            tbStatus.Text = _savedName == null ? "New system" : "Opened " + _savedName;
        }

        /// <summary>
        /// Writes the ranges, which are edited as copies, back into the system.
        /// </summary>
        private void Apply()
        {
            // Null editor collections are stored as empty lists.
            _system.Is24 = rangeTrading.Is24H;
            _system.TimeFrequency = rangeTrading.TimeFrequency != null ? rangeTrading.TimeFrequency.ToList() : new List<ActivityRange>();
            _system.DaysFrequency = rangeTrading.DaysFrequency != null ? rangeTrading.DaysFrequency.ToList() : new List<DaysRange>();
            _system.PriceFrequency = rangeTrading.PriceFrequency != null ? rangeTrading.PriceFrequency.ToList() : new List<PriceRange>();
        }

        /// <summary>
        /// Saves under the system's name. A system running on charts under that name is renamed or
        /// stopped first, as the user chooses; an existing file of another system is replaced only
        /// when the user agrees.
        /// </summary>
        private bool Save()
        {
            // Apply runs first so the stored system carries the ranges as edited.
            Apply();
            if (string.IsNullOrWhiteSpace(_system.Name))
            {
                MessageBox.Show("System name cannot be empty", "Warning", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return false;
            }
            // These are the charts running a system under this name; saving over it while they run
            // needs the user's choice.
            var running = _core.MainWindow.AllCharts.Where(c => c.IsATSInUse(_system.Name)).ToList();
            if (running.Count > 0)
            {
                var confirmation = new wndATSSavingConfirmation { Owner = Window.GetWindow(this) };
                // Cancelling the confirmation cancels the save.
                if (confirmation.ShowDialog() != true)
                    return false;
                if (confirmation.IsRename)
                    return SaveAs();
                // Otherwise the system is stopped on every chart using it before the file is
                // written.
                running.ForEach(c => c.StopAndRemoveATSSystem());
            }
            // The replace question is asked only when the name differs from _savedName. For
            // example, opening "A" and saving it again asks nothing, but renaming it to an
            // existing "B" asks. A false result from TradingSystemNameChecker is treated as a
            // taken name.
            if (_system.Name != _savedName && !_core.TradingSystemNameChecker(_system.Name) &&
                MessageBox.Show(string.Format("Trading system '{0}' already exists. Replace it?", _system.Name), "Question", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                return false;

            // The result converts to bool and carries Error for the message.
            var result = _core.SaveTradingSystem(_system);
            if (!result)
            {
                MessageBox.Show("Failed to save trading system. " + result.Error, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
            // Recording the name means later saves under it are not asked to replace.
            _savedName = _system.Name;
            tbStatus.Text = "Saved " + _savedName;
            return true;
        }

        private bool SaveAs()
        {
            // The same name checker that Save consults is given to the dialog as its validator.
            var dialog = new wndSetName(_system.Name) { Title = "Save trading system as", NameValidator = _core.TradingSystemNameChecker, Owner = Window.GetWindow(this) };
            if (dialog.ShowDialog() != true)
                return false;
            // The name is taken from the dialog's text box and is stored only by the Save below.
            _system.Name = dialog.txtName.Text;
            // Setting the same DataContext again would not refresh bindings, so it is cleared
            // first to make them re-read the new name.
            DataContext = null;
            DataContext = _system;
            return Save();
        }

        private void New_OnClick(object sender, RoutedEventArgs e)
        {
            NewSystem();
        }

        private void Open_OnClick(object sender, RoutedEventArgs e)
        {
            var dialog = new wndManageTradingSystem(_core) { Owner = Window.GetWindow(this) };
            if (dialog.ShowDialog() == true)
                Open(dialog.TradingSystemName);
        }

        private void Save_OnClick(object sender, RoutedEventArgs e)
        {
            Save();
        }

        private void SaveAs_OnClick(object sender, RoutedEventArgs e)
        {
            SaveAs();
        }

        private void SaveToCloud_OnClick(object sender, RoutedEventArgs e)
        {
            // Unlike Save, this uploads without writing the local file, but the ranges are still
            // applied first.
            Apply();
            var buffer = _core.SaveCloudTradingSystem(_system);
            // An empty buffer means serialization failed, and nothing is uploaded.
            if (string.IsNullOrEmpty(buffer))
            {
                MessageBox.Show("Failed to serialize trading system.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            var result = _core.CloudItemsManager.UploadCloudItem(new CloudDescriptor { ItemType = ItemType.TradingSystem, Extension = "ats", Name = _system.Name, Buffer = buffer });
            // A null result and a false Status both count as failure; only a non-null result
            // provides an ErrorMessage.
            if (result == null || !result.Status)
            {
                MessageBox.Show(result != null ? result.ErrorMessage : "Failed to upload trading system on server.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            tbStatus.Text = string.Format("Trading system '{0}' uploaded.", _system.Name);
        }

        private void Password_OnClick(object sender, RoutedEventArgs e)
        {
            // With no password the dialog sets one; otherwise it runs in Change mode with the
            // current password.
            var dialog = string.IsNullOrEmpty(_system.Password) ? new wndSetPassword() : new wndSetPassword(wndSetPassword.PasswordAction.Change, _system.Password);
            dialog.Owner = Window.GetWindow(this);
            // The new password lives only in _system until the next Save.
            if (dialog.ShowDialog() == true)
                _system.Password = dialog.NewPassword;
        }

        private void Backtest_OnClick(object sender, RoutedEventArgs e)
        {
            // The backtest is started by name, so the system must be stored first; a refused or
            // failed save skips the backtest.
            if (Save())
                _core.MainWindow.BacktestATS(_system.Name, Window.GetWindow(this));
        }

        private void ScriptGuide_OnClick(object sender, RoutedEventArgs e)
        {
            _core.MainWindow.OpenTradeScriptManual();
        }

        #endregion

        #region Deploy and preview

        /// <summary>
        /// Offers the open charts; the button's Tag says what is done on the one chosen.
        /// </summary>
        private void ChooseChart_OnClick(object sender, RoutedEventArgs e)
        {
            // The Deploy and Preview buttons share this handler, and the menu is built anew on
            // each click from the charts open now.
            var button = (Button)sender;
            var menu = new ContextMenu { PlacementTarget = button };
            foreach (var chart in _core.MainWindow.AllCharts)
            {
                var item = new MenuItem { Header = chart.GetShortChartTitle(), Tag = chart };
                item.Click += (s, a) =>
                {
                    // Any Tag other than "Deploy" leads to a preview.
                    if ((string)button.Tag == "Deploy")
                        Deploy((ucChart)((MenuItem)s).Tag);
                    else
                        Preview((ucChart)((MenuItem)s).Tag);
                };
                menu.Items.Add(item);
            }
            // With no chart open, a disabled item explains the empty menu.
            if (menu.Items.Count == 0)
                menu.Items.Add(new MenuItem { Header = "No chart is open", IsEnabled = false });
            menu.IsOpen = true;
        }

        private void Deploy(ucChart chart)
        {
            // Saving first lets the dialog list and load the current version of this system.
            if (!Save())
                return;
            // The chart's running system, possibly null, sets the dialog's starting state.
            var window = new wndATSDeploy(chart, chart.AtsSystem) { ShowOrders = chart.ShowOrdersTable, Owner = Window.GetWindow(this) };
            // The dialog preselects the running system; this line replaces that choice with the
            // system being edited.
            window.cbSystems.SelectedItem = _system.Name;
            // Start and Stop close the dialog with false, so only Edit and New reach the code
            // below.
            if (window.ShowDialog() != true)
                return;
            // A null SelectedSystem means the user chose New.
            if (window.SelectedSystem == null)
                NewSystem();
            else
                Open(window.SelectedSystem);
        }

        /// <summary>
        /// Replays a copy of the system over the chart's bars on a simulated broker and marks its
        /// trades on the chart; the copy then follows the chart until the next preview.
        /// </summary>
        private void Preview(ucChart chart)
        {
            // Only one preview lives at a time: the previous one is stopped before a new one
            // starts.
            StopPreview();
            Apply();
            // Running a clone keeps the preview from changing the system under edit.
            var system = _system.Clone();
            var broker = new SimulatedBroker();
            _preview = new PreviewTradingManager(chart, system, broker, system.EntryFrequency, system.SignalConflict, system.CalculationMode, system.UserSettings, system.Is24, system.TimeFrequency);
            _previewSystem = system;
            system.StartBacktestSystem(_preview, broker);
            // Completion and progress are posted through the Dispatcher, so the controls are
            // touched on the UI thread.
            _preview.OnCompleted += (s, a) => Dispatcher.BeginInvoke(new Action(() => ShowPreview(chart, a)));
            _preview.StartAsync(progress => Dispatcher.BeginInvoke(new Action(() => tbStatus.Text = string.Format("Preview: {0}%", progress))));
        }

        private void ShowPreview(ucChart chart, PreviewATSEventArgs e)
        {
            // Closed and open trades get markers; pending trades are only counted in the status
            // line.
            foreach (var order in e.Close.Concat(e.Open))
            {
                // The entry arrow is green for a buy and red for a sell.
                var buy = order.Side == EOrderSide.Buy;
                chart.AddPreviewATSSymbol(buy ? ArtToolColorType.GreenArrow : ArtToolColorType.RedArrow, !buy, order.OpenTime, PreviewPrefix, buy ? Colors.Green : Colors.Red, ATSSystem.GetOrderDesc(order));
                // A CloseTime of DateTime.MinValue marks a trade that has not closed; closed
                // trades also get a blue dot at their close time.
                if (order.CloseTime != DateTime.MinValue)
                    chart.AddPreviewATSSymbol(ArtToolColorType.RedDot, buy, order.CloseTime, PreviewPrefix, Colors.Blue, ATSSystem.GetOrderDesc(order, false));
            }
            tbStatus.Text = string.Format("Preview: {0} closed, {1} open, {2} pending trade(s)", e.Close.Count, e.Open.Count, e.Pending.Count);
        }

        private void StopPreview()
        {
            // Calling this with no live preview does nothing.
            if (_preview == null)
                return;
            // The manager is cleared and the clone stopped before the reference is dropped.
            _preview.Clear();
            _previewSystem.StopSystem();
            _preview = null;
        }

        #endregion

        #region Alerts

        /// <summary>
        /// Null when no alert is selected.
        /// </summary>
        private AutoTradingAlert SelectedAlert
        {
            get { return lbAlerts.SelectedItem as AutoTradingAlert; }
        }

        private void AddAlert(AutoTradingAlert alert)
        {
            // Selecting the new alert rebuilds the wizard for it.
            _system.AlertsList.Add(alert);
            lbAlerts.Items.Refresh();
            lbAlerts.SelectedItem = alert;
        }

        private void AddAlert_OnClick(object sender, RoutedEventArgs e)
        {
            // A new alert gets a name not yet used among this system's alerts and a default
            // market-order action on the "[Auto]" symbol.
            AddAlert(new AutoTradingAlert
            {
                AlertName = GlobalHelper.GenerateSequentialName("Alert", _system.AlertsList.Select(a => a.AlertName).ToList(), " "),
                TradingAction = new OpenOrderAction { Order = new AtsOrder { Symbol = "[Auto]", Type = EOrderType.Market } }
            });
        }

        private void RemoveAlert_OnClick(object sender, RoutedEventArgs e)
        {
            if (SelectedAlert == null)
                return;
            _system.AlertsList.Remove(SelectedAlert);
            lbAlerts.Items.Refresh();
        }

        private void LoadScript_OnClick(object sender, RoutedEventArgs e)
        {
            var dialog = new wndManageTradingScripts(_core) { Owner = Window.GetWindow(this) };
            if (dialog.ShowDialog() != true)
                return;
            var alert = _core.LoadTradingScript(dialog.TradingScriptName);
            // A null result means the script could not be loaded, so nothing is added.
            if (alert == null)
            {
                MessageBox.Show("Failed to load trading script " + dialog.TradingScriptName, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            AddAlert(alert);
        }

        private void SaveScript_OnClick(object sender, RoutedEventArgs e)
        {
            if (SelectedAlert == null)
                return;
            var dialog = new wndSetName(SelectedAlert.AlertName) { Title = "Save trading script as", Owner = Window.GetWindow(this) };
            if (dialog.ShowDialog() != true)
                return;
            // The result converts to bool, and its Error is shown when the script was not saved.
            var result = _core.SaveTradingScript(SelectedAlert, dialog.txtName.Text);
            tbStatus.Text = result ? "Saved script " + dialog.txtName.Text : "Script not saved. " + result.Error;
        }

        private void LbAlerts_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var alert = SelectedAlert;
            // The action text is cleared when there is no alert or the alert has no action.
            tbAction.Text = alert != null && alert.TradingAction != null ? alert.TradingAction.ToString() : string.Empty;
            spWizard.Children.Clear();
            if (alert == null)
                return;
            // An alert without a SimpleScript starts from no rows.
            var rows = alert.SimpleScript != null ? alert.SimpleScript.ScriptRows : new List<SimpleScriptRow>();
            // A restored AND or OR asks for no new row: the saved rows follow.
            _restoringWizard = true;
            // The finally block resets the flag even when restoring a row throws.
            try
            {
                foreach (var row in rows)
                    AddWizardRow(alert).Row = row;
            }
            finally
            {
                _restoringWizard = false;
            }
            // An alert with no saved rows gets one blank row to start from.
            if (rows.Count == 0)
                AddWizardRow(alert);
        }

        private void OpenOrderAction_OnClick(object sender, RoutedEventArgs e)
        {
            var alert = SelectedAlert;
            if (alert == null)
                return;
            var action = alert.TradingAction as OpenOrderAction;
            // The order is cloned, so cancelling the dialog leaves the alert unchanged. Any other
            // action is replaced by a default market order.
            var order = action != null && action.Order is AtsOrder ? (AtsOrder)action.Order.Clone() : new AtsOrder { Symbol = "[Auto]", Type = EOrderType.Market };
            var dialog = new wndAtsNewPosition(order) { Owner = Window.GetWindow(this) };
            if (dialog.ShowDialog() != true)
                return;
            // The confirmed order replaces the alert's action, whatever it was before.
            alert.TradingAction = new OpenOrderAction { Order = dialog.Order };
            tbAction.Text = alert.TradingAction.ToString();
        }

        private void CloseAction_OnClick(object sender, RoutedEventArgs e)
        {
            var alert = SelectedAlert;
            if (alert == null)
                return;
            var dialog = new wndCloseAction { Owner = Window.GetWindow(this) };
            var action = alert.TradingAction as ClosePositionAction;
            if (action != null)
                dialog.AllBuys = action.AllBuys;
            if (dialog.ShowDialog() != true)
                return;
            // Confirming replaces any action, including an open-order action, with a close action.
            alert.TradingAction = new ClosePositionAction { AllBuys = dialog.AllBuys };
            tbAction.Text = alert.TradingAction.ToString();
        }

        private void Validate_OnClick(object sender, RoutedEventArgs e)
        {
            var errors = new List<string>();
            foreach (var alert in _system.AlertsList)
            {
                // ValidateScript takes a ref, so it gets a local copy, and the alert's Script is
                // not rewritten here.
                var script = alert.Script;
                var error = TSHelper.ValidateScript(ref script);
                // Script errors come first; the action is checked only when the script passes, so
                // each alert reports at most one error.
                if (!string.IsNullOrEmpty(error))
                    errors.Add(alert.AlertName + ": " + error);
                else if (alert.TradingAction == null || !string.IsNullOrEmpty(alert.TradingAction.Validate()))
                    errors.Add(alert.AlertName + ": " + (alert.TradingAction == null ? "trading action is not set" : alert.TradingAction.Validate()));
            }
            MessageBox.Show(errors.Count == 0 ? "The scripts are valid." : string.Join(Environment.NewLine, errors), "Validation", MessageBoxButton.OK,
                errors.Count == 0 ? MessageBoxImage.Information : MessageBoxImage.Warning);
        }

        #endregion

        #region Wizard

        private ucWizardComponent AddWizardRow(AutoTradingAlert alert)
        {
            // Each row reports both AND/OR/"-" choices and edits back to this control.
            var row = new ucWizardComponent(alert);
            row.OnNewScript += (sender, e) => WizardRowOnNewScript(sender, e.Data);
            row.ScriptChanged += WizardOnScriptChanged;
            spWizard.Children.Add(row);
            return row;
        }

        /// <summary>
        /// AND or OR on the last row asks for another row; "-" drops the rows after it.
        /// </summary>
        private void WizardRowOnNewScript(object sender, bool another)
        {
            if (_restoringWizard)
                return;
            // The index of the row that raised the event decides which rows follow it.
            var index = spWizard.Children.IndexOf((UIElement)sender);
            // Only the last row adds a row, so a second AND on a middle row adds nothing.
            if (another && index == spWizard.Children.Count - 1 && SelectedAlert != null)
                AddWizardRow(SelectedAlert);
            else if (!another)
                spWizard.Children.RemoveRange(index + 1, spWizard.Children.Count - index - 1);
            // The script is rebuilt after the rows change.
            WizardOnScriptChanged(sender, EventArgs.Empty);
        }

        /// <summary>
        /// A change in the wizard writes the alert's script from its rows once every row is
        /// complete.
        /// </summary>
        private void WizardOnScriptChanged(object sender, EventArgs e)
        {
            var alert = SelectedAlert;
            if (alert == null || _restoringWizard)
                return;
            // GetScriptObject returns null for a row that is not yet complete, which leaves the
            // stored script untouched.
            var rows = spWizard.Children.OfType<ucWizardComponent>().Select(c => c.GetScriptObject()).ToList();
            if (rows.Any(r => r == null))
                return;
            // The new row list replaces the alert's SimpleScript.
            alert.SimpleScript = new SimpleScript { ScriptRows = rows };
            // The shown script is the rows' script pieces joined together and trimmed.
            tbScript.Text = string.Concat(rows.Select(r => r.GetScript())).Trim();
        }

        #endregion

        #region Day break-out

        private void DayBreak_OnClick(object sender, RoutedEventArgs e)
        {
            // Checking the box always creates new defaults of 0.1 lot and an 8:00 break-out candle
            // time; unchecking it drops the settings, so earlier values are lost.
            _system.DayBreak = chkDayBreak.IsChecked == true ? new DayBreakItemVM { LotSize = 0.1, BreakOutCandleTime = TimeSpan.FromHours(8) } : null;
            pgDayBreak.SelectedObject = _system.DayBreak;
        }

        #endregion

        #region IMwiChildContent

        /// <summary>
        /// Set by a workspace host; it stays null when the control sits in a chart's own window.
        /// </summary>
        public MwiChild ParentWindow { get; set; }

        /// <summary>
        /// The state is the name of the system that was open.
        /// </summary>
        public void LoadState(object state)
        {
            // A state that is not a non-empty string keeps the current system, as does a failed
            // Open.
            var name = state as string;
            if (!string.IsNullOrEmpty(name))
                Open(name);
        }

        public object SaveState()
        {
            // Null for a system never saved, which LoadState ignores.
            return _savedName;
        }

        public bool OnClosing()
        {
            StopPreview();
            // Closing is never refused.
            return true;
        }

        public void OnParentDragging(bool isDragging)
        {
        }

        #endregion
    }
}
