using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using LORRIRIA.Helpers;
using LORRIRIA.Interfaces;
using LORRIRIA.MwiWindows;
using LORRIRIA.Windows;

namespace LORRIRIA.Custom_Controls
{
    /// <summary>
    /// The pending (limit and stop) orders of the current broker; each can be modified or deleted.
    /// </summary>
    public partial class ucPendingOrders : UserControl, IMwiChildContent
    {
        private readonly Core _core;
        private readonly ObservableCollection<Order> _sourceInfo = new ObservableCollection<Order>();
        private string _symbolOrig;

        /// <summary>
        /// The chart's order tabs create the view from XAML, on the global core.
        /// </summary>
        public ucPendingOrders() : this(Core.GlobalCore)
        {
        }

        public ucPendingOrders(Core core)
        {
            InitializeComponent();
            _core = core;
            dgPendingOrders.ItemsSource = _sourceInfo;
            _core.Broker.OrderCollectionChenged += BrokerOnOrdersChanged;
            _core.Broker.BrokerChanged += BrokerOnOrdersChanged;
            ResetOrders();
        }

        public ucOrders.ucOrders ParentOrdersControl { get; set; }

        public MwiChild ParentWindow { get; set; }

        private void ResetOrders()
        {
            _sourceInfo.Clear();
            foreach (var order in _core.Broker.CurrentBroker.GetOrders(p => (p.Type == EOrderType.Limit || p.Type == EOrderType.Stop)
                                                                           && (string.IsNullOrEmpty(_symbolOrig) || p.Symbol.AreSymbolsEqual(_symbolOrig))))
            {
                _sourceInfo.Add(order);
            }
        }

        /// <summary>
        /// As the open orders view, a chart shows only its own symbol's orders ("EUR/USD" is kept as
        /// "EURUSD").
        /// </summary>
        public void SymbolFilter(string str)
        {
            _symbolOrig = str.Replace("/", string.Empty);
            ResetOrders();
        }

        /// <summary>
        /// Broker events can come on any thread; the bound list is refilled on the dispatcher.
        /// </summary>
        private void BrokerOnOrdersChanged(object sender, EventArgs e)
        {
            if (Dispatcher.CheckAccess())
                ResetOrders();
            else
                Dispatcher.BeginInvoke(new Action(ResetOrders));
        }

        private void Reload_OnClick(object sender, RoutedEventArgs e)
        {
            if (!_core.Broker.CurrentBroker.IsConnected)
            {
                MessageBox.Show(_core.MainWindow, "Broker not connected", "Info", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            _core.Broker.CurrentBroker.ReloadOrders();
        }

        private void Modify_OnClick(object sender, RoutedEventArgs e)
        {
            var row = dgPendingOrders.SelectedItem as Order;
            if (row == null)
                return;
            new wndModifyOrder(_core, row).ShowDialog();
        }

        private void DgPendingOrders_OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
                Modify_OnClick(sender, e);
        }

        private void Delete_OnClick(object sender, RoutedEventArgs e)
        {
            var row = dgPendingOrders.SelectedItem as Order;
            if (row == null)
                return;
            if (!ConfirmationMessage.ProcessConfirm("Are you sure you want to delete order #" + row.Ticket + "?", "Delete"))
                return;
            DeleteOrders(new[] { row });
        }

        private void DeleteAll_OnClick(object sender, RoutedEventArgs e)
        {
            if (_sourceInfo.Count == 0)
                return;
            if (!ConfirmationMessage.ProcessConfirm("Are you sure you want to delete all pending orders?", "Delete All"))
                return;
            DeleteOrders(_sourceInfo.ToArray());
        }

        /// <summary>
        /// The broker calls run on a pool thread; each refusal is shown on the dispatcher.
        /// </summary>
        private void DeleteOrders(Order[] orders)
        {
            ThreadPool.QueueUserWorkItem(state =>
            {
                foreach (var order in orders)
                {
                    var res = _core.Broker.CurrentBroker.DeleteOrder(order);
                    if (res != null && !res.State)
                    {
                        Dispatcher.Invoke(new Action(() =>
                            MessageBox.Show(_core.MainWindow, string.Format("Broker ID #{0}: {1}", res.AccountID, res.Msg),
                                            "Can't delete order", MessageBoxButton.OK, MessageBoxImage.Error)));
                    }
                }
            });
        }

        public void LoadState(object state)
        {
        }

        public bool IsChartAttachedControl { get; set; }

        public object SaveState()
        {
            return null;
        }

        /// <summary>
        /// As the other order views, a free-standing panel goes back to the orders window as a tab
        /// when it closes; a chart-attached one does not.
        /// </summary>
        public bool OnClosing()
        {
            var ordersControl = _core.MainWindow.GetOrdersWindow();
            if (ordersControl != null && !IsChartAttachedControl)
            {
                ordersControl.AttachOrderTab(typeof(ucPendingOrders));
                ParentOrdersControl = ordersControl;
            }
            _core.Broker.OrderCollectionChenged -= BrokerOnOrdersChanged;
            _core.Broker.BrokerChanged -= BrokerOnOrdersChanged;
            return true;
        }

        public void OnParentDragging(bool isDragging)
        {
        }
    }
}
