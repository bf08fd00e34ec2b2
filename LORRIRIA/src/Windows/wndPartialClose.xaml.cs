using System;
using System.Threading;
using System.Windows;
using LORRIRIA.Interfaces;

namespace LORRIRIA.Windows
{
    /// <summary>
    /// Closes part of an open position: the broker closes the order's ticket for the amount chosen
    /// here, which lies between the symbol's smallest lot and the position's size.
    /// </summary>
    public partial class wndPartialClose : Window
    {
        private readonly Core _core;
        private readonly Order _order;

        public wndPartialClose(Core core, Order order)
        {
            InitializeComponent();
            _core = core;
            _order = order;
            txtOrder.Text = string.Format("#{0} {1} {2} {3}", order.Ticket, order.Side, order.Size, order.Symbol);
            nudAmount.Maximum = order.Size;
            nudAmount.Value = order.Size;
            var orderParams = _core.Broker.CurrentBroker.GetOrderParams(order.Symbol);
            if (orderParams != null)
            {
                nudAmount.Minimum = orderParams.MinLot;
                nudAmount.Increment = orderParams.LotStep;
            }
        }

        /// <summary>
        /// The close is sent with a copy of the order whose size is the chosen amount; the window
        /// closes once the broker accepted it and shows the broker's message otherwise.
        /// </summary>
        private void BtnOK_OnClick(object sender, RoutedEventArgs e)
        {
            if (!nudAmount.Value.HasValue || nudAmount.Value.Value <= 0 || nudAmount.Value.Value > _order.Size)
            {
                MessageBox.Show(this, "The amount must be above 0 and not above " + _order.Size + ".", "Info", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            var part = _order.Clone();
            part.Size = nudAmount.Value.Value;
            btnOK.IsEnabled = false;
            ThreadPool.QueueUserWorkItem(state =>
            {
                var res = _core.Broker.CurrentBroker.CloseOrder(part);
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (res.State)
                    {
                        // Cancel may have closed the window while the close was sent; DialogResult
                        // on a closed window throws.
                        if (IsVisible)
                            DialogResult = true;
                        return;
                    }
                    btnOK.IsEnabled = true;
                    MessageBox.Show(this, string.Format("Broker ID #{0}: {1}", res.AccountID, res.Msg), "Can't Close order", MessageBoxButton.OK, MessageBoxImage.Error);
                }));
            });
        }
    }
}
