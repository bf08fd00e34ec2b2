/*
 * Builds and wires up the main ribbon window. The constructor creates the window's collections and
 * commands, hooks broker, core, connector, workspace-pool and expert-workspace events, and starts
 * the news timer. Timer and event handlers later move onto the UI thread before they touch
 * controls. Chart and calendar lists are gathered by walking the MWI children of the current tab
 * or of every workspace tab. Expert workspaces are downloaded as text, parsed by the workspace
 * manager, opened as tabs and recorded in ExpertWorkspaces by tab ID, which is how update
 * notifications find the tabs to mark stale.
 */
namespace LORRIRIA
{
    #region

    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Text;
    using System.Threading;
    using System.Timers;
    using System.Windows;
    using System.Windows.Automation.Peers;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Threading;
    using Custom_Controls;
    using Custom_Controls.Backtest;
    using JetBrains.Annotations;
    using System.Windows.Controls.Ribbon;
    using LORRIRIA.Broker;
    using LORRIRIA.Chart;
    using static LORRIRIA.Core;
    using LORRIRIA.EconomicCalendar.Presentation.View.UserControls;
    using LORRIRIA.EconomicCalendar.Presentation.View.Windows;
    using LORRIRIA.GlobalSettings;
    using LORRIRIA.Interfaces;
    using LORRIRIA.MwiWindows;
    using LORRIRIA.PernissionManager;
    using LORRIRIA.Properties;
    using LORRIRIA.StockScanner;
    using LORRIRIA.UserServer;
    using LORRIRIA.Windows;
    using LORRIRIA.WorkspacePool;
    using NLog;

    #endregion

