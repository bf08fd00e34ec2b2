/*
 * Opens the main window's tool panes, dialogs and browsers, and rebuilds its side panels. Most
 * panes follow one path: check the current MWI parent's child collections for a pane of the same
 * content type and focus it if one is found, otherwise call CreateMwiChild, set its title and
 * content, and add it to AttachedNotMinChildren. Dialogs are owned by this window, and calls
 * coming from other threads are moved onto the dispatcher. The left and right panels are rebuilt
 * from the app template settings, with OnClosing called on the old content before it is cleared.
 * Shared state includes CurrentMwiParent, Core, _reconnectingWindow, _isDragging and _timer.
 */
using System;
using System.ComponentModel;
using LORRIRIA.Custom_Controls;
using LORRIRIA.Custom_Controls.Backtest;
using LORRIRIA.Custom_Controls.ucOrders;
using LORRIRIA.Helpers;
using LORRIRIA.MwiWindows;

namespace LORRIRIA
{
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using Auto_Trading_System;
    using Chart;
    using Classes.Backtest;
    using Windows;
    using Interfaces;
    using JetBrains.Annotations;
    using Journal;
    using LORRIRIA.Cloud;
    using LORRIRIA.WebkitBrowser;
    using LORRIRIA.AppTemplate;
    
public partial class MainWindow
{
    #region Private methods

    /// <summary>
    /// Shows the account pane, allowing only one; if one already exists, CheckDuplicateWindows
    /// focuses it and nothing new is built.
    /// </summary>
    private void ShowAccountInfo()
    {
        if(CheckDuplicateWindows(typeof(ucAccountInfo)))
            return;

        // CreateMwiChild can return null, and in that case nothing is shown.
        var mwiWindow = CreateMwiChild();
        if(mwiWindow == null)
            return;

        mwiWindow.Title = "Accounts Info";
        mwiWindow.ShortTitle = mwiWindow.Title;
        // The content gets a back-reference to the child hosting it.
        mwiWindow.Content = new ucAccountInfo(this.Core) { ParentWindow = mwiWindow };

        // The child is added last, so it appears with its title and content already set.
        CurrentMwiParent.AttachedNotMinChildren.Add(mwiWindow);
    }

    private void ShowJournal()
    {
        if(CheckDuplicateWindows(typeof(ucJournal)))
            return;

        var mwiWindow = CreateMwiChild();
        if(mwiWindow == null)
            return;

        mwiWindow.Title = "Events and Messages";
        mwiWindow.ShortTitle = mwiWindow.Title;
        
        var control = new ucJournal
                          {
                              ParentWindow = mwiWindow,
                          };

        // The view model is built after the control exists because it takes the control itself; it
        // becomes the DataContext before the control is hosted.
        control.DataContext = new JournalViewModel(this.Core, control);

        mwiWindow.Content = control;

        CurrentMwiParent.AttachedNotMinChildren.Add(mwiWindow);
    }


    /// <summary>
    /// Same as EditATS with no system name: AddATSWindow receives null.
    /// </summary>
    private void ShowAtsWindow()
    {
        if(CheckDuplicateWindows(typeof(ucAutoTradingSystemView)))
            return;
        
        AddATSWindow();
    }

    private void ShowBacktest()
    {
        // Modeless and with no duplicate check, so several backtest windows can be open at once.
        new wndBackTestView()
        {
            Owner = this
        }.Show();
    }

    private void ShowAccountLogin()
    {
        // The handler is attached before ShowDialog, which blocks until the dialog closes. It is
        // removed afterwards so the main window keeps no subscription to the closed dialog.
        var wnd = new wndLoadAccount(Core);
        wnd.PropertyChanged += wnd_PropertyChanged;
        wnd.Owner = this;
        wnd.ShowDialog();
        wnd.PropertyChanged -= wnd_PropertyChanged;
    }

    private void wnd_PropertyChanged(object sender,System.ComponentModel.PropertyChangedEventArgs e)
    {
        // Only this property name triggers a refresh; every other change is ignored.
        if(e.PropertyName == "ShowAccountInformationBar")
            SetAccountInfo();
    }

