/*
 * Builds, restores and saves the main window's workspace tabs, and opens the alert pop-ups and
 * docked tool windows placed inside them. LoadDefaultWsp creates built-in Stocks, Forex and
 * Trading tabs depending on which data feeds exist. LoadWorkspaces and LoadWorkspaceFromCloud
 * rebuild tabs from saved items on the UI thread, fall back to the defaults when no tab results,
 * and then select a tab and report it to WorkspacesPool. SaveAllWorkspaces, GetAllWorkspaces and
 * SaveBackupWorkspaces turn each tab into a WorkspaceSaveItem through CreateWorkspaceSaveItem. The
 * Show helpers add each tool window as an attached child of CurrentMwiParent after a duplicate
 * check.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Controls.Ribbon;
using LORRIRIA.Broker;
using LORRIRIA.Chart;
using LORRIRIA.Chart.Alerts;
using LORRIRIA.Custom_Controls;
using LORRIRIA.EconomicCalendar.Presentation.View.UserControls;
using LORRIRIA.Interfaces;
using LORRIRIA.Interfaces.EconomicCalendar;
using LORRIRIA.MwiWindows;
using LORRIRIA.Properties;
using LORRIRIA.SettingsManagers;
using LORRIRIA.Windows;
using ucOrders = LORRIRIA.Custom_Controls.ucOrders;

namespace LORRIRIA
{
    public partial class MainWindow : RibbonWindow, INotifyPropertyChanged
    {
        private void LoadDefaultWsp()
        {
            // Runs the whole setup synchronously on the dispatcher, so callers on worker threads
            // block until every default tab has been built and arranged.
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                WindowState = WindowState.Maximized;
                this.Core.MarketRatesManager.ResetMarketRatesWatch(MarketRatesManager.DefaultWorkspaceSymbols);

                #region Load Stocks Workspace

                // The Stocks tab depends on the additional feed. It is selected only when no main
                // feed exists; otherwise the Forex tab built next takes the selection.
                var canAddStocks = this.Core.DataManager.GetAdditionalFeed() != null;
                if (canAddStocks)
                {
                    var wsp = AddNewWorkspace("STOCKS");
                    // Layout is refreshed after the tab is added so that CurrentMwiParent refers
                    // to the new tab's container before charts are placed in it.
                    TbWorkspaces.UpdateLayout();

                    AddDefaultStockChart("FB");
                    AddDefaultStockChart("AAPL");
                    AddDefaultStockChart("GOOGL");
                    AddMarketWatchWindows();

                    // Tiling happens after all children are added, and the pool is told about the
                    // tab only once its layout is final.
                    CurrentMwiParent.Arrange(ETileType.Tile);
                    TbWorkspaces.UpdateLayout();
                    WorkspacesPool.TabAdded(wsp);

                    if (this.Core.DataManager.GetFeed() == null)
                        TbWorkspaces.SelectedItem = wsp;
                }

                #endregion

                #region Load Forex Workspace

                // Built only when the main feed exists. Because it is selected unconditionally, it
                // wins the selection over Stocks when both feeds are present.
                var canAddForex = this.Core.DataManager.GetFeed() != null;
                if (canAddForex)
                {
                    var wsp = AddNewWorkspace("FOREX");
                    TbWorkspaces.UpdateLayout();

                    AddDefaultForexChart("EUR/USD");
                    AddDefaultForexChart("USD/JPY");
                    AddDefaultForexChart("GBP/USD");
                    AddDefaultForexChart("USD/CHF");

                    CurrentMwiParent.Arrange(ETileType.Tile);
                    UpdateLayout();
                    WorkspacesPool.TabAdded(wsp);
                    TbWorkspaces.SelectedItem = wsp;
                }

                #endregion

                #region Login to broker if available

                // Auto-login runs only when the broker is not connected and no account is already
                // active, so the user's own active session is never replaced.
                if (!Core.Broker.CurrentBroker.IsConnected)
                {
                    var isAnyAccountActive = this.Core.Broker.CurrentBroker.Accounts.Any(p => p.IsActive);
                    if (!isAnyAccountActive)
                    {
                        foreach (var account in
                            this.Core.Broker.CurrentBroker.Accounts)
                        {
                            // The forex demo account becomes the default connection whenever the
                            // forex feed is in use.
                            if (account.BrokerName == Broker.Broker.FOREX_DEMO_BROKER && this.Core.DataManager.UseForexFeed)
                            {
                                this.Core.Broker.CurrentBroker.Login(account);
                                this.Core.Broker.CurrentBroker.SetDefaultConnection(account);
                            }
                            if (account.BrokerName == Broker.Broker.STOCKS_DEMO_BROKER && this.Core.DataManager.UseStockFeed)
                            {
                                this.Core.Broker.CurrentBroker.Login(account);
                                // The stocks demo account is made default only when the forex feed
                                // is off. With both feeds on, both accounts log in and forex stays
                                // the default.
                                if (!this.Core.DataManager.UseForexFeed)
                                    this.Core.Broker.CurrentBroker.SetDefaultConnection(account);
                            }
                        }
                    }
                }

                #endregion

                #region Trading Tab

                // The Trading tab is always added, whatever the feeds, and -1 is passed as the
                // second argument of AddNewWorkspace.
                var tradeWsp = AddNewWorkspace("Trading", -1);
                TbWorkspaces.UpdateLayout();

                // Each Show helper skips itself when a matching window already exists, so
                // rerunning this setup does not stack duplicates.
                ShowAdvancedRateWindow();
                ShowAccountInfo();
                ShowPendingOrders();
                ShowGroupedOrders();

                CurrentMwiParent.Arrange(ETileType.Tile);
                UpdateLayout();
                WorkspacesPool.TabAdded(tradeWsp);
                UpdateLayout();

                #endregion

                // The tutorials page is opened last so that it becomes the final child. If that
                // child hosts a web browser, it is centred, e.g. a 600-wide child in a 1600-wide
                // parent gets Left = (1600 - 600) / 2 = 500.
                OpenTutorialsPage();
                var focusChild = CurrentMwiParent.Children.Last();
                if (focusChild != null)
                    if (focusChild.Content is WebkitBrowser.ucWebBrowser)
                    {
                        CurrentMwiParent.SetLeft(focusChild, (CurrentMwiParent.ActualWidth - focusChild.ActualWidth) / 2);
                        CurrentMwiParent.SetTop(focusChild, (CurrentMwiParent.ActualHeight - focusChild.ActualHeight) / 2);
                    }
            }));
        }

        private void AddDefaultStockChart(string symbol)
        {
            // 500 one-minute bars. The tab title has the form "FB - 1 - Minute", because the enum
            // formats as its name.
            const int limit = 500;
            var chSel = new ChartSelection {Symbol = symbol, BarsAmount = limit, Periodicity = EPeriodicity.Minute, Interval = 1};

            var ch = new ucChart(Core, chSel, null);
            Core.MainWindow.AddChart(ch, string.Format("{0} - {1} - {2}", chSel.Symbol, chSel.Interval, chSel.Periodicity));
        }

        private void AddDefaultForexChart(string symbol)
        {
            const int limit = 500;
            // 500 bars at a 30-unit hourly interval, titled like "EUR/USD - 30 - Hour".
            var chSel = new ChartSelection {Symbol = symbol, BarsAmount = limit, Periodicity = EPeriodicity.Hour, Interval = 30};
            var ch = new ucChart(Core, chSel, null);
            Core.MainWindow.AddChart(ch, string.Format("{0} - {1} - {2}", chSel.Symbol, chSel.Interval, chSel.Periodicity));
        }

        private int GetWorkspaceTabCount()
        {
            // Reads the tab count directly on the UI thread and otherwise marshals the read
            // through a synchronous Invoke, since TbWorkspaces belongs to the dispatcher thread.
            if (Dispatcher.CheckAccess())
                return TbWorkspaces.Items.Count;
            return (int)Dispatcher.Invoke(DispatcherPriority.Normal, new Func<int>(() => TbWorkspaces.Items.Count));
        }

        /// <summary>
        /// Applies a single workspace with false as the third ApplyWorkspace argument, then follows
        /// the same fallback and selection steps as LoadWorkspaces.
        /// </summary>
        private void LoadWorkspaceFromCloud(WorkspaceSaveItem workspace, string name)
        {
            if (Dispatcher.CheckAccess())
            {
                ApplyWorkspace(workspace, name, false);
            }
            else
            {
                Dispatcher.Invoke(new Action(() =>
                {
                    ApplyWorkspace(workspace, name, false);
                }));
            }

            // Nothing assigns selectedIndex before the check below, so whenever tabs exist the
            // last tab ends up selected.
            int? selectedIndex = null;
            if (GetWorkspaceTabCount() == 0)
            {
                // If applying produced no tab, the built-in default layout is loaded so the window
                // never stays empty.
                LoadDefaultWsp();
            }

            var tabCount = GetWorkspaceTabCount();
            if (!selectedIndex.HasValue && tabCount > 0)
            {
                selectedIndex = tabCount - 1;
            }

            if (Dispatcher.CheckAccess())
            {
                if (selectedIndex.HasValue)
                {
                    TbWorkspaces.SelectedIndex = selectedIndex.Value;
                }
            }
            else
            {
                Dispatcher.Invoke(new Action(() =>
                {
                    if (selectedIndex.HasValue)
                    {
                        TbWorkspaces.SelectedIndex = selectedIndex.Value;
                    }
                }));
            }
            // WorkspacesPool is told which tab is active after the index change, using the tab's
            // ID.
            if (SelectedItem != null)
                WorkspacesPool.SelectedTabChanged(SelectedItem.ID);
        }

        /// <summary>
        /// Loads every existing file path, orders the results by their saved Index, applies them as
        /// tabs, and selects either the last active workspace or the last tab.
        /// </summary>
        private void LoadWorkspaces(IEnumerable<string> workspaces, bool considerLastActiveWorkspace)
        {
            var wspManager = this.Core.WorkspaceManager;
            // Keyed by the loaded item and mapped back to its file path, because the sort below
            // needs the item's Index while ApplyWorkspace needs the file name.
            Dictionary<WorkspaceSaveItem, string> wrkspaces = new Dictionary<WorkspaceSaveItem, string>();

            foreach (var filePath in workspaces)
            {
                // Empty paths and paths whose file no longer exists are skipped quietly, and so
                // are files the manager fails to turn into an item.
                if (string.IsNullOrEmpty(filePath))
                    continue;
                if (!File.Exists(filePath))
                    continue;

                WorkspaceSaveItem workspace = null;
                if (this.Dispatcher.CheckAccess())
                {
                    // Deserialisation is run on the UI thread, either directly or through Invoke.
                    workspace = wspManager.LoadWorkspace(filePath);
                }
                else
                {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        workspace = wspManager.LoadWorkspace(filePath);
                    }));
                }
                if (workspace != null)
                {
                    wrkspaces.Add(workspace, filePath);
                }

            }
            var lst = wrkspaces.ToList();
            // Sorting by the Index stored at save time restores the saved tab order. For example,
            // items saved with Index 2, 0 and 1 are applied as 0, 1, 2.
            lst.Sort((a, b) => { return a.Key.Index.CompareTo(b.Key.Index); });

            int? selectedIndex = null;
            foreach (var item in lst)
            {
                if (item.Key == null || string.IsNullOrEmpty(item.Value))
                    continue;

                // The tab name is the file name without its extension, so a file "FOREX" plus the
                // workspace extension becomes a tab named "FOREX".
                var name = Path.GetFileNameWithoutExtension(item.Value);

                if (Dispatcher.CheckAccess())
                {
                    // The third argument is true for the first tab created, or when only one path
                    // was passed in.
                    ApplyWorkspace(item.Key, name, TbWorkspaces.Items.Count == 0 || workspaces.Count() == 1);
                }
                else
                {
                    Dispatcher.Invoke(new Action(() =>
                    {
                        ApplyWorkspace(item.Key, name, TbWorkspaces.Items.Count == 0 || workspaces.Count() == 1);
                    }));
                }

                // Assumes ApplyWorkspace appends one tab at the end: the last active workspace's
                // index is taken as the current count minus one.
                if (considerLastActiveWorkspace && item.Value.Equals(Settings.Default.LastActiveWorkspace))
                {
                    selectedIndex = GetWorkspaceTabCount() - 1;
                }
            }

            // No tab after loading, e.g. when every file was missing, falls back to the built-in
            // defaults.
            if (GetWorkspaceTabCount() == 0)
            {
                LoadDefaultWsp();
            }

            var tabCount = GetWorkspaceTabCount();
            // Without a matching last active workspace, the last tab is selected.
            if (!selectedIndex.HasValue && tabCount > 0)
            {
                selectedIndex = tabCount - 1;
            }

            if (Dispatcher.CheckAccess())
            {
                if (selectedIndex.HasValue)
                {
                    TbWorkspaces.SelectedIndex = selectedIndex.Value;
                }
            }
            else
            {
                Dispatcher.Invoke(new Action(() =>
                {
                    if (selectedIndex.HasValue)
                    {
                        TbWorkspaces.SelectedIndex = selectedIndex.Value;
                    }
                }));
            }
            if (SelectedItem != null)
                WorkspacesPool.SelectedTabChanged(SelectedItem.ID);
        }

        #region Alerts

        /// <summary>
        /// Record all user's alerts and focus on Alert Pop Up Window
        /// </summary>
        /// <param name="alert"> Send alert for record</param>
        public void AddAlertToList(Alert alert, Guid guid)
        {
            // Queued asynchronously, so the caller returns at once and the alert is recorded and
            // shown later on the UI thread.
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                this.Core.AlertManager.AddAlertToHistory(alert);
                _wndAlertPop.AddNewAlert(alert, guid);
                // The pop-up is shown and focused only when hidden. Later alerts are added to the
                // already open window without taking focus again.
                if (!_wndAlertPop.IsVisible)
                {
                    _wndAlertPop.Show();
                    _wndAlertPop.Focus();
                }
            }));
        }

        /// <summary>
        /// Queues an economic calendar event into its pop-up on the UI thread, showing and focusing
        /// the pop-up only when it is hidden.
        /// </summary>
        public void AddECEventNotification(ECEventAlert eventAlert)
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                _wndECEventAlertPopUP.AddNewAlert(eventAlert);
                if (!_wndECEventAlertPopUP.IsVisible)
                {
                    _wndECEventAlertPopUP.Show();
                    _wndECEventAlertPopUP.Focus();
                }
            }));
        }

        /// <summary>
        /// Update status of an alert
        /// </summary>
        /// <param name="alert">alert to get update</param>
        /// <param name="res">status of an alert</param>
        public void UpdateAlertActionDescription(Alert alert, string res, Guid guid)
        {
            // Unlike AddAlertToList, this update is synchronous. Off the UI thread the caller
            // waits until the pop-up has been updated.
            if (Dispatcher.CheckAccess())
            {
                _wndAlertPop.UpdateAlert(alert, res, guid);
            }
            else
                Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                {
                    _wndAlertPop.UpdateAlert(alert, res, guid);
                }));
        }
        public void ManageEmails()
        {
            // Opens a modal dialog centred on the main window and returns only after it closes.
            var wnd = new wndAddEmail
                          {
                              Owner = this,
                              WindowStartupLocation = WindowStartupLocation.CenterOwner,
                          };
            wnd.ShowDialog();
        }
        /// <summary>
        /// Reports whether any running process name starts with "PrcKill". If the process list
        /// cannot be read, it returns false instead of throwing.
        /// </summary>
        private bool IsProcessKillRuning()
        {
            try
            {
                return Process.GetProcesses().ToList().Any(p => p.ProcessName.StartsWith("PrcKill", StringComparison.InvariantCulture));
            }
            catch (Exception)
            {
                return false;
            }
        }


        /// <summary>
        /// Returns tab headers in tab order, leaving out expert workspaces and tabs with a null
        /// header. A repeated header is listed once.
        /// </summary>
        internal List<string> GetAllWorkspacesNames()
        {
            var tabs = TbWorkspaces.Items.OfType<CloseableTabItem>().ToList();
            List<string> names = new List<string>();
            foreach (var tabItem in tabs)
            {
                if (!tabItem.IsExpertWorkspace)
                {
                    var name = tabItem.Header?.ToString();
                    if (name != null)
                        if (!names.Contains(name))
                        {
                            names.Add(name);
                        }
                }
            }
            return names;
        }

        /// <summary>
        /// Builds a save item for every non-expert tab, keyed by header text. When headers repeat,
        /// the first tab keeps the entry.
        /// </summary>
        internal Dictionary<string, WorkspaceSaveItem> GetAllWorkspaces()
        {
            var tabs = TbWorkspaces.Items.OfType<CloseableTabItem>().ToList();
            Dictionary<string, WorkspaceSaveItem> result = new Dictionary<string, WorkspaceSaveItem>();
            var index = 0;
            foreach (var tabItem in tabs)
            {
                if (tabItem.IsExpertWorkspace)
                    continue;
                WorkspaceSaveItem wsp;
                try
                {
                    wsp = CreateWorkspaceSaveItem(tabItem.Content as MwiWindow, tabItem.ID);
                    // The index advances only when an item is built, so saved indices stay
                    // consecutive even after a failed tab. For example, tabs A, B (fails), C get 0
                    // and 1.
                    wsp.Index = index++;
                }
                catch (Exception ex)
                {
                    _logger.Error("Failed to create save wsp item :" + ex.Message, ex);
                    continue;
                }

                var name = tabItem.Header?.ToString();
                if (!result.ContainsKey(name))
                {
                    result.Add(name, wsp);
                }
            }

            return result;
        }

        /// <summary>
        /// Writes each non-expert tab to the last-workspaces directory. With autoSaving the files
        /// are written on a pool thread and the active tab is not recorded.
        /// </summary>
        private void SaveAllWorkspaces(bool autoSaving = false)
        {
            try
            {
                // The directory is cleared first so that tabs closed since the last save leave no
                // stale files. A failure here is logged and saving continues.
                var files = Directory.GetFiles(LORRIRIA.Core.LastWorkspaceDirectory).Where(File.Exists).ToList();
                foreach (var file in files)
                {
                    File.Delete(file);
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Failed to clear Last workspaces directory.", ex);
            }
            List<CloseableTabItem> tabs = TbWorkspaces.Items.OfType<CloseableTabItem>().ToList();
            // Reset before the loop and set again only for the selected tab on a manual save. An
            // auto-save therefore persists it as empty.
            Settings.Default.LastActiveWorkspace = string.Empty;

            Dictionary<string, WorkspaceSaveItem> wsps = new Dictionary<string, WorkspaceSaveItem>();
            var index = 0;
            foreach (var tabItem in tabs)
            {
                if (tabItem.IsExpertWorkspace)
                    continue;
                WorkspaceSaveItem item;
                try
                {
                    // Save items are built here on the calling thread because
                    // CreateWorkspaceSaveItem reads window and tab properties owned by the
                    // dispatcher.
                    item = CreateWorkspaceSaveItem(tabItem.Content as MwiWindow, tabItem.ID);
                    item.Index = index++;
                }
                catch (Exception ex)
                {
                    _logger.Error("Failed to create save wsp item :" + ex.Message, ex);
                    continue;
                }

                // The file name is the tab header plus the workspace extension, so tabs with equal
                // headers map to one path and only the first is kept.
                var filePath = Path.Combine(LORRIRIA.Core.LastWorkspaceDirectory, tabItem.Header + WorkspaceSettingsManager.WorkspaceExtension);

                if (!wsps.ContainsKey(filePath))
                {
                    wsps.Add(filePath, item);
                }

                if (tabItem.IsSelected && !autoSaving)
                {
                    Settings.Default.LastActiveWorkspace = filePath;
                }

                if (!autoSaving)
                {
                    // A manual save writes each file at once, in this loop, on the calling thread.
                    this.Core.WorkspaceManager.SaveWorkspace(item, filePath);
                }
            }

            if (autoSaving)
            {
                // Only the writing is moved off the UI thread; the items were already captured
                // above. The loop stops early if the window starts closing, and each failed file
                // is logged without stopping the rest.
                ThreadPool.QueueUserWorkItem(new WaitCallback((state) =>
                                                      {
                                                          foreach (var wsp in wsps.ToList())
                                                          {
                                                              if (this.IsClosing)
                                                                  return;
                                                              try
                                                              {
                                                                  this.Core.WorkspaceManager.SaveWorkspace(wsp.Value, wsp.Key);
                                                              }
                                                              catch (Exception ex)
                                                              {
                                                                  _logger.Error("Failed to AUTO SAVE WSP:" + ex.Message, ex);
                                                              }
                                                          }
                                                      }));
            }
            // Settings are saved at once, even while an auto-save's files are still being written
            // in the background.
            Settings.Default.Save();
        }

        /// <summary>
        /// Captures the tab's MWI layout from WorkspacesPool by ID, together with the main window's
        /// position, size, restore size and state. The tab colour falls back to Transparent when no
        /// tab has the ID.
        /// </summary>
        private WorkspaceSaveItem CreateWorkspaceSaveItem(MwiWindow window, Guid id)
        {
            var tabItem =
                TbWorkspaces.Items.OfType<CloseableTabItem>().ToList().FirstOrDefault(p => p.ID == id);
            return new WorkspaceSaveItem
                                        {
                                            MwiWindowState = WorkspacesPool.GetWorkspaceSaveStateItem(id),
                                            Position = new Point(this.Left, this.Top),
                                            Size = new Size(this.ActualWidth, this.ActualHeight),
                                            RestoreSize = new Size(this.RestoreBounds.Width, this.RestoreBounds.Height),
                                            State = WindowState,
                                            TabColor = tabItem != null ? tabItem.TabBackground : System.Windows.Media.Colors.Transparent
                                        };
        }

        /// <summary>
        /// Writes a timestamped snapshot of every tab, expert workspaces included, into a new
        /// backup folder, then prunes the oldest backup folder.
        /// </summary>
        private void SaveBackupWorkspaces()
        {
            List<CloseableTabItem> tabs = TbWorkspaces.Items.OfType<CloseableTabItem>().ToList();
            Dictionary<string, WorkspaceSaveItem> wsps = new Dictionary<string, WorkspaceSaveItem>();

            // The folder name is built from the local time with the pattern "MM.dd.yy H-mm-ss",
            // one folder per call.
            var dirName = Path.Combine(LORRIRIA.Core.BackupWorkspaceDirectory, DateTime.Now.ToString("MM.dd.yy H-mm-ss"));
            try
            {
                Directory.CreateDirectory(dirName);
            }
            catch (Exception ex)
            {
                _logger.Error("Failed to create WSPATS directory " + dirName + ":" + ex.Message, ex);
                try
                {
                    // If the timestamped folder cannot be created, a GUID-named folder is tried.
                    // If that fails too, nothing is backed up.
                    dirName = Path.Combine(LORRIRIA.Core.BackupWorkspaceDirectory, Guid.NewGuid().ToString());
                    Directory.CreateDirectory(dirName);
                }
                catch (Exception ex2)
                {
                    _logger.Error("Failed to create WSPATS directory SECOND TIME" + dirName + ":" + ex2.Message, ex2);
                    return;
                }

            }

            var index = 0;
            foreach (var parent in tabs)
            {
                WorkspaceSaveItem wsp;
                try
                {
                    wsp = CreateWorkspaceSaveItem(parent.Content as MwiWindow, parent.ID);
                    wsp.Index = index++;
                }
                catch (Exception ex)
                {
                    _logger.Error("Failed to create save wsp item :" + ex.Message, ex);
                    continue;
                }
                // Looks the tab up again by equality to take its header for the file name. Headers
                // that repeat keep only the first snapshot.
                var tab = TbWorkspaces.Items.OfType<CloseableTabItem>().FirstOrDefault(p => p.Equals(parent));
                var backupPath = Path.Combine(dirName, tab != null ? tab.Header + WorkspaceSettingsManager.WorkspaceExtension : string.Empty);
                if (tab != null && !wsps.ContainsKey(backupPath))
                    wsps.Add(backupPath, wsp);
            }

            // Both the writing and the pruning run on a pool thread. Closing the window stops the
            // writes but skips the pruning as well.
            ThreadPool.QueueUserWorkItem(new WaitCallback((state) =>
                                                      {
                                                          foreach (var wsp in wsps)
                                                          {
                                                              if (this.IsClosing)
                                                                  return;
                                                              try
                                                              {
                                                                  this.Core.WorkspaceManager.SaveWorkspace(wsp.Value, wsp.Key);
                                                              }
                                                              catch (Exception ex)
                                                              {
                                                                  _logger.Error("Failed to AUTO SAVE WSP:" + ex.Message, ex);
                                                              }
                                                          }

                                                          try
                                                          {
                                                              var dirs = new List<DirectoryInfo>();
                                                              var doneDirboxes = Directory.GetDirectories(LORRIRIA.Core.BackupWorkspaceDirectory);

                                                              // Pruning starts at 15 folders and removes only the
                                                              // one with the oldest creation time. For example, 15
                                                              // folders become 14, and a count that had grown to
                                                              // 20 drops by just one per call.
                                                              if (doneDirboxes.Length < 15)
                                                                  return;

                                                              foreach (var dir in doneDirboxes)
                                                              {
                                                                  dirs.Add(new DirectoryInfo(dir));
                                                              }
                                                              dirs.Sort((a, b) => { return a.CreationTime.CompareTo(b.CreationTime); });
                                                              Directory.Delete(dirs.First().FullName, true);
                                                          }
                                                          catch (Exception ex)
                                                          {
                                                              _logger.Error("Failed to remove WSP Dir:" + ex.Message, ex);
                                                          }
                                                      }));
        }

        


        #endregion

        #region Show

        /// <summary>
        /// Each Show helper below follows the same steps: return if a window of that content type
        /// already exists, return if CreateMwiChild yields null, otherwise set titles and content
        /// and attach the child to the current tab's parent.
        /// </summary>
        private void AddMarketWatchWindows()
        {
            if (CheckDuplicateWindows(typeof(MarketWatchView)))
                return;
            var wnd = CreateMwiChild();
            if (wnd == null)
                return;
            wnd.Title = "Market Watch - Right click to Add/Remove symbols";
            wnd.ShortTitle = "Market Watch";
            // The view receives its host window through ParentWindow, so the content is linked to
            // the child before the child is attached.
            wnd.Content = new MarketWatchView(this.Core) { ParentWindow = wnd };
            CurrentMwiParent.AttachedNotMinChildren.Add(wnd);
        }

        private void ShowEconomicCalendarWindow()
        {
            if (CheckDuplicateWindows(typeof(ucECEconomicCalendar)))
                return;

            var wnd = CreateMwiChild();
            if (wnd == null)
                return;
            wnd.Title = "Economic Calendar";
            wnd.ShortTitle = "Economic Calendar";
            wnd.Content = new ucECEconomicCalendar() { ParentWindow = wnd };
            CurrentMwiParent.AttachedNotMinChildren.Add(wnd);
        }

        private void ShowAdvancedRateWindow()
        {
            if (CheckDuplicateWindows(typeof(ucMarketRatesAdvanced)))
                return;

            var wnd = CreateMwiChild();
            if (wnd == null)
                return;
            wnd.Title = "Advanced Market Rate - Right click to Add/Remove symbols";
            wnd.ShortTitle = "Advanced Market Rate";
            wnd.Content = new ucMarketRatesAdvanced(this.Core) { ParentWindow = wnd };
            CurrentMwiParent.AttachedNotMinChildren.Add(wnd);
        }

        private void AddAlertWindow()
        {
            if (CheckDuplicateWindows(typeof(ucMwiManageAllAlerts)))
                return;
            // The manager gets both the global alert container and its chart alerts, plus the
            // shared alert history, so one window covers every alert source.
            var listType = new IAlertContainer[]
                               {
                                   LORRIRIA.Core.GlobalCore.AlertManager,
                                   LORRIRIA.Core.GlobalCore.AlertManager.ChartAlerts
                               };
            var wnd = CreateMwiChild();
            if (wnd == null)
                return;
            wnd.Title = "Alerts";
            wnd.ShortTitle = "Alerts";
            wnd.Content = new ucMwiManageAllAlerts(null, listType, LORRIRIA.Core.GlobalCore.AlertManager.AlertHistory) { ParentWindow = wnd };
            CurrentMwiParent.AttachedNotMinChildren.Add(wnd);
        }

        public void ShowNews()
        {
            // Modal: the call blocks until the news window closes.
            var wnd = new wndNews { Owner = this };
            wnd.ShowDialog();
        }

        private void ShowMsgPopUp()
        {
            // The static IsPopUpOpened flag keeps a second message pop-up from opening while one
            // is up.
            if (wndMsgPopUp.IsPopUpOpened)
                return;
            var wnd = new wndMsgPopUp { Owner = this };
            wnd.Show();
        }

        private void ShowGroupedOrders()
        {
            // Nothing happens if a grouped orders window already exists.
            if (CheckDuplicateWindows(typeof(ucOrders.ucOrders)))
                return;
            var orderTypes = new List<Type>();
            // Each order view type that already has its own window is collected and passed into
            // the new grouped window.
            if (CheckDuplicateWindows(typeof(ucPendingOrders)))
                orderTypes.Add(typeof(ucPendingOrders));
            if (CheckDuplicateWindows(typeof(ucOpenOrders)))
                orderTypes.Add(typeof(ucOpenOrders));
            if (CheckDuplicateWindows(typeof(ucPFActualOrders)))
                orderTypes.Add(typeof(ucPFActualOrders));
            if (CheckDuplicateWindows(typeof(ucPFOrderHistory)))
                orderTypes.Add(typeof(ucPFOrderHistory));
            if (CheckDuplicateWindows(typeof(ucClosedOrders)))
                orderTypes.Add(typeof(ucClosedOrders));

            // The grouped window is created only when fewer than four of the five views already
            // exist. For example, with pending, open, actual and history already open (4), none is
            // created.
            if (orderTypes.Count < 4)
            {
                var wnd = CreateMwiChild();
                if (wnd == null)
                    return;
                wnd.Title = "Orders";
                wnd.ShortTitle = wnd.Title;
                wnd.Content = new ucOrders.ucOrders(orderTypes.ToArray()) { ParentWindow = wnd };
                CurrentMwiParent.AttachedNotMinChildren.Add(wnd);
            }
        }

        /// <summary>
        /// Moves an order view into its own child window marked with SecretTag. A null content is
        /// ignored.
        /// </summary>
        public void DetachOrderTab(string title, IMwiChildContent content)
        {
            if (content == null)
                return;
            var wnd = CreateMwiChild();
            if (wnd == null)
                return;
            wnd.SpecTag = SecretTag;
            wnd.Title = title;
            wnd.ShortTitle = wnd.Title;
            content.ParentWindow = wnd;
            wnd.Content = content;
            CurrentMwiParent.AttachedNotMinChildren.Add(wnd);
        }

        public bool ValidateOrdersWindowAvailability()
        {
            // Searches the attached, minimised and detached children in turn and returns true at
            // the first exact ucOrders match. Subclasses of ucOrders are not counted.
            if (CurrentMwiParent.AttachedNotMinChildren.FirstOrDefault(x => x.Content.GetType() == typeof(ucOrders.ucOrders)) != null)
                return true;
            if (CurrentMwiParent.AttachedMinChildren.FirstOrDefault(x => x.Content.GetType() == typeof(ucOrders.ucOrders)) != null)
                return true;
            if (CurrentMwiParent.DetachedChildren.FirstOrDefault(x => x.Content.GetType() == typeof(ucOrders.ucOrders)) != null)
                return true;
            return false;
        }

        public ucOrders.ucOrders GetOrdersWindow()
        {
            // Searches the combined Children collection with null guards and returns the first
            // ucOrders content, or null if there is none.
            var child = CurrentMwiParent.Children.FirstOrDefault(x => x != null && x.Content != null && x.Content.GetType() == typeof(ucOrders.ucOrders));
            if (child != null) return child.Content as ucOrders.ucOrders;

            return null;
        }

        /// <summary>
        /// Skips creation when a pending orders view exists either as a window or as a tab, and
        /// tags the new child with SecretTag like detached order tabs.
        /// </summary>
        private void ShowPendingOrders()
        {
            if (CheckDuplicateWindows(typeof(ucPendingOrders)))
                return;
            if (CheckDuplicateTabs(typeof(ucPendingOrders)))
                return;
            var wnd = CreateMwiChild();
            if (wnd == null)
                return;
            wnd.Title = "Pending Orders";
            wnd.SpecTag = SecretTag;
            wnd.ShortTitle = wnd.Title;
            wnd.Content = new ucPendingOrders((this.Core)) { ParentWindow = wnd };
            CurrentMwiParent.AttachedNotMinChildren.Add(wnd);
        }

        #endregion
    }
}
