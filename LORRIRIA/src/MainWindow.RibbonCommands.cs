/*
 * Handles the ribbon and menu commands of the main window. Most handlers either open a modal
 * dialog owned by this window, open a web page through NavigateTo, or build an MwiChild around a
 * user control and attach it to the workspace selected in TbWorkspaces, which CurrentMwiParent
 * resolves. Panel handlers first call CheckDuplicateWindows, and for order panels also
 * CheckDuplicateTabs, so only one copy exists. They then call CreateMwiChild, set the titles and
 * content, and attach the child last. The bindable properties here raise PropertyChanged only when
 * the value really changes. Reset, file drop and time-zone change act on every chart and
 * workspace.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using Microsoft.Expression.Interactivity.Core;
using Microsoft.Win32;
using System.Windows.Controls.Ribbon;
using LORRIRIA.Behaviors;
using LORRIRIA.Broker;
using LORRIRIA.Chart;
using LORRIRIA.Cloud;
using LORRIRIA.Custom_Controls;
using LORRIRIA.Custom_Controls.ucOCOOrders;
using LORRIRIA.Helpers;
using LORRIRIA.Indicators;
using LORRIRIA.Interfaces;
using LORRIRIA.Interfaces.CloudEntities;
using LORRIRIA.MwiWindows;
using LORRIRIA.StockScanner.Models;
using LORRIRIA.StockScanner.Views;
using LORRIRIA.TradeScript;
using LORRIRIA.Windows;
using LORRIRIA.WorkspacePool;
using System.Timers;
using System.Windows.Documents;
using System.Xml.Serialization;
using System.Data;
using NLog;
using LORRIRIA.Journal;
using System.Media;
using System.Windows.Media.Animation;
using System.Runtime.CompilerServices;
using LORRIRIA.DFSwitcher;
namespace LORRIRIA
{
	public partial class MainWindow : RibbonWindow, INotifyPropertyChanged
	{
		/// <summary>
		/// The four entry handlers differ only in the order type and side passed to AddTradeWindow;
		/// the third argument is always null here.
		/// </summary>
		private void EntryBuyStop_OnClick(object sender, ExecutedRoutedEventArgs e)
		{
			AddTradeWindow(EOrderType.Stop, EOrderSide.Buy, null);
		}

		/// <summary>
		/// Returns silently when the current broker is not connected, so the OCO dialog opens only
		/// while connected. Owner keeps the dialog above this window, and ShowDialog blocks until
		/// it closes.
		/// </summary>
		private void ExecuteSimpleLimitOCO(object o)
		{
			if (!Core.Broker.CurrentBroker.IsConnected) return;
			var window = new wndSimpleOCO(Core) { Owner = this };
			window.ShowDialog();
		}

		private void EntryBuyLimit_OnClick(object sender, ExecutedRoutedEventArgs e)
		{
			AddTradeWindow(EOrderType.Limit, EOrderSide.Buy, null);
		}

		private void EntrySellStop_OnClick(object sender, ExecutedRoutedEventArgs e)
		{
			AddTradeWindow(EOrderType.Stop, EOrderSide.Sell, null);
		}

		private void EntrySellLimit_OnClick(object sender, ExecutedRoutedEventArgs e)
		{
			AddTradeWindow(EOrderType.Limit, EOrderSide.Sell, null);
		}

		private void ExecuteSimpleStopOCO(object o)
		{
			if (!Core.Broker.CurrentBroker.IsConnected) return;
			var window = new wndSimpleOCO(Core) { Owner = this };
			// This preset is the only difference from ExecuteSimpleLimitOCO. Both side combo boxes
			// start at fixed indices, which depend on the item order of the lists in wndSimpleOCO.
			window.cbxSide.SelectedIndex = 2;
			window.cbxSide1.SelectedIndex = 3;
			window.ShowDialog();
		}

		/// <summary>
		/// Uses the same connection check as the simple OCO dialogs before opening the complex OCO
		/// dialog.
		/// </summary>
		private void ExecuteComplexOCO(object o)
		{
			if (!Core.Broker.CurrentBroker.IsConnected) return;
			var window = new wndComplexOCO(Core) { Owner = this };
			window.ShowDialog();
		}

		private void BtnAllAlerts_OnClick(object sender, RoutedEventArgs e)
		{
			AddAlertWindow();
		}

		private void BtnPendingOrder_OnClick(object sender, ExecutedRoutedEventArgs e)
		{
			ShowPendingOrders();
		}

		/// <summary>
		/// Only one OCO groups panel may exist. If CheckDuplicateWindows finds one, nothing is
		/// created. Unlike the order panels, this handler neither checks tabs nor sets SpecTag.
		/// </summary>
		private void ExecuteGroupsOCO(object obj)
		{
			if (CheckDuplicateWindows(typeof(ucOCOOrders))) return;

			// CreateMwiChild may return null, and then nothing is built or attached.
			MwiChild window = CreateMwiChild();
			if (window == null) return;
			window.Title = "OCO Groups";
			window.ShortTitle = window.Title;
            var ocoOrders = new ucOCOOrders { ParentWindow = window };
			window.Content = ocoOrders;
			// Attaching to AttachedNotMinChildren of the selected workspace is the last step, done
			// after Title and Content are set.
			CurrentMwiParent.AttachedNotMinChildren.Add(window);
		}
		

		private void BtnOpenOrder_OnClick(object sender, ExecutedRoutedEventArgs e)
		{
            // The panel is created only when no ucOpenOrders exists, either as a workspace window
            // or as a tab.
            if (!CheckDuplicateWindows(typeof(ucOpenOrders)) && !CheckDuplicateTabs(typeof(ucOpenOrders)))
			{
				MwiChild window = CreateMwiChild();
				if (window == null) return;
				window.Title = "Opened Positions";
				// SpecTag is set to SecretTag on the order and history panels, but not on the OCO
				// groups or stock filter panels.
				window.SpecTag = SecretTag;
				window.ShortTitle = window.Title;
				var openOrders = new ucOpenOrders { ParentWindow = window };
				window.Content = openOrders;
             		CurrentMwiParent.AttachedNotMinChildren.Add(window);
			}
		}

        /// <summary>
        /// Same single-instance pattern as BtnOpenOrder_OnClick, applied to ucPFActualOrders.
        /// </summary>
        private void BtnPFActual_OnClick(object sender, ExecutedRoutedEventArgs e)
        {
            if (!CheckDuplicateWindows(typeof(ucPFActualOrders)) && !CheckDuplicateTabs(typeof(ucPFActualOrders)))
            {
                MwiChild window = CreateMwiChild();
                if (window == null) return;
                window.Title = "Power Fundy Actual";
                window.SpecTag = SecretTag;
                window.ShortTitle = window.Title;
                var pfActualOrders = new ucPFActualOrders { ParentWindow = window };
                window.Content = pfActualOrders;
              CurrentMwiParent.AttachedNotMinChildren.Add(window);
            }
        }

        /// <summary>
        /// Same single-instance pattern, applied to ucPFOrderHistory.
        /// </summary>
        private void BtnPFHistorical_OnClick(object sender, ExecutedRoutedEventArgs e)
        {
            if (!CheckDuplicateWindows(typeof(ucPFOrderHistory)) && !CheckDuplicateTabs(typeof(ucPFOrderHistory)))
            {
                MwiChild window = CreateMwiChild();
                if (window == null) return;
                window.Title = "Power Fundy Historical";
                window.SpecTag = SecretTag;
                window.ShortTitle = window.Title;
                var pfHistoryOrders = new ucPFOrderHistory { ParentWindow = window };
                window.Content = pfHistoryOrders;
              CurrentMwiParent.AttachedNotMinChildren.Add(window);
            }
        }

        /// <summary>
        /// Same single-instance pattern, applied to ucClosedOrders. Here SpecTag is set before the
        /// title.
        /// </summary>
        private void BtnOrdersHistory_OnClick(object sender, ExecutedRoutedEventArgs e)
        {
            if (!CheckDuplicateWindows(typeof(ucClosedOrders)) && !CheckDuplicateTabs(typeof(ucClosedOrders)))
            {
                MwiChild window = CreateMwiChild();
                if (window == null) return;
                window.SpecTag = SecretTag;
                window.Title = "Orders History";
                window.ShortTitle = window.Title;
                var closedOrders = new ucClosedOrders() { ParentWindow = window };
                window.Content = closedOrders;
                CurrentMwiParent.AttachedNotMinChildren.Add(window);
            }
        }

        private void BtnAccountInfo_OnClick(object sender, ExecutedRoutedEventArgs e)
		{
			ShowAccountInfo();
		}

		private void BtnBasketOrder_OnClick(object sender, ExecutedRoutedEventArgs args)
		{
			BasketOrdersExecute();
		}

		private void BtnCloseOrders_OnClick(object sender, ExecutedRoutedEventArgs e)
		{
			ClosePositionsExecute();
		}

		private void BtnAccountLogin_OnClick(object sender, RoutedEventArgs e)
		{
			ShowAccountLogin();
		}

		/// <summary>
		/// No Owner is set on this dialog, unlike most dialogs opened from this window.
		/// </summary>
		private void CloseOrdersSettingsExecute(object obj)
		{
			var wnd = new wndSetOrderCloseOption();
			wnd.ShowDialog();
		}

		/// <summary>
		/// Core is passed through a property in the initializer rather than through the
		/// constructor, as other dialogs here do.
		/// </summary>
		private void NewChartCommand_Execute(object obj)
		{
			wndNewChart wnd = new wndNewChart() {Core = this.Core, Owner = this};
			wnd.ShowDialog();
		}



		private void TemplateChartLayoutCommand_Execute(object obj)
		{
			wndManageTemplates wnd = new wndManageTemplates(Core) {Owner = this};
			wnd.ShowDialog();
		}

		/// <summary>
		/// Lets the user pick several chart files from Core.ChartsDirectory, filtered by
		/// Core.ChartExtenstion, and opens each one as a new chart tab.
		/// </summary>
		private void OpenChartCommand_Execute(object obj)
		{
			OpenFileDialog openDialog = new OpenFileDialog
			                            	{
			                            		InitialDirectory = Core.ChartsDirectory,
			                            		Filter = "Charts|*" + Core.ChartExtenstion
			                            	};

			openDialog.Multiselect = true;

			var result = openDialog.ShowDialog(this);
			// A cancelled dialog returns false, so nothing is loaded.
			if (!result.Value) return;
			// The whole selection is refused at once when ValidateChartsCount rejects that many
			// new charts, so none of the files is opened.
			if (!Core.MainWindow.ValidateChartsCount(openDialog.FileNames.Length))
			{
				return;
			}
            
			foreach (string s in openDialog.FileNames)
			{
				ChartSaveItem chartSchema = Core.LoadChart(s);
				// A file that fails to load shows a warning and is skipped, and the loop goes on.
				// For example, picking three files where the second cannot be read gives two
				// charts and one warning.
				if (chartSchema == null)
				{
					System.Windows.MessageBox.Show("Failed to load chart", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
					continue;
				}

				ucChart newChart = new ucChart(Core);                
				newChart.LoadChart(chartSchema);

				// The tab title is Symbol - Interval - Periodicity. A schema with Symbol EURUSD,
				// Interval 5 and Periodicity Minute yields "EURUSD - 5 - Minute".
				this.Core.MainWindow.AddChart(newChart,
				                              string.Format("{0} - {1} - {2}",
				                                            chartSchema.Symbol,
				                                            chartSchema.Interval,
				                                            chartSchema.Periodicity));               
			}
		}
        private void OpenCloudChartCommand_Execute(object o)
        {
            // The descriptor limits the cloud refresh to chart items with the icx extension.
            CloudDescriptor descriptor = new CloudDescriptor()
                                            {
                                                ItemType = ItemType.Chart,
                                                Extension = "icx",
                                            };

            // The using block disposes the busy indicator as soon as the refresh returns, so it is
            // gone before the modal picker opens.
            using (new BusyIndicator(true))
            {
                Core.GlobalCore.CloudItemsManager.UpdateCloudItemsList(descriptor);
            }

            wndCloudItems wnd = new wndCloudItems(ItemType.Chart) { Owner = this };
            var result = wnd.ShowDialog();

            // Cancelling, closing without a result, or confirming with no selected item all end
            // here without loading anything.
            if (!result.HasValue || !result.Value ||
                    wnd.CloudItemsViewModel.SelectedItem == null) return;

            using (var busyIndicator = new BusyIndicator(true))
            {
                // LoadCloudChart returns null on failure. The return inside the using block still
                // disposes the busy indicator.
                var chart = LoadCloudChart(wnd.CloudItemsViewModel.SelectedItem);
                
                if(chart == null)
                {
                    System.Windows.MessageBox.Show("Failed to load chart", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                ucChart newChart = new ucChart(Core);
                newChart.LoadChart(chart);

                // The title uses the same Symbol - Interval - Periodicity format as charts opened
                // from disk.
                this.Core.MainWindow.AddChart(newChart,
                                              string.Format("{0} - {1} - {2}",
                                                            chart.Symbol,
                                                            chart.Interval,
                                                            chart.Periodicity));
            }
        }

		/// <summary>
		/// Opens a fixed forum page through NavigateTo. The two handlers below do the same with
		/// other fixed pages.
		/// </summary>
		private void BtnAOD_OnClick(object sender, RoutedEventArgs e)
		{
			NavigateTo("http://www.forum.example/forums/watch-live/");
		}
		

		private void BtnTechnicalAnalysis_OnClick(object sender, RoutedEventArgs e)
		{
			NavigateTo("http://www.forum.example/forums/technical-analysis/#eurusd");
		}

		private void BtnEconomicCalendar_OnClick(object sender, RoutedEventArgs e)
		{
			NavigateTo("http://www.forum.example/forex-economic-calendar/");
		}
		


	
		/// <summary>
		/// Opens the support dialog modally above this window.
		/// </summary>
		private void SupportAction(object sender, ExecutedRoutedEventArgs e)
		{
            wndSupport win = new wndSupport { Owner = this };
            win.ShowDialog();
		}

		private void ManualsAction(object sender, ExecutedRoutedEventArgs e)
		{
            OpenTutorialsPage();
		}

		private void FeatureRequestAction(object sender, ExecutedRoutedEventArgs e)
		{
			NavigateTo("https://features.ideas.example/");
		}

		private void BugReportAction(object sender, ExecutedRoutedEventArgs e)
		{
			NavigateTo("https://bugs.ideas.example/");
		}

		private void ChartingProgramManualAction(object sender, ExecutedRoutedEventArgs e)
		{
			NavigateTo("http://www.manuals.example/manuals/charting/1/en/topic/disclaimer");
		}

      /// <summary>
      /// Returns the MwiWindow hosted by the selected workspace tab. It is null when the selected
      /// item is not a CloseableTabItem or its content is not an MwiWindow. Off the UI thread the
      /// read is marshalled with a synchronous Dispatcher.Invoke, because TbWorkspaces may only be
      /// read on its own thread. The captured local carries the result back.
      /// </summary>
      private MwiWindow CurrentMwiParent
      {
         get
         {
            MwiWindow parent = null;
            if (TbWorkspaces.CheckAccess())
            {
               if (TbWorkspaces.SelectedItem is CloseableTabItem)
               {
                  parent = ((CloseableTabItem)TbWorkspaces.SelectedItem).Content as MwiWindow;
               }
            }
            else
            {
               TbWorkspaces.Dispatcher.Invoke(new System.Action(() =>
                  {
                     if (TbWorkspaces.SelectedItem is CloseableTabItem)
                     {
                        parent = ((CloseableTabItem) TbWorkspaces.SelectedItem).Content as MwiWindow;
                     }
                  }));
            }
            return parent;
         }
      }



      /// <summary>
      /// Assigning an equal account is ignored, so bindings get no redundant PropertyChanged.
      /// </summary>
      public IAccountInfo DefaultAccount
      {
         get { return _defaultAccount; }
         set
         {
            if (Equals(value, _defaultAccount)) return;
            _defaultAccount = value;
            OnPropertyChanged("DefaultAccount");
         }
      }

      /// <summary>
      /// Has a private setter. While it is true, SelectedItem changes are not reported to
      /// WorkspacePool.
      /// </summary>
      public bool WspLoading { get; private set; }

        /// <summary>
        /// Handles a drag-reorder of workspace windows. The argument must be a ReorderItems whose
        /// Source and Target are both MwiChild, or nothing happens. Both indices come from
        /// NotMinChildren of the current workspace and are passed to MoveChild target first.
        /// </summary>
        private void ReorderWindowExecute(object o)
        {
            ReorderItems ri = o as ReorderItems;
            if (ri == null) return;
            MwiChild source = ri.Source as MwiChild;
            MwiChild target = ri.Target as MwiChild;
            if (source == null || target == null) return;

            int sourceIdx = CurrentMwiParent.NotMinChildren.IndexOf(source);
            int targetIdx = CurrentMwiParent.NotMinChildren.IndexOf(target);

            CurrentMwiParent.MoveChild(targetIdx, sourceIdx);
            UpdateWindowsTab();
            UpdateWindowsTab();
            // Turning IsSelected off and then on again forces a fresh selection of the windows tab
            // after the reorder.
            tabWindows.IsSelected = false;
            tabWindows.IsSelected = true;
        }


        /// <summary>
        /// Replacing the collection raises PropertyChanged. Changes inside it are reported by
        /// ObservableCollection itself.
        /// </summary>
        public ObservableCollection<MwiChild> CurrentMinMwiWindows
        {
            get { return _currentMinMwiWindows; }
            set
            {
                if (Equals(value, _currentMinMwiWindows)) return;
                _currentMinMwiWindows = value;
                OnPropertyChanged("CurrentMinMwiWindows");
            }
        }

        public ObservableCollection<MwiChild> CurrentMwiWindows
        {
            get { return _currentMwiWindows; }
            set
            {
                if (Equals(value, _currentMwiWindows)) return;
                _currentMwiWindows = value;
                OnPropertyChanged("CurrentMwiWindows");
            }
        }



        /// <summary>
        /// Unlike the neighbouring collections, assigning this property raises no PropertyChanged.
        /// </summary>
        public ObservableCollection<RunningATS> ATSSystems { get; set; }

		public ObservableCollection<ConnectionStatusViewModel> Connections
		{
			get { return _connections; }
			set
			{
				if (Equals(value, _connections)) return;
				_connections = value;
				OnPropertyChanged("Connections");
			}
		}

		/// <summary>
		/// The argument must be an MwiChild, or the cast throws. UpdateLayout runs layout at once
		/// after the focus change.
		/// </summary>
		private void SelectMwiWindowExecute(object o)
		{
			SetFocus((MwiChild) o);
			UpdateLayout();
		}

		/// <summary>
		/// Renames a workspace. GetNewWorkspaceWindowName starts from the current name, and a null
		/// result leaves the name unchanged.
		/// </summary>
		private void TabDoubleClick_Execute(object o)
		{
			var mwiWindow = (MwiWindow)((CloseableTabItem) o).Content;
			if (mwiWindow == null) return;
			string name = GetNewWorkspaceWindowName(mwiWindow.WindowName);
			if (name == null) return;
			mwiWindow.WindowName = name;
		}

		/// <summary>
		/// Asks for a new tab background, starting from the current one. Tabs with null content are
		/// ignored, and a cancelled dialog keeps the old colour.
		/// </summary>
		private void TabColorButtonClick_Execute(object o)
		{
			var tab = (CloseableTabItem) o;
			if (tab == null) return;
			if ((MwiWindow)tab.Content == null) return;
			var wnd = new wndSelectColor(tab.TabBackground);
			var result = wnd.ShowDialog();
            if (!result.HasValue || !result.Value) return;
			tab.TabBackground = wnd.SelectedColor;
		}

		private void UltimateScanner_Execute(object o)
		{
			NavigateTo("http://scanner.example/");
		}

		private void EducationCommandExecute(object o)
		{
			NavigateTo("https://learn.vendor.example/learn/sign_in?return_to=%2Flearn%2F");
		}

		/// <summary>
		/// The download list is fetched before the dialog opens. If GetDownloads returns false, an
		/// error is shown and the dialog is not opened.
		/// </summary>
		private void DownloadsCommandExecute(object obj)
		{
			if (!Core.Connector.GetDownloads())
			{
				System.Windows.MessageBox.Show(this, "Connection to server failed.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
				return;
			}

			var wnd = new wndDownloads {Owner = this};
			wnd.ShowDialog();
		}

		private void AnalystOnDemandCommandExecute(object o)
		{
			NavigateTo("https://vendor.example/aod-link/");
		}

	

		private void ReleaseNotesExecute(object obj)
		{
			NavigateTo(Core.RELEASE_NOTES);
		}

        /// <summary>
        /// PropertyChanged fires only when the flag actually flips.
        /// </summary>
        public bool IsExportAllowed 
		{
			get { return _isExportAllowed; }
			set {
				if (value != _isExportAllowed) {
					_isExportAllowed = value;
					OnPropertyChanged("IsExportAllowed");
				}
			}
		}

		/// <summary>
		/// Copies the ExportAllowed permission from the global permission manager. Through the
		/// property setter, bound controls are notified only when the permission changed.
		/// </summary>
		private void CheckExportAllowed()
		{
			IsExportAllowed = LORRIRIA.Core.GlobalCore.PermissionManager[PernissionManager.PermissionType.ExportAllowed];
		}

		/// <summary>
		/// Restores default settings after confirmation. If any chart runs an auto trading system
		/// the user is asked again, and again if any chart has running alerts. Answering No at any
		/// prompt cancels before anything changes. Then settings are reset, the workspaces are
		/// replaced by the default set, the time zone becomes Eastern, and the side panels are
		/// rebuilt.
		/// </summary>
		private void BtnReset_OnClick(object sender, RoutedEventArgs e)
		{
			if (System.Windows.MessageBox.Show(this, "Are you sure you want to reset the application back to default settings?", "Question", MessageBoxButton.YesNo, MessageBoxImage.Question) !=
			    MessageBoxResult.Yes) return;

			if (AllCharts.Any(p => p.IsATSInUse()))
			{
				if (System.Windows.MessageBox.Show("There are charts that use auto trading systems. All systems will be stopped. Do you want to continue?", "Info", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
				{
					return;
				}
			}

			if (AllCharts.Any(p => p.IsRunningAlertsContain()))
			{
				if (System.Windows.MessageBox.Show("There are charts that contain running alerts. All alerts will be stopped. Do you want to continue?", "Info", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
				{
					return;
				}
			}

			Core.GlobalCore.ResetToDefault();

			CloseableTabItem selectedItem = null;
			// The loop runs over a copy of the items, so it is not disturbed if closing a
			// workspace changes TbWorkspaces.Items. The selected tab is skipped and closed only
			// after LoadDefaultWsp, so one workspace tab stays open while the default one loads.
			foreach (CloseableTabItem t in TbWorkspaces.Items.Cast<CloseableTabItem>().ToList())
			{
				if (t == TbWorkspaces.SelectedItem)
				{
					selectedItem = t;
					continue;
				}

				CloseWorkspace(t, true);
			}

			LoadDefaultWsp();

			CloseWorkspace(selectedItem, true);


			// FindSystemTimeZoneById throws if the system has no zone with this id. The zone is
			// assigned only when its Id differs from the current one.
			TimeZoneInfo easternZone = TimeZoneInfo.FindSystemTimeZoneById("Eastern Standard Time");
			if (!easternZone.Id.Equals(Core.TimeZone.Id))
			{
				Core.TimeZone = easternZone;
			}
			// Each side panel is refilled from its template and then collapsed if the app template
			// settings say so. The order is left, right, bottom.
			FillLeftTemplate();

			if(Core.GeneralSettingsManager.AppTemplateSettings.IsLeftPnlCollapsed)
			{
				CollapseLeftPanel();
			}
			FillRightTemplate();

			if(Core.GeneralSettingsManager.AppTemplateSettings.IsRightPnlCollapsed)
			{
				CollapseRightPanel();
			}
			FillBottomTemplate();

			if(Core.GeneralSettingsManager.AppTemplateSettings.IsBtmPnlCollapsed)
			{
				CollapseBtmPanel();
			}
		}

		/// <summary>
		/// Only file drops are handled, and the first file decides the mode. If it ends in .ws,
		/// ignoring case, the whole list is passed to LoadWorkspaces on a background thread.
		/// Otherwise each .icx file is opened as a chart and other files are ignored. For example,
		/// dropping a.icx then b.ws opens a.icx only.
		/// </summary>
		private void MainWindow_OnDrop(object sender, System.Windows.DragEventArgs e)
		{
			if (e.Data.GetDataPresent(System.Windows.DataFormats.FileDrop))
			{
				var files = (string[])e.Data.GetData(System.Windows.DataFormats.FileDrop);
				if (files.Length == 0) return;

				if(Path.GetExtension(files[0]).ToUpperInvariant() == ".WS")
				{
					var wsps = files.ToList();
					// Loading runs off the UI thread. IsBackground lets the process exit without
					// waiting for it. The list is copied before the thread starts.
					Thread thread = new Thread(() => LoadWorkspaces(wsps, false)) { IsBackground = true, Priority = ThreadPriority.AboveNormal };
					thread.Start();
				}
				else
				{
					foreach (string file in files)
					{
						if (Path.GetExtension(file).ToUpperInvariant() == ".ICX")
						{
							OpenDroppedChart(file);
						}
					}
				}
			}
		}

		/// <summary>
		/// Removes the Quick Access Toolbar entries from the ribbon context menu each time it
		/// opens. Items are matched by their English header text, ignoring case. Any exception is
		/// logged as a warning, and the menu opens as it is.
		/// </summary>
		private void RibbonMenu_Opened(object sender, RoutedEventArgs e)
		{
			try
			{
				var ribbonContextMenu = sender as RibbonContextMenu;
				if (ribbonContextMenu == null) return;

				// menuItems is only used to find the items. Their positions are looked up again in
				// the live Items collection, which also holds separators. So the second lookup
				// still finds the right index after the first pair is removed.
				List<RibbonMenuItem> menuItems = ribbonContextMenu.Items.OfType<RibbonMenuItem>().ToList();
				if (menuItems.Count == 0)
					return;

				//quick access below ribbon
				var show = menuItems.FirstOrDefault(p => p.Header.ToString().Equals("_Show Quick Access Toolbar below the Ribbon", StringComparison.InvariantCultureIgnoreCase));
				if (show != null)
				{
					int idx = ribbonContextMenu.Items.IndexOf(show);

					if (idx >= 0)
					{
						ribbonContextMenu.Items.RemoveAt(idx); //remove item
						ribbonContextMenu.Items.RemoveAt(idx); //remove separator
					}
				}


				var add = menuItems.FirstOrDefault(p => p.Header.ToString().Equals("_Add to Quick Access Toolbar", StringComparison.InvariantCultureIgnoreCase));
				if (add != null)
				{
					int idx = ribbonContextMenu.Items.IndexOf(add);

					if (idx >= 0)
					{
						ribbonContextMenu.Items.RemoveAt(idx); //remove item
						ribbonContextMenu.Items.RemoveAt(idx); //remove separator
					}
				}
			}
			catch (Exception ex)
			{
				_logger.WarnException(
					"Failed to remove 'Show Quick Access Toolbar'. Msg: " + ex.Message, ex);
			}
		}

		/// <summary>
		/// Single-instance panel like the OCO groups panel. Only CheckDuplicateWindows is
		/// consulted, and no SpecTag is set.
		/// </summary>
		private void StockScanner_Execute(object o)
		{
			if (CheckDuplicateWindows(typeof(ucStockScanners))) return;

			MwiChild window = CreateMwiChild();
			if (window == null) return;
			window.Title = "Stock Filter";
			window.ShortTitle = window.Title;
			var stockScanner = new ucStockScanners { ParentWindow = window };
			window.Content = stockScanner;
			CurrentMwiParent.AttachedNotMinChildren.Add(window);
		}

		/// <summary>
		/// Opens the password dialog modally above this window.
		/// </summary>
		private void BtnChangePassword_OnClick(object sender, RoutedEventArgs e)
		{
			wndChangePassword wnd = new wndChangePassword
			                        	{
			                        		Owner = this
			                        	};
			wnd.ShowDialog();
		}

		/// <summary>
		/// The menu item's Tag selects the layout: Cascade, Tile, VTile for vertical, or HTile for
		/// horizontal. Any other tag does nothing.
		/// </summary>
		private void mnuWindowsArrange_OnClick(object sender, RoutedEventArgs e)
		{
			var ribbonMenuItem = sender as RibbonMenuItem;
			if (ribbonMenuItem == null) return;

			if (ribbonMenuItem.Tag.Equals("Cascade"))
			{
				ArrangeWindows(LORRIRIA.MwiWindows.ETileType.Cascade);
			}
			else if (ribbonMenuItem.Tag.Equals("Tile"))
			{
				ArrangeWindows(LORRIRIA.MwiWindows.ETileType.Tile);
			}
			else if (ribbonMenuItem.Tag.Equals("VTile"))
			{
				ArrangeWindows(LORRIRIA.MwiWindows.ETileType.Vertical);
			}
			else if (ribbonMenuItem.Tag.Equals("HTile"))
			{
				ArrangeWindows(LORRIRIA.MwiWindows.ETileType.Horizontal);
			}
		}
		
		private void BtnSettings_OnClick(object sender, RoutedEventArgs e)
		{
			ShowGlobalSettings();
		}

		private void BtnEmail_OnClick(object sender, RoutedEventArgs e)
		{
			ManageEmails();
		}

		/// <summary>
		/// Only OK continues. Workspaces are reloaded on a background thread at Highest priority,
		/// and no file list is passed, unlike the drop path.
		/// </summary>
		private void MnuLoadPrevious_OnClick(object sender, RoutedEventArgs e)
		{
			if (System.Windows.MessageBox.Show(
				"Make sure you have saved any changes you made after opening the application before proceeding or else unsaved changes will be lost. Would you like to revert to your previously saved workspaces now?",
				"Question", MessageBoxButton.OKCancel, MessageBoxImage.Question) != MessageBoxResult.OK) return;

			Thread thread = new Thread(() => LoadWorkspaces()) { IsBackground = true, Priority = ThreadPriority.Highest };
			thread.Start();
		}

		/// <summary>
		/// Captures the screen, asks where to save it as a PNG, writes the file and opens it. The
		/// alarm sound afterwards is in its own try block. It plays after a successful save or
		/// after a caught exception, but not when the capture is null or the save dialog is
		/// cancelled, because those paths return.
		/// </summary>
		private void btnScreenCapture_OnClick(object sender, RoutedEventArgs e)
		{
			try
			{
				var enc = GlobalHelper.CreateScreenshot();
				if (enc == null)
				{
					System.Windows.MessageBox.Show("Failed to save screenshot");
					return;
				}

				var dlg = new SaveFileDialog() { Filter = "Image|*.png", Title = "Save", FileName = "Screenshot" };
				var result = dlg.ShowDialog(this);
				if (!result.HasValue || !result.Value) return;

				// FileMode.Create overwrites an existing file with the same name.
				using (FileStream stream = new FileStream(dlg.FileName, FileMode.Create))
				{
					enc.Save(stream);
					stream.Flush();
				}

				// Process.Start with a file path opens it in the program associated with its
				// extension.
				if (File.Exists(dlg.FileName))
				{
					Process.Start(dlg.FileName);
				}
			}
			catch (Exception ex)
			{
				_logger.ErrorException(string.Empty, ex);
				System.Windows.MessageBox.Show("Failed to save screenshot: " + ex.Message);
			}

		    try
		    {
                // The sound file path is fixed. If it cannot be loaded or played, only a warning
                // is logged.
                using (SoundPlayer player = new SoundPlayer(@"c:\Windows\Media\Alarm01.wav"))
                {
                    player.Play();
                }
		    }
		    catch (Exception ex)
		    {
		        _logger.WarnException("Play sound after screen capture save.", ex);
		    }
		}

        private void btnVideoCapture_OnClick(object sender, RoutedEventArgs e)
        {
        }

	    private void BtnJournal_OnClick(object sender, RoutedEventArgs e)
	    {
	        ShowJournal();
	    }

		/// <summary>
		/// Lets the user pick a data feed, starting from the current one. ResumeUCS runs only when
		/// both feeds exist and have different runtime types. Cancelling, or picking another feed
		/// of the same type, changes nothing here.
		/// </summary>
		private void btnFeedSwitch_OnClick(object sender, RoutedEventArgs e)
		{
			var oldFeed = Core.GlobalCore.DataManager.GetFeed();

			wndSwitchFeed switchFeedWindow = new wndSwitchFeed(oldFeed);
			var result = switchFeedWindow.ShowDialog();

			if(result.HasValue && result.Value)
			{
				var newFeed = switchFeedWindow.SelectedFeed != null ? switchFeedWindow.SelectedFeed.DFeed : null;
                if (oldFeed != null && newFeed != null && oldFeed.GetType() != newFeed.GetType())
				{
					Core.GlobalCore.ResumeUCS(newFeed);
				}
			}
		}

		/// <summary>
		/// The notice always appears first. If charts run auto trading systems, the user may
		/// cancel. A cancelled time-zone dialog returns before any system is stopped. After a
		/// confirmed choice, every chart with an ATS has it stopped and removed before
		/// Core.TimeZone changes.
		/// </summary>
		private void MnuChangeTimeZone_OnClick(object sender, RoutedEventArgs e)
		{
			System.Windows.MessageBox.Show("Please note. If the timezone is changed, all objects on the charts will be shifted.",
			                               "Error", MessageBoxButton.OK, MessageBoxImage.Error);
			if (AllCharts.Any(p => p.IsATSInUse()))
			{
				if (System.Windows.MessageBox.Show("There are charts that use auto trading systems. All systems will be stopped. Do you want to continue?", "Info", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
				{
					return;
				}
			}
			var wnd = new wndSelectTimeZone() {TimeZone = Core.TimeZone};
			wnd.Owner = this;
			var res = wnd.ShowDialog();
			if (!res.HasValue || !res.Value) return;

			foreach (ucChart chart in AllCharts)
			{
				if (chart.IsATSInUse())
				{
					chart.StopAndRemoveATSSystem();
				}
			}
			Core.TimeZone = wnd.TimeZone;
		}
		/// <summary>
		/// Opens the keyboard shortcut settings modally above this window.
		/// </summary>
		private void ShortCutSettingsExecute(object o)
		{
			var wnd = new wndKeyboardShortcuts { Owner = this };
            wnd.ShowDialog();
		}

		private void ServerStatusExecute(object obj)
		{
			NavigateTo(Core.SERVER_STATUS);
		}

        /// <summary>
        /// Goes through the normal Close path of the window, as its close button does.
        /// </summary>
        private void MnuExit_OnClick(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

		/// <summary>
		/// Keyed by Guid. The private setter means only MainWindow replaces the dictionary.
		/// </summary>
		public Dictionary<Guid, ExpertWorkspace> ExpertWorkspaces { get; private set; }

	    /// <summary>
	    /// Forwards to the pool held by Core.GlobalCore instead of keeping its own reference.
	    /// </summary>
	    public LORRIRIA.WorkspacePool.WorkspacePool WorkspacePool
	    {
	        get { return Core.GlobalCore.WorkspacePool; }
	    }

		/// <summary>
		/// Null assignments are ignored, so the property keeps the last selected tab. A new tab is
		/// reported to WorkspacePool by its ID unless a workspace load is in progress.
		/// </summary>
		public CloseableTabItem SelectedItem
		{
			get { return _selectedItem; }
			set
			{
				if (value == null) return;
				if (Equals(value, _selectedItem)) return;
				_selectedItem = value;
				OnPropertyChanged("SelectedItem");
				if (!WspLoading && _selectedItem != null)
				{
					WorkspacePool.SelectedTabChanged(_selectedItem.ID);
				}
			}
		}

		/// <summary>
		/// Has a private setter, so only MainWindow sets it.
		/// </summary>
		public bool IsClosing { get; private set; }
	}
}