    private void ClosePositionsExecute()
    {
        // Modal; SendOnExit is set to true for this window.
        new wndClosePosition
        {
            Core = Core,
            SendOnExit = true,
            Owner = this
        }.ShowDialog();
    }

    /// <summary>
    /// There is no duplicate check, so each call adds another basket pane.
    /// </summary>
    private void BasketOrdersExecute()
    {
        var mwiWindow = CreateMwiChild();
        if(mwiWindow == null)
            return;

        mwiWindow.Title = "Basket Orders";
        mwiWindow.ShortTitle = mwiWindow.Title;

        mwiWindow.Content = new ucBasketOrders();

        CurrentMwiParent.AttachedNotMinChildren.Add(mwiWindow);
    }
    #endregion

    #region Methods

    /// <summary>
    /// Hands the URL to the shell. A failure shows a message box and is logged as a warning; the
    /// exception is not rethrown.
    /// </summary>
    public void

NavigateTo([NotNull] string url)
    {
        try
        {
            Process.Start(url);
        }
        catch (Exception ex)
        {
            MessageBox.Show(this, "Failed to open browser: " + ex.Message, "Error", MessageBoxButton.OK,
                MessageBoxImage.Error);
            _logger.WarnException("Failed to open browser: " + ex.Message, ex);
        }
    }

    public void NavigateTo([NotNull] string url, [NotNull] string title)
    {
        // On Windows XP the external browser is always used and no embedded pane is created.
        if (Core.IsWinXP())
        {
            try
            {
                Process.Start(url);
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, "Failed to open browser: " + ex.Message, "Error", MessageBoxButton.OK,
                    MessageBoxImage.Error);
                _logger.WarnException("Failed to open browser: " + ex.Message, ex);
            }
            return;
        }

        // Duplicates are matched by title, not URL, so a second URL opened with an already-used
        // title only focuses the existing pane.
        if (CheckDuplicateBrowsers(title))
            return;

        MwiChild mwi = null;
        try
        {
            mwi = CreateMwiChild();
            if (mwi == null)
                return;

            mwi.Title = title;
            mwi.ShortTitle = title;
            // The child is added before its content is built, so if the ucWebBrowser constructor
            // throws, the catch closes a child that is already attached.
            CurrentMwiParent.AttachedNotMinChildren.Add(mwi);
            mwi.Content = new ucWebBrowser(url);
        }
        catch (Exception ex)
        {
            _logger.Error("Browser error:" + ex.Message + " - " + ex, ex);
            MessageBox.Show(ex.Message, "Info", MessageBoxButton.OK);

            // mwi is still null here only if CreateMwiChild itself threw.
            if (mwi != null) mwi.Close();

            // Falls back to the external browser; an error here is ignored without a message.
            try
            {
                Process.Start(url);
            } catch { }
        }
    }

    /// <summary>
    /// Opens the fixed manual address, handling failures the same way as NavigateTo.
    /// </summary>
    public void OpenTradeScriptManual()
    {
        try
        {
            Process.Start("https://manual.example/tradescript"); 
        }
        catch (Exception ex)
        {
            MessageBox.Show(this, "Failed to open browser: " + ex.Message, "Error", MessageBoxButton.OK,
                MessageBoxImage.Error);
            _logger.WarnException("Failed to open browser: " + ex.Message, ex);
        }
    }

    /// <summary>
    /// Searches AttachedNotMinChildren, then AttachedMinChildren, then DetachedChildren for content
    /// of exactly this runtime type, so a subclass does not match. It focuses the first match and
    /// returns true, telling the caller not to create another. It returns false when there is no
    /// parent or no first collection.
    /// </summary>
    private bool CheckDuplicateWindows(Type type)
    {
        if (CurrentMwiParent == null || CurrentMwiParent.AttachedNotMinChildren == null)
            return false;

        var duplicateChild = CurrentMwiParent.AttachedNotMinChildren.FirstOrDefault(t => t != null && t.Content != null
            && t.Content.GetType() == type);

        if (duplicateChild == null)
            duplicateChild = CurrentMwiParent.AttachedMinChildren.FirstOrDefault(t => t != null && t.Content != null
                && t.Content.GetType() == type);

        if (duplicateChild == null)
            duplicateChild = CurrentMwiParent.DetachedChildren.FirstOrDefault(t => t != null && t.Content != null
                && t.Content.GetType() == type);

        if (duplicateChild == null)
            return false;

        SetFocus(duplicateChild);
        return true;
    }