    [Obfuscation(Exclude = true)]
    public partial class MainWindow : RibbonWindow, INotifyPropertyChanged
    {
        /// <summary>
        /// Raises the message popup only when the value changes from false to true. Setting the
        /// value it already holds returns early, so repeated sets neither reopen the popup nor
        /// raise PropertyChanged.
        /// </summary>
        public bool HasNewMessages
        {
            get => _hasNewMessages;
            set
            {
                if (value.Equals(_hasNewMessages))
                {
                    return;
                }

                _hasNewMessages = value;

                if (_hasNewMessages)
                {
                    ShowMsgPopUp();
                }

                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Returns a new list on each call, holding the chart controls hosted directly in the
        /// current workspace's MWI children. It is empty when no current MWI parent exists.
        /// </summary>
        public System.Collections.Generic.List<ucChart> CurrentWspCharts
        {
            get
            {
                var charts = new System.Collections.Generic.List<ucChart>();

                if (CurrentMwiParent == null)
                {
                    return (charts);
                }

                // WPF elements have thread affinity, so Children is read on the dispatcher thread.
                // Invoke is synchronous, so charts is filled before the return below.
                if (Dispatcher.CheckAccess())
                {
                    charts = CurrentMwiParent.Children.Select(child => child.Content).OfType<ucChart>().ToList();
                }
                else
                {
                    Dispatcher.Invoke(new Action(() =>
                    {
                        charts = CurrentMwiParent.Children.Select(child => child.Content).OfType<ucChart>().ToList();
                    }));
                }

                return (charts);
            }
        }

        /// <summary>
        /// Collects economic calendar controls from every workspace tab, not only the current one.
        /// It still returns an empty list whenever CurrentMwiParent is null.
        /// </summary>
        public List<ucECEconomicCalendar> AllCalendars
        {
            get
            {
                // This LINQ query is lazy: the tab items are only enumerated inside the loops
                // below, so the actual walk happens on the dispatcher thread.
                var allMwiParents = TbWorkspaces.Items.OfType<CloseableTabItem>().Select(item => item.Content)
                    .OfType<MwiWindow>();

                if (CurrentMwiParent == null)
                {
                    return (new List<ucECEconomicCalendar>());
                }

                List<ucECEconomicCalendar> calendars = new List<ucECEconomicCalendar>();

                if (Dispatcher.CheckAccess())
                {
                    foreach (var parent in allMwiParents)
                    {
                        calendars.AddRange(parent.Children.Select(child => child.Content).OfType<ucECEconomicCalendar>());
                    }
                }
                else
                {
                    Dispatcher.Invoke(new Action(() =>
                    {
                        foreach (var parent in allMwiParents)
                        {
                            calendars.AddRange(parent.Children.Select(child => child.Content).OfType<ucECEconomicCalendar>());
                        }
                    }));
                }

                return (calendars);
            }
        }

        /// <summary>
        /// Same walk as AllCalendars but filtered to ucChart. For example, two tabs hosting two
        /// charts and one chart give a list of three.
        /// </summary>
        public List<ucChart> AllCharts
        {
            get
            {
                var allMwiParents = TbWorkspaces.Items.OfType<CloseableTabItem>().Select(item => item.Content)
                    .OfType<MwiWindow>();

                if (CurrentMwiParent == null)
                {
                    return (new List<ucChart>());
                }

                var charts = new System.Collections.Generic.List<ucChart>();

                if (Dispatcher.CheckAccess())
                {
                    foreach (var parent in allMwiParents)
                    {
                        charts.AddRange(parent.Children.Select(child => child.Content).OfType<ucChart>());
                    }
                }
                else
                {
                    Dispatcher.Invoke(new Action(() =>
                    {
                        foreach (var parent in allMwiParents)
                        {
                            charts.AddRange(parent.Children.Select(child => child.Content).OfType<ucChart>());
                        }
                    }));
                }

                return (charts);
            }
        }

        /// <summary>
        /// Writes through to GeneralSettingsManager, so the stored setting always follows the
        /// property. It notifies only on a real change.
        /// </summary>
        public bool OrderInfoIsWrapped
        {
            get { return _orderInfoIsWrapped; }
            set
            {
                if (_orderInfoIsWrapped != value)
                {
                    _orderInfoIsWrapped = value;
                    GlobalCore.GeneralSettingsManager.OrdersInfoIsWrapped = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Per-window lists of chart and heavy UI controls, created empty with the window.
        /// </summary>
        System.Collections.Generic.List<ucChart> _backgroundCharts = new System.Collections.Generic.List<ucChart>();
        System.Collections.Generic.List<HeavyUIControl> _heavyUiControls = new System.Collections.Generic.List<HeavyUIControl>();
        /// <summary>
        /// A field initializer runs on the thread constructing the window, so
        /// Dispatcher.CurrentDispatcher here is that thread's dispatcher.
        /// </summary>
        internal WorkspacePool.WorkspacePool WorkspacesPool = new WorkspacePool.WorkspacePool(Dispatcher.CurrentDispatcher);
        /// <summary>
        /// One-second timer; the constructor subscribes TimerOnElapsed to it but does not start it
        /// here.
        /// </summary>
        System.Timers.Timer _timer = new System.Timers.Timer(1000);
        /// <summary>
        /// Ten-second interval (milliseconds) for the news check; started at the end of the
        /// constructor.
        /// </summary>
        System.Timers.Timer _newsTimer = new System.Timers.Timer(10000);
        PopupManager _popupManager = new PopupManager();

        /// <summary>
        /// Passed unchanged to CurrentMwiParent.SecretTag in the constructor.
        /// </summary>
        string SecretTag = "A7EAB6E3-88DE-4461-8300-B09A0C711D90";

        /// <summary>
        /// WspLoading is set before InitializeComponent so that anything raised while the XAML
        /// loads sees the window as loading. The named controls used below, such as Ribbon,
        /// btnAccountLogin and mnuUploadExpertWsp, exist only after InitializeComponent.
        /// </summary>
        public MainWindow(LORRIRIA.Core core)
        {
            WspLoading = true;
            InitializeComponent();

            ExpertWorkspaces = new System.Collections.Generic.Dictionary<Guid, ExpertWorkspace>();
            ATSSystems = new ObservableCollection<RunningATS>();
            CurrentMwiWindows = new ObservableCollection<MwiChild>();
            CurrentMinMwiWindows = new ObservableCollection<MwiChild>();

            // Lets the MWI parent build child content through MwiChildContentCreator when it
            // recreates windows.
            CurrentMwiParent.InstanceCreatorCallback = MwiChildContentCreator;

            CurrentMwiParent.SecretTag = SecretTag;

            Core = core;
            // Vertical gradients from (0,0) to (0,1): the colour at the top fades to transparent
            // at the bottom. They are reused by the broker connect and disconnect handlers.
            _brokerConnected = new LinearGradientBrush(Colors.PaleGreen, Colors.Transparent, new Point(0, 0), new Point(0, 1));
            _brokerDisconnected = new LinearGradientBrush(Colors.Pink, Colors.Transparent, new Point(0, 0), new Point(0, 1));
            Core.Broker.BrokerConnected += BrokerOnBrokerConnected;
            Core.Broker.BrokerDisconnected += BrokerOnBrokerDisconnected;
            Core.Broker.ConnectionsCollectionChenged += BrokerOnConnectionsCollectionChenged;
            Core.Broker.OrderUpdate += BrokerOnOrderUpdate;
            Core.GridTradingManager.MatrixSetChanged += GridTradingManager_MatrixSetChanged;
            // Accounts are initialized after the broker events are hooked, so connection changes
            // raised during setup reach the handlers. The button colour is then set from the
            // current state.
            Core.InitializeBrokerAccounts();
            btnAccountLogin.Background = Core.Broker.CurrentBroker.IsConnected ? _brokerConnected : _brokerDisconnected;
            // Results and new-position windows are registered so the MWI window excludes them when
            // saving workspace contents.
            MwiWindow.NotSaveableChildContent.Add(typeof(ucResult));
            MwiWindow.NotSaveableChildContent.Add(typeof(Windows.ucNewPosition));

            IsClosing = false;
            var minimized = Settings.Default.IsRibbonMinimized;
            Ribbon.IsMinimized = minimized;
            Connections = new ObservableCollection<ConnectionStatusViewModel>();
            _timer.Elapsed += TimerOnElapsed;

            StockScannerCommand = new LORRIRIA.MVVM.DelegateCommand(StockScanner_Execute);
            DevelopersMenuCommand = new LORRIRIA.MVVM.DelegateCommand(DevelopersMenu_ExecuteCallback);
            TabDoubleClickCommand = new LORRIRIA.MVVM.DelegateCommand(TabDoubleClick_Execute);
            TabColorButtonClickCommand = new LORRIRIA.MVVM.DelegateCommand(TabColorButtonClick_Execute);
            UltimateScannerCommand = new LORRIRIA.MVVM.DelegateCommand(UltimateScanner_Execute);
            EducationCommand = new LORRIRIA.MVVM.DelegateCommand(EducationCommandExecute);
            AnalystOnDemandCommand = new LORRIRIA.MVVM.DelegateCommand(AnalystOnDemandCommandExecute);
            DownloadsCommand = new LORRIRIA.MVVM.DelegateCommand(DownloadsCommandExecute);
            ExpertWorkspacesCommand = new LORRIRIA.MVVM.DelegateCommand(ExpertWorkspaceExecute);
            // Uploading an expert workspace needs a selected tab that is not itself an expert
            // workspace.
            UploadExpertWorkspacesCommand = new LORRIRIA.MVVM.DelegateCommand(UploadExpertWorkspaceExecute, x => SelectedItem != null && !SelectedItem.IsExpertWorkspace);
            UploadAllExpertWorkspacesCommand = new LORRIRIA.MVVM.DelegateCommand(UploadAllExpertWorkspaceExecute, CanExecuteUploadAllExpertWsp);
            ReorderWindowsCommand = new LORRIRIA.MVVM.DelegateCommand(ReorderWindowExecute);
            SelectMwiWindow = new LORRIRIA.MVVM.DelegateCommand(SelectMwiWindowExecute);
            OrderWorkspaceCommand = new LORRIRIA.MVVM.DelegateCommand(OrderWorkspaceExecute);
            PerformanceSettingsCommand = new LORRIRIA.MVVM.DelegateCommand(PerformanceSettingsExecute);
            ExportWorkspacesCommand = new LORRIRIA.MVVM.DelegateCommand(ExportWorkspacesExecute);

            CloseOrdersSettingsCommand = new LORRIRIA.MVVM.DelegateCommand(CloseOrdersSettingsExecute);
            ReleaseNotesCommand = new LORRIRIA.MVVM.DelegateCommand(ReleaseNotesExecute);
            CmdSimpleOCO = new LORRIRIA.MVVM.DelegateCommand(ExecuteSimpleLimitOCO);
            CmdSimpleStopOCO = new LORRIRIA.MVVM.DelegateCommand(ExecuteSimpleStopOCO);
            CmdComplexOCO = new LORRIRIA.MVVM.DelegateCommand(ExecuteComplexOCO);
            CmdOCOGroups = new LORRIRIA.MVVM.DelegateCommand(ExecuteGroupsOCO);
            ShowNewsCommand = new LORRIRIA.MVVM.DelegateCommand(o =>
            {
                ShowNews();
            });
            ShortCutSettings = new LORRIRIA.MVVM.DelegateCommand(ShortCutSettingsExecute);
            ServerStatusCommand = new LORRIRIA.MVVM.DelegateCommand(ServerStatusExecute);

            CmdNewWorkspace = new LORRIRIA.MVVM.DelegateCommand(CmdNewWorkspace_OnExecuted);
            CmdAppLayout = new LORRIRIA.MVVM.DelegateCommand(CmdAppLayout_OnExecuted);
            CmdCloseWorkspace = new LORRIRIA.MVVM.DelegateCommand(CmdCloseWorkspace_OnExecuted);
            CmdLoadWorkspace = new LORRIRIA.MVVM.DelegateCommand(CmdLoadWorkspace_OnExecuted);
            CmdLoadWorkspaceFromCloud = new LORRIRIA.MVVM.DelegateCommand(CmdLoadWorkspaceFromCloud_OnExecuted);
            // Save, save-all and close-all are disabled while no workspace tab is selected.
            CmdSaveWorkspace = new LORRIRIA.MVVM.DelegateCommand(CmdSaveWorkspace_OnExecuted, p => SelectedItem != null);
            CmdRenameWorkspace = new LORRIRIA.MVVM.DelegateCommand(CmdSaveAsWorkspace_OnExecuted);
            CmdSaveAllWorkspace = new LORRIRIA.MVVM.DelegateCommand(CmdSaveAllWorkspace_OnExecuted, p => SelectedItem != null);
            CmdSaveAllWorkspaceToCloud = new LORRIRIA.MVVM.DelegateCommand(CmdSaveAllWorkspaceToCloud_OnExecuted);
            CmdCloseAllWorkspace = new LORRIRIA.MVVM.DelegateCommand(CmdCloseAllWorkspace_OnExecuted, p => SelectedItem != null);
            // Chart commands also require the selected tab to be a regular workspace, not an
            // expert one.
            NewChart = new LORRIRIA.MVVM.DelegateCommand(NewChartCommand_Execute, o => SelectedItem != null && !SelectedItem.IsExpertWorkspace);
            OpenChart = new LORRIRIA.MVVM.DelegateCommand(OpenChartCommand_Execute, o => SelectedItem != null && !SelectedItem.IsExpertWorkspace);
            OpenCloudChartCommand = new LORRIRIA.MVVM.DelegateCommand(OpenCloudChartCommand_Execute, o => SelectedItem != null && !SelectedItem.IsExpertWorkspace);
            ChartTemplateLayout = new LORRIRIA.MVVM.DelegateCommand(TemplateChartLayoutCommand_Execute, o => SelectedItem != null && !SelectedItem.IsExpertWorkspace);
            // Connector events can arrive off the UI thread, so both branches post to the
            // dispatcher before showing a message. A forced disconnect sets _forceDisconnected and
            // shuts the application down; a lost connection only warns the user.
            GlobalCore.Connector.Disconnected += (sender, args) =>
            {
                if (args.Reason == DisconnectReason.ForceDisconnect)
                {
                    Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                        {
                            MessageBox.Show(this,
                                "Your session has been terminated due to multiple sessions using your credentials. You are allowed only 2 sessions at a time.", "Info",
                                MessageBoxButton.OK, MessageBoxImage.Asterisk);
                            _forceDisconnected = true;
                            Application.Current.Shutdown();
                        }
                    ));
                }
                else if (args.Reason == DisconnectReason.ConnectionLost)
                {
                    Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                        {
                            MessageBox.Show(this, "Server connection lost. Please restart the application.", "Warning",
                                MessageBoxButton.OK, MessageBoxImage.Warning);
                        }
                    ));
                }
            };

            // Any connector error message is shown as a warning on the UI thread, asynchronously.
            GlobalCore.Connector.ErrorMessage += (sender, args) =>
            {
                Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        MessageBox.Show(this, args.Message, "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                ));
            };

            // Backup timer interval is 900000 ms, which is 15 minutes; its handler also trims the
            // data cache.
            _backupSavingTimer = new System.Timers.Timer(900000);
            _backupSavingTimer.Elapsed += SaveBackupWSPOnTimer;

            // Workspace autosave timer interval is 300000 ms, which is 5 minutes.
            _wspSavingTimer = new System.Timers.Timer(300000);
            _wspSavingTimer.Elapsed += SaveWSPOnTimer;

            Core.WakeUp += CoreOnWakeUp;
            Core.ATSAdded += AtsAdded;
            Core.ATSRemoved += AtsRemoved;
            WorkspacesPool.ReadyStateEvent += ReadyStateEvent;
            WorkspacesPool.NeedScrollAdjusting += NeedScrollAdjusting;

            // The prompt appears only if some unlinked account name has no matching account in the
            // current broker and the logged-in user is not yet in ProcessedUsers
            // (case-insensitive). Example: unlinked A and B with broker account A leaves B, so the
            // count is 1.
            if (Core.UnlinkedAccounts.Where(account => !Core.Broker.CurrentBroker.Accounts.Any(p => p.Name.Equals(account.Name))).ToList().Count > 0
                &&
                !Core.AccountManager.ProcessedUsers.Any(p => p.Equals(Core.Connector.UserName, StringComparison.InvariantCultureIgnoreCase)))
            {
                wndResetAccountsPwd neWndResetAccountsPwd = new wndResetAccountsPwd(Core);
                // Modal, so construction waits until the user closes the reset dialog.
                neWndResetAccountsPwd.ShowDialog();

                // The user is recorded as processed only if they ticked off ShowAgain, so the
                // dialog returns on the next start otherwise. Settings are saved immediately so
                // the choice persists.
                if (!neWndResetAccountsPwd.ShowAgain &&
                    !Core.AccountManager.ProcessedUsers.Any(
                        p => p.Equals(Core.Connector.UserName, StringComparison.InvariantCultureIgnoreCase)))
                {
                    Core.AccountManager.ProcessedUsers.Add(Core.Connector.UserName);
                    Core.AccountManager.SaveSettings();
                }
            }
            else
            {
                // When nothing needs resetting, the user is marked processed straight away, so the
                // prompt cannot appear for them later.
                if (!Core.AccountManager.ProcessedUsers.Any(
                    p => p.Equals(Core.Connector.UserName, StringComparison.InvariantCultureIgnoreCase)))
                {
                    Core.AccountManager.ProcessedUsers.Add(Core.Connector.UserName);
                    Core.AccountManager.SaveSettings();
                }
            }

            _newsTimer.Elapsed += NewsTimerOnElapsed;
            _newsTimer.Start();

            GlobalCore.ExpertWorkspaceManager.WorkspaceUpdated += ExpertWorkspaceManagerOnWorkspaceUpdated;

            // The upload-expert-workspace menu is hidden for users who are not expert users.
            if (!GlobalCore.ExpertWorkspaceManager.IsExpertUser)
            {
                mnuUploadExpertWsp.Visibility = Visibility.Collapsed;
            }

            // The backing field starts false, so this writes and notifies only when the stored
            // setting is true.
            OrderInfoIsWrapped = GlobalCore.GeneralSettingsManager.OrdersInfoIsWrapped;

            Core.ShortCutManager.OnAction += ShortCutManagerOnOnAction;

            CheckExportAllowed();

            // The feed switch button is hidden when the FeedSwitcher permission is not granted.
            if (!GlobalCore.PermissionManager[PermissionType.FeedSwitcher])
            {
                btnFeedSwitch.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Runs on the UI thread, re-posting itself if raised elsewhere. It finds every open expert
        /// workspace with the same name and user (ordinal comparison), marks each matching tab as
        /// not up to date, then lets TryUpdateExpertWsp offer a reload.
        /// </summary>
        private void ExpertWorkspaceManagerOnWorkspaceUpdated(object sender, ExpertWorkspacesEventArgs args)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(() => ExpertWorkspaceManagerOnWorkspaceUpdated(sender, args)));
                return;
            }

            var wspsToUpdate =
                ExpertWorkspaces.Where(p => p.Value.Name.Equals(args.ExpertWorkspace.Name, StringComparison.InvariantCulture)
                    && p.Value.User.Equals(args.ExpertWorkspace.User, StringComparison.InvariantCulture)).ToList();

            var tabs = new List<CloseableTabItem>();

            foreach (var wspToUpdate in wspsToUpdate)
            {
                if (wspToUpdate.Value == null)
                {
                    continue;
                }

                // ExpertWorkspaces is keyed by tab ID, so the tab is looked up by that key. An
                // entry whose tab is gone is skipped.
                CloseableTabItem tab = TbWorkspaces.Items.Cast<CloseableTabItem>().ToList()
                    .FirstOrDefault(p => p.ID == wspToUpdate.Key);

                if (tab == null)
                {
                    continue;
                }

                tabs.Add(tab);

                if (Dispatcher.CheckAccess())
                {
                    tab.IsUpToDate = false;
                }
                else
                {
                    Dispatcher.BeginInvoke(new Action(() =>
                        {
                            tab.IsUpToDate = false;
                        }
                    ));
                }
            }

            if (Dispatcher.CheckAccess())
            {
                TryUpdateExpertWsp(tabs, args.ExpertWorkspace);
            }
            else
            {
                Dispatcher.BeginInvoke(new Action(() =>
                    {
                        TryUpdateExpertWsp(tabs, args.ExpertWorkspace);
                    }
                ));
            }
        }

        /// <summary>
        /// The user is asked only when one of the stale tabs is the selected one, and only that tab
        /// is refreshed on Yes. Other matching tabs keep IsUpToDate false.
        /// </summary>
        private void TryUpdateExpertWsp(System.Collections.Generic.List<CloseableTabItem> tabs, ExpertWorkspace expertWorkspace)
        {
            var selectedDodTab = tabs.FirstOrDefault(p => p.IsSelected);

            if (selectedDodTab != null)
            {
                if (MessageBox.Show(this, string.Format("Expert workspace '{0}' updated. Reload your workspace?", expertWorkspace.Name),
                    "Info",
                    MessageBoxButton.YesNo, MessageBoxImage.Asterisk) == MessageBoxResult.Yes)
                {
                    RefreshExpertWsp(new List<CloseableTabItem>() { selectedDodTab }, expertWorkspace);
                }
            }
        }

        /// <summary>
        /// Returns null when the download is null or empty, or when the workspace manager cannot
        /// parse it. The text is turned into bytes with Encoding.Default, the platform's default
        /// encoding.
        /// </summary>
        private WorkspaceSaveItem LoadExpertWorkspacefromServer(ExpertWorkspace expertWorkspace)
        {
            var wspContent = GlobalCore.ExpertWorkspaceManager.Download(expertWorkspace);

            if (string.IsNullOrEmpty(wspContent))
            {
                return null;
            }

            var workspace = Core.WorkspaceManager.LoadWorkspace(Encoding.Default.GetBytes(wspContent));

            if (workspace == null)
            {
                //failed to load
                return null;
            }

            return workspace;
        }

        /// <summary>
        /// Downloads several expert workspaces in one call and parses each entry. A null download
        /// gives an empty dictionary. An empty entry maps its key to null, so callers can tell
        /// which ones failed while still seeing every key.
        /// </summary>
        private System.Collections.Generic.Dictionary<string, WorkspaceSaveItem> LoadExpertWorkspacesFromServer(System.Collections.Generic.List<ExpertWorkspace> expertWorkspace)
        {
            var wspsXml = GlobalCore.ExpertWorkspaceManager.Download(expertWorkspace);

            if (wspsXml == null)
            {
                return new System.Collections.Generic.Dictionary<string, WorkspaceSaveItem>();
            }

            var listToApply = new System.Collections.Generic.Dictionary<string, WorkspaceSaveItem>();

            foreach (var keyValue in wspsXml)
            {
                if (string.IsNullOrEmpty(keyValue.Value))
                {
                    listToApply.Add(keyValue.Key, null);
                }
                else
                {
                    var workspace = Core.WorkspaceManager.LoadWorkspace(Encoding.Default.GetBytes(keyValue.Value));
                    listToApply.Add(keyValue.Key, workspace);
                }
            }
            return listToApply;
        }

        /// <summary>
        /// Opens the workspace as a tab, flags both the tab and its MWI window as expert and up to
        /// date, and registers the tab ID. Dictionary.Add throws if that ID is already present in
        /// ExpertWorkspaces.
        /// </summary>
        private void ApplyExpertWorkspaceAsync(WorkspaceSaveItem workspace, ExpertWorkspace expertWsp, int index = -1)
        {
            CloseableTabItem applyWorkspace = ApplyWorkspace(workspace, expertWsp.Name, false, index);
            applyWorkspace.IsExpertWorkspace = true;
            applyWorkspace.IsUpToDate = true;

            ExpertWorkspaces.Add(applyWorkspace.ID, expertWsp);

            var mwiWindow = applyWorkspace.Content as MwiWindow;

            if (mwiWindow != null)
            {
                mwiWindow.IsExpertWorkspace = true;
            }
        }

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a pool thread, so the work is run through
        /// Dispatcher.Invoke, which blocks the timer thread until it finishes. A failed backup is
        /// only logged. Cache clearing sits outside the try, so it runs even after a failed save,
        /// and it is given the chart symbols the workspace pool reports as in use.
        /// </summary>
        private void SaveBackupWSPOnTimer(object sender, ElapsedEventArgs elapsedEventArgs)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(new Action(() =>
                    {
                        try
                        {
                            SaveBackupWorkspaces();
                        }
                        catch (Exception e)
                        {
                            _logger.WarnException("Auto saving exception.", e);
                        }
                        var chartsInUse = WorkspacesPool.GetChartSymbolsInUse();
                        Core.DataManager.ClearCache(chartsInUse);
                    }
                ));
                return;
            }

            try
            {
                SaveBackupWorkspaces();
            }
            catch (Exception e)
            {
                _logger.WarnException("Auto saving exception.", e);
            }
            var chartsInUse1 = WorkspacesPool.GetChartSymbolsInUse();
            Core.DataManager.ClearCache(chartsInUse1);
        }

        /// <summary>
        /// Same thread handling as the backup handler, but it saves all workspaces with the true
        /// flag and does not touch the cache. Exceptions are logged as warnings so the timer thread
        /// is not brought down.
        /// </summary>
        private void SaveWSPOnTimer(object sender, ElapsedEventArgs elapsedEventArgs)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(new Action(() =>
                    {
                        try
                        {
                            SaveAllWorkspaces(true);
                        }
                        catch (Exception e)
                        {
                            _logger.WarnException("Auto saving exception.", e);
                        }
                    }
                ));
                return;
            }

            try
            {
                SaveAllWorkspaces(true);
            }
            catch (Exception e)
            {
                _logger.WarnException("Auto saving exception.", e);
            }
        }
    }
}
