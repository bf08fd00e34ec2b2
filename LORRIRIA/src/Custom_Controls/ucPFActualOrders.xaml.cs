/*
 * Shows the active economic-event trade orders in a data grid and lets the user edit, close,
 * remove, partially close or set trailing on them from a context menu, row buttons or a
 * double-click. Each row pairs an event order from the calendar manager with the broker order
 * whose ticket matches it. The constructor binds the grid to a shared observable collection, does
 * a first fill, and subscribes to calendar and broker events that trigger Refresh. OnClosing
 * removes those subscriptions. Close and remove work runs on the thread pool, and the collection
 * is locked wherever it is read or rebuilt.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using LORRIRIA.Custom_Controls.ucOrders;
using LORRIRIA.Helper;
using LORRIRIA.Interfaces;
using LORRIRIA.Interfaces.EconomicCalendar;
using LORRIRIA.MwiWindows;
using NLog;

namespace LORRIRIA.Custom_Controls
{
    public partial class ucPFActualOrders : UserControl, IMwiChildContent
    {
        /// <summary>
        /// Host window, set and read through the ParentWindow property that IMwiChildContent
        /// requires.
        /// </summary>
        private MwiChild _parentWindow;
        /// <summary>
        /// The menu and its items are looked up by key in the grid's resources; their headers,
        /// visibility and enabled state are changed on each right-click.
        /// </summary>
        private readonly ContextMenu _contextMenu;
        private readonly MenuItem _reloadMenuItem;
        private readonly MenuItem _modifyTrailingMenuItem;
        private readonly MenuItem _partialCloseMenuItem;
        private readonly MenuItem _closeMenuItem;
        private readonly MenuItem _closeAllMenuItem;
        /// <summary>
        /// Re-entry guard set by Reload_OnClick and cleared at the end of Refresh.
        /// </summary>
        private bool _isReloading;
        private Core _core;
        /// <summary>
        /// Grid item source; broker events and thread-pool work read it off the UI thread, so every
        /// access takes a lock on this instance.
        /// </summary>
        private readonly ObservableCollection<EventOrderBindItem> _sourceInfo;

        public ucOrders.ucOrders ParentOrdersControl { get; set; }
        /// <summary>
        /// Symbol filter used by Refresh; an empty value means every active event order is listed.
        /// </summary>
        private string _symbolOrig = string.Empty;
        public bool IsChartAttachedControl { get; set; }

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public ucPFActualOrders()
        {
            _core = Core.GlobalCore;
            _sourceInfo = new ObservableCollection<EventOrderBindItem>();
            InitializeComponent();

            _contextMenu = dgOpengOrders.Resources["cmnRowMenu"] as ContextMenu;

            _reloadMenuItem = dgOpengOrders.Resources["ReloadMenuItem"] as MenuItem;
            _modifyTrailingMenuItem = dgOpengOrders.Resources["ModifyTrailingMenuItem"] as MenuItem;
            // Starts hidden; the rest of this control only toggles IsEnabled on this item and
            // never makes it visible.
            _modifyTrailingMenuItem.Visibility = Visibility.Collapsed;
            _partialCloseMenuItem = dgOpengOrders.Resources["PartialCloseMenuItem"] as MenuItem;
            _closeMenuItem = dgOpengOrders.Resources["CloseMenuItem"] as MenuItem;
            _closeAllMenuItem = dgOpengOrders.Resources["CloseAllMenuItem"] as MenuItem;

            // Bound before the first Refresh so the initial rows appear at once.
            dgOpengOrders.ItemsSource = _sourceInfo;

            Refresh();

            // The three subscriptions below are removed again in OnClosing.
            _core.EconomicCalendarManager.ActiveOrdersUpdated += EconomicCalendarManagerOnActiveOrdersUpdated;
            _core.Broker.OrderCollectionChenged += BrokerOnOrderCollectionChenged;
            _core.Broker.OrderUpdate += BrokerOnOrderUpdate;
        }

        /// <summary>
        /// Refreshes only when the updated broker ticket belongs to a row now shown, so updates for
        /// unrelated orders cause no rebuild.
        /// </summary>
        private void BrokerOnOrderUpdate(object sender, OrderUpdateEventArgs args)
        {
            if (args == null || args.Order == null)
                return;

            var orderId = args.Order.Ticket;
            EventOrderBindItem item = null;
            lock (_sourceInfo)
            {
                // Rows with no matching broker order hold a blank placeholder Order, so RealOrder
                // is never null here.
                item = _sourceInfo.FirstOrDefault(p => p.RealOrder.Ticket == orderId);
            }
            if (item != null)
                Refresh();
        }

        private void BrokerOnOrderCollectionChenged(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Stores the filter and rebuilds; passing null or an empty string goes back to listing all
        /// symbols.
        /// </summary>
        public void SetSymbolFilter(string Symbol)
        {
            _symbolOrig = Symbol;
            Refresh();
        }

        /// <summary>
        /// Rebuilds the whole list rather than patching it, and always does so on the UI thread
        /// because the collection is bound to the grid.
        /// </summary>
        private void Refresh()
        {
            if (!Dispatcher.CheckAccess())
            {
                // When called from a broker or worker thread, the call is queued to the dispatcher
                // and this call returns at once.
                Dispatcher.BeginInvoke(new Action(Refresh), null);
                return;
            }

            // This empty list is always replaced by one of the two manager calls below.
            var activOrders = new List<ECEconomicEventTradeOrder>();
            if (string.IsNullOrEmpty(_symbolOrig))
                activOrders = _core.EconomicCalendarManager.GetActivEventOrders();
            else
                activOrders = _core.EconomicCalendarManager.GetActivEventOrders(_symbolOrig);

            lock (_sourceInfo)
            {
                // The clear and refill happen under one lock, so a reader never sees a half-built
                // list.
                _sourceInfo.Clear();
                foreach (var order in activOrders)
                {
                    if (order != null)
                    {
                        // The broker order whose Ticket equals FilledOrderID is attached; an order
                        // with no match, for example one not yet filled, gets a new blank Order
                        // instead.
                        Order o = _core.Broker.CurrentBroker.Orders.FirstOrDefault(p => p.Ticket == order.FilledOrderID);
                        if (o == null)
                            o = new Order();
                        _sourceInfo.Add(new EventOrderBindItem
                        {
                            EventTradeOrder = order,
                            RealOrder = o
                        });
                    }

                }
            }

            // When Refresh was queued through BeginInvoke, this reset comes after Reload_OnClick
            // has already cleared the flag itself.
            _isReloading = false;
        }

        private void EconomicCalendarManagerOnActiveOrdersUpdated(object sender, EventArgs eventArgs)
        {
            Refresh();
        }

        private void DgOrders_OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var item = dgOpengOrders.SelectedItem as EventOrderBindItem;
            // Right-button double-clicks are ignored so they do not open the editor.
            if (item == null || e.ChangedButton == MouseButton.Right)
                return;

            EditOrder(item.EventTradeOrder);
        }

        /// <summary>
        /// Unfilled event orders are edited by the calendar manager, using symbol and unique event
        /// id. Filled ones open the modal modify window for the live broker order, and nothing
        /// happens if the broker no longer lists that ticket.
        /// </summary>
        private void EditOrder(ECEconomicEventTradeOrder order)
        {
            if (order.State != ECEconomicEventOrderState.Filled)
            {
                _core.EconomicCalendarManager.EditOrderForEvent(order.Symbol, order.EventIDUnique);
            }
            else
            {
                var sourceOrder = _core.Broker.CurrentBroker.Orders.FirstOrDefault(p => p.Ticket == order.FilledOrderID);
                if (sourceOrder != null)
                {
                    var wnd = new Windows.wndModifyOrder(_core, sourceOrder);
                    wnd.ShowDialog();
                }
            }
        }

        private void DgOrders_OnPreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            var dep = (DependencyObject)e.OriginalSource;

            // Walks up from the clicked element to its DataGridCell; dep ends up null when the
            // click was outside any cell.
            while ((dep != null) && !(dep is DataGridCell))
            {
                dep = VisualTreeHelper.GetParent(dep);
            }

            if (_contextMenu == null)
                return;

            // The menu opens before its items are set up; the changes below apply to the menu
            // while it is open.
            _contextMenu.Placement = PlacementMode.Mouse;
            _contextMenu.IsOpen = true;

            var flag = dgOpengOrders.SelectedItem != null;
            foreach (var item in _contextMenu.Items)
            {
                var menuItem = item as MenuItem;
                // Every item except Reload depends on an existing selection; Reload is left as it
                // is so it still works with an empty grid.
                if (menuItem != null && !ReferenceEquals(menuItem, _reloadMenuItem))
                    menuItem.IsEnabled = flag;
            }

            // A click outside any cell keeps the enabled state based on the earlier selection.
            if (dep == null)
                return;

            if (dep is DataGridCell)
            {
                (dep as DataGridCell).Focus();
                while ((dep != null) && !(dep is DataGridRow))
                {
                    dep = VisualTreeHelper.GetParent(dep);
                }
                var row = dep as DataGridRow;
                if (row == null)
                    return;

                // Selects the row under the cursor so the menu commands act on the row that was
                // right-clicked, not on the previous selection.
                dgOpengOrders.SelectedItem = row.DataContext;
                foreach (var first in _contextMenu.Items)
                {
                    var item2 = first as MenuItem;
                    if (item2 != null)
                        item2.IsEnabled = true;
                }
                // A pending event order shows "Remove" and "Remove All" with partial close hidden.
                // A filled order shows "Close" and "Close All" with partial close visible.
                if ((dgOpengOrders.SelectedItem as EventOrderBindItem).EventTradeOrder.State != ECEconomicEventOrderState.Filled)
                {
                    _closeMenuItem.Header = "Remove";
                    _closeAllMenuItem.Header = "Remove All";
                    _partialCloseMenuItem.Visibility = Visibility.Collapsed;
                }
                else
                {
                    _closeMenuItem.Header = "Close";
                    _closeAllMenuItem.Header = "Close All";
                    _closeAllMenuItem.Visibility = Visibility.Visible;
                    _partialCloseMenuItem.Visibility = Visibility.Visible;
                }
            }

            var sourceOrder = dgOpengOrders.SelectedItem as EventOrderBindItem;
            // Trailing is enabled only for a row whose event order has a nonzero stop loss or take
            // profit; for example, SL 0 and TP 1.2050 enables it, while both 0 disables it.
            if (sourceOrder != null && (sourceOrder.EventTradeOrder.OrderInfo.StopLoss != 0 || sourceOrder.EventTradeOrder.OrderInfo.TakeProfit != 0))
                _modifyTrailingMenuItem.IsEnabled = true;
            else
                _modifyTrailingMenuItem.IsEnabled = false;
        }

        /// <summary>
        /// On a pending row this removes every unfilled event order in the list. On a filled row it
        /// returns without asking anything.
        /// </summary>
        private void CloseAll_OnClick(object sender, RoutedEventArgs e)
        {
            var sourceOrder = dgOpengOrders.SelectedItem as EventOrderBindItem;
            if (sourceOrder == null)
                return;
            if (sourceOrder.EventTradeOrder.State == ECEconomicEventOrderState.Filled)
                return;

            if (!ConfirmationMessage.ProcessConfirm("Are you sure you want remove all event orders", "Remove"))
                return;

            ThreadPool.QueueUserWorkItem(state =>
                                         {
                                             // The list is copied under the lock and the removals
                                             // run after the lock is released, so the collection
                                             // stays unlocked during the manager calls.
                                             var listOrderForRemove = new List<ECEconomicEventTradeOrder>();
                                             lock (_sourceInfo)
                                             {
                                                 listOrderForRemove.AddRange(_sourceInfo.Where(p => p.EventTradeOrder.State != ECEconomicEventOrderState.Filled)
                                                     .Select(p => p.EventTradeOrder));
                                             }
                                             foreach (var sourceData in listOrderForRemove)
                                             {
                                                 _core.EconomicCalendarManager.RemoveOrderForEvent(sourceData.Symbol, sourceData.EventIDUnique, sourceData.BrokerID);
                                             }
                                         });
        }

        /// <summary>
        /// Shows the broker error only when State is false, and runs the message box on the
        /// dispatcher thread when called from another thread.
        /// </summary>
        private void CloseOrdersCallback(ActionResult data)
        {
            if (!data.State)
            {
                if (Dispatcher.CheckAccess())
                {
                    MessageBox.Show(_core.MainWindow,
                        string.Format("Broker ID #{0}: {1}", data.AccountID, data.Msg),
                        "Errors", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                else
                {

                    Dispatcher.Invoke(new Action(() => 
                        MessageBox.Show(_core.MainWindow,
                        string.Format("Broker ID #{0}: {1}", data.AccountID, data.Msg),
                        "Errors", MessageBoxButton.OK, MessageBoxImage.Error)), null);

                }
            }
        }

        private void Close_OnClick(object sender, RoutedEventArgs e)
        {
            var sourceOrder = dgOpengOrders.SelectedItem as EventOrderBindItem;
            if (sourceOrder == null)
                return;
            CloseOrder(sourceOrder.EventTradeOrder);
        }

        /// <summary>
        /// The confirmation text depends on the state: a filled order asks about ticket
        /// FilledOrderID and a pending one names the event. The chosen action then runs on the
        /// thread pool.
        /// </summary>
        private void CloseOrder(ECEconomicEventTradeOrder order)
        {
            if (order.State == ECEconomicEventOrderState.Filled)
            {
                if (!ConfirmationMessage.ProcessConfirm(string.Format("Are you sure you want to close order #{0}?", order.FilledOrderID), "Close"))
                    return;
            }
            else
            {
                if (!ConfirmationMessage.ProcessConfirm(string.Format("Are you sure you want remove event order for {0}?", order.EventName), "Close"))
                    return;
            }

            ThreadPool.QueueUserWorkItem(state =>
            {
                // State is read again when the worker runs, not at the moment of confirmation.
                if (order.State == ECEconomicEventOrderState.Filled)
                {
                    var realOrder = _core.Broker.CurrentBroker.Orders.FirstOrDefault(p => p.Ticket == order.FilledOrderID);
                    // If the ticket has left the broker's order list, nothing is done and no
                    // message is shown.
                    if (realOrder != null)
                    {
                        var res = _core.Broker.CurrentBroker.CloseOrder(realOrder);
                        if (!res.State)
                        {
                            // Invoke blocks the worker until the user dismisses the error box on
                            // the UI thread.
                            Dispatcher.Invoke(new Action(() =>
                            {
                                MessageBox.Show(_core.MainWindow,
                                string.Format("Broker ID #{0}: {1}", res.AccountID, res.Msg),
                                "Can't Close order", MessageBoxButton.OK, MessageBoxImage.Error);
                            }), null);
                        }
                    }
                }
                else
                {
                    _core.EconomicCalendarManager.RemoveOrderForEvent(order.Symbol, order.EventIDUnique, order.BrokerID);
                }
            });
        }

        private void Modify_OnClick(object sender, RoutedEventArgs e)
        {
            var sourceOrder = dgOpengOrders.SelectedItem as EventOrderBindItem;
            if (sourceOrder == null)
                return;
            EditOrder(sourceOrder.EventTradeOrder);
        }

        private void PartialClose_OnClick(object sender, RoutedEventArgs e)
        {
            var selectedItem = dgOpengOrders.SelectedItem as EventOrderBindItem;
            // For an event row this is RealOrder, which may be the blank placeholder Order that
            // Refresh added for an unmatched row.
            var sourceOrder = selectedItem != null ? selectedItem.RealOrder : dgOpengOrders.SelectedItem as Order;
            if (sourceOrder == null)
                return;

            var wnd = new Windows.wndPartialClose(_core, sourceOrder) {Owner = _core.MainWindow};
            wnd.ShowDialog();
        }

        private void Reload_OnClick(object sender, RoutedEventArgs e)
        {
            // Skips the click while an earlier reload is still flagged as running.
            if (_isReloading)
                return;

            try
            {
                _isReloading = true;
                Refresh();
            }
            catch (Exception ex)
            {
                // Errors from Refresh are logged and shown to the user rather than thrown out of
                // the click handler.
                Logger.WarnException("Failed to reload orders in Open orders window", ex);

                if (Dispatcher.CheckAccess())
                {
                    MessageBox.Show(_core.MainWindow,
                        "Failed to reload open orders. "  + ex.Message,
                        "Info", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                else
                {
                    Dispatcher.Invoke(new Action(() =>
                    {
                        MessageBox.Show(_core.MainWindow,
                            "Failed to reload open orders. " + ex.Message,
                            "Info", MessageBoxButton.OK, MessageBoxImage.Information);
                    }), null);
                }
            }

            // Reached after both success and failure, so a failed reload does not block later
            // ones.
            _isReloading = false;
        }

        private void ModifyTrailing_OnClick(object sender, RoutedEventArgs e)
        {
            // Acts only when the selected grid item is itself an Order.
            var modifiedOrder = dgOpengOrders.SelectedItem as Order;
            if (modifiedOrder == null)
                return;

            var description = _core.TrailingManager.GetDescription(modifiedOrder.Ticket);
            var isCreateNew = false;

            // Without an existing description for the ticket, a default one is built with margins
            // of 5 and a pip size taken from the symbol's Point. If the broker has no params for
            // the symbol, the method stops here.
            if (description == null)
            {
                var parms = _core.Broker.CurrentBroker.GetOrderParams(modifiedOrder.Symbol);
                if (parms != null)
                {
                    isCreateNew = true;
                    description = new TrailingDescription
                                   {
                                       OrderSide = modifiedOrder.Side,
                                       SLMgn = (decimal)5,
                                       TPMgn = (decimal)5,
                                       PipSize = (decimal)parms.Point
                                   };
                }
            }
            if (description == null)
                return;

            var editWindow = new Trading.wndEditTrailing(description, modifiedOrder);

            var result = editWindow.ShowDialog();
            // Changes are applied only when the dialog returns true; cancelling leaves an existing
            // description untouched.
            if (result != null && result.Value)
            {
                description.SLTrailingType = editWindow.SLSelectedTrailingType;
                description.TPTrailingType = editWindow.TPSelectedTrailingType;

                // Only Stop trailing keeps the user's margin; other types store a fixed 0.1.
                description.SLMgn = description.SLTrailingType == ETrailingType.Stop ? editWindow.SLSelectedTrailingMgn : 0.1m;
                description.TPMgn = description.TPTrailingType == ETrailingType.Stop ? editWindow.TPSelectedTrailingMgn : 0.1m;

                // Only a newly built description is registered, together with a clone of the
                // order; an existing one was already changed in place above.
                if (isCreateNew)
                    _core.TrailingManager.AddOrder(modifiedOrder.Clone(), description);
            }
        }

        private void ClosePosition_OnClick(object sender, RoutedEventArgs e)
        {
            ECEconomicEventTradeOrder order;
            lock (_sourceInfo)
            {
                // The row button's Tag is expected to hold the row's ECEconomicEventTradeOrder.
                order = (ECEconomicEventTradeOrder)(sender as Button).Tag;
            }
            CloseOrder(order);
        }

        public MwiChild ParentWindow
        {
            get
            {
                return _parentWindow;
            }
            set
            {
                _parentWindow = value;
            }
        }

        /// <summary>
        /// No state is restored, and SaveState returns null, so this view keeps nothing across
        /// sessions.
        /// </summary>
        public void LoadState(object state)
        {
        }

        public object SaveState()
        {
            return null;
        }

        public bool OnClosing()
        {
            // A control not attached to a chart adds its tab type back to the main orders window
            // when that window exists.
            var ordersControl = _core.MainWindow.GetOrdersWindow();
            if (ordersControl != null && !IsChartAttachedControl)
            {
                ordersControl.AttachOrderTab(typeof(ucPFActualOrders));
                ParentOrdersControl = ordersControl;
            }

            // Removes all three handlers that the constructor added, and the method then always
            // returns true so closing goes ahead.
            _core.EconomicCalendarManager.ActiveOrdersUpdated -= EconomicCalendarManagerOnActiveOrdersUpdated;
            _core.Broker.OrderCollectionChenged -= BrokerOnOrderCollectionChenged;
            _core.Broker.OrderUpdate -= BrokerOnOrderUpdate;

            return true;
        }

        public void OnParentDragging(bool isDragging)
        {

        }
    }
}