    /// <summary>
    /// Looks in Children for an ucOrders pane and selects its first tab whose content has the given
    /// type. It returns true whenever such a pane exists, even if no tab matched, in which case
    /// SelectedTab is set to null.
    /// </summary>
    private bool CheckDuplicateTabs(Type type)
    {
        var ordersChild = CurrentMwiParent.Children.FirstOrDefault(t => t != null && t.Content != null 
            && t.Content.GetType() == typeof(ucOrders));

        if (ordersChild != null)
        {
            var control = ordersChild.Content as ucOrders;
            if (control != null)
            {
                var tab = control.Tabs.FirstOrDefault(t => t != null && t.Content != null && t.Content.GetType() == type);
                control.SelectedTab = tab;
                SetFocus(ordersChild);
                return true;
            }
        }
        
        return false;
    }

    /// <summary>
    /// Uses the same three-collection search order as CheckDuplicateWindows, but matches only
    /// browser panes whose Title equals the given title by case-sensitive ordinal comparison.
    /// </summary>
    private bool CheckDuplicateBrowsers(string title)
    {
        if (CurrentMwiParent == null || CurrentMwiParent.AttachedNotMinChildren == null)
            return false;

        var duplicateChild = CurrentMwiParent.AttachedNotMinChildren.FirstOrDefault(t => t != null && t.Content != null
                                                                                  && t.Content.GetType() ==typeof (ucWebBrowser) && t.Title.Equals(title));

        if (duplicateChild == null)
            duplicateChild = CurrentMwiParent.AttachedMinChildren.FirstOrDefault(t => t != null && t.Content != null
                && t.Content.GetType() == typeof(ucWebBrowser) && t.Title.Equals(title));

        if (duplicateChild == null)
            duplicateChild = CurrentMwiParent.DetachedChildren.FirstOrDefault(t => t != null && t.Content != null
                && t.Content.GetType() == typeof(ucWebBrowser) && t.Title.Equals(title));

        if (duplicateChild == null)
            return false;

        SetFocus(duplicateChild);
        return true;
    }

    private void SetFocus(MwiChild mwi)
    {
        // A windowed child is focused through its hosting window; a tabbed child only needs
        // selecting.
        if (mwi.IsWindowed)
            mwi.ParentAttachableWindow.Focus();
        else
            mwi.IsSelected = true; //no need to set focus, tab as active will work it for us
    }

    /// <summary>
    /// system may be null and is passed on to the view as given. No title is set here, unlike the
    /// other panes.
    /// </summary>
    internal void AddATSWindow(string system = null)
    {
        var mwiWindow = CreateMwiChild();
        if (mwiWindow == null)
            return;

        var atsView = new ucAutoTradingSystemView(system);
        mwiWindow.Content = atsView;
        atsView.ParentWindow = mwiWindow;

        CurrentMwiParent.AttachedNotMinChildren.Add(mwiWindow);
    }

    internal void ShowBackTestResult(BacktestResultViewModel result, Window owner = null)
    {
        // Can be called from a worker thread. BeginInvoke re-enters this method on the UI thread
        // asynchronously, so the caller returns before any window is shown.
        if (!Dispatcher.CheckAccess())
        {
            Dispatcher.BeginInvoke(new Action(()=>ShowBackTestResult(result, owner)));
            return;
        }

        // With an owner, the result is shown in a plain modal 800×500 window; without one, it goes
        // into an MWI child.
        if (owner != null)
        {
            var control = new ucResult() { ResultViewModel = result };
            var wnd = new Window()
                          {
                              Width = 800,
                              Height = 500,
                              Content = control,
                              Owner = owner,
                              Title = "Backtest"
                          };

            wnd.ShowDialog();
            return;
        }
        
        var mwiWindow = CreateMwiChild();
        if (mwiWindow == null)
            return;

        mwiWindow.Title = "Backtest";
        mwiWindow.ShortTitle = mwiWindow.Title;
        // A light grey brush taken from the cache.
        mwiWindow.Background = SolidColorBrushCache.GetBrush(240, 240, 240);

        mwiWindow.Content = new ucResult() { ResultViewModel = result };

        CurrentMwiParent.AttachedNotMinChildren.Add(mwiWindow);
    }

