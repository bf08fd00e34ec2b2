/*
 * Handles keyboard shortcuts for the main ribbon window and exposes its commands as bindable
 * properties. A key press enters through MainWindow_OnKeyDown, which passes the modifiers, the key
 * and this window to Core.ShortCutManager. The manager raises an action event handled by
 * ShortCutManagerOnOnAction, which drops events meant for other windows and moves the rest onto
 * the UI thread. DoAction then maps each UserActions value to a command property or a helper
 * method. Every command property raises change notification when it gets a different instance. A
 * developer context menu opens only when a specific command-line argument was passed to the
 * process.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Resources;
using System.Windows.Threading;
using Microsoft.Win32;
using LORRIRIA.Auto_Trading_System;
using LORRIRIA.Broker;
using LORRIRIA.EconomicCalendar;
using LORRIRIA.EconomicCalendar.Presentation.View.Windows;
using LORRIRIA.GlobalSettings;
using LORRIRIA.Indicators;
using LORRIRIA.Interfaces;
using LORRIRIA.MwiWindows;
using LORRIRIA.UserServer;
using NLog;
using NLog.Targets;
using NLog.Targets.Wrappers;
using LORRIRIA.Windows;
using System.Windows.Controls.Ribbon;
using System.Windows.Interactivity;

namespace LORRIRIA {
    [Obfuscation(Exclude = true)]
    public partial class MainWindow : RibbonWindow, INotifyPropertyChanged {

        private Stopwatch watch;
        /// <summary>
        /// Backing fields for the command properties below. DoAction calls CanExecute and Execute
        /// on many of them through their properties with no null check. Each command a shortcut can
        /// reach therefore needs to be assigned before that shortcut fires, or the call throws
        /// NullReferenceException.
        /// </summary>
        private ICommand _tabDoubleClickCommand;
        private ICommand _ultimateScannerCommand;
        private ICommand _educationCommand;
        private ICommand _analystOnDemandCommand;
        private ICommand _reorderWindowsCommand;
        private ICommand _selectMwiWindow;
        private ICommand _orderWorkspaceCommand;
        private ICommand _expertWorkspacesCommand;
        private ICommand _uploadExpertWorkspacesCommand;
        private ICommand _cmdNewWorkspace;
        private ICommand _cmdCloseWorkspace;
        private ICommand _cmdLoadWorkspace;
        private ICommand _cmdSaveWorkspace;
        private ICommand _cmdRenameWorkspace;
        private ICommand _cmdSaveAllWorkspace;
        private ICommand _cmdCloseAllWorkspace;
        private ICommand _newChart;
        private ICommand _openChart;
        private ICommand _openCloudChartCommand;
        private ICommand _chartTemplateLayout;
        private ICommand _uploadAllExpertWorkspacesCommand;
        private ICommand _cmdLoadWorkspaceFromCloud;
        private ICommand _cmdSaveAllWorkspaceToCloud;
        private ICommand _performanceSettingsCommand;
        private ICommand _exportWorkspacesCommand;
        private ICommand _releaseNotesCommand;
        private ICommand _cmdSimpleOCO;
        private ICommand _cmdSimpleStopOCO;
        private ICommand _cmdComplexOCO;
        private ICommand _cmdOCOGroups;
        private ICommand _showNewsCommand;
        private ICommand _closeOrdersSettingsCommand;
        private ICommand _stockScannerCommand;
        private ICommand _developersMenuCommand;
        private ICommand _developersFillWithForex;
        private ICommand _downloadsCommand;
        private ICommand _shortCutSettings;
        private ICommand _serverStatusCommand;
        private ICommand _cmdAppLayout;
        private ICommand _tabColorButtonClickCommand;
        private Queue<string> _loadSymbols;
        private bool _isExportAllowed;
        public const string OrderAlphabetically = "Apathetically";
        public const string OrderOpened = "Opened";
        /// <summary>
        /// Shared application core. The code here reads only its ShortCutManager, in
        /// MainWindow_OnKeyDown, so Core has to be set before the window receives key input.
        /// </summary>
        internal Core Core;
        private IAccountInfo _defaultAccount;
        private GradientBrush _brokerConnected;
        private GradientBrush _brokerDisconnected;
        private bool _isDragging;
        private bool _hasNewMessages;
        private bool _wasLoaded;
        private bool _forceDisconnected;
        private bool _orderInfoIsWrapped;
        private System.Timers.Timer _backupSavingTimer;
        private System.Timers.Timer _wspSavingTimer;
        private CloseableTabItem _selectedItem;
        internal ConfirmationPopupViewModel AtsConfirmation;
        private wndReconnecting _reconnectingWindow;
        private wndECEventAlertPopUP _wndECEventAlertPopUP;
        private wndAlertPopUp _wndAlertPop;
        private wndATSPopUp _atsPopUp;
        private wndAtsConfirmationPopup _atsConfirmationView;
        private ObservableCollection<MwiChild> _currentMwiWindows;
        private ObservableCollection<MwiChild> _currentMinMwiWindows;
        private ObservableCollection<ConnectionStatusViewModel> _connections;
        private const string WorkspaceDefaultNamePrefix = "New Workspace";

        /// <summary>
        /// Receives every action the shortcut manager raises, including actions raised for other
        /// invokers. The reference comparison keeps only actions whose Invoker is this exact window
        /// instance. For example, a shortcut pressed in another window that passed itself as
        /// invoker is ignored here, so one key press runs its action once and not once per
        /// listening window.
        /// </summary>
        private void ShortCutManagerOnOnAction(object sender, UserActionArgs args) {
            if (this != args.Invoker)
                return;
            // CheckAccess is true on this window's UI thread, and there the action runs at once.
            // From any other thread, BeginInvoke queues the action on the dispatcher and returns
            // without waiting. The action then runs later, and any exception it throws surfaces on
            // the UI thread, not in the code that raised the event.
            if (Dispatcher.CheckAccess())
                DoAction(args.UserActions);
            else
                Dispatcher.BeginInvoke((Action)(() => DoAction(args.UserActions)));
        }

        /// <summary>
        /// Translates one UserActions value into the matching UI operation. There are two kinds of
        /// case: those that go through a bindable ICommand property, and those that call a helper
        /// method of the window directly. A value with no case here, or with an empty case, is
        /// accepted and does nothing, with no error or feedback.
        /// </summary>
        private void DoAction(UserActions action) {
            switch (action) {
                case UserActions.NewChart:
                    // Command-backed cases ask CanExecute first, so a shortcut can't run a command
                    // whose CanExecute currently returns false. Helper-method cases such as
                    // AddAlertWindow run with no such check.
                    if (NewChart.CanExecute(this))
                        NewChart.Execute(this);
                    break;
                case UserActions.OpenChart:
                    if (OpenChart.CanExecute(this))
                        OpenChart.Execute(this);
                    break;
                case UserActions.OpenChartFromCloud:
                    if (OpenCloudChartCommand.CanExecute(this))
                        OpenCloudChartCommand.Execute(this);
                    break;
                case UserActions.TemplateLayout:
                    if (ChartTemplateLayout.CanExecute(this))
                        ChartTemplateLayout.Execute(this);
                    break;
                case UserActions.GlobalAlertWindow:
                    AddAlertWindow();
                    break;
                case UserActions.MarketWantch:
                    AddMarketWatchWindows();
                    break;
                // Buy and Sell open market orders; the pending-order cases below pass their own
                // type.
                case UserActions.Buy:
                    AddTradeWindow(EOrderType.Market, EOrderSide.Buy);
                    break;
                case UserActions.Sell:
                    AddTradeWindow(EOrderType.Market, EOrderSide.Sell);
                    break;
                // Each entry-order shortcut pairs an order type with a side. For example,
                // EntrySellStop opens a trade window with EOrderType.Stop and EOrderSide.Sell, and
                // EntryBuyLimit opens one with EOrderType.Limit and EOrderSide.Buy.
                case UserActions.EntryBuyLimit:
                    AddTradeWindow(EOrderType.Limit, EOrderSide.Buy);
                    break;
                case UserActions.EntryBuyStop:
                    AddTradeWindow(EOrderType.Stop, EOrderSide.Buy);
                    break;
                case UserActions.EntrySellLimit:
                    AddTradeWindow(EOrderType.Limit, EOrderSide.Sell);
                    break;
                case UserActions.EntrySellStop:
                    AddTradeWindow(EOrderType.Stop, EOrderSide.Sell);
                    break;
                case UserActions.BasketOrders:
                    BasketOrdersExecute();
                    break;
                case UserActions.ClosePositions:
                    ClosePositionsExecute();
                    break;
                case UserActions.SimpleOCO:
                    if (CmdSimpleOCO.CanExecute(this))
                        CmdSimpleOCO.Execute(this);
                    break;
                case UserActions.ComplexOCO:
                    if (CmdComplexOCO.CanExecute(this))
                        CmdComplexOCO.Execute(this);
                    break;
                case UserActions.OrdersInfo:
                    ShowGroupedOrders();
                    break;
                case UserActions.AdvancedMarketRate:
                    ShowAdvancedRateWindow();
                    break;
                // AccountInfo and AccountLogin both lead to the same account login window.
                case UserActions.AccountInfo:
                    ShowAccountLogin();
                    break;
                case UserActions.AccountLogin:
                    ShowAccountLogin();
                    break;
                // The four layout shortcuts share ArrangeWindows and differ only in the ETileType
                // they pass.
                case UserActions.Cascade:
                    ArrangeWindows(ETileType.Cascade);
                    break;
                case UserActions.Horizontal:
                    ArrangeWindows(ETileType.Horizontal);
                    break;
                case UserActions.Vertical:
                    ArrangeWindows(ETileType.Vertical);
                    break;
                case UserActions.Tile:
                    ArrangeWindows(ETileType.Tile);
                    break;
                case UserActions.AddNew:
                    if (CmdNewWorkspace.CanExecute(this))
                        CmdNewWorkspace.Execute(this);
                    break;
                // SaveAsWorkspace has no command of its own; it runs CmdRenameWorkspace, so
                // changing that command also changes what this shortcut does.
                case UserActions.SaveAsWorkspace:
                    if (CmdRenameWorkspace.CanExecute(this))
                        CmdRenameWorkspace.Execute(this);
                    break;
                case UserActions.SaveWorkspace:
                    if (CmdSaveWorkspace.CanExecute(this))
                        CmdSaveWorkspace.Execute(this);
                    break;
                // Unlike SaveAllWorkspaceToCloud below, this case calls ExecuteSaveWspToCloud
                // directly rather than through a command, so no CanExecute check applies.
                case UserActions.SaveWorkspaceToCloud:
                    ExecuteSaveWspToCloud();
                    break;
                case UserActions.OpenWorkspace:
                    if (CmdLoadWorkspace.CanExecute(this))
                        CmdLoadWorkspace.Execute(this);
                    break;
                case UserActions.OpenWorkspaceFromCloud:
                    if (CmdLoadWorkspaceFromCloud.CanExecute(this))
                        CmdLoadWorkspaceFromCloud.Execute(this);
                    break;
                case UserActions.SaveAllWorkspace:
                    if (CmdSaveAllWorkspace.CanExecute(this))
                        CmdSaveAllWorkspace.Execute(this);
                    break;
                case UserActions.SaveAllWorkspaceToCloud:
                    if (CmdSaveAllWorkspaceToCloud.CanExecute(this))
                        CmdSaveAllWorkspaceToCloud.Execute(this);
                    break;
                case UserActions.CloseAllWorkspace:
                    if (CmdCloseAllWorkspace.CanExecute(this))
                        CmdCloseAllWorkspace.Execute(this);
                    break;
                case UserActions.GlobalSettings:
                    ShowGlobalSettings();
                    break;
                case UserActions.Journal:
                    ShowJournal();
                    break;
                case UserActions.NewsWindow:
                    if (ShowNewsCommand.CanExecute(this))
                        ShowNewsCommand.Execute(this);
                    break;
                case UserActions.ApplicationLayout:
                    if (CmdAppLayout.CanExecute(this))
                        CmdAppLayout.Execute(this);
                    break;
                case UserActions.ATSSystems:
                    ShowAtsWindow();
                    break;
                case UserActions.Backtest:
                    ShowBacktest();
                    break;
                case UserActions.NewSellLimitOrderClick:
                    break;
            }
        }

        /// <summary>
        /// Entry point for window key presses. Keyboard.Modifiers is read at the moment of the
        /// event, and the window is passed as invoker, so the resulting action returns to this
        /// window's ShortCutManagerOnOnAction. e.Handled is not set here.
        /// </summary>
        private void MainWindow_OnKeyDown(object sender, KeyEventArgs e) {
            // With Alt held, or for F10, WPF reports Key.System and puts the real key in
            // SystemKey. For Alt+N, e.Key is System and e.SystemKey is N, so the SystemKey branch
            // sends Alt with N instead of the placeholder System key.
            if (e.Key != Key.System)
                Core.ShortCutManager.DoAction(Keyboard.Modifiers, e.Key, this);
            else
                Core.ShortCutManager.DoAction(Keyboard.Modifiers, e.SystemKey, this);
        }

        /// <summary>
        /// Each command property follows the same pattern. Assigning the instance already stored
        /// returns early and raises no notification. Assigning a different instance, including
        /// null, stores it and calls OnPropertyChanged, so bound ribbon controls switch to the new
        /// command.
        /// </summary>
        public ICommand StockScannerCommand {
            get { return _stockScannerCommand; }
            set {
                if (Equals(value, _stockScannerCommand))
                    return;
                _stockScannerCommand = value;
                OnPropertyChanged();
            }
        }

        public ICommand TabDoubleClickCommand {
            get { return _tabDoubleClickCommand; }
            set {
                if (Equals(value, _tabDoubleClickCommand))
                    return;
                _tabDoubleClickCommand = value;
                OnPropertyChanged();
            }
        }

        public ICommand TabColorButtonClickCommand
        {
            get { return _tabColorButtonClickCommand; }
            set
            {
                if (Equals(value, _tabColorButtonClickCommand))
                    return;
                _tabColorButtonClickCommand = value;
                OnPropertyChanged();
            }
        }

        public ICommand UltimateScannerCommand {
            get { return _ultimateScannerCommand; }
            set {
                if (Equals(value, _ultimateScannerCommand))
                    return;
                _ultimateScannerCommand = value;
                OnPropertyChanged();
            }
        }

        public ICommand PerformanceSettingsCommand {
            get { return _performanceSettingsCommand; }
            set {
                if (Equals(value, _performanceSettingsCommand))
                    return;
                _performanceSettingsCommand = value;
                OnPropertyChanged();
            }
        }

        public ICommand ExportWorkspacesCommand {
            get { return _exportWorkspacesCommand; }
            set {
                if (Equals(value, _exportWorkspacesCommand))
                    return;
                _exportWorkspacesCommand = value;
                OnPropertyChanged();
            }
        }

        public ICommand CloseOrdersSettingsCommand {
            get { return _closeOrdersSettingsCommand; }
            set {
                if (Equals(value, _closeOrdersSettingsCommand))
                    return;
                _closeOrdersSettingsCommand = value;
                OnPropertyChanged();
            }
        }

        public ICommand EducationCommand {
            get { return _educationCommand; }
            set {
                if (Equals(value, _educationCommand))
                    return;
                _educationCommand = value;
                OnPropertyChanged();
            }
        }

        public ICommand ReleaseNotesCommand {
            get { return _releaseNotesCommand; }
            set {
                if (Equals(value, _releaseNotesCommand))
                    return;
                _releaseNotesCommand = value;
                OnPropertyChanged();
            }
        }

        public ICommand AnalystOnDemandCommand {
            get { return _analystOnDemandCommand; }
            set {
                if (Equals(value, _analystOnDemandCommand))
                    return;
                _analystOnDemandCommand = value;
                OnPropertyChanged();
            }
        }

        public ICommand DownloadsCommand {
            get { return _downloadsCommand; }
            set {
                if (Equals(value, _downloadsCommand))
                    return;
                _downloadsCommand = value;
                OnPropertyChanged();
            }
        }

        public ICommand UploadExpertWorkspacesCommand {
            get { return _uploadExpertWorkspacesCommand; }
            set {
                if (Equals(value, _uploadExpertWorkspacesCommand))
                    return;
                _uploadExpertWorkspacesCommand = value;
                OnPropertyChanged();
            }
        }

        public ICommand UploadAllExpertWorkspacesCommand {
            get { return _uploadAllExpertWorkspacesCommand; }
            set {
                if (Equals(value, _uploadAllExpertWorkspacesCommand))
                    return;
                _uploadAllExpertWorkspacesCommand = value;
                OnPropertyChanged();
            }
        }

        public ICommand ExpertWorkspacesCommand {
            get { return _expertWorkspacesCommand; }
            set {
                if (Equals(value, _expertWorkspacesCommand))
                    return;
                _expertWorkspacesCommand = value;
                OnPropertyChanged();
            }
        }

        public ICommand ReorderWindowsCommand {
            get { return _reorderWindowsCommand; }
            set {
                if (Equals(value, _reorderWindowsCommand))
                    return;
                _reorderWindowsCommand = value;
                OnPropertyChanged();
            }
        }

        public ICommand SelectMwiWindow {
            get { return _selectMwiWindow; }
            set {
                if (Equals(value, _selectMwiWindow))
                    return;
                _selectMwiWindow = value;
                OnPropertyChanged();
            }
        }

        public ICommand OrderWorkspaceCommand {
            get { return _orderWorkspaceCommand; }
            set {
                if (Equals(value, _orderWorkspaceCommand))
                    return;
                _orderWorkspaceCommand = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Run by the SimpleOCO shortcut in DoAction, after its CanExecute check.
        /// </summary>
        public ICommand CmdSimpleOCO {
            get { return _cmdSimpleOCO; }
            set {
                if (Equals(value, _cmdSimpleOCO))
                    return;
                _cmdSimpleOCO = value;
                OnPropertyChanged();
            }
        }

        public ICommand CmdSimpleStopOCO {
            get { return _cmdSimpleStopOCO; }
            set {
                if (Equals(value, _cmdSimpleStopOCO))
                    return;
                _cmdSimpleStopOCO = value;
                OnPropertyChanged();
            }
        }

        public ICommand CmdComplexOCO {
            get { return _cmdComplexOCO; }
            set {
                if (Equals(value, _cmdComplexOCO))
                    return;
                _cmdComplexOCO = value;
                OnPropertyChanged();
            }
        }

        public ICommand CmdOCOGroups {
            get { return _cmdOCOGroups; }
            set {
                if (Equals(value, _cmdOCOGroups))
                    return;
                _cmdOCOGroups = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Run by the NewsWindow shortcut in DoAction, after its CanExecute check.
        /// </summary>
        public ICommand ShowNewsCommand {
            get { return _showNewsCommand; }
            set {
                if (Equals(value, _showNewsCommand))
                    return;
                _showNewsCommand = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Run by the ApplicationLayout shortcut in DoAction.
        /// </summary>
        public ICommand CmdAppLayout {
            get { return _cmdAppLayout; }
            set {
                if (Equals(value, _cmdAppLayout))
                    return;
                _cmdAppLayout = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Run by the AddNew shortcut in DoAction.
        /// </summary>
        public ICommand CmdNewWorkspace {
            get { return _cmdNewWorkspace; }
            set {
                if (Equals(value, _cmdNewWorkspace))
                    return;
                _cmdNewWorkspace = value;
                OnPropertyChanged();
            }
        }

        public ICommand CmdCloseWorkspace {
            get { return _cmdCloseWorkspace; }
            set {
                if (Equals(value, _cmdCloseWorkspace))
                    return;
                _cmdCloseWorkspace = value;
                OnPropertyChanged();
            }
        }

        public ICommand CmdLoadWorkspace {
            get { return _cmdLoadWorkspace; }
            set {
                if (Equals(value, _cmdLoadWorkspace))
                    return;
                _cmdLoadWorkspace = value;
                OnPropertyChanged();
            }
        }

        public ICommand CmdLoadWorkspaceFromCloud {
            get { return _cmdLoadWorkspaceFromCloud; }
            set {
                if (Equals(value, _cmdLoadWorkspaceFromCloud))
                    return;
                _cmdLoadWorkspaceFromCloud = value;
                OnPropertyChanged();
            }
        }

        public ICommand CmdSaveWorkspace {
            get { return _cmdSaveWorkspace; }
            set {
                if (Equals(value, _cmdSaveWorkspace))
                    return;
                _cmdSaveWorkspace = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Serves the SaveAsWorkspace shortcut in DoAction as well as its own bindings.
        /// </summary>
        public ICommand CmdRenameWorkspace {
            get { return _cmdRenameWorkspace; }
            set {
                if (Equals(value, _cmdRenameWorkspace))
                    return;
                _cmdRenameWorkspace = value;
                OnPropertyChanged();
            }
        }

        public ICommand CmdSaveAllWorkspace {
            get { return _cmdSaveAllWorkspace; }
            set {
                if (Equals(value, _cmdSaveAllWorkspace))
                    return;
                _cmdSaveAllWorkspace = value;
                OnPropertyChanged();
            }
        }

        public ICommand CmdSaveAllWorkspaceToCloud {
            get { return _cmdSaveAllWorkspaceToCloud; }
            set {
                if (Equals(value, _cmdSaveAllWorkspaceToCloud))
                    return;
                _cmdSaveAllWorkspaceToCloud = value;
                OnPropertyChanged();
            }
        }

        public ICommand CmdCloseAllWorkspace {
            get { return _cmdCloseAllWorkspace; }
            set {
                if (Equals(value, _cmdCloseAllWorkspace))
                    return;
                _cmdCloseAllWorkspace = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Run by the NewChart shortcut in DoAction. It receives this window as both the CanExecute
        /// and the Execute parameter.
        /// </summary>
        public ICommand NewChart {
            get { return _newChart; }
            set {
                if (Equals(value, _newChart))
                    return;
                _newChart = value;
                OnPropertyChanged();
            }
        }

        public ICommand OpenChart {
            get { return _openChart; }
            set {
                if (Equals(value, _openChart))
                    return;
                _openChart = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Run by the OpenChartFromCloud shortcut in DoAction.
        /// </summary>
        public ICommand OpenCloudChartCommand {
            get { return _openCloudChartCommand; }
            set {
                if (Equals(value, _openCloudChartCommand))
                    return;
                _openCloudChartCommand = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Run by the TemplateLayout shortcut in DoAction.
        /// </summary>
        public ICommand ChartTemplateLayout {
            get { return _chartTemplateLayout; }
            set {
                if (Equals(value, _chartTemplateLayout))
                    return;
                _chartTemplateLayout = value;
                OnPropertyChanged();
            }
        }

        public ICommand DevelopersMenuCommand {
            get { return _developersMenuCommand; }
            set {
                if (Equals(value, _developersMenuCommand))
                    return;
                _developersMenuCommand = value;
                OnPropertyChanged();
            }
        }

        public ICommand ShortCutSettings {
            get { return _shortCutSettings; }
            set {
                if (Equals(value, _shortCutSettings))
                    return;
                _shortCutSettings = value;
                OnPropertyChanged();
            }
        }

        public ICommand ServerStatusCommand {
            get { return _serverStatusCommand; }
            set {
                if (Equals(value, _serverStatusCommand))
                    return;
                _serverStatusCommand = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Opens the DevelopersMenu context menu, but only when the process was started with the
        /// SHOW_DEVELOPER_MENU argument; otherwise it returns and nothing is shown. The parameter o
        /// is not read.
        /// </summary>
        private void DevelopersMenu_ExecuteCallback(object o) {
            bool showDeveloperMenu = false;
            try {
                // string.Equals with two strings is an ordinal, case-sensitive comparison against
                // each whole argument. For example, "SHOW_DEVELOPER_MENU" matches, while
                // "show_developer_menu" or "/SHOW_DEVELOPER_MENU" do not. GetCommandLineArgs also
                // lists the program path first, which never matches. If reading the arguments
                // throws, the catch leaves the flag false and the menu stays hidden.
                showDeveloperMenu = Environment.GetCommandLineArgs().Any(s => string.Equals(s, @"SHOW_DEVELOPER_MENU"));
            } catch { }
            if (!showDeveloperMenu)
                return;

            // FindResource looks up the key from this window outward to the application resources.
            // The direct cast requires the resource to be a ContextMenu.
            var ctxMenu = (System.Windows.Controls.ContextMenu)FindResource("DevelopersMenu");
            if (ctxMenu == null)
                return;

            // A context menu lives in its own popup tree and does not inherit the window's
            // DataContext. Setting it to this window lets the menu items bind to the window's
            // command properties.
            ctxMenu.DataContext = this;
            // Setting IsOpen shows the menu at once. No PlacementTarget or Placement is set here,
            // so it uses ContextMenu's default placement, which is at the mouse pointer.
            ctxMenu.IsOpen = true;
        }
    }
}
