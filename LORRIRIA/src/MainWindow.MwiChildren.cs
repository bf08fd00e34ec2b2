/*
 * Handles the main window's multi-window (MDI-style) workspace: creating and placing child
 * windows, building their content by control type, and closing the application. Closing asks a
 * series of questions that can cancel the close, then saves workspaces and settings and shuts down
 * pop-ups and data. Workspaces are loaded from local files or from expert workspaces on a server,
 * and can be uploaded to cloud storage under a name and a count limit. FocusOnChart finds the
 * chart that holds an alert across all workspace tabs and brings it forward. Several methods check
 * the Dispatcher and marshal UI work onto the UI thread when called from elsewhere.
 */
namespace LORRIRIA
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Diagnostics;
	using System.IO;
	using System.Linq;
	using System.Threading;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Input;
	using System.Windows.Media;

	using System.Windows.Controls.Ribbon;

	using LORRIRIA.Auto_Trading_System;
	using LORRIRIA.Broker;
	using LORRIRIA.Chart;
	using LORRIRIA.Chart.Alerts;
	using LORRIRIA.Classes;
	using LORRIRIA.Custom_Controls;
	using LORRIRIA.Custom_Controls.ucOrders;
	using LORRIRIA.Custom_Controls.ucOCOOrders;
	using LORRIRIA.EconomicCalendar.Presentation.View.UserControls;
	using LORRIRIA.Helpers;
	using LORRIRIA.Interfaces;
	using LORRIRIA.Journal;
	using LORRIRIA.MwiWindows;
	using LORRIRIA.WebkitBrowser;
	using LORRIRIA.Windows;

	using NLog;
	using System.Collections.Generic;
	using System.Linq;
	using System.IO;
	using System.Diagnostics;
	using System.Threading;
	using LORRIRIA.Interfaces.CloudEntities;
	using LORRIRIA.Cloud;
	using LORRIRIA.SettingsManagers;
	using LORRIRIA.Broker;
	using LORRIRIA.Chart.Alerts;
	using JetBrains.Annotations;
	using LORRIRIA.Indicators;

	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : INotifyPropertyChanged
	{
		#region events

		private void MainWindow_OnClosing(object sender, CancelEventArgs e)
		{
			// When a process kill is running, _forceDisconnected is set, and that flag skips every
			// confirmation prompt below so closing is never blocked.
			if (IsProcessKillRuning())
				_forceDisconnected = true;
			bool stopAlerts = false;

			// Each Yes/No prompt cancels the whole close on No. The prompts run in a fixed order:
			// auto trading systems, running alerts, positions, OCO groups.
			if (this.AllCharts.Any(p => p.IsATSInUse()) && !_forceDisconnected)
			{
				if (MessageBox.Show("There are charts that use auto trading systems. All systems will be stopped. Do you want to continue?", "Info", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
				{
					e.Cancel = true;
					return;
				}

				stopAlerts = true;
			}

			if (this.AllCharts.Any(p => p.IsRunningAlertsContain()) && !_forceDisconnected)
			{
				if (MessageBox.Show("There are charts that contain running alerts. All alerts will be stopped. Do you want to continue?", "Info", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
				{
					e.Cancel = true;
					return;
				}

				stopAlerts = true;
			}

			// The question about positions opened by auto trading systems is skipped when
			// stopAlerts is already true, because the user has already agreed to stop systems or
			// alerts. The orders are copied with ToList before they are searched.
			if (this.Core.Broker != null && this.Core.Broker.CurrentBroker.IsConnected && !stopAlerts && this.Core.Broker.CurrentBroker.Orders.ToList().Any(p => p.PlacedBy == EPlaceBy.AutoTradingSystem) && !_forceDisconnected)
			{
				if (MessageBox.Show("There are positions opened by auto trading systems. Do you want to continue?", "Info", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
				{
					e.Cancel = true;
					return;
				}
			}


			if (this.Core.Broker != null && this.Core.Broker.CurrentBroker.IsConnected && this.Core.OCOManager.CheckGroups() && !_forceDisconnected)
			{
				if (MessageBox.Show("Some of your broker accounts contain OCO orders, all OCO orders will be unlinked. Do you want to continue?", "Info", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
				{
					e.Cancel = true;
					return;
				}
			}

			// This step and the following steps run only after every prompt has been accepted or
			// skipped.
			SavePanelsSizeAndState();
			_wspSavingTimer.Stop();
			_backupSavingTimer.Stop();
			this.IsClosing = true;
			
			// While a workspace is still loading, the method returns here. IsClosing is set and
			// the timers are stopped, but workspaces, favorites, ribbon state and alerts are not
			// saved, and nothing after this point is closed or disposed.
			if(this.WspLoading)
				return;

			// The expert workspace list is given to the workspace manager before SaveAllWorkspaces
			// runs.
			this.Core.WorkspaceManager.SetExpertWspList(this.ExpertWorkspaces.Select(p => p.Value));
			SaveAllWorkspaces(false);
			this.Core.SaveFavorite();
			Properties.Settings.Default.IsRibbonMinimized = this.Ribbon.IsMinimized;
			this.Core.AlertManager.SaveAlert();
			// The loop stops and removes the auto trading system of each chart in the current
			// workspace. It works on a copied list.
			var listToStop = this.Core.MainWindow.CurrentWspCharts.ToList();
			for (var i = 0; i < listToStop.Count; i++)
			{
				listToStop[i].StopAndRemoveATSSystem();
			}

			// Iterating a copy keeps the enumeration valid if closing a detached window changes
			// DetachedChildren.
			var temp = new List<MwiChild>(this.CurrentMwiParent.DetachedChildren);
			foreach (var child in temp)
				child.ParentAttachableWindow.Close();

			if (_wndECEventAlertPopUP != null)
			{
				_wndECEventAlertPopUP.IsClosing = true;
				_wndECEventAlertPopUP.Close();
			}

			if (_wndAlertPop != null)
			{
				_wndAlertPop.IsClosing = true;
				_wndAlertPop.Close();
			}

			if (_atsPopUp != null)
			{
				_atsPopUp.IsClosing = true;
				_atsPopUp.Close();
			}

			if(_atsConfirmationView != null)
			{
				_atsConfirmationView.IsClosing = true;
				_atsConfirmationView.Close();
			}

			// The data manager is disposed last, after charts, detached windows and pop-ups have
			// been shut down.
			Core.DataManager.Dispose();
		}

		/// <summary>
		/// Returns null, after showing a warning, when there is no current workspace. Otherwise it
		/// returns a gray child window placed on the first free diagonal slot.
		/// </summary>
		private MwiChild CreateMwiChild()
		{
			if (this.CurrentMwiParent == null)
			{
				MessageBox.Show("Please, add workspace.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
				return null;
			}

			var res = new MwiChild
					  {
						  Background = SolidColorBrushCache.GetBrush(Colors.Gray),
						  BorderBrush = SolidColorBrushCache.GetBrush(Colors.Black)
					  };

			double left = 0;
			double top = 0;

			// The loop steps the position 25 units at a time along the diagonal until no existing
			// child sits at that spot. For example, with children at (0,0) and (25,25), the new
			// child goes to (50,50). If the walk passes the parent's width or height first, the
			// child is placed at the first step past that bound.
			while (left < this.CurrentMwiParent.ActualWidth && top < this.CurrentMwiParent.ActualHeight)
			{
				if (!this.CurrentMwiParent.Children.Any(
					mwiChild =>
					DoubleEx.NearEquals(left, Canvas.GetLeft(mwiChild)) &&
					DoubleEx.NearEquals(top, Canvas.GetTop(mwiChild))))
				{
					break;
				}

				left += 25;
				top += 25;
			}

			this.CurrentMwiParent.SetLeft(res, left);
			this.CurrentMwiParent.SetTop(res, top);
			return res;
		}

		private MwiDialogWindow CreateMwiDialog()
		{
			return new MwiDialogWindow();
		}

		/// <summary>
		/// Wraps a chart in a new child window and wires it the same way MwiChildContentCreator
		/// wires a restored ucChart. Returns null when no workspace exists.
		/// </summary>
		internal MwiChild AddChart(ucChart chart, string title)
		{
			MwiChild child = this.CreateMwiChild();
			if (child == null)
			{
				return null;
			}

			chart.SelectionChanged += ChartOnLoaded;
			chart.OrdersDataNeeded += ChartOnOrdersDataNeeded;
			child.Title = title;
			child.Content = chart;
			chart.ParentWindow = child;
			child.ShortTitle = title;
			// The child is registered among the attached, non-minimized children of the current
			// workspace.
			CurrentMwiParent.AttachedNotMinChildren.Add(child);
			return child;
		}

		#region Workspace

		private void OpenTutorialsPage()
		{
			NavigateTo("http://www.chartingsuite.example/charting-software/tutorials/index.php");
		}

		#endregion


		#region Private Methods

		/// <summary>
		/// The chart list is snapshotted on the calling thread. TurnOn is then called for each
		/// chart on a thread-pool thread, so the method returns before the charts are turned on.
		/// </summary>
		private void ReloadCharts()
		{
			var charts = this.AllCharts.ToList();
			ThreadPool.QueueUserWorkItem(state =>
				{
					foreach (var chart in charts)
					{
						chart.TurnOn();
					}
				});
		}

		public bool ValidateChartsCount(int count)
		{
			// Fails when the new total would exceed 15. For example, 14 existing charts plus a
			// request for 2 gives 16, so the method returns false.
			if (this.CurrentWspCharts.Count + count > 15)
			{
				// The message box must be shown on the UI thread. From another thread it is sent
				// with a synchronous Dispatcher.Invoke, so false is returned only after the user
				// has dismissed it.
				if (this.Dispatcher.CheckAccess())
					MessageBox.Show(this, "You cannot add more than 15 charts to a workspace.", "Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
				else
					this.Dispatcher.Invoke(
						(Action)
						(() => MessageBox.Show(
							this,
							"You cannot add more than 15 charts to a workspace.",
							"Info",
							MessageBoxButton.OK,
							MessageBoxImage.Asterisk)));
				return false;
			}

			return true;
		}

		private void ArrangeWindows(ETileType type)
		{
			// After tiling, the child collection is invalidated and the windows tab is refreshed
			// so both match the new arrangement.
			this.CurrentMwiParent.Arrange(type);
			this.CurrentMwiParent.InvalidateChildCollection();
			this.UpdateWindowsTab();
		}

		private void ShowGlobalSettings()
		{
			var dialog = new wndChartSettings {Owner = this};
			var res = dialog.ShowDialog();
			// A cancelled or closed dialog (null or false) leaves the settings unsaved. Only an
			// explicit true saves them.
			if (res == null || res == false)
			{
				return;
			}

			this.Core.SaveSettings();
		}

		/// <summary>
		/// Downloads a chart from cloud storage by its ID through the global core. An empty buffer
		/// yields null; any other buffer is parsed with LoadChart.
		/// </summary>
		static ChartSaveItem LoadCloudChart(CloudItemViewModel chart)
		{
			var descriptor = new CloudDescriptor { ID = chart.ID, ItemType = ItemType.Chart };
			var buffer = Core.GlobalCore.CloudItemsManager.DownloadCloudItem(descriptor);

			if (buffer.Length == 0)
			{
				return null;
			}

			return Core.GlobalCore.LoadChart(buffer);
		}

		private void ExecuteSaveWspToCloud()
		{
			// Does nothing when the selected tab is not a CloseableTabItem.
			var tab = TbWorkspaces.SelectedItem as CloseableTabItem;

			if (tab == null)
			{
				return;
			}

			this.SaveCloudWorkpace(tab, false);
		}

		/// <summary>
		/// With saveAll false, the method refreshes the cloud list, enforces the limit, asks for a
		/// name, and confirms before overwriting. With saveAll true, it uses the tab header as the
		/// name with no prompts and no success message. Failures are reported in both modes.
		/// </summary>
		private void SaveCloudWorkpace(CloseableTabItem tab, bool saveAll)
		{
			string wspName;

			var core = Core.GlobalCore;

			var descriptor = new CloudDescriptor { ItemType = ItemType.Workspace, Extension = "ws" };
			TaskResult result = null;
			bool failedToSerialize = false;

			// Saving new item case
			if (!saveAll)
			{
				int wspCount;

				using (new BusyIndicator(true))
				{
					// The cloud list is refreshed first so that the count and the duplicate-name
					// check use current server data.
					core.CloudItemsManager.UpdateCloudItemsList(descriptor);
					wspCount = core.CloudItemsManager.CloudDescriptors.Count;
				}

				// The check is an exact equality with 20. At 19 saved workspaces a new save is
				// still allowed.
				if (wspCount == 20)
				{
					MessageBox.Show("You are currently allowed to save up to 20 workspaces on the cloud server.", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
					return;
				}

				var wnd = new wndSetName(tab.Header.ToString()) { Owner = this };
				var dialogResult = wnd.ShowDialog();
				if (dialogResult != true)
				{
					return;
				}

				wspName = wnd.txtName.Text;

				// Name matching uses an invariant-culture, case-sensitive comparison, so names
				// that differ only in case do not count as duplicates.
				var desc = core.CloudItemsManager.CloudDescriptors.FirstOrDefault(x => x.Name.Equals(wspName, StringComparison.InvariantCulture));
				if (desc != null)
				{
					var overwriteRes = MessageBox.Show(this, string.Format("Workspace with same name '{0}' already exist, do you want to replace it?", desc.Name), "Question", MessageBoxButton.YesNo, MessageBoxImage.Question);
					if (overwriteRes != MessageBoxResult.Yes)
					{
						return;
					}
				}
			}
			// Save all case
			else
			{
				wspName = (string)tab.Header;
			}

			descriptor.Name = wspName;

			using (new BusyIndicator(true))
			{
				var item = this.CreateWorkspaceSaveItem(tab.Content as MwiWindow, tab.ID);

				// A null save item or an empty serialized string is treated as a serialization
				// failure, and nothing is uploaded.
				var workspace = item != null ? this.Core.WorkspaceManager.SaveWorkspace(item) : string.Empty;
				if (!string.IsNullOrEmpty(workspace))
				{
					descriptor.Buffer = workspace;
					result = core.CloudItemsManager.UploadCloudItem(descriptor);
				}
				else
				{
					failedToSerialize = true;
				}
			}

			// The error message boxes are shown after the busy indicator is disposed.
			if (failedToSerialize)
			{
				MessageBox.Show(this, "Failed to serialize workspace.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
				return;
			}
			
			// A null result means no upload happened. A result with a false Status shows its own
			// ErrorMessage.
			if (result == null || !result.Status)
			{
				MessageBox.Show(this, result != null ? result.ErrorMessage : "Failed to upload Workspace on server.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
				return;
			}

			if (!saveAll)
			{
				MessageBox.Show(this, string.Format("Workspace '{0}' uploaded.", wspName), "Info", MessageBoxButton.OK, MessageBoxImage.Information);
			}
		}

		/// <summary>
		/// Maps a content type to a newly built control bound to parentWindow. For chart, orders,
		/// basket and auto trading views it restores saved state through LoadState. For several
		/// order views it sets tag to SecretTag; every other type leaves tag empty. An unmatched
		/// type returns null and logs a warning.
		/// </summary>
		private object MwiChildContentCreator(Type type, object state, MwiChild parentWindow, out string tag)
		{
			object res = null;
			tag = string.Empty;

			if (type == typeof(ucChart))
			{
				var ctrl = new ucChart(this.Core);
				// Restored charts get the same event handlers as charts added through AddChart.
				ctrl.SelectionChanged += ChartOnLoaded;
				ctrl.OrdersDataNeeded += ChartOnOrdersDataNeeded;
				ctrl.ParentWindow = parentWindow;
				ctrl.LoadState(state);
				res = ctrl;
			}
			else if (type == typeof(ucMarketRatesAdvanced))
			{
				res = new ucMarketRatesAdvanced(this.Core) { ParentWindow = parentWindow };
			}
			else if (type == typeof(ucECEconomicCalendar))
			{
				res = new ucECEconomicCalendar { ParentWindow = parentWindow };
			}
			else if (type == typeof(MarketWatchView))
			{
				res = new MarketWatchView(this.Core) { ParentWindow = parentWindow };
			}
			else if (type == typeof(ucOrders))
			{
				var ctrl = new ucOrders { ParentWindow = parentWindow };
				ctrl.LoadState(state);
				res = ctrl;
			}
			else if (type == typeof(ucOpenOrders))
			{
				res = new ucOpenOrders { ParentWindow = parentWindow };
				tag = this.SecretTag;
			}
			else if (type == typeof(ucPFActualOrders))
			{
				res = new ucPFActualOrders { ParentWindow = parentWindow };
				tag = this.SecretTag;
			}
			else if (type == typeof(ucPFOrderHistory))
			{
				res = new ucPFOrderHistory { ParentWindow = parentWindow };
				tag = this.SecretTag;
			}
			else if (type == typeof(ucPendingOrders))
			{
				res = new ucPendingOrders(this.Core) { ParentWindow = parentWindow };
				tag = this.SecretTag;
			}
			else if (type == typeof(ucOCOOrders))
			{
				res = new ucOCOOrders { ParentWindow = parentWindow };
			}
			else if (type == typeof(ucClosedOrders))
			{
				res = new ucClosedOrders { ParentWindow = parentWindow };
				tag = this.SecretTag;
			}
			else if (type == typeof(ucAccountInfo))
			{
				res = new ucAccountInfo(this.Core) { ParentWindow = parentWindow };
			}
			else if (type == typeof(ucWebBrowser))
			{
				// If the browser control cannot be created, the error is logged and shown. The
				// method then tries to open the state string with Process.Start, ignores any error
				// from that attempt, and returns null.
				try
				{
					res = new ucWebBrowser(state as string) { ParentWindow = parentWindow };
				}
				catch (Exception exception)
				{
					_logger.Error(@"Browser error:" + exception.Message + @" - " + exception, exception);
					MessageBox.Show(exception.Message, @"Info", MessageBoxButton.OK);
					res = null;

					
					try
					{
						Process.Start(state as string);
					}
					catch {}
				}
			}
			else if (type == typeof(ucAutoTradingSystemView))
			{
				// The auto trading view is built with a null argument and is not given a
				// ParentWindow.
				var ucAtsView = new ucAutoTradingSystemView(null);
				res = ucAtsView;
				ucAtsView.LoadState(state);
			}
			else if (type == typeof(ucJournal))
			{
				var ctrl = new ucJournal { ParentWindow = parentWindow };
				var vm = new JournalViewModel(this.Core, ctrl);
				ctrl.DataContext = vm;
				res = ctrl;
			}
			else if (type == typeof(ucBasketOrders))
			{
				var ctrl = new ucBasketOrders { ParentWindow = parentWindow };
				res = ctrl;
				ctrl.LoadState(state);
			}
			else if(type == typeof(LORRIRIA.StockScanner.Views.ucStockScanners))
			{
				res = new LORRIRIA.StockScanner.Views.ucStockScanners();
			}
			else if (type == typeof(ucMwiManageAllAlerts))
			{
				IAlertContainer[] containers =
				{
					Core.GlobalCore.AlertManager,
					Core.GlobalCore.AlertManager.ChartAlerts
				};
				res = new ucMwiManageAllAlerts(null, containers, Core.GlobalCore.AlertManager.AlertHistory) { ParentWindow = parentWindow };
				// Both the full title and the short title of the hosting window are overwritten
				// for this view.
				parentWindow.Title = parentWindow.ShortTitle = "Alerts";
			}

			if (res == null)
			{
				_logger.Warn(@"MwiChildContentCreator: could not find creator for type " + type);
			}

			return res;
		}

		/// <summary>
		/// The pop-up is shown only for alerts with Auto execution and only if it is hidden. Every
		/// alert is still added to the pop-up list, even when the pop-up stays hidden.
		/// </summary>
		private void ShowATSPopUp(TradingAlertEventArgs alert)
		{
			if (alert.ExecutionType == EExecutionType.Auto && !_atsPopUp.IsVisible)
			{
				_atsPopUp.Show();
			}

			var atsAlert = new ATSAlertViewModel { Action = alert.Description, Date = DateTime.Now, ScriptName = alert.AutoTradingAlert.AlertName, SystemName = alert.AutoTradingAlert.TSName };

			var selection = alert.AutoTradingAlert.GetSelection();
			if (selection != null)
			{
				atsAlert.Symbol = selection.Symbol;
			}

			_atsPopUp.AddNewAlert(atsAlert);
		}

		/// <summary>
		/// Looks first in the selected workspace tab, then scans all workspace tabs in order. It
		/// returns true for the first chart whose ContainAlert matches and false if none matches.
		/// When edit is true, the alert editor is opened on that chart.
		/// </summary>
		public bool FocusOnChart(Alert alert, bool edit = false)
		{
			var item = this.TbWorkspaces.SelectedItem as CloseableTabItem;

			if (item != null)
			{
				var window = item.Content as MwiWindow;
				if (window != null)
				{
					var charts = window.Children.Select(child => ((MwiChild)child).Content).OfType<ucChart>();
					var chart = charts.FirstOrDefault(p => p.ContainAlert(alert));
					if (chart != null)
					{
						window.SelectedChild = chart.ParentWindow;
						// UpdateLayout forces a layout pass so the child selection has taken
						// effect before a detached window is restored and attached.
						this.UpdateLayout();
						// A chart in a detached window is restored to Normal state if needed and
						// then attached back into the workspace before it is focused.
						if (chart.ParentWindow.IsWindowed && chart.ParentWindow.ParentAttachableWindow != null)
						{
							if (chart.ParentWindow.ParentAttachableWindow.WindowState != WindowState.Normal)
							{
								chart.ParentWindow.ParentAttachableWindow.WindowState = WindowState.Normal;
							}

							this.UpdateLayout();
							chart.ParentWindow.ParentAttachableWindow.AttachChild();
						}

						chart.ParentWindow.Focus();
						chart.ParentWindow.IsSelected = true;
						chart.ParentWindow.PromoteToFront();

						if (edit)
						{
							chart.EditAlert(alert);
						}

						return true;
					}
				}
			}

			// The fallback scan covers every tab, including the selected one already checked. The
			// tab is switched using the chart's position in this filtered list.
			var wsp = this.TbWorkspaces.Items.OfType<CloseableTabItem>().Select(item2 => item2.Content as MwiWindow).Where(window => window != null).ToList();
			foreach (var window in wsp)
			{
				var charts = window.Children.Select(child => ((MwiChild) child).Content).OfType<ucChart>();
				var chart = charts.FirstOrDefault(p => p.ContainAlert(alert));
				if (chart == null)
					continue;

				this.TbWorkspaces.SelectedIndex = wsp.IndexOf(window);
				this.UpdateLayout();
				if (chart.ParentWindow.IsWindowed && chart.ParentWindow.ParentAttachableWindow != null)
				{
					if (chart.ParentWindow.ParentAttachableWindow.WindowState != WindowState.Normal)
					{
						chart.ParentWindow.ParentAttachableWindow.WindowState = WindowState.Normal;
					}

					this.UpdateLayout();
					chart.ParentWindow.ParentAttachableWindow.AttachChild();
				}
				window.SelectedChild = chart.ParentWindow;
				this.UpdateLayout();
				chart.ParentWindow.Focus();
				chart.ParentWindow.IsSelected = true;

				if (edit)
				{
					chart.EditAlert(alert);
				}

				return true;
			}

			return false;
		}


		/// <summary>
		/// When called off the UI thread, the method re-queues itself with BeginInvoke and returns
		/// at once without waiting.
		/// </summary>
		private void LoadExpertWorkspaces(List<ExpertWorkspaceRestoreItem> items)
		{
			if (!this.Dispatcher.CheckAccess())
			{
				this.Dispatcher.BeginInvoke(
					new Action(() => this.LoadExpertWorkspaces(items)));
				return;
			}

			var deletedWorkspaces = new List<ExpertWorkspaceRestoreItem>();
			Dictionary<string, WorkspaceSaveItem> serializedWorkspaces;

			using (new BusyIndicator(true))
			{
				// The server list is refreshed first. Requested items whose ID no longer exists
				// are collected as deleted, and the rest are restored.
				Core.ExpertWorkspaceManager.UpdateExpertWorkspacesList();
				var restoredItems = new List<ExpertWorkspace>();

				foreach (var item in items)
				{
					if (!this.Core.ExpertWorkspaceManager.ExpertWorkspaces.Any(p => p.ID.Equals(item.ID, StringComparison.InvariantCulture)))
					{
						deletedWorkspaces.Add(item);
						continue;
					}

					restoredItems.Add(new ExpertWorkspace { Name = item.Name, ID = item.ID });
				}

				serializedWorkspaces = this.LoadExpertWorkspacesFromServer(restoredItems);

				foreach (var item in restoredItems)
				{
					// Server results are matched by ID with a current-culture comparison.
					// Workspaces with no serialized data are skipped without any message.
					var tab = serializedWorkspaces.FirstOrDefault(p => p.Key.Equals(item.ID, StringComparison.CurrentCulture));
					if (tab.Value != null)
					{
						this.ApplyExpertWorkspaceAsync(tab.Value, item, -1);
					}
				}
			}

			// Removed workspaces are reported once, by name, after the busy indicator is disposed.
			if (deletedWorkspaces.Count > 0)
			{
				MessageBox.Show(
					this,
					string.Format(
						"Workspace(s): {0} - could not be opened since it was removed by the Expert Analyst.", string.Join(", ", deletedWorkspaces.Select(p => p.Name))),
					"Info",
					MessageBoxButton.OK,
					MessageBoxImage.Information);
			}
		}

		private void LoadWorkspaces()
		{
			// Every file in the last workspace directory is treated as a workspace.
			var workspaceNames = Directory.GetFiles(Core.LastWorkspaceDirectory);

			if (Dispatcher.CheckAccess())
			{
				TbWorkspaces.Items.Clear();
			}
			else
			{
				// The synchronous Invoke makes sure the tabs are cleared before loading starts on
				// this thread.
				Dispatcher.Invoke(new Action(() =>
				{
					TbWorkspaces.Items.Clear();
				}));
			}
			if (workspaceNames.Length > 0)
			{
				LoadWorkspaces(workspaceNames, true);
			}
			else
			{
                // When the directory has no files, the default workspace is loaded instead.
                LoadDefaultWsp();
			}
		}

		#endregion

		#endregion
	}
}