    #endregion

    /// <summary>
    /// Prompts until the user cancels (returns null), keeps the default name, or enters a name
    /// ValidateUniqNameForWorkspace accepts. For example, with default "W1", entering "Main" when
    /// "Main" exists shows the message and reopens the dialog prefilled with "Main".
    /// </summary>
    [CanBeNull]
    private string GetNewWorkspaceWindowName(string defaultName)
    {
        string enteredName = defaultName;
        bool isNameValid;
        do
        {
            var wnd = new wndSetName(enteredName) { Owner = this };
            bool? wndResult = wnd.ShowDialog();
            // Written this way so that both false and null (dialog closed without a result) count
            // as cancel.
            if (!(wndResult == true))
                return null;

            enteredName = wnd.txtName.Text;

            // The default is accepted without a uniqueness check. The comparison is
            // case-sensitive, so "w1" against default "W1" still goes through validation.
            if (enteredName == defaultName)
                return defaultName;

            isNameValid = ValidateUniqNameForWorkspace(enteredName);

            if (!isNameValid)
                MessageBox.Show("Workspace with same name already exist. Enter unique name.", "Info", MessageBoxButton.OK, MessageBoxImage.Information);

        } while (!isNameValid);
        
        return enteredName;
    }

    /// <summary>
    /// Refreshes the bound collections of minimized and non-minimized children, then forces a
    /// layout pass so the ribbon shows them at once.
    /// </summary>
    private void UpdateWindowsTab()
    {
        if (CurrentMwiParent == null)
            return;

        CurrentMinMwiWindows = CurrentMwiParent.AttachedMinChildren;
        CurrentMwiWindows = CurrentMwiParent.NotMinChildren;
        RibbonWindow.UpdateLayout();
    }
    #region INotifyPropertyChanged Members

    public event PropertyChangedEventHandler PropertyChanged;

    [NotifyPropertyChangedInvocator]
    protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
    {
        // Copying the handler to a local variable keeps a handler removed between the check and
        // the call from causing a null invocation. CallerMemberName supplies the caller's property
        // name when none is passed.
        var handler = PropertyChanged;
        if(handler != null)
            handler(this, new PropertyChangedEventArgs(propertyName));
    }

    #endregion

    private void MwiChild_OnClick(object sender, RoutedEventArgs e)
    {
        // Only ribbon buttons whose DataContext is an MwiChild act here; any other sender is
        // ignored.
        var sendingButton = sender as System.Windows.Controls.Ribbon.RibbonButton;
        if(sendingButton == null)
            return;

        var mwiButton = sendingButton.DataContext as MwiChild;
        if (mwiButton == null)
            return;

        SetFocus(mwiButton);
    }

