/*
 * Handles the main window's ribbon and menu commands for workspaces, and a set of load-testing
 * actions. Most handlers work on the tabs of TbWorkspaces, where each CloseableTabItem holds an
 * MwiWindow whose children show charts, order lists and other panels. Saving, uploading and
 * loading first build or fetch a WorkspaceSaveItem and go through the core's workspace, cloud or
 * expert-workspace managers, with a BusyIndicator shown during the slow part. The load test chains
 * its steps: a queue of symbols is drained one workspace at a time, and each tab's Loaded event
 * fills it with charts and then opens the next tab.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing.Printing;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;
using JetBrains.Annotations;
using System.Windows.Controls.Ribbon;
using LORRIRIA.AppTemplate;
using LORRIRIA.Broker;
using LORRIRIA.Chart;
using LORRIRIA.Cloud;
using LORRIRIA.Custom_Controls.ucOrders;
using LORRIRIA.EconomicCalendar;
using LORRIRIA.Helpers;
using LORRIRIA.Indicators;
using LORRIRIA.Interfaces;
using LORRIRIA.Interfaces.CloudEntities;
using LORRIRIA.MwiWindows;
using LORRIRIA.Properties;
using LORRIRIA.UserServer;
using static LORRIRIA.Core;
using LORRIRIA.WorkspacePool;
using NLog;
using Application = System.Windows.Application;
using Clipboard = System.Windows.Clipboard;
using TextBox = System.Windows.Controls.TextBox;

namespace LORRIRIA
{
    public partial class MainWindow : RibbonWindow, INotifyPropertyChanged
    {
        #region MWI Performance Testing

        /// <summary>
        /// Takes the first 15 main symbols as the queue for the chained workspace test and times
        /// it. GetRange throws if fewer than 15 symbols exist. With 15 symbols and four charts per
        /// tab, the chain ends with 15 tabs and 60 charts.
        /// </summary>
        private void FillAllWithForex_OnClick(object sender, RoutedEventArgs e)
        {
            watch = new Stopwatch();

            // Only the symbol names are queued; TabOnLoaded later reads each name back from the
            // tab's Tag.
            _loadSymbols = new Queue<string>(GlobalCore.DataManager.MainSymbols.Select(symbol => symbol.Name).ToList().
                GetRange(0, 15));
            watch.Start();
            OpenNewWorkspace();
        }

        /// <summary>
        /// Builds one chart for every pair of main symbol and periodicity without putting any of
        /// them in a window. Each chart stays referenced in _backgroundCharts, so 20 symbols give
        /// 80 live charts. It also empties _loadSymbols, so a running workspace chain stops at its
        /// next step.
        /// </summary>
        private void OpenBackgroundCharts(object sender, RoutedEventArgs e)
        {
            _loadSymbols = new Queue<string>();

            var symbols = GlobalCore.DataManager.MainSymbols.Select(symbol => symbol.Name);

            var periods = new List<EPeriodicity>
                          {
                                   EPeriodicity.Second,
                                   EPeriodicity.Minute,
                                   EPeriodicity.Hour,
                                   EPeriodicity.Day
                          };

            foreach (string symbol in symbols)
            {
                foreach (EPeriodicity period in periods)
                {
                    var chartSelection = new ChartSelection
                    {
                        Symbol = symbol,
                        Periodicity = period,
                        Interval = 1,
                        BarsAmount = 5000,
                    };

                    var chart = new ucChart(Core, chartSelection, null);

                    _backgroundCharts.Add(chart);
                }
            }
        }

        /// <summary>
        /// Each click adds 3000 more HeavyUIControl instances to _heavyUiControls, and earlier ones
        /// are kept, so the count keeps growing across clicks.
        /// </summary>
        private void OpenBackgroundHeavyControls(object sender, RoutedEventArgs e)
        {
            for (var i = 0; i < 3000; i++)
            {
                _heavyUiControls.Add(new HeavyUIControl());
            }
        }

        #endregion

        /// <summary>
        /// Runs one step of the workspace chain: it dequeues a symbol, adds a selected tab for it
        /// and waits for that tab's Loaded event. When the queue is empty it stops the stopwatch,
        /// which ends the measured run.
        /// </summary>
        private void OpenNewWorkspace()
        {
            if (_loadSymbols.Count == 0)
            {
                watch.Stop();
                return;
            }

            string nextSymbol = _loadSymbols.Dequeue();
            CloseableTabItem cti = AddNewWorkspace(nextSymbol, -1);
            // The symbol is kept in Tag because the Loaded handler receives only the tab as
            // sender.
            cti.Tag = nextSymbol;

            cti.IsSelected = true;
            // Charts are added only after the tab is loaded, so its MwiWindow content exists when
            // TabOnLoaded looks for it.
            cti.Loaded += TabOnLoaded;
        }

        /// <summary>
        /// Fills a freshly loaded tab with four charts of its symbol (second, minute, hour and day,
        /// interval 1, 5000 bars), tiles them, and then continues the chain with the next symbol.
        /// </summary>
        private void TabOnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            var tabItem = (CloseableTabItem)sender;
            // Unsubscribing first means the tab is filled only once, even if it is loaded again
            // later, for example when it is reselected.
            tabItem.Loaded -= TabOnLoaded;

            var periods = new List<EPeriodicity>();
            periods.Add(EPeriodicity.Second);
            periods.Add(EPeriodicity.Minute);
            periods.Add(EPeriodicity.Hour);
            periods.Add(EPeriodicity.Day);

            foreach (EPeriodicity ePeriodicity in periods)
            {
                var chartSelection = new ChartSelection
                {
                    Symbol = (string)tabItem.Tag,
                    Periodicity = ePeriodicity,
                    Interval = 1,
                    BarsAmount = 5000,
                };

                var newChart = new ucChart(Core, chartSelection, null);
                // The title has the form "symbol - interval - periodicity", for example a symbol
                // with interval 1 and Minute periodicity gives "symbol - 1 - Minute".
                var fullChartName = string.Format("{0} - {1} - {2}", chartSelection.Symbol,
                    chartSelection.Interval, chartSelection.Periodicity);

                var mwiBaseChild = CreateMwiChild();
                // If no child window can be created the method returns here, so the remaining
                // symbols are not opened and the stopwatch keeps running.
                if (mwiBaseChild == null) return;
                newChart.SelectionChanged += ChartOnLoaded;
                newChart.OrdersDataNeeded += ChartOnOrdersDataNeeded;
                mwiBaseChild.Title = fullChartName;
                mwiBaseChild.Content = newChart;
                newChart.ParentWindow = mwiBaseChild;
                mwiBaseChild.ShortTitle = fullChartName;

                var tabMwiWindow = (MwiWindow)tabItem.Content;
                tabMwiWindow.AttachedNotMinChildren.Add(mwiBaseChild);
                // Tiling runs after each chart is added, so the layout is recomputed four times
                // for each tab.
                tabMwiWindow.Arrange(ETileType.Horizontal);
            }

            // Recursion through events: this call opens the next tab, whose own Loaded event calls
            // back into this handler.
            OpenNewWorkspace();
        }

        /// <summary>
        /// Tiles the charts of every workspace, not only the current one, by going through all tabs
        /// whose content is an MwiWindow.
        /// </summary>
        private void TileInAllCharts_OnClick(object sender, RoutedEventArgs e)
        {
            foreach (MwiWindow mwiWindow in TbWorkspaces.Items.OfType<CloseableTabItem>().
                Select(item => item.Content).OfType<MwiWindow>())
            {
                mwiWindow.Arrange(ETileType.Horizontal);
            }
        }

        /// <summary>
        /// Selects each tab in turn; when the loop ends, the last tab is left selected.
        /// </summary>
        private void EnumerateAllTabs_OnClick(object sender, RoutedEventArgs e)
        {
            foreach (var cti in TbWorkspaces.Items.OfType<CloseableTabItem>())
            {
                cti.IsSelected = true;
            }
        }

        /// <summary>
        /// Closes every tab except the selected one. The loop runs over a copied list instead of
        /// Items itself, and Cast throws if any item is not a CloseableTabItem.
        /// </summary>
        private void CloseAllWorkspaces_OnClick(object sender, RoutedEventArgs e)
        {
            foreach (var cti in TbWorkspaces.Items.Cast<CloseableTabItem>().ToList())
            {
                if (cti != TbWorkspaces.SelectedItem)
                    CloseWorkspace(cti, true);
            }

        }

        /// <summary>
        /// Collapses every tab except the selected one; hidden tabs stay in Items and keep their
        /// content.
        /// </summary>
        private void HideAllWorkspaces_OnClick(object sender, RoutedEventArgs e)
        {
            foreach (var cti in TbWorkspaces.Items.Cast<CloseableTabItem>().ToList())
            {
                if (cti != TbWorkspaces.SelectedItem)
                    cti.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Both the suspend and the resume buttons call the same power-mode handler on the core.
        /// </summary>
        private void SimulateSuspend_OnClick(object sender, RoutedEventArgs e)
        {
            Core.ProcessPowerModeChanged();
        }

        private void SimulateResume_OnClick(object sender, RoutedEventArgs e)
        {
            Core.ProcessPowerModeChanged();
        }

        /// <summary>
        /// Builds a long test news item: the current time as text, in the current culture, followed
        /// by 1000 'a' characters.
        /// </summary>
        private void SimulateNewMessage_OnClick(object sender, RoutedEventArgs e)
        {
            string description = Convert.ToString(DateTime.Now) + new string('a', 1000);
            Core.NewsManager.AddNews(description, "Subject", "Plain text");
        }

        private void ForceWorkspaceUnload_OnClick(object sender, RoutedEventArgs e)
        {
            // Shows the value returned by SecureUnloadWorkspace in a warning box.
            MessageBoxHelper.ShowWarning("Workspaces unloaded: " + WorkspacesPool.SecureUnloadWorkspace(), "Warning:");
        }

        private void OrdByTimefrASCLeftToRight_OnClick(object sender, RoutedEventArgs e)
        {
            TileChildren(CompareType.TimeFrameASC, false);
        }

        private void OrdByTimefrDESCLeftToRight_OnClick(object sender, RoutedEventArgs e)
        {
            TileChildren(CompareType.TimeFrameDesc, false);
        }

        private void OrdByTimefrASCTopToBottom_OnClick(object sender, RoutedEventArgs e)
        {
            TileChildren(CompareType.TimeFrameASC, true);
        }

        private void OrdByTimefrDESCTopToBottom_OnClick(object sender, RoutedEventArgs e)
        {
            TileChildren(CompareType.TimeFrameDesc, true);
        }

        private void OrdByOpenedASC_OnClick(object sender, RoutedEventArgs e)
        {
            TileChildren(CompareType.DateTimeCreationASC, false);
        }

        private void OrdByOpenedDESC_OnClick(object sender, RoutedEventArgs e)
        {
            TileChildren(CompareType.DateTimeCreationDESC, false);
        }

        /// <summary>
        /// Re-tiles the current workspace with children sorted by the given comparer. Only children
        /// that hold a ucChart take part; the flag picks top-to-bottom rather than left-to-right
        /// placement.
        /// </summary>
        private void TileChildren(CompareType compareType, bool TopToBottom)
        {
            CurrentMwiParent.TileChildren(new MviChildChartComparer(compareType),
                child => child != null && (child.Content is ucChart), TopToBottom);
        }

        /// <summary>
        /// Asks for a name for a new workspace, starting from a unique default. A null result means
        /// the dialog was cancelled.
        /// </summary>
        private void CmdNewWorkspace_OnExecuted(object obj)
        {
            string newTabName = GetNewWorkspaceWindowName(GetUniqName4Workspace());
            if (newTabName == null)
                return;

            // Trims, strips leading underscores and trims again, so "  __ Main " becomes "Main",
            // while "___" becomes empty and is rejected below.
            newTabName = newTabName.Trim().TrimStart('_').Trim();

            if (string.IsNullOrEmpty(newTabName))
            {
                MessageBox.Show(this, "Invalid name.", "Info", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            CloseableTabItem newTab = this.AddNewWorkspace(newTabName, -1);
            // The new tab is registered with WorkspacesPool right after it is created.
            WorkspacesPool.TabAdded(newTab, null);

        }

        /// <summary>
        /// Opens the layout dialog on the stored template settings, or on fresh defaults when none
        /// exist. Only an OK result stores the new settings and refills the left, right and bottom
        /// panels.
        /// </summary>
        private void CmdAppLayout_OnExecuted(object obj)
        {
            var dlg = new wndAppTemplate(Core.GeneralSettingsManager.AppTemplateSettings ?? new AppTemplateResoreSettings());
            if (dlg.ShowDialog() != true)
                return;

            Core.GeneralSettingsManager.AppTemplateSettings = dlg.Settings;

            FillLeftTemplate();
            FillRightTemplate();
            FillBottomTemplate();
        }

        private void CmdCloseWorkspace_OnExecuted(object obj)
        {
            CloseWorkspace(TbWorkspaces.SelectedItem as CloseableTabItem, false);
        }

        private void CmdLoadWorkspace_OnExecuted(object obj)
        {
            LoadWorkspaceDialog();
        }

        private void CmdSaveWorkspace_OnExecuted(object obj)
        {
            var tabItem = TbWorkspaces.SelectedItem as CloseableTabItem;
            if (tabItem == null)
                return;

            SaveWorkspaceDialog(tabItem.Header as string, true);

        }

        /// <summary>
        /// Saves every tab in order. The first exception stops the loop, so later tabs are not
        /// saved, and the error is logged and shown. The success message is shown only when the
        /// loop finished.
        /// </summary>
        private void CmdSaveAllWorkspace_OnExecuted(object obj)
        {
            try
            {
                IEnumerable<CloseableTabItem> items = TbWorkspaces.Items.Cast<CloseableTabItem>().ToList();
                foreach (var cti in items)
                {
                    SaveAsWorkspaceDialog(cti, (string)cti.Header, true, true);
                }
            }
            catch (Exception exc)
            {
                _logger.Error("Failed to Save All workspaces.", exc);

                MessageBox.Show(this, "Failed to save workspace. " + exc.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);

                return;
            }

            MessageBox.Show(this, "Workspaces saved successfully.", "Info", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// Save As returns the chosen name, and null or empty means nothing was saved. An expert
        /// workspace keeps its header even when saved under a new name.
        /// </summary>
        private void CmdSaveAsWorkspace_OnExecuted(object obj)
        {
            var tabItem = TbWorkspaces.SelectedItem as CloseableTabItem;
            if (tabItem == null)
                return;

            var wspName = SaveAsWorkspaceDialog(tabItem, (string)tabItem.Header, false, false);
            if (string.IsNullOrEmpty(wspName))
                return;

            if (!tabItem.IsExpertWorkspace)
                tabItem.Header = wspName;
        }

        /// <summary>
        /// After confirmation, collects the current tabs, then adds one default-named workspace,
        /// and only then closes the collected tabs. The new tab is not in the list, so it survives,
        /// and the window is never left without a workspace.
        /// </summary>
        private void CmdCloseAllWorkspace_OnExecuted(object obj)
        {
            if (MessageBox.Show("Do you really want to close all workspaces", "Close All", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                var tabs = new List<CloseableTabItem>();
                foreach (var t in TbWorkspaces.Items)
                {
                    var tabItem = t as CloseableTabItem;
                    if (tabItem != null)
                        tabs.Add(tabItem);
                }

                const string prefix = WorkspaceDefaultNamePrefix;
                WorkspacesPool.TabAdded(AddNewWorkspace(prefix, -1), null);

                foreach (var tabItem in tabs)
                {
                    CloseWorkspace(tabItem, true);
                }
            }
        }

        /// <summary>
        /// Handles a drop on the workspace area for the orders panel. The type check is exact, so a
        /// subclass of ucOrders is not matched.
        /// </summary>
        private void tab_Drop(object sender, DragEventArgs e)
        {
            if (CurrentMwiParent == null || CurrentMwiParent.AttachedNotMinChildren == null)
                return;

            MwiChild childWithOrders = CurrentMwiParent.Children.FirstOrDefault(t => t != null && t.Content != null && t.Content.GetType() == typeof(ucOrders));
            if (childWithOrders != null)
            {
                var uco = childWithOrders.Content as ucOrders;
                if (uco != null)
                {
                    // A Label in the drag data that no control has handled yet is passed to Detach
                    // on the orders panel.
                    var lbl = e.Data.GetData(typeof(Label)) as Label;
                    if (lbl != null && uco.DropManagedBy == DropManaged.NoOne)
                        uco.Detach(e.Data);

                    // The drop owner is reset after every drop, handled or not, so the next drag
                    // starts with no owner.
                    uco.DropManagedBy = DropManaged.NoOne;
                }
            }
        }

        private void CloseWorkspace_OnCloseTab(object sender, RoutedEventArgs e)
        {
            CloseWorkspace(sender as CloseableTabItem, false);
        }

        /// <summary>
        /// Refreshes an expert workspace tab unless it is already up to date. The refresh always
        /// runs on the UI thread: directly when already there, otherwise queued through
        /// BeginInvoke, which does not wait for it.
        /// </summary>
        private void TabOnRefreshWsp(object sender, RoutedEventArgs routedEventArgs)
        {
            var tabItem = sender as CloseableTabItem;
            if (tabItem == null || tabItem.IsUpToDate)
                return;

            if (Dispatcher.CheckAccess())
            {
                RefreshExpertWsp(tabItem);
                return;
            }

            Dispatcher.BeginInvoke((Action)(() => { RefreshExpertWsp(tabItem); }));
        }

        /// <summary>
        /// Enables uploading all tabs when at least one tab is not an expert workspace; with no
        /// tabs it returns false.
        /// </summary>
        bool CanExecuteUploadAllExpertWsp(object o)
        {
            return TbWorkspaces.Items.OfType<CloseableTabItem>().ToList().Any(p => !p.IsExpertWorkspace);
        }

        /// <summary>
        /// Uploads the selected tab as an expert workspace under the current user's login. Expert
        /// workspaces themselves are refused.
        /// </summary>
        void UploadExpertWorkspaceExecute(object obj)
        {
            if (SelectedItem != null && SelectedItem.IsExpertWorkspace)
            {
                MessageBox.Show(this, "You can`t upload Expert Workspace.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            using (new BusyIndicator(true))
            {
                // The server list is refreshed first, so the name check below sees workspaces that
                // were uploaded elsewhere.
                GlobalCore.ExpertWorkspaceManager.UpdateExpertWorkspacesList();
            }

            string wspName = SelectedItem.Header.ToString();
            // A match needs both the same login and the same name, compared case-sensitively; a
            // name that differs only in case counts as a new workspace.
            ExpertWorkspace expertWsp = GlobalCore.ExpertWorkspaceManager.ExpertWorkspaces.FirstOrDefault(
                p => p.UserLogin.Equals(GlobalCore.Connector.UserName, StringComparison.InvariantCulture)
                     && p.Name.Equals(wspName, StringComparison.InvariantCulture));
            if (expertWsp != null)
            {
                if (MessageBox.Show(this, string.Format("Expert workspace with same name '{0}' already exist, do you want to replace it?", expertWsp.Name),
                    "Question",
                    MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                    return;
            }
            else
            {
                expertWsp = new ExpertWorkspace() { Name = wspName };
            }

            TaskResult taskResult = null;
            bool wspIsNull = false;
            using (new BusyIndicator(true))
            {
                WorkspaceSaveItem wspItem = CreateWorkspaceSaveItem(SelectedItem.Content as MwiWindow, SelectedItem.ID);
                // An empty string stands for a failed serialization, whether the save item was
                // null or SaveWorkspace returned nothing.
                string xmlWsp = wspItem != null ? this.Core.WorkspaceManager.SaveWorkspace(wspItem) : string.Empty;

                if (!string.IsNullOrEmpty(xmlWsp))
                    taskResult = GlobalCore.ExpertWorkspaceManager.Upload(xmlWsp, expertWsp);
                else
                    wspIsNull = true;
            }

            // Results are shown only after the busy indicator is disposed, so the message box is
            // not covered by it.
            if (wspIsNull)
            {
                MessageBox.Show(this, "Failed to serialize workspace.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            if (taskResult == null || !taskResult.Status)
            {
                // Shows the server's own error text when a result came back, and a generic message
                // when no result came back.
                MessageBox.Show(this, taskResult != null ? taskResult.ErrorMessage : "Failed to upload Expert Workspace on server.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            MessageBox.Show(this, string.Format("Workspace '{0}' uploaded.", expertWsp.Name), "Info", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// Uploads every non-expert tab under its header name. Each tab gets a new ExpertWorkspace
        /// object, so existing ones are not looked up, and the confirmation warns that same-named
        /// ones will be replaced.
        /// </summary>
        void UploadAllExpertWorkspaceExecute(object obj)
        {
            if (MessageBox.Show(this, "All expert workspaces with same name will be replaced.", "Info", MessageBoxButton.OKCancel, MessageBoxImage.Information)
                != MessageBoxResult.OK)
                return;

            var sb = new StringBuilder();
            using (new BusyIndicator(true))
            {
                GlobalCore.ExpertWorkspaceManager.UpdateExpertWorkspacesList();

                foreach (CloseableTabItem tab in TbWorkspaces.Items.OfType<CloseableTabItem>().ToList())
                {
                    if (tab.IsExpertWorkspace)
                        continue;

                    var expertWsp = new ExpertWorkspace() { Name = tab.Header.ToString() };

                    TaskResult taskResult = null;
                    bool wspIsNull = false;

                    WorkspaceSaveItem wspItem = CreateWorkspaceSaveItem(tab.Content as MwiWindow, tab.ID);
                    string xmlWsp = wspItem != null ? Core.WorkspaceManager.SaveWorkspace(wspItem) : string.Empty;

                    if (!string.IsNullOrEmpty(xmlWsp))
                        taskResult = GlobalCore.ExpertWorkspaceManager.Upload(xmlWsp, expertWsp);
                    else
                        wspIsNull = true;

                    // Failures are collected rather than shown one by one, so a single message
                    // lists all of them at the end.
                    if (wspIsNull)
                    {
                        sb.AppendLine(string.Format("Failed to serialize workspace '{0}'.", tab.Header));
                    }
                    else if (taskResult == null || !taskResult.Status)
                    {
                        sb.AppendLine(string.Format("Failed to upload workspace '{0}' on server.", tab.Header));
                    }
                }
            }

            string msg = sb.ToString();
            // A full success shows nothing at all.
            if (string.IsNullOrEmpty(msg))
                return;

            MessageBox.Show(this, msg, "Info", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// Lets the user pick expert workspaces from a refreshed server list, downloads them in one
        /// batch, and applies each one that came back.
        /// </summary>
        void ExpertWorkspaceExecute(object o)
        {
            using (new BusyIndicator(true))
            {
                GlobalCore.ExpertWorkspaceManager.UpdateExpertWorkspacesList();
            }

            var wnd = new wndExpertWorkspaces { Owner = this };
            bool? dlgRes = wnd.ShowDialog();
            if (!dlgRes.HasValue || !dlgRes.Value || wnd.SelectedItemsForDownload == null)
                return;

            // download
            var failedLoadedWsps = new List<string>();
            using (new BusyIndicator(true))
            {
                List<ExpertWorkspace> selectedWorkspaces = wnd.SelectedItemsForDownload.OfType<ExpertWorkspace>().ToList();
                Dictionary<string, WorkspaceSaveItem> wssSaveItemsBatch = LoadExpertWorkspacesFromServer(selectedWorkspaces);

                foreach (var expertWsp in selectedWorkspaces)
                {
                    // The batch is keyed by workspace ID. A missing key yields a default pair
                    // whose Value is null, which sends that workspace's name to the failure list.
                    KeyValuePair<string, WorkspaceSaveItem> verifyWspResult = wssSaveItemsBatch.FirstOrDefault(p => p.Key.Equals(expertWsp.ID, StringComparison.CurrentCulture));
                    if (verifyWspResult.Value != null)
                        ApplyExpertWorkspaceAsync(verifyWspResult.Value, expertWsp, -1);
                    else
                        failedLoadedWsps.Add(expertWsp.Name);
                }
            }

            // Selects the last tab after the applies have been started.
            TbWorkspaces.SelectedIndex = TbWorkspaces.Items.Count - 1;

            if (failedLoadedWsps.Count > 0)
                MessageBox.Show(this, "Failed to load workspace(s): " + string.Join(",", failedLoadedWsps), "Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }

        /// <summary>
        /// Reorders the tabs by removing them all and adding them back in order, then reselects the
        /// tab that was selected before. The parameter must be one of the two order names; any
        /// other value throws NotSupportedException.
        /// </summary>
        void OrderWorkspaceExecute(object o)
        {
            object sItem = TbWorkspaces.SelectedItem;
            List<CloseableTabItem> items = TbWorkspaces.Items.OfType<CloseableTabItem>().ToList();
            TbWorkspaces.Items.Clear();

            List<CloseableTabItem> orderedWsps;
            var orderType = (string)o;
            switch (orderType)
            {
                case (OrderAlphabetically):
                    orderedWsps = items.OrderBy(item => item.Header).ToList();
                    break;
                case (OrderOpened):
                    // Ordering by opening time expects each MwiWindow's Tag to hold a DateTime;
                    // any other value makes the cast throw. OrderBy is stable, so tabs with equal
                    // keys keep their current order.
                    orderedWsps = items.OrderBy(item => (DateTime)((MwiWindow)item.Content).Tag).ToList();
                    break;
                default:
                    throw new NotSupportedException();
            }

            foreach (CloseableTabItem cti in orderedWsps)
                TbWorkspaces.Items.Add(cti);

            TbWorkspaces.SelectedItem = sItem;
        }

        void PerformanceSettingsExecute(object obj)
        {
            new wndAdjustPerformance().ShowDialog();
        }

        void ExportWorkspacesExecute(object obj)
        {
            Core.STExportManager.ExportToST(this);
        }

        /// <summary>
        /// Uploads every tab to the cloud only if the whole batch fits the limit checked below;
        /// otherwise nothing is uploaded.
        /// </summary>
        void CmdSaveAllWorkspaceToCloud_OnExecuted(object obj)
        {
            List<CloseableTabItem> allTabs = TbWorkspaces.Items.Cast<CloseableTabItem>().ToList();
            int cloudItemsCount;

            var cloudDescriptor = new CloudDescriptor
                                   {
                                       ItemType = ItemType.Workspace,
                                       Extension = "ws"
                                   };
            using (new BusyIndicator(true))
            {
                GlobalCore.CloudItemsManager.UpdateCloudItemsList(cloudDescriptor);
                cloudItemsCount = GlobalCore.CloudItemsManager.CloudDescriptors.Count;
            }

            // The test counts the existing cloud items plus all tabs: 12 stored and 8 tabs give 20
            // and are refused, while 12 and 7 give 19 and go ahead.
            if (cloudItemsCount + allTabs.Count >= 20)
            {
                MessageBox.Show(
                    "You are currently allowed to save up to 20 workspaces on the cloud server.",
                    "Warning",
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);
                return;
            }

            foreach (CloseableTabItem cti in allTabs)
                SaveCloudWorkpace(cti, true);

            MessageBox.Show(this, string.Format("Workspaces was uploaded."), "Info", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// Same dialog as Save As, but the tab's header is not changed afterwards.
        /// </summary>
        void MnuSaveWorkspace_OnClick(object sender, RoutedEventArgs e)
        {
            CloseableTabItem tabItem = TbWorkspaces.SelectedItem as CloseableTabItem;
            if (tabItem == null)
                return;

            SaveAsWorkspaceDialog(tabItem, (string)tabItem.Header, false, false);
        }

        void MnuSaveCloudWorkspace_OnClick(object sender, RoutedEventArgs e)
        {
            ExecuteSaveWspToCloud();
        }

        void MnuLoadWorkspace_OnClick(object sender, RoutedEventArgs e)
        {
            LoadWorkspaceDialog();
        }

        /// <summary>
        /// Refreshes the cloud workspace list, lets the user pick one, and downloads and
        /// deserializes it while the busy indicator is shown.
        /// </summary>
        void CmdLoadWorkspaceFromCloud_OnExecuted(object o)
        {
            using (new BusyIndicator(true))
            {
                GlobalCore.CloudItemsManager.UpdateCloudItemsList(new CloudDescriptor
                                                           {
                                                               ItemType = ItemType.Workspace,
                                                               Extension = "ws"
                                                           });
            }

            var wnd = new wndCloudItems(ItemType.Workspace) { Owner = this };
            bool? dlgRes = wnd.ShowDialog();
            if (!dlgRes.HasValue || !dlgRes.Value || wnd.CloudItemsViewModel.SelectedItem == null)
                return;

            var needResultMessage = false;
            using (new BusyIndicator(true))
            {
                WorkspaceSaveItem workspace = LoadCloudWorkspace(wnd.CloudItemsViewModel.SelectedItem);
                if (workspace != null)
                {
                    // The workspace is applied on a separate foreground thread at above-normal
                    // priority; because it is not a background thread, it keeps the process
                    // running until it ends.
                    new Thread(() =>
                    {
                        LoadWorkspaceFromCloud(workspace, wnd.CloudItemsViewModel.SelectedItem.Name);
                    })
                    {
                        IsBackground = false,
                        Priority = ThreadPriority.AboveNormal,
                    }.Start();
                }
                else
                    needResultMessage = true;
            }
            // A null result means deserialization failed; the error is shown after the busy
            // indicator is gone.
            if (needResultMessage)
                MessageBox.Show(this, "Failed to load workspace - can`t deserialize response.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }

        void BtnOrders_OnClick(object sender, ExecutedRoutedEventArgs e)
        {
            ShowGroupedOrders();
        }

        void OnSimpleMarket_Click(object sender, ExecutedRoutedEventArgs e)
        {
            AddMarketWatchWindows();
        }

        void OnECalendarGeneral_Click(object sender, ExecutedRoutedEventArgs e)
        {
            ShowEconomicCalendarWindow();
        }

        void OnShowEventMarkers_Click(object sender, ExecutedRoutedEventArgs e)
        {
            // Only turns event markers on for every chart; it never turns them off. ToList takes a
            // snapshot of the charts before the loop.
            AllCharts.ToList().ForEach(a => { a.ShowEventsMarkers = true; });
        }

        void OnAdvancedMarket_Click(object sender, ExecutedRoutedEventArgs e)
        {
            ShowAdvancedRateWindow();
        }

        /// <summary>
        /// Both trade buttons open a market-order window that differs only in side, with the
        /// remaining arguments left null.
        /// </summary>
        void BtnBuy_OnClick(object sender, ExecutedRoutedEventArgs e)
        {
            AddTradeWindow(EOrderType.Market, EOrderSide.Buy, null, null, null);
        }

        private void BtnSell_OnClick(object sender, ExecutedRoutedEventArgs e)
        {
            AddTradeWindow(EOrderType.Market, EOrderSide.Sell, null, null, null);
        }
    }
}
