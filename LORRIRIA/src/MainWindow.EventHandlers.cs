/*
 * Event handlers and workspace helpers for the main ribbon window, each tab of which hosts one
 * MwiWindow of charts and other child windows. Saving goes through CreateWorkspaceSaveItem and
 * WorkspaceManager.SaveWorkspace. Loading turns a WorkspaceSaveItem into a new tab with
 * ApplyWorkspace and AddNewWorkspace. Work from background threads and timers is marshalled onto
 * the Dispatcher before it touches the UI. The WspLoading flag is cleared by the loading thread
 * that MainWindow_OnLoaded starts, and until then tab selection changes do not refresh the windows
 * tab. Tab reordering is a drag sequence: PreviewMouseMove starts the drag, Drag_OverTab draws the
 * drop marker, and TabItem_Drop moves the tab.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Resources;
using JetBrains.Annotations;
using Microsoft.Win32;
using System.Windows.Controls.Ribbon;
using LORRIRIA.Auto_Trading_System;
using LORRIRIA.Chart;
using LORRIRIA.Chart.Alerts;
using LORRIRIA.MwiWindows;
using LORRIRIA.SettingsManagers;
using LORRIRIA.UserServer;
using LORRIRIA.Windows;
using LORRIRIA.EconomicCalendar.Presentation.View.Windows;

namespace LORRIRIA
{
    public partial class MainWindow : RibbonWindow, INotifyPropertyChanged
    {
        /// <summary>
        /// Returns the saved workspace's file name without extension, or an empty string if the
        /// dialog is cancelled or the save fails. With forceSave the dialog is skipped and the file
        /// goes to the workspace directory under name plus the workspace extension; otherwise the
        /// user's chosen path replaces that default. With skipMessages the success box is
        /// suppressed, but the failure box still shows.
        /// </summary>
        private string SaveAsWorkspaceDialog(CloseableTabItem tab, string name, bool forceSave = false, bool skipMessages = false)
        {
            var path = System.IO.Path.Combine(Core.WorkspaceDirectory,
                name + WorkspaceSettingsManager.WorkspaceExtension);

            if (!forceSave)
            {
                var saveDialog = new SaveFileDialog
                {
                    Filter = "Workspace|*" + WorkspaceSettingsManager.WorkspaceExtension,
                    Title = "Save",
                    CheckFileExists = false,
                    InitialDirectory = Core.WorkspaceDirectory
                };

                // Pre-fills the dialog only when a name was given, so an empty name leaves the
                // file name box blank.
                if (!string.IsNullOrEmpty(name))
                {
                    saveDialog.FileName = name + WorkspaceSettingsManager.WorkspaceExtension;
                }

                var showDlgResult = saveDialog.ShowDialog(this);
                // ShowDialog returns a nullable bool, and only an explicit false is treated as
                // cancel here.
                if (showDlgResult == false)
                {
                    return string.Empty;
                }

                path = saveDialog.FileName;
            }

            var workspace = CreateWorkspaceSaveItem(tab.Content as MwiWindow, tab.ID);
            var saveResult = Core.WorkspaceManager.SaveWorkspace(workspace, path);
            // The save result is tested as a boolean and also carries an Error text that is shown
            // in the warning box below.
            if (saveResult)
            {
                var fileName = System.IO.Path.GetFileNameWithoutExtension(path);
                if (skipMessages)
                {
                    return fileName;
                }

                System.Windows.MessageBox.Show(string.Format("Workspace '{0}' saved successfully.", fileName), "Info",
                                MessageBoxButton.OK, MessageBoxImage.Asterisk);

                return fileName;
            }

            System.Windows.MessageBox.Show(saveResult.Error, "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
            return string.Empty;
        }

        /// <summary>
        /// Saves the currently selected tab, not a tab passed in, to the workspace directory under
        /// the given name. Passing single as false suppresses the success message, which suits
        /// callers that save several workspaces in a row; empty names and failed saves still raise
        /// a message box.
        /// </summary>
        private bool SaveWorkspaceDialog(string name, bool single = true)
        {
            if (string.IsNullOrEmpty(name))
            {
                System.Windows.MessageBox.Show("Can't save workspace, empty name.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return true;
            }

            var path = System.IO.Path.Combine(Core.WorkspaceDirectory,
                                               name + WorkspaceSettingsManager.WorkspaceExtension);

            var workspace = CreateWorkspaceSaveItem(SelectedItem.Content as MwiWindow, SelectedItem.ID);
            var saveResult = Core.WorkspaceManager.SaveWorkspace(workspace, path);
            if (saveResult)
            {
                if (single)
                {
                    System.Windows.MessageBox.Show(string.Format("Workspace '{0}' saved successfully.", name), "Info",
                                    MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }

                return true;
                
            }

            System.Windows.MessageBox.Show(saveResult.Error, "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
            return true;
        }

        /// <summary>
        /// Lets the user pick one or more workspace files and hands the whole list to
        /// LoadWorkspaces; a cancelled dialog loads nothing.
        /// </summary>
        public void LoadWorkspaceDialog()
        {
            var fileDlg = new OpenFileDialog
            {
                Filter = "Workspace|*" + WorkspaceSettingsManager.WorkspaceExtension,
                Title = "Load",
                CheckFileExists = false,
                InitialDirectory = Core.WorkspaceDirectory,
                Multiselect = true
            };

            var showResult = fileDlg.ShowDialog(this);
            if (showResult != true || fileDlg.FileNames == null)
            {
                return;
            }

            var wsps = fileDlg.FileNames.ToList();
            // Loading runs on a background thread so the dialog's owner stays responsive; the last
            // active workspace is not looked for among files the user picked.
            var loadingThread = new Thread(() => LoadWorkspaces(wsps, considerLastActiveWorkspace: false))
            {
                IsBackground = true,
                Priority = ThreadPriority.AboveNormal
            };

            loadingThread.Start();
        }

        /// <summary>
        /// Rebuilds one saved workspace as a new tab and returns it. When
        /// restoreMainWindowCoordinates is set, the main window also takes the saved bounds and
        /// state, except that a saved Minimized state is not applied. The index is forwarded to
        /// AddNewWorkspace, so -1 appends the tab.
        /// </summary>
        private CloseableTabItem ApplyWorkspace(WorkspaceSaveItem workspace, string name = null, bool restoreMainWindowCoordinates = false, int index = -1)
        {
            var coordinates = new WindowsCoordinate
            {
                Left = workspace.Position.X,
                Top = workspace.Position.Y,
                Width = workspace.Size.Width,
                Height = workspace.Size.Height,
                RestoreHeight = workspace.RestoreSize.Height,
                RestoreWidth = workspace.RestoreSize.Width,
                State = workspace.State
            };

            // The saved position and size are passed through the multi-display helper, and its
            // result, not the raw saved values, sizes the main window.
            var restoreCoordinates = MwiWindow.GetRestoreCoordsForMultiplyDisplays(coordinates);

            if (restoreMainWindowCoordinates)
            {
                Width = restoreCoordinates.Width;
                Height = restoreCoordinates.Height;
                Left = restoreCoordinates.Left;
                Top = restoreCoordinates.Top;
                if (workspace.State != WindowState.Minimized)
                {
                    WindowState = workspace.State;
                }
            }

            // The selection is captured before AddNewWorkspace, which selects a tab it appends, so
            // that the earlier selection can be put back afterwards.
            var idx = TbWorkspaces.SelectedIndex;
            var childStates = workspace.MwiWindowState.ChildStates.ToList();
            // Each detached child is reset to a normal window: its saved outer size moves into
            // State, and Width, Height and RestoreBounds are cleared. This happens before the
            // child lists are merged.
            workspace.MwiWindowState.DetachedChildStates.ForEach(p =>
            {
                p.WindowsState = WindowState.Normal;
                p.ZIndex = 2;
                p.State.Width = p.Width;
                p.State.Height = p.Height;
                p.Width = 0;
                p.Height = 0;
                p.RestoreBounds = new Rect();
            });
            // The children reach WorkspacesPool.TabAdded as one list, in the order attached,
            // detached, maximized.
            childStates.AddRange(workspace.MwiWindowState.DetachedChildStates);
            childStates.AddRange(workspace.MwiWindowState.MaximizedChildStates);

            var tab = AddNewWorkspace(name, index);
            WorkspacesPool.TabAdded(tab, childStates);
            CurrentMwiParent.Tag = DateTime.UtcNow;

            TbWorkspaces.UpdateLayout();

            var editingTab = tab.Content as MwiWindow;
            if (editingTab != null)
            {
                editingTab.TileType = workspace.MwiWindowState.TileType;
                editingTab.LastScreenResolution = workspace.MwiWindowState.ScreenResolution;
            }

            // Restores the selection held before the tab was added. If nothing was selected, the
            // first tab is chosen, which is the new one when it is the only tab.
            TbWorkspaces.SelectedIndex = idx == -1 ? 0 : idx;
            tab.TabBackground = workspace.TabColor;
            return tab;
        }

        /// <summary>
        /// Creates an MwiWindow and wraps it in a closeable tab whose header is two-way bound to
        /// the window's WindowName, so renaming either one updates the other. A null name gets a
        /// generated one. On a clash "_1" is appended until the name is free: with "Main" and
        /// "Main_1" taken, "Main" becomes "Main_1_1". With index -1 the tab is appended and
        /// selected; otherwise it is inserted at index and the selection is left alone.
        /// </summary>
        private CloseableTabItem AddNewWorkspace(string name, int index = -1)
        {
            string newTabName = name ?? GetUniqName4Workspace();
            var existNames = TbWorkspaces.Items.OfType<CloseableTabItem>().Select(t => t.Header as string).ToList();
            while (existNames.Contains(newTabName))
            {
                newTabName += "_" + 1;
            }

            var editingTab = new MwiWindow
                {
                    WindowName = newTabName,
                    Tag = DateTime.UtcNow,
                    InstanceCreatorCallback = MwiChildContentCreator
                };
            editingTab.SetParrentWindow(this);
            editingTab.OnChildCannotAttach += MwiParentOnOnChildCannotAttach;
            
            var tabItem = new CloseableTabItem {Content = editingTab};
            var headerbinding = new Binding("WindowName")
                {
                    Source = editingTab,
                    Mode = BindingMode.TwoWay,
                    UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                };

            tabItem.SetBinding(HeaderedContentControl.HeaderProperty, headerbinding);
            tabItem.Drop += tab_Drop;
            tabItem.CloseTab += CloseWorkspace_OnCloseTab;
            tabItem.RefreshWsp += TabOnRefreshWsp;

            if (index == -1)
            {
                TbWorkspaces.Items.Add(tabItem);
                TbWorkspaces.SelectedItem = tabItem;
            }
            else
            {
                TbWorkspaces.Items.Insert(index,tabItem);
            }

            return tabItem;
        }

        /// <summary>
        /// Removes the running-ATS entry for the chart in the event, if one exists.
        /// </summary>
        private void AtsRemoved(object sender, EventArgs<ucChart> eventArgs)
        {
            var removeChart = ATSSystems.FirstOrDefault(p => p.Chart == eventArgs.Value);
            if (removeChart == null)
            {
                return;
            }

            ATSSystems.Remove(removeChart);
        }

        /// <summary>
        /// Keeps at most one running-ATS entry per chart; a second add for the same chart is
        /// ignored. The header reads as the system name followed by the chart's short title in
        /// parentheses.
        /// </summary>
        private void AtsAdded(object sender, EventArgs<ucChart> eventArgs)
        {
            if (ATSSystems.Any(p => p.Chart == eventArgs.Value))
            {
                return;
            }

            ATSSystems.Add(new RunningATS
            {
                Chart = eventArgs.Value,
                Header = string.Format("{0} ({1})", eventArgs.Value.AtsSystem.Name, eventArgs.Value.GetShortChartTitle())
            });
        }

        /// <summary>
        /// Brings the chart stored in the clicked button's Tag into view. It searches every
        /// workspace tab's children for that chart, switches to the tab that holds it, reattaches
        /// it if it sits in a detached window, then selects and focuses its child window.
        /// </summary>
        private void RunningATS_OnClick(object sender, MouseButtonEventArgs e)
        {
            var but = sender as RibbonButton;
            if (but == null)
            {
                return;
            }

            var neededChart = but.Tag as ucChart;
            if (neededChart == null)
            {
                return;
            }

            var mwiWindows = TbWorkspaces.Items.OfType<CloseableTabItem>().Select(item => item.Content as MwiWindow).Where(window => window != null).ToList();
            foreach (var mwiWindow in mwiWindows)
            {
                var foundChart =
                    mwiWindow.Children.Select(child => child.Content).OfType<ucChart>().FirstOrDefault(p => p == neededChart);

                if (foundChart == null)
                {
                    continue;
                }

                // The tab index is taken from the position of the window in the list of MwiWindow
                // contents built above.
                TbWorkspaces.SelectedIndex = mwiWindows.IndexOf(mwiWindow);

                UpdateLayout();

                // A chart shown in a separate window has its window restored to Normal state
                // before AttachChild moves it back into the workspace.
                if (foundChart.ParentWindow.IsWindowed && foundChart.ParentWindow.ParentAttachableWindow != null)
                {
                    if (foundChart.ParentWindow.ParentAttachableWindow.WindowState != WindowState.Normal)
                    {
                        foundChart.ParentWindow.ParentAttachableWindow.WindowState = WindowState.Normal;
                    }

                    UpdateLayout();

                    foundChart.ParentWindow.ParentAttachableWindow.AttachChild();
                }

                mwiWindow.SelectedChild = foundChart.ParentWindow;
                UpdateLayout();

                foundChart.ParentWindow.Focus();
                foundChart.ParentWindow.IsSelected = true;
            }
        }

        /// <summary>
        /// Status events are applied on the UI thread. A feed name seen for the first time adds a
        /// row; later events for that name only update IsConnected. Because this handler adds a row
        /// only when none matches, names stay unique and SingleOrDefault finds at most one.
        /// </summary>
        private void DataManagerOnDataFeedStatus(object sender, DataManager.DataFeedStatusEventArgs e)
        {
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
            {
                var conn = Connections.SingleOrDefault(model => model.Name == e.Name);
                if (conn == null)
                {
                    Connections.Add(new ConnectionStatusViewModel {Name = e.Name, IsConnected = e.IsConnected});
                }
                else
                {
                    conn.IsConnected = e.IsConnected;
                }
            }));
        }

        /// <summary>
        /// Uses Send, the highest dispatcher priority. The workspace tabs are enabled only while
        /// the ready value is true, and a retile is tried only on the change to ready.
        /// </summary>
        private void ReadyStateEvent(object sender, EventArgs<bool> eventArgs)
        {
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, new Action(() =>
            {
                TbWorkspaces.IsEnabled = eventArgs.Value;
                if (!eventArgs.Value)
                {
                    return;
                }

                TryApplyRetile();
            }));
        }

        /// <summary>
        /// Only a change to Maximized acts. A pool thread waits 300 ms and then runs TryApplyRetile
        /// on the UI thread.
        /// </summary>
        private void MainWindow_OnStateChanged(object sender, EventArgs e)
        {
            if (WindowState != WindowState.Maximized)
            {
                return;
            }

            ThreadPool.QueueUserWorkItem(state =>
                {
                    Thread.Sleep(300);
                    if (Dispatcher.CheckAccess())
                    {
                        TryApplyRetile();
                    }
                    else
                    {
                        Dispatcher.Invoke(new Action(TryApplyRetile));
                    }
                });
        }

        /// <summary>
        /// Retiles only when the current tab is in Tile mode, the main window is maximized, and the
        /// screen size differs from the resolution last recorded for that tab. If any of these
        /// fails, nothing changes.
        /// </summary>
        private void TryApplyRetile()
        {
            if (CurrentMwiParent == null
                || CurrentMwiParent.TileType != ETileType.Tile
                || WindowState != WindowState.Maximized)
            {
                return;
            }

            if (CurrentMwiParent.GetCurrentScreenSize != CurrentMwiParent.LastScreenResolution)
            {
                ArrangeWindows(ETileType.Tile);
            }
        }

        /// <summary>
        /// Checks the current tab's scroll only while the main window is maximized, and runs the
        /// check on the UI thread whichever thread raised the event.
        /// </summary>
        private void NeedScrollAdjusting([UsedImplicitly] object sender, EventArgs eventArgs)
        {
            if (Dispatcher.CheckAccess())
            {
                if (WindowState == WindowState.Maximized)
                {
                    CurrentMwiParent.CheckScroll();
                }
            }
            else
            {
                Dispatcher.BeginInvoke(new Action(() =>
                    {
                        if (WindowState == WindowState.Maximized)
                        {
                            CurrentMwiParent.CheckScroll();
                        }
                    }));
            }
        }

        /// <summary>
        /// Reloads all charts on the UI thread, queuing the work without waiting when it is raised
        /// from another thread.
        /// </summary>
        private void CoreOnWakeUp(object sender, EventArgs eventArgs)
        {
            if (Dispatcher.CheckAccess())
            {
                ReloadCharts();
            }
            else
            {
                Dispatcher.BeginInvoke(new Action(ReloadCharts));
            }
        }

        /// <summary>
        /// Finds the window button whose MwiChild hosts the loaded chart and refreshes its label
        /// from the child's title. Only the first match is updated, and nothing happens before the
        /// ribbon group exists.
        /// </summary>
        private void ChartOnLoaded([UsedImplicitly] object sender, EventArgs args)
        {
            if (grpWindows == null)
            {
                return;
            }

            foreach (var watchingChild in grpWindows.Items)
            {
                var but = watchingChild as RibbonButton;
                if (but != null && sender.Equals(((MwiChild) but.Tag).Content))
                {
                    but.Label = ((MwiChild) but.Tag).Title;
                    break;
                }
            }
        }

        /// <summary>
        /// Ignores senders that are not charts and asks for order lines for the chart that raised
        /// the event.
        /// </summary>
        private void ChartOnOrdersDataNeeded(object sender, EventArgs eventArgs)
        {
            var chart = sender as ucChart;
            if (chart == null)
            {
                return;
            }

            AskOrderLines(chart);
        }

        /// <summary>
        /// The _wasLoaded flag makes the setup run once, since WPF can raise Loaded again for the
        /// same window. The title is built from the four version parts of the executing assembly.
        /// </summary>
        private void MainWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            if (_wasLoaded)
            {
                return;
            }

            _wasLoaded = true;

            var v = Assembly.GetExecutingAssembly().GetName().Version;
            Title = string.Format("Ultimate Charting V {0}.{1}.{2}.{3}", v.Major, v.Minor, v.Build, v.Revision);

            // A background thread waits half a second, loads the saved workspaces, then loads any
            // expert workspaces. Only after that does it clear WspLoading and start the backup and
            // workspace saving timers, so neither timer runs while workspaces are still being
            // loaded.
            var loadingWspThread = new Thread(() =>
            {
                Thread.Sleep(500);
                LoadWorkspaces();
                if (Core.WorkspaceManager.ExpertWorkspaces.Count > 0)
                {
                    LoadExpertWorkspaces(Core.WorkspaceManager.ExpertWorkspaces.ToList());
                    // The expert list is cleared and the settings are saved, so the same expert
                    // workspaces are not loaded again on the next start.
                    Core.WorkspaceManager.ClearExpertWspList();
                    ((ISettingsManager)Core.WorkspaceManager).SaveSettings();
                }
                WspLoading = false;
                _backupSavingTimer.Start();
                _wspSavingTimer.Start();
            })
            {
                IsBackground = true,
                Priority = ThreadPriority.Highest
            };
            loadingWspThread.Start();
            
            _wndECEventAlertPopUP = new wndECEventAlertPopUP { Owner = this};
            _popupManager.Popups.Add(_wndECEventAlertPopUP);
            _wndECEventAlertPopUP.WindowStartupLocation = WindowStartupLocation.Manual;

            Core.AlertManager.LoadAlerts();
            _wndAlertPop = new wndAlertPopUp { Owner = this };
            _wndAlertPop.ShowChartEvent += WndAlertPopOnShowChartEvent;
            _wndAlertPop.EditAlertEvent += WndAlertPopOnEditAlertEvent;
            _atsPopUp = new wndATSPopUp();
            _popupManager.Popups.Add(_atsPopUp);
            _atsPopUp.WindowStartupLocation = WindowStartupLocation.Manual;

            _atsConfirmationView = new LORRIRIA.Auto_Trading_System.wndAtsConfirmationPopup();
            _popupManager.Popups.Add(_atsConfirmationView);
            AtsConfirmation = new Auto_Trading_System.ConfirmationPopupViewModel(Core.DataManager, _atsConfirmationView);
            _atsConfirmationView.DataContext = AtsConfirmation;

            Core.TSOnAlert += CoreOnTsOnAlert;

            UpdateWindowsTab();
            Core.DataManager.DataFeedStatus += DataManagerOnDataFeedStatus;

            // Data-feed statuses are requested every 3 seconds. The timer fires on a pool thread,
            // which DataManagerOnDataFeedStatus allows for by marshalling to the Dispatcher.
            var timer = new System.Timers.Timer(3000);
            timer.Elapsed += (o, args) => Core.DataManager.RequestDataFeedStatuses();
            timer.Start();

            // Each side panel is filled before it is collapsed, and it is collapsed only when the
            // saved template settings mark it as collapsed.
            FillLeftTemplate();
            if (Core.GeneralSettingsManager.AppTemplateSettings.IsLeftPnlCollapsed)
            {
                CollapseLeftPanel();
            }

            FillRightTemplate();
            if (Core.GeneralSettingsManager.AppTemplateSettings.IsRightPnlCollapsed)
            {
                CollapseRightPanel();
            }

            FillBottomTemplate();
            if (Core.GeneralSettingsManager.AppTemplateSettings.IsBtmPnlCollapsed)
            {
                CollapseBtmPanel();
            }
        }

        /// <summary>
        /// Focuses the alert's chart with the edit flag set to false, on the UI thread. Any
        /// exception is logged as a warning and does not propagate back to the popup.
        /// </summary>
        private void WndAlertPopOnShowChartEvent(object sender, EventArgs<Alert> eventArgs)
        {
            try
            {
                if (Dispatcher.CheckAccess())
                {
                    FocusOnChart(eventArgs.Value, false);
                }
                else
                {
                    Dispatcher.Invoke(new Action(() => { FocusOnChart(eventArgs.Value, false); }));
                }
            }
            catch (Exception ex)
            {
                _logger.Warn(ex.Message, ex);
            }
        }

        /// <summary>
        /// Does the same as the show handler, but passes true so the chart is focused for editing
        /// the alert.
        /// </summary>
        private void WndAlertPopOnEditAlertEvent(object sender, EventArgs<Alert> eventArgs)
        {
            try
            {
                if (Dispatcher.CheckAccess())
                {
                    FocusOnChart(eventArgs.Value, true);
                }
                else
                {
                    Dispatcher.Invoke(
                        new Action(() => { FocusOnChart(eventArgs.Value, true); }));
                }
            }
            catch (Exception ex)
            {
                _logger.Warn(ex.Message, ex);
            }
        }

        /// <summary>
        /// From another thread the popup is queued without waiting; on the UI thread it is shown
        /// directly.
        /// </summary>
        private void CoreOnTsOnAlert(object sender, TradingAlertEventArgs args)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(() => ShowATSPopUp(args)));
                return;
            }

            ShowATSPopUp(args);
        }

        /// <summary>
        /// The command is available only when the core, its broker and the current broker's
        /// connection state all show a connected broker.
        /// </summary>
        private void BrokerIsConnected(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            e.CanExecute = Core != null && Core.Broker != null && Core.Broker.CurrentBroker.IsConnected;

        }

        private void CmdBacktestBindingOnExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            ShowBacktest();
        }

        private void CmdBackTestCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        /// <summary>
        /// Any property change on the workspace parent makes WPF query every command's CanExecute
        /// again, so bindings such as the broker check pick up the new state.
        /// </summary>
        private void MwiParent_OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            CommandManager.InvalidateRequerySuggested();
        }

        private void CommandBinding_OnExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            ShowAtsWindow();
        }

        /// <summary>
        /// The windows tab is refreshed only when a tab is selected and workspaces are not being
        /// loaded.
        /// </summary>
        private void TbWorkspaces_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (TbWorkspaces.SelectedIndex == -1)
            {
                return;
            }

            if (WspLoading)
            {
                return;
            }

            UpdateWindowsTab();
        }

        /// <summary>
        /// With the left button held, the tab is dragged as its own data object. DoDragDrop blocks
        /// until the drop finishes, and afterwards every tab's border is reset to the plain 1,1,1,0
        /// so no drop marker is left behind.
        /// </summary>
        private void TabItem_PreviewMouseMove([System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "<Pending>")] object sender, RoutedEventArgs e)
        {
            var tabItem = e.Source as TabItem;
            if (tabItem == null)
            {
                return;
            }

            if (Mouse.PrimaryDevice.LeftButton == MouseButtonState.Pressed)
            {
                DragDrop.DoDragDrop(tabItem, tabItem, DragDropEffects.Move);
                if (Dispatcher.CheckAccess())
                {
                    foreach (var item in TbWorkspaces.Items)
                    {
                        var tab = item as TabItem;
                        if (tab != null)
                        {
                            tab.BorderThickness = new Thickness(1, 1, 1, 0);
                        }
                    }
                }
                else
                {
                    Dispatcher.Invoke(new Action(() =>
                        {
                            foreach (var item in TbWorkspaces.Items)
                            {
                                var tab = item as TabItem;
                                if (tab != null)
                                {
                                    tab.BorderThickness = new Thickness(1, 1, 1, 0);
                                }
                            }
                        }));
                }
            }
        }

        /// <summary>
        /// Shows where a drop would land with a 10-pixel left or right border on the hovered tab,
        /// chosen by which half the cursor is in. There is a 3-pixel dead zone around the middle.
        /// Every other tab is first reset to the plain border, and the selected tab gets no marker.
        /// When the marker would point at the selected tab's own position, the plain border is kept
        /// instead: with selected index 2 and the cursor on the left half of tab 3, 2 - 3 = -1, so
        /// no marker is drawn.
        /// </summary>
        private void Drag_OverTab([System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "<Pending>")] object sender, DragEventArgs e)
        {
            var tabItem = sender as TabItem;
            if (tabItem == null)
            {
                return;
            }

            var current = e.GetPosition(tabItem);
            var middle = tabItem.ActualWidth / 2;
            foreach (var item in TbWorkspaces.Items)
            {
                var tab = item as TabItem;
                if (tab == null || tab == tabItem)
                {
                    continue;
                }

                if (tab.BorderThickness.Left != 1 || tab.BorderThickness.Right != 1)
                {
                    tab.BorderThickness = new Thickness(1, 1, 1, 0);
                }
            }

            if (tabItem.IsSelected)
            {
                return;
            }

            var targetIndex = TbWorkspaces.Items.IndexOf(tabItem);
            if (targetIndex < 0)
            {
                return;
            }

            if (current.X < middle - 3)
            {
                if (tabItem.BorderThickness.Left != 10)
                {
                    if (TbWorkspaces.SelectedIndex - targetIndex == -1)
                    {
                        tabItem.BorderThickness = new Thickness(1, 1, 1, 0);
                    }
                    else
                    {
                        tabItem.BorderThickness = new Thickness(10, 1, 1, 0);
                    }
                }
            }
            else if (current.X > middle + 3)
            {
                if (tabItem.BorderThickness.Right != 10)
                {
                    if (TbWorkspaces.SelectedIndex - targetIndex == 1)
                    {
                        tabItem.BorderThickness = new Thickness(1, 1, 1, 0);
                    }
                    else
                    {
                        tabItem.BorderThickness = new Thickness(1, 1, 10, 0);
                    }
                }
            }
        }

        /// <summary>
        /// Moves the dragged tab beside the tab it was dropped on: before it if the drop is on its
        /// left half, after it otherwise. The dragged tab is removed first, so the target index is
        /// read from the shortened list. With A B C D and A dropped on the right half of C, the
        /// list becomes B C D, C is at 1, and A is inserted at 2, giving B C A D. Errors are logged
        /// and not rethrown.
        /// </summary>
        private void TabItem_Drop(object sender, DragEventArgs e)
        {
            try
            {
                var tabItem = e.Source as TabItem;
                if (tabItem == null || e.Data == null)
                {
                    return;
                }

                var current = e.GetPosition(tabItem);
                var middle = tabItem.ActualWidth / 2;
                var dragTabItem = e.Data.GetData(typeof(CloseableTabItem)) as TabItem;
                if (tabItem.Equals(dragTabItem) || dragTabItem == null)
                {
                    return;
                }

                var sourceIndex = TbWorkspaces.Items.IndexOf(dragTabItem);
                TbWorkspaces.Items.Remove(dragTabItem);

                if (current.X <= middle)
                {
                    var targetIndex = TbWorkspaces.Items.IndexOf(tabItem);
                    TbWorkspaces.Items.Insert(targetIndex >= 0 ? targetIndex : 0, dragTabItem);
                }
                else
                {
                    var targetIndex = TbWorkspaces.Items.IndexOf(tabItem) + 1;
                    // Even when the target is not found, IndexOf returns -1 and the +1 gives 0, so
                    // the index never exceeds Count and the insert stays in range.
                    TbWorkspaces.Items.Insert(targetIndex <= TbWorkspaces.Items.Count ? targetIndex : TbWorkspaces.Items.Count - 1, dragTabItem);
                }

                TbWorkspaces.SelectedItem = dragTabItem;
                UpdateLayout();
            }
            catch (Exception ex)
            {
                _logger.ErrorException(string.Empty, ex);
            }
        }
    }
}