    private void OpenDroppedChart(string fileName)
    {
        // A null result means the file could not be loaded.
        var saveItem = Core.LoadChart(fileName);
        if (saveItem == null)
        {
            MessageBox.Show("Failed to load chart: " + fileName, "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        var chart = new ucChart(Core);
        chart.LoadChart(saveItem);
        // The title joins symbol, interval and periodicity; Symbol "A", Interval 5 and Periodicity
        // "P" give "A - 5 - P".
        Core.MainWindow.AddChart(chart, string.Format("{0} - {1} - {2}", saveItem.Symbol, saveItem.Interval, saveItem.Periodicity));
    }

    private void OpenDroppedWorkspace(string fileName)
    {
        var saveItem = Core.WorkspaceManager.LoadWorkspace(fileName);
        if (saveItem == null)
        {
            MessageBox.Show("Failed to load workspace", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        
        // The workspace name is the file name without its extension, so "Trading.wsp" becomes
        // "Trading".
        ApplyWorkspace(saveItem, Path.GetFileNameWithoutExtension(fileName), false, -1);
    }

    private void MainWindow_OnLocationChanged(object sender, EventArgs e)
    {
        // Only the first move of a drag marks every current child as dragging; _isDragging makes
        // later moves skip this loop.
        if(!_isDragging)
        {
            // ToList takes a snapshot, so changes to the collection during the loop do not break
            // the enumeration.
            foreach (var mwiChild in CurrentMwiWindows.ToList())
            {
                mwiChild.IsDragging = true;
            }
        }
        _isDragging = true;
        // Stopping and starting on each move restarts the timer interval, so it can only elapse
        // once moves pause for a full interval.
        _timer.Stop();
        _timer.Start();
    }
    /// <summary>
    /// propagate lineStudies to all charts
    /// </summary>
    public void PropagateLinkObjects(ucChart chart, byte[] lineStudies, Func<ucChart, bool> predicate)
    {
        // Does nothing unless the source chart is hosted by the current MWI parent.
        if (CurrentMwiParent.Children.All(c => c.Content != chart)) 
            return;

        // Selects every other chart in the current parent that passes the predicate; the source
        // chart never loads its own line studies back.
        foreach (ucChart loopedChart in from object content in CurrentMwiParent.Children.Select(t => t.Content) 
                                        where content is ucChart 
                                        where content != chart 
                                        where predicate((ucChart) content) select content)
        {
            loopedChart.LoadLineStudies(lineStudies);
        }
    }

    public void EditATS(string selectedSystem)
    {
        // If any ATS view is already open, it is only focused and selectedSystem is not applied to
        // it.
        if (CheckDuplicateWindows(typeof(ucAutoTradingSystemView)))
            return;

        AddATSWindow(selectedSystem);

    }
    public void BacktestATS(string selectedSystem, Window wndParentWhenDialog = null, ucChart chart = null)
    {
        // Modal and owned by this window; the system, the dialog parent and the chart are passed
        // through unchanged.
        new wndBackTestView(selectedSystem, wndParentWhenDialog, chart)
        {
            Owner = this
        }.ShowDialog();
    }

    public void ShowReconnect()
    {
        // The field keeps the dialog so HideReconnect can close it from elsewhere.
        _reconnectingWindow = new wndReconnecting();

        _reconnectingWindow.Owner = this;
        var result=_reconnectingWindow.ShowDialog();

        // Only a true result keeps the application open; false, or null from closing the dialog
        // another way, closes the main window.
        if (result == null || !result.Value)
        {
            Close();
        }
    }

    /// <summary>
    /// Can be called from any thread. Setting DialogResult to true closes the dialog, which makes
    /// ShowReconnect keep the window open.
    /// </summary>
    public void HideReconnect()
    {
        if (_reconnectingWindow == null)
            return;
        Action action =() =>
        {
            try
            {
                // Setting DialogResult throws if the window is not showing as a dialog, for
                // example when it has already closed; that exception is ignored.
                _reconnectingWindow.DialogResult = true;
            }
            catch (Exception)
            { }
        };
        if (Dispatcher.CheckAccess())
        {
            action();
        }
        else
        {
            Dispatcher.BeginInvoke(action);
        }

    }

    /// <summary>
    /// Builds an order from the type and side. Each optional argument overrides the order's own
    /// value only when given, and an empty symbol counts as not given. The title comes from the
    /// enum names, so Market and Buy give "Market Buy".
    /// </summary>
    public void AddTradeWindow(EOrderType type, EOrderSide side, string symbol = null, double? rate = null, double? qty = null)
    {
        var order = new Order
                        {
                            Type = type,
                            Side = side,
                        };

        if (!string.IsNullOrEmpty(symbol))
            order.Symbol = symbol;

        if (rate.HasValue)
            order.Rate = rate.Value;

        if (qty.HasValue)
            order.Size = qty.Value;

        var title = type + " " + side;
        var mwiWindow = this.CreateMwiChild();
        if (mwiWindow == null)
            return;

        mwiWindow.Width = 430;
        mwiWindow.Height = 410;

        // Market orders get 410 pixels of height; every other type gets 450, leaving room for the
        // extra rate input.
        if (type != EOrderType.Market) mwiWindow.Height += 40;

        mwiWindow.Title = title;
        mwiWindow.ShortTitle = title;

        mwiWindow.Content = new ucNewPosition(order)
        {
            ParentWindow = mwiWindow
        };
        CurrentMwiParent.AttachedNotMinChildren.Add(mwiWindow);
    }

    /// <summary>
    /// Builds the order the same way as AddTradeWindow but shows it modally. It returns true only
    /// when the dialog result is true; false or null gives false.
    /// </summary>
    public bool ShowDialogTradeWindow(EOrderType type, EOrderSide side, string symbol = null, double? rate = null, double? qty = null)
    {
        var order = new Order
        {
            Type = type,
            Side = side,
        };

        if (!string.IsNullOrEmpty(symbol))
            order.Symbol = symbol;

        if (rate.HasValue)
            order.Rate = rate.Value;

        if (qty.HasValue)
            order.Size =qty.Value;

        var wnd = CreateMwiDialog();
        wnd.Owner = this;

        wnd.Title = type + " " + side;
        wnd.ChildContent = new ucNewPosition(order)
        {
            Width = 430,
            ParentDialogWindow = wnd
        };

        if (wnd.ShowDialog() == true)
            return true;

        return false;
    }

    /// <summary>
    /// Downloads the workspace by its cloud ID. Empty data returns null, and anything else is
    /// parsed by the workspace manager.
    /// </summary>
    private WorkspaceSaveItem LoadCloudWorkspace(CloudItemViewModel workspace)
    {
        var descr = new LORRIRIA.Interfaces.CloudEntities.CloudDescriptor()
        {
            ID = workspace.ID,
            ItemType = Interfaces.CloudEntities.ItemType.Workspace
        };
        var data = Core.CloudItemsManager.DownloadCloudItem(descr);
        if (data.Length == 0)
            return null;

        return Core.WorkspaceManager.LoadWorkspace(data);
    }

    /// <summary>
    /// Rebuilds the left panel from the template settings. OnClosing is called on each old child
    /// and on each tab's content before the grid is cleared, so their cleanup runs before they are
    /// dropped.
    /// </summary>
    private void FillLeftTemplate()
    {
        foreach (var item in LeftGrid.Children)
        {
            var elem = item as IMwiChildContent;
            elem?.OnClosing();
            var tabs = item as TabControl;
            if (tabs != null)
                foreach (var tabItem in tabs.Items.OfType<TabItem>())
                    (tabItem.Content as IMwiChildContent)?.OnClosing();
        }

        LeftGrid.Children.Clear();
        LeftGrid.RowDefinitions.Clear();

        int count = Core.GeneralSettingsManager.AppTemplateSettings.LftPlaceHolders.Count;
        // The panel needs both at least one placeholder and at least one item; placeholders that
        // are all empty still collapse it.
        var itemsCount = Core.GeneralSettingsManager.AppTemplateSettings.LftPlaceHolders.Sum(p => p.HolderItems.Count);

        if (count > 0 && itemsCount > 0 && Core.GeneralSettingsManager.AppTemplateSettings.ShowLeftPnl)
        {
            // A width the user already set is kept. Only an Auto or zero width is replaced, by
            // LeftPnlWith if it is greater than 1, otherwise 250; LeftPnlWith 0 gives 250, and 320
            // gives 320.
            if (leftColumnPanel.Width == GridLength.Auto || leftColumnPanel.Width.Value == 0)
                leftColumnPanel.Width = new GridLength(Core.GeneralSettingsManager.AppTemplateSettings.LeftPnlWith > 1 ?
                    Core.GeneralSettingsManager.AppTemplateSettings.LeftPnlWith : 250);

            LeftGridSplitter.Visibility = Visibility.Visible;
            LeftPanelExpanderIcon.Visibility = Visibility.Visible;
        }
        else
        {
            leftColumnPanel.Width = new GridLength(0);
            LeftGridSplitter.Visibility = Visibility.Hidden;
            LeftPanelExpanderIcon.Visibility = Visibility.Hidden;
        }

        // When the panel is hidden, the grid stays empty after clearing.
        if (!Core.GeneralSettingsManager.AppTemplateSettings.ShowLeftPnl)
            return;

        for (int i = 0; i < count; i++)
        {
            var placeHolder = Core.GeneralSettingsManager.AppTemplateSettings.LftPlaceHolders[i];
            if (placeHolder.HolderItems.Count == 0)
                continue;

            var newItem = new TabControl();
            LeftGrid.RowDefinitions.Add(new RowDefinition());
            // Each child adds exactly one row, so Children.Count before adding equals the index of
            // the row just added.
            Grid.SetRow(newItem, LeftGrid.Children.Count);
            LeftGrid.Children.Add(newItem);

            // The splitter depends on the index, not on later placeholders having items. With
            // three placeholders where the last is empty, the grid gets tab, splitter, tab,
            // splitter.
            if (i < count - 1)
            {
                LeftGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                var newSplitter = new GridSplitter
                                      {
                                          Height = 3,
                                          HorizontalAlignment = HorizontalAlignment.Stretch
                                      };
                Grid.SetRow(newSplitter, LeftGrid.Children.Count);
                LeftGrid.Children.Add(newSplitter);
            }

            foreach (var holderItem in placeHolder.HolderItems)
            {
                // Each holder item becomes a tab whose header comes from ToName and whose content
                // is built by GetControlByType and then prepared by SetControlState.
                newItem.Items.Add(new TabItem { Header = holderItem.WindowType.ToName(), Content = SetControlState(GetControlByType(holderItem.WindowType), holderItem.WindowType) });
            }
        }
    }

    /// <summary>
    /// Mirrors FillLeftTemplate using the right-panel settings and controls; changes to one usually
    /// belong in both.
    /// </summary>
    private void FillRightTemplate()
    {
        foreach (var item in RightGrid.Children)
        {
            var elem = item as IMwiChildContent;
            elem?.OnClosing();
            var tabs = item as TabControl;
            if (tabs != null)
                foreach (var tabItem in tabs.Items.OfType<TabItem>())
                    (tabItem.Content as IMwiChildContent)?.OnClosing();
        }
        
        RightGrid.Children.Clear();
        RightGrid.RowDefinitions.Clear();

        int count = Core.GeneralSettingsManager.AppTemplateSettings.RghPlaceHolders.Count;
        var itemsCount = Core.GeneralSettingsManager.AppTemplateSettings.RghPlaceHolders.Sum(p => p.HolderItems.Count);

        if (count > 0 && itemsCount > 0 && Core.GeneralSettingsManager.AppTemplateSettings.ShowRightPnl)
        {
            if (rightColumnPanel.Width == GridLength.Auto || rightColumnPanel.Width.Value == 0)
                rightColumnPanel.Width = new GridLength(Core.GeneralSettingsManager.AppTemplateSettings.RightPnlWith > 1 ?
                    Core.GeneralSettingsManager.AppTemplateSettings.RightPnlWith : 250);

            RightGridSplitter.Visibility = Visibility.Visible;
            RightPanelExpanderIcon.Visibility = Visibility.Visible;
        }
        else
        {
            rightColumnPanel.Width = new GridLength(0);
            RightGridSplitter.Visibility = Visibility.Hidden;
            RightPanelExpanderIcon.Visibility = Visibility.Hidden;
        }

        if (!Core.GeneralSettingsManager.AppTemplateSettings.ShowRightPnl)
            return;

        for (int i = 0; i < count; i++)
        {
            var placeHolder = Core.GeneralSettingsManager.AppTemplateSettings.RghPlaceHolders[i];
            if (placeHolder.HolderItems.Count == 0)
                continue;

            var newItem = new TabControl();
            RightGrid.RowDefinitions.Add(new RowDefinition());
            Grid.SetRow(newItem, RightGrid.Children.Count);
            RightGrid.Children.Add(newItem);

            if (i < count - 1)
            {
                RightGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                var newSplitter = new GridSplitter
                {
                    Height = 3,
                    HorizontalAlignment = HorizontalAlignment.Stretch
                };
                Grid.SetRow(newSplitter, RightGrid.Children.Count);
                RightGrid.Children.Add(newSplitter);
            }

            foreach (var holderItem in placeHolder.HolderItems)
            {
                newItem.Items.Add(new TabItem { Header = holderItem.WindowType.ToName(), Content = SetControlState(GetControlByType(holderItem.WindowType), holderItem.WindowType) });
            }
        }
    }


}
}
