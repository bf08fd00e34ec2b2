/*
 * Shows the current broker's market orders in a data grid and lets the user pick some of them to
 * close. Setting Core subscribes to the broker's order-collection and broker-changed events. Each
 * event, and the Loaded event, rebuilds the bound collection on the UI thread. Core must be set
 * before the control loads and stay set until OnClosing, which removes the handlers. The OK button
 * either closes the selected orders on a thread-pool thread and shows each failure in a message
 * box, or stores the selection and raises OnDialogExit for the host.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using LORRIRIA.Interfaces;
using LORRIRIA.MwiWindows;

namespace LORRIRIA.Custom_Controls
{
    public partial class ucClosePosition : IMwiChildContent
    {
        private Core _core;
        /// <summary>
        /// The grid is bound to this collection, so every Add, Remove or Clear shows up in the
        /// grid; edits are made under a lock on the collection itself.
        /// </summary>
        private readonly ObservableCollection<Order> _orders;

        public List<Order> SelectedOrders { get; set; }

        public Core Core
        {
            get => _core;
            // Each non-null assignment adds one more subscription to both events, and OnClosing
            // removes one of each through the same Core.
            set
            {
                _core = value;

                if (_core == null)
                    return;
                Core.Broker.OrderCollectionChenged +=BrokerOnOrderCollectionChenged;
                Core.Broker.BrokerChanged +=BrokerOnBrokerChanged;
            }
        }

        private void BrokerOnOrderCollectionChenged(object sender, EventArgs eventArgs)
        {
            // Broker events can be raised off the UI thread, and the bound collection has to be
            // changed on the dispatcher thread, so the rebuild is queued there without waiting.
            if(Dispatcher.CheckAccess())
            {
                SetOrders();
            }
            else
            {
                Dispatcher.BeginInvoke(new Action(SetOrders), null);
            }
        }

        private void BrokerOnBrokerChanged(object sender, EventArgs eventArgs)
        {
            if (Dispatcher.CheckAccess())
            {
                SetOrders();
            }
            else
            {
                Dispatcher.BeginInvoke(new Action(SetOrders), null);
            }
        }

        public bool SendOnExit { get; set; }

        public event EventHandler<EventArgs<bool>> OnDialogExit;

        public ucClosePosition()
        {
            InitializeComponent();
        
            _orders = new ObservableCollection<Order>();

            dgOpengOrders.ItemsSource = _orders;
        }

        /// <summary>
        /// Applies one update by ticket instead of a full rebuild: Opened or Activated appends,
        /// Closed removes the first order with that ticket, Changed swaps in the new object, and
        /// any other action is ignored.
        /// </summary>
        private void ProcessOrderUpdate(OrderUpdateEventArgs data)
        {
            if (data == null || data.Order == null)
                return;

            lock (_orders)
            {
                if (data.Action == EUpdateAction.Opened || data.Action == EUpdateAction.Activated)
                {
                    _orders.Add(data.Order);
                }
                else if (data.Action == EUpdateAction.Closed)
                {
                    var delOrder = _orders.FirstOrDefault(p => p.Ticket == data.Order.Ticket);
                    if (delOrder != null)
                    {
                        _orders.Remove(delOrder);
                    }
                }
                else if (data.Action == EUpdateAction.Changed)
                {
                    var updatedOrder = _orders.FirstOrDefault(p => p.Ticket == data.Order.Ticket);
                    if (updatedOrder == null || data.Order == null)
                        return;
                    // Replacing at the same index keeps the row where it was; an order at index 2
                    // is still at index 2 after the update.
                    int position = _orders.IndexOf(updatedOrder);
                    _orders.RemoveAt(position);
                    _orders.Insert(position, data.Order);
                }
            }

            return;
        }

        public MwiChild ParentWindow { get; set; }
        public void LoadState(object state)
        { }

        public object SaveState()
        { return null; }

        /// <summary>
        /// Returning true lets the window close once both handlers are detached.
        /// </summary>
        public bool OnClosing()
        {
            Core.Broker.OrderCollectionChenged -= BrokerOnOrderCollectionChenged;
            Core.Broker.BrokerChanged -= BrokerOnBrokerChanged;

            return true;
        }

        public void OnParentDragging(bool isDragging)
        { }

        private void BtnOK_OnClick(object sender, RoutedEventArgs e)
        {
            if (dgOpengOrders.SelectedItems == null)
                return;

            // SendOnExit decides whether this control closes the orders itself or only hands the
            // selection back to the host.
            if (SendOnExit)
            {
                // The selection is copied on the UI thread so the queued work never reads the
                // grid.
                var orders = dgOpengOrders.SelectedItems.Cast<Order>().ToList();
                ThreadPool.QueueUserWorkItem(state =>
                {
                    var listState = new List<ActionResult>();
                    foreach (var curOrder in orders.ToList())
                    {
                        // Orders are closed one at a time; a null result is dropped and is never
                        // reported.
                        var closeCommandState=_core.Broker.CurrentBroker.CloseOrder(curOrder);
                        if(closeCommandState!=null)
                            listState.Add(closeCommandState);
                    }
                    // Only results whose State is false are reported, each in its own message box.
                    var errors = listState.Where(p => p.State == false).ToList();
                    foreach (var er in errors.ToList())
                    {
                        CloseOrdersCallback(er);
                    }
                });
            }
            else
            {
                SelectedOrders = dgOpengOrders.SelectedItems.Cast<Order>().ToList();
                if (OnDialogExit != null)
                    OnDialogExit(this, new EventArgs<bool>(true));
            }
        }

        /// <summary>
        /// Dispatcher.Invoke is synchronous, so the pool thread waits until each box is dismissed
        /// and errors appear one after another.
        /// </summary>
        private void CloseOrdersCallback(ActionResult data)
        {
            if (!data.State)
            {
                if (Dispatcher.CheckAccess())
                {
                    MessageBox.Show(_core.MainWindow, $"Broker ID #{data.AccountID}: {data.Msg}", "Errors", MessageBoxButton.OK, MessageBoxImage.Hand);
                }
                else
                    Dispatcher.Invoke(new Action(() =>
                    {
                        MessageBox.Show(_core.MainWindow, $"Broker ID #{data.AccountID}: {data.Msg}", "Errors", MessageBoxButton.OK, MessageBoxImage.Hand);
                    }));
            }
        }

        private void UcClosePosition_OnLoaded(object sender, RoutedEventArgs e)
        {
            SetOrders();
        }

        /// <summary>
        /// Rebuilds the whole list from the current broker, keeping only market orders; called on load
        /// and after any order or broker change, always on the UI thread.
        /// </summary>
        private void SetOrders()
        {
            lock (_orders)
            {
                _orders.Clear();
                // A Clear followed by a refill discards any earlier incremental updates, and only
                // EOrderType.Market orders are kept.
                foreach (var curOrder in Core.Broker.CurrentBroker.GetOrders(order => order.Type == EOrderType.Market))
                {
                    _orders.Add(curOrder);
                }
            }
        }

        /// <summary>
        /// A plain click toggles the row's selection, so plain clicks build up a multi-selection;
        /// clicks with any modifier key are left to the grid's default handling.
        /// </summary>
        private void AccountRowClick_OnHandler(object sender, MouseButtonEventArgs e)
        {
            if (!(sender is DataGridRow) ||
                System.Windows.Input.Keyboard.Modifiers != ModifierKeys.None)
                return;

            // Walks up the visual tree from the row to its owning DataGrid so that the grid can be
            // given focus.
            var parent = VisualTreeHelper.GetParent((DataGridRow)sender);
            while (!(parent is DataGrid) && parent != null)
            {
                parent = VisualTreeHelper.GetParent(parent);
            }

            var dataGrid = parent as DataGrid;
            if (dataGrid != null && !dataGrid.IsFocused)
                dataGrid.Focus();

            ((DataGridRow)sender).IsSelected = !((DataGridRow)sender).IsSelected;
            // Marking the event handled stops the grid's own click handling, which would otherwise
            // replace the selection with this one row.
            e.Handled = true;
        }
    }

    /// <summary>
    /// Treats two orders as equal when their tickets match, and uses the ticket as the hash, so
    /// equal orders always hash alike.
    /// </summary>
    class OrderByIdEqualityComparer : System.Collections.Generic.IEqualityComparer<Order>
    {
        public static OrderByIdEqualityComparer Comparer = new OrderByIdEqualityComparer();
        public bool Equals(Order x, Order y)
        {
            return x.Ticket == y.Ticket;
        }

        public int GetHashCode(Order obj)
        {
            return obj.Ticket;
        }
    }
}
