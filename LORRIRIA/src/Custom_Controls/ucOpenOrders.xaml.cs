/*
 * Shows the broker's open market orders in a grid, with a status-bar totals object, and offers
 * per-order actions: close, close all, modify, partial close, trailing and grid-trading matrices.
 * Broker order-collection and broker-switch events rebuild the grid list on the UI thread through
 * ResetOrders, which reapplies the symbol filter and then recomputes totals, while account updates
 * only recompute totals. The list is locked whenever it is rebuilt, summed or copied, so the
 * background close-all works on a consistent snapshot. OnClosing detaches the broker events and
 * disposes the refresh timer; until it runs, the broker's event lists keep a reference to this
 * control.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using LORRIRIA.Custom_Controls.ucOrders;
using LORRIRIA.GridTrading;
using LORRIRIA.Helper;
using LORRIRIA.Interfaces;
using LORRIRIA.MwiWindows;
using LORRIRIA.PernissionManager;
using LORRIRIA.Windows;
using Core = LORRIRIA.Core;
using Order = LORRIRIA.Interfaces.Order;
using LORRIRIA.Trading;
using Timer = System.Timers.Timer;
using LORRIRIA.Helpers;
using NLog;


namespace LORRIRIA.Custom_Controls
{
	/// <summary>
	/// Interaction logic for ucOpenOrders.xaml
	/// </summary>
	public partial class ucOpenOrders : UserControl, IMwiChildContent
	{
		/// <summary>
		/// Sums shown in the status bar. The three totals raise PropertyChanged only when the new
		/// value differs from the stored one.
		/// </summary>
		public class OpenOrdersTotal : INotifyPropertyChanged
		{
			private double _totalAmount;
			private double _totalNetPL;
			private double _totalPipPL;
			private bool _fakeItemToRefresh;

			public double TotalAmount
			{
				get { return _totalAmount; }
				set 
				{
					// Exact double comparison, so assigning 2.5 twice in a row notifies bindings
					// once.
					if (_totalAmount != value)
					{
						_totalAmount = value; 
						RaisePropertyChanged("TotalAmount");
					}
					
				}
			}

			public double TotalNetPL
			{
				get { return _totalNetPL; }
				set 
				{
					if (_totalNetPL != value)
					{
						_totalNetPL = value;
						RaisePropertyChanged("TotalNetPL");
					}
					
				}
			}

			public double TotalPipPL
			{
				get { return _totalPipPL; }
				set 
				{
					if (_totalPipPL != value)
					{
						_totalPipPL = value;
						RaisePropertyChanged("TotalPipPL");
					}
				}
			}

			/// <summary>
			/// Unlike the totals, this setter always notifies. The refresh timer toggles it every
			/// tick so bindings that depend on it are re-read.
			/// </summary>
			public bool FakeItemToRefresh
			{
				get { return _fakeItemToRefresh; }
				set 
				{
					_fakeItemToRefresh = value; 
					RaisePropertyChanged("FakeItemToRefresh");
				}
			}

			public event PropertyChangedEventHandler PropertyChanged;

			protected internal void RaisePropertyChanged(string propertyName)
			{
				// Copying the delegate first means a handler removed between the null check and
				// the call cannot cause a null invocation.
				var handler = PropertyChanged;
				if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
			}
		}

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger(); 
		/// <summary>
		/// Assigned by OnClosing when the tab is handed back to the main orders window.
		/// </summary>
		public ucOrders.ucOrders ParentOrdersControl { get; set; }

		private readonly Core _core;
		private readonly ObservableCollection<Order> _sourceInfo;
		private readonly ContextMenu _contextMenu;
		private readonly MenuItem _reloadMenuItem;
		private readonly MenuItem _modifyTrailingMenuItem;
		private OpenOrdersTotal _openOrdersTotal;
		private MwiChild _parentWindow;
		private bool _isReloading;
		private Timer _statusRefreshTimer;

		/// <summary>
		/// Active symbol filter, stored with slashes removed; empty means ResetOrders shows every
		/// market order.
		/// </summary>
		private string _symbolOrig = string.Empty;
		
		private string _matrixMnuItemName = "mnuAddMAtrix";

        public ucOpenOrders()
		{
			// Named elements such as stbOpenOrders and dgOpengOrders exist only after
			// InitializeComponent, so it must come first.
			InitializeComponent();
			_core = Core.GlobalCore;

			_sourceInfo = new ObservableCollection<Order>();
			_openOrdersTotal = new OpenOrdersTotal();
			stbOpenOrders.DataContext = _openOrdersTotal;

			_core.Broker.OrderCollectionChenged += BrokerOnOrderCollectionChenged;
			_core.Broker.BrokerChanged += BrokerOnBrokerChanged;
			_core.Broker.AccountUpdateNeaded += Broker_AccountUpdateNeaded;

			// The grid shows this same collection, so every Clear and Add in the handlers appears
			// in the grid directly; for that reason, changes to it are routed to the UI thread.
			dgOpengOrders.ItemsSource = _sourceInfo;
			lock (_sourceInfo)
			{
				// The first fill applies no symbol filter, because none has been set yet.
				foreach (var oOrder in _core.Broker.CurrentBroker.GetOrders(p=> p.Type == EOrderType.Market))
				{
					_sourceInfo.Add(oOrder);				
				}
			}
			// Resource lookups yield null when a key is missing; a null context menu makes the
			// right-click handler return early.
			_contextMenu = dgOpengOrders.Resources["cmnRowMenu"] as ContextMenu;
			_reloadMenuItem = dgOpengOrders.Resources["ReloadMenuItem"] as MenuItem;
			_modifyTrailingMenuItem = dgOpengOrders.Resources["ModifyTrailingMenuItem"] as MenuItem;


			ShowHideTargetColumn();

			//Add matrix enable/disable
			var menutItemAddMatrix = LogicalTreeHelper.FindLogicalNode(_contextMenu, _matrixMnuItemName) as MenuItem;
			if (menutItemAddMatrix != null)
			{
				menutItemAddMatrix.IsEnabled = Core.GlobalCore.PermissionManager[PermissionType.Matrix];
			}

			// System.Timers.Timer raises Elapsed on a thread-pool thread, which is why TOnElapsed
			// marshals to the dispatcher.
			_statusRefreshTimer = new Timer(3000);
			_statusRefreshTimer.Elapsed += TOnElapsed;
			_statusRefreshTimer.Start();
		}

		private void TOnElapsed(object sender, System.Timers.ElapsedEventArgs elapsedEventArgs)
		{
			if (!Dispatcher.CheckAccess())
			{
				Dispatcher.BeginInvoke(new Action(() =>
				{
					_openOrdersTotal.FakeItemToRefresh = !_openOrdersTotal.FakeItemToRefresh;
				}));
			}
			else
			{
				_openOrdersTotal.FakeItemToRefresh = !_openOrdersTotal.FakeItemToRefresh;
			}
		}

		/// <summary>
		/// Recomputes totals on whatever thread raised the event; UpdateTotalInfo takes the list
		/// lock itself.
		/// </summary>
		void Broker_AccountUpdateNeaded(object sender, AccountInfoEventArgs e)
		{
			UpdateTotalInfo();
		}

		/// <summary>
		/// Sums Size, PipProfit and Profit over the orders currently shown, so totals follow the
		/// symbol filter. Example: sizes 1 and 0.5 with profits 10 and -4 give TotalAmount 1.5 and
		/// TotalNetPL 6.
		/// </summary>
		private void UpdateTotalInfo()
		{
			lock (_sourceInfo)
			{
				double totalAmount = 0;
				double totalProfit = 0;
				double totalPipProfit = 0;
				foreach (var oOrder in _sourceInfo)
				{
					totalAmount += oOrder.Size;
					totalPipProfit += oOrder.PipProfit;
					totalProfit += oOrder.Profit;
				}
				_openOrdersTotal.TotalAmount = totalAmount;
				_openOrdersTotal.TotalPipPL = totalPipProfit;
				_openOrdersTotal.TotalNetPL = totalProfit;
			}
		}

		/// <summary>
		/// Re-posts itself to the UI thread when called from elsewhere, then queries the target and
		/// trailing managers for each listed ticket.
		/// </summary>
		private void ShowHideTargetColumn()
		{
			if (!Dispatcher.CheckAccess())
			{
				Dispatcher.BeginInvoke(new Action(ShowHideTargetColumn));
				return;
			}

			// Loops over a ToList snapshot so a change to the collection during the loop does not
			// break enumeration.
			foreach (var order in _sourceInfo.ToList())
			{
				_core.MultyTargetsManager.GetTargets(order.Ticket);
				_core.TrailingManager.GetDescription(order.Ticket);
			}
		}
		
		/// <summary>
		/// Runs synchronously; exceptions from ReloadOrders propagate to Reload_OnClick, which
		/// reports them. The success message appears only after ReloadOrders returns.
		/// </summary>
		private void Refresh()
		{
			if (!_core.Broker.CurrentBroker.IsConnected)
			{
				MessageBox.Show(_core.MainWindow, "Broker not connected", "Info", MessageBoxButton.OK, MessageBoxImage.Information);
				return;
			}
			_core.Broker.CurrentBroker.ReloadOrders();
			MessageBox.Show(_core.MainWindow, "Open orders reload succeeded.", "Info", MessageBoxButton.OK, MessageBoxImage.Information);
		}
		
		/// <summary>
		/// Rebuilds the list from the broker, keeping market orders only and, when a filter is set,
		/// only symbols matching it. It then runs the target queries and recomputes totals, both
		/// after the lock is released.
		/// </summary>
		private void ResetOrders()
		{
			lock (_sourceInfo)
			{
				_sourceInfo.Clear();
				var orders = _core.Broker.CurrentBroker.GetOrders(p => p.Type== EOrderType.Market);
				if (!string.IsNullOrEmpty(_symbolOrig))
				{
					orders = orders.Where(p => p.Symbol.AreSymbolsEqual(_symbolOrig)).ToList();
				}
				foreach (var oOrder in orders.ToList())
				{
					_sourceInfo.Add(oOrder);
				}
			}
			ShowHideTargetColumn();
			UpdateTotalInfo();

		}

		public void SymbolFilter(string str)
		{
			// Example: "EUR/USD" is stored as "EURUSD". Totals are not recomputed here; they
			// update on the next account update or rebuild.
			_symbolOrig = str.Replace("/", string.Empty);
			lock (_sourceInfo)
			{
				_sourceInfo.Clear();
				foreach (var oOrder in _core.Broker.CurrentBroker.GetOrders(p => (p.Type == EOrderType.Market && p.Symbol.AreSymbolsEqual(_symbolOrig))).ToList())
				{
					_sourceInfo.Add(oOrder);
				}
			}
		}

		/// <summary>
		/// Order events can arrive on any thread, but the grid-bound collection must be changed on
		/// the dispatcher thread.
		/// </summary>
		void BrokerOnOrderCollectionChenged(object sender, EventArgs eventArgs)
		{
			if (!Dispatcher.CheckAccess())
				Dispatcher.BeginInvoke(new Action(ResetOrders));
			else
				ResetOrders();
		}

		void BrokerOnBrokerChanged(object sender, EventArgs e)
		{
			if (!Dispatcher.CheckAccess())
				Dispatcher.BeginInvoke(new Action(ResetOrders));
			else
				ResetOrders();
		}

		private void ClosePosition_OnClick(object sender, RoutedEventArgs e)
		{
			// The lock covers only the lookup, so the confirmation dialog and the close don't hold it.
			Order row;
			lock (_sourceInfo)
			{
				var button = sender as Button;
				// Unboxing requires the button's Tag to hold a boxed int ticket.
				var tiket = (int)button.Tag;
				row = _sourceInfo.FirstOrDefault(p => p.Ticket == tiket);
			}
			if (row == null)
			{
				return;
			}
			if (!ConfirmationMessage.ProcessConfirm("Are you sure you want to close order #" + row.Ticket + "?", "Close"))
			{
				return;
			}
			// The broker call runs on the thread pool so the UI stays responsive. A failure is
			// shown with a blocking Invoke back on the UI thread.
			ThreadPool.QueueUserWorkItem(state =>
			{
				var res = _core.Broker.CurrentBroker.CloseOrder(row);
				if (!res.State)
				{
					Dispatcher.Invoke(new Action(() =>
				{
					MessageBox.Show(_core.MainWindow, string.Format("Broker ID #{0}: {1}", res.AccountID, res.Msg),
						"Can't Close order", MessageBoxButton.OK, MessageBoxImage.Error);
				}));
				}
			});
			

		}
		#region IMwiChildContent Members

		public MwiChild ParentWindow
		{
			get { return _parentWindow; }
			set { _parentWindow = value; }
		}

		/// <summary>
		/// No state is persisted: LoadState ignores its argument and SaveState returns null.
		/// </summary>
		public void LoadState(object state)
		{
		}

		public object SaveState()
		{
			return null;
		}

		/// <summary>
		/// When this is not a chart-attached copy and the main orders window exists, the
		/// open-orders tab is re-added there. Event handlers and the timer are then released, and
		/// true is returned, so closing is never refused.
		/// </summary>
		public bool OnClosing()
		{
			var ordersControl = _core.MainWindow.GetOrdersWindow();
			if (ordersControl != null && !IsChartAttachedControl)
			{
				ordersControl.AttachOrderTab(typeof (ucOpenOrders));
				ParentOrdersControl = ordersControl;
			}

			_core.Broker.OrderCollectionChenged -= BrokerOnOrderCollectionChenged;
			_core.Broker.BrokerChanged -= BrokerOnBrokerChanged;
			_core.Broker.AccountUpdateNeaded -= Broker_AccountUpdateNeaded;

			_statusRefreshTimer.Stop();
			_statusRefreshTimer.Dispose();
			// A tick already queued with BeginInvoke may still run after this; it touches only
			// _openOrdersTotal, not the timer.
			_statusRefreshTimer = null;

			return true;
		}

		public void OnParentDragging(bool isDragging)
		{
		}

		#endregion

		/// <summary>
		/// Set by the host; when true, OnClosing does not re-add the tab to the main orders window.
		/// </summary>
		public bool IsChartAttachedControl { get; set; }
		/// <summary>
		/// Right-button double-clicks and clicks with no selected order are ignored. Otherwise it
		/// behaves like Modify_OnClick: an order in a grid-trading set opens the grid dialog, and
		/// any other order opens the modify window.
		/// </summary>
		private void DgOpengOrders_OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			var row = dgOpengOrders.SelectedItem as Order;
			if (row == null || e.ChangedButton == MouseButton.Right) return;
			string symbol = Core.GlobalCore.SymbolToDataFeedFormat(row.Symbol);

			var gridSet = Core.GlobalCore.GridTradingManager.TryGetOrderTradingSet(symbol, row.Ticket, row.Comment);
            
			if (gridSet != null)
			{
				var wnd = new wndGridTrading(symbol, gridSet, 0, null);
				var res = wnd.ShowDialog();
				// ShowDialog returns bool?; only an explicit true leads to the edited set being
				// added.
				if (res.HasValue && res.Value)
				{
					var viewModel = wnd.DataContext as GridTradingSetViewModel;
					if (viewModel != null && viewModel.TradingSet != null)
					{
						Core.GlobalCore.GridTradingManager.AddMatrix(viewModel.TradingSet, null);
					}
				}
			}
			else
			{
				var wndModify = new wndModifyOrder(_core, row);
				wndModify.ShowDialog();
			}

		}

		/// <summary>
		/// Walks up from the clicked element to a DataGridCell; dep stays null for clicks outside
		/// any cell, such as headers or empty space. Items are then enabled in stages: first by
		/// whether a row is already selected, then for a click on a cell, and finally the trailing
		/// item by the order's stops.
		/// </summary>
		private void DgOpengOrders_OnPreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
		{
			DependencyObject dep = (DependencyObject) e.OriginalSource;
			while (dep != null && !(dep is DataGridCell))
			{
				dep = VisualTreeHelper.GetParent(dep);
			}

			if (_contextMenu == null) return;

			_contextMenu.Placement = PlacementMode.Mouse;
			_contextMenu.IsOpen = true;

			// The reload item is excluded, so it stays usable even with nothing selected.
			bool valueSelected = dgOpengOrders.SelectedItem != null;
			foreach (var item in _contextMenu.Items)
			{
				MenuItem menuItem = item as MenuItem;
				if (menuItem != null && menuItem != _reloadMenuItem)
				{
					menuItem.IsEnabled = valueSelected;
				}
			}
			
			//Add matrix enable/disable
			var matrixMenu = LogicalTreeHelper.FindLogicalNode(_contextMenu, _matrixMnuItemName) as MenuItem;
			if (matrixMenu != null)
			{
				// The matrix item needs both a click on a cell and the Matrix permission.
				matrixMenu.IsEnabled = dep != null && Core.GlobalCore.PermissionManager[PermissionType.Matrix];
			}

			// Leaving here skips the trailing-item update, so it keeps its previous enabled state.
			if (dep == null) return;

			if (dep is DataGridCell)
			{
				(dep as DataGridCell).Focus();

				while (dep != null && !(dep is DataGridRow))
				{
					dep = VisualTreeHelper.GetParent(dep);
				}

				var row = dep as DataGridRow;
				if (row == null) return;

				// Right-clicking a row selects it before the menu actions read SelectedItem.
				dgOpengOrders.SelectedItem = row.DataContext;

				foreach (var item in _contextMenu.Items)
				{
					MenuItem menuItem = item as MenuItem;
					// The matrix item is excluded, so the permission result set above is kept.
					if (menuItem != null && menuItem.Name != _matrixMnuItemName)
					{
						menuItem.IsEnabled = true;
					}
				}
			}

			var selectedOrder = dgOpengOrders.SelectedItem as Order;

			matrixMenu.IsEnabled = matrixMenu.IsEnabled && selectedOrder != null;

			if (selectedOrder != null)
			{
				// Trailing can be edited only when a stop exists. Example: SL 1.105 and TP 0
				// enables the item; SL 0 and TP 0 disables it.
				if (selectedOrder.SL != 0 || selectedOrder.TP != 0)
				{
					_modifyTrailingMenuItem.IsEnabled = true;
				}
				else
				{
					_modifyTrailingMenuItem.IsEnabled = false;
				}
			}
			else
			{
				_modifyTrailingMenuItem.IsEnabled = false;
			}

		}

		/// <summary>
		/// After confirmation, the closing runs on the thread pool against a snapshot copied under
		/// the lock. Symbols are processed in order of first appearance, with a one-second pause
		/// after each symbol. Failed results are then reported one message at a time.
		/// </summary>
		private void CloseAll_OnClick(object sender, RoutedEventArgs e)
		{
			if (!ConfirmationMessage.ProcessConfirm("Are you sure you want to close all open orders?", "Close All")) return;

			ThreadPool.QueueUserWorkItem(state =>
			                             {
			                             	IEnumerable<string> symbols = null;
			                             	var repList = new List<Order>();
											lock (_sourceInfo)
											{
												repList.AddRange(_sourceInfo);											
											}
											symbols = (from p in repList select p.Symbol).Distinct().ToList();
			                             	if (symbols == null) return;

			                             	var closeOrderResponces = new List<ActionResult>();

											foreach (var symbol in symbols.ToList())
											{
												var orders = new List<Order>();
												orders.AddRange(repList.Where(p => p.Symbol.Equals(symbol)));

												// Within a symbol, the oldest orders close first and
												// ties go by ticket. Example: (10:00, #7), (10:00,
												// #5) and (09:00, #9) close as #9, #5, #7.
												var sorted = orders.OrderBy(a => a.OpenTime).ToList().OrderBy(a => a.OpenTime).ThenBy(a => a.Ticket).ToList();
												foreach (var oOrder in sorted)
												{
													var res = _core.Broker.CurrentBroker.CloseOrder(oOrder);
													// Null results are dropped and never reported as
													// errors.
													if (res != null)
													{
														closeOrderResponces.Add(res);
													}

												}

												System.Threading.Thread.Sleep(1000);
											}
											var errors = closeOrderResponces.Where(p => p.State == false).ToList();
											foreach (var err in errors)
											{
												CloseOrdersCallback(err);
											}
			                             });

		}

		/// <summary>
		/// Shows only failed results. From a worker thread, Invoke blocks until the box is
		/// dismissed, so several errors appear one after another.
		/// </summary>
		private void CloseOrdersCallback(ActionResult data)
		{
			if (!data.State)
			{
				if (Dispatcher.CheckAccess())
				{
					MessageBox.Show(_core.MainWindow, string.Format("Broker ID #{0}: {1}", data.AccountID, data.Msg),
									"Errors", MessageBoxButton.OK, MessageBoxImage.Error);
				}
				else
				{
					Dispatcher.Invoke(new Action(() =>
					{
						MessageBox.Show(_core.MainWindow, string.Format("Broker ID #{0}: {1}", data.AccountID, data.Msg),
										"Errors", MessageBoxButton.OK, MessageBoxImage.Error);
					}));
				}	
			}
		}
		/// <summary>
		/// Context-menu close; it acts on the selected row instead of reading a button's Tag.
		/// </summary>
		private void Close_OnClick(object sender, RoutedEventArgs e)
		{
			var row = dgOpengOrders.SelectedItem as Order;
			if (row == null) return;
			if (!ConfirmationMessage.ProcessConfirm("Are you sure you want to close order #" + row.Ticket + "?", "Close")) return;

			ThreadPool.QueueUserWorkItem(state =>
			{
				var res = _core.Broker.CurrentBroker.CloseOrder(row);
				if (!res.State)
				{
					Dispatcher.Invoke(new Action(() =>
					{
						MessageBox.Show(_core.MainWindow, string.Format("Broker ID #{0}: {1}", res.AccountID, res.Msg),
						                "Can't Close order", MessageBoxButton.OK, MessageBoxImage.Error);
					}));
				}
			});
			
		}

		private void Modify_OnClick(object sender, RoutedEventArgs e)
		{
			Order row = dgOpengOrders.SelectedItem as Order;
			if (row == null)
				return;

			string symbol = Core.GlobalCore.SymbolToDataFeedFormat(row.Symbol);

			var gridSet = Core.GlobalCore.GridTradingManager.TryGetOrderTradingSet(symbol, row.Ticket, row.Comment);
            
			if (gridSet != null)
			{
				var wnd = new wndGridTrading(symbol, gridSet, 0, null);
				var res = wnd.ShowDialog();
				if (res.HasValue && res.Value)
				{
					var viewModel = wnd.DataContext as GridTradingSetViewModel;
					if (viewModel != null && viewModel.TradingSet != null)
					{
						Core.GlobalCore.GridTradingManager.AddMatrix(viewModel.TradingSet, null);
					}
				}
			}
			else
			{
				var wndModify = new wndModifyOrder(_core, row);
				wndModify.ShowDialog();
			}
		}

		/// <summary>
		/// Setting Owner to the main window keeps the partial-close dialog above it.
		/// </summary>
		private void PartialClose_OnClick(object sender, RoutedEventArgs e)
		{
			Order row = dgOpengOrders.SelectedItem as Order;
			if (row == null)
				return;

			new wndPartialClose(_core, row) {Owner = _core.MainWindow}.ShowDialog();
		}

		/// <summary>
		/// The _isReloading flag rejects a second reload while the first one's message box is still
		/// open. It is cleared after the try/catch, so a failed reload does not leave it set.
		/// </summary>
		private void Reload_OnClick(object sender, RoutedEventArgs e)
		{
			if (_isReloading)
				return;
			try
			{
				_isReloading = true;
				Refresh();
			}
			catch (Exception ex)
			{
                Logger.WarnException("Failed to reload orders in Open orders window", ex);
			    if (Dispatcher.CheckAccess())
			    {
                    MessageBox.Show(_core.MainWindow, "Failed to reload open orders. " + ex.Message, "Info", MessageBoxButton.OK, MessageBoxImage.Information);
			    }
			    else
			    {
                    Dispatcher.Invoke(new Action(()=>
                                                     {
                    MessageBox.Show(_core.MainWindow, "Failed to reload open orders. " + ex.Message, "Info", MessageBoxButton.OK, MessageBoxImage.Information);
                                                     }));
			    }
			}
			_isReloading = false;
		}

		/// <summary>
		/// An existing trailing description is edited in place. When there is none, a default is
		/// built with margins of 5 and the symbol's point as pip size; missing order parameters
		/// abort.
		/// </summary>
		private void ModifyTrailing_OnClick(object sender, RoutedEventArgs e)
		{
			var row = dgOpengOrders.SelectedItem as Order;
			if (row == null)
				return;
			var desc = _core.TrailingManager.GetDescription(row.Ticket);

			bool trailAdded = false;
			if (desc == null)
			{
				OrderParams orderParams = _core.Broker.CurrentBroker.GetOrderParams(row.Symbol);
				if (orderParams != null)
				{
					trailAdded = true;
					desc = new TrailingDescription
						       {
						       	OrderSide = row.Side,
						       	SLMgn = 5,
						       	TPMgn = 5,
						       	PipSize = (decimal) (orderParams.Point)
						       };
				}
			}
			if (desc == null) return;

			var wnd = new wndEditTrailing(desc, row);
			var result = wnd.ShowDialog();
			if (result.HasValue && result.Value)
			{
				desc.SLTrailingType = wnd.SLSelectedTrailingType;
				desc.TPTrailingType = wnd.TPSelectedTrailingType;
				// A margin from the dialog is kept only for the Stop trailing type; any other
				// type gets a fixed 0.1.
				desc.SLMgn = desc.SLTrailingType == ETrailingType.Stop ? wnd.SLSelectedTrailingMgn : 0.1M;
				desc.TPMgn = desc.TPTrailingType == ETrailingType.Stop ? wnd.TPSelectedTrailingMgn : 0.1M;
				// Only a newly created description is registered; an existing one was already
				// changed in place, and cancelling a new one discards it.
				if (trailAdded)
				{
					_core.TrailingManager.AddOrder(row.Clone(), desc);
				}
			}
		}

		/// <summary>
		/// Looks the grid set up by symbol only, not by ticket. An existing set opens for editing
		/// with ticket 0; otherwise a new dialog is seeded with the order's ticket. In both cases,
		/// confirming adds the resulting set.
		/// </summary>
		private void MenuItem_Click(object sender, RoutedEventArgs e)
		{
			Order row = dgOpengOrders.SelectedItem as Order;
			if (row == null)
				return;

			string symbol = Core.GlobalCore.SymbolToDataFeedFormat(row.Symbol);

			var gridSet = Core.GlobalCore.GridTradingManager.TryGetTradingSet(symbol);
			
			if (gridSet != null)
			{
				var wnd = new wndGridTrading(symbol, gridSet, 0, null);
				var res = wnd.ShowDialog();
				if (res.HasValue && res.Value)
				{
					var viewModel = wnd.DataContext as GridTradingSetViewModel;
					if (viewModel != null && viewModel.TradingSet != null)
					{
						Core.GlobalCore.GridTradingManager.AddMatrix(viewModel.TradingSet, null);
					}
				}
			}
			else
			{
				var wnd = new wndGridTrading(symbol, null, row.Ticket, null);
				var res = wnd.ShowDialog();
				if (res.HasValue && res.Value)
				{
					var viewModel = wnd.DataContext as GridTradingSetViewModel;
					if (viewModel != null && viewModel.TradingSet != null)
					{
						Core.GlobalCore.GridTradingManager.AddMatrix(viewModel.TradingSet, null);
					}
				}
			}
		}
	}
}
