/*
 * Runs a dialog that edits a market order or a pending Limit/Stop order. The constructor fills the
 * controls from the order, its cached quote and any stored trailing settings. Later quotes arrive
 * through the broker's SymbolUpdateNeeded event and feed UpdateUI, which refreshes the reference
 * prices and the pips-offset buttons computed by UpdatePipsMArgin. OK and Close/Delete send broker
 * requests on thread-pool threads, and the results come back through ProcessModifyActionResult or
 * ProcessRemoveActionResult, which move onto the dispatcher before touching any control. Handlers
 * attached in the constructor are detached again in WndModifyOrder_OnClosing.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows;

namespace LORRIRIA.Windows
{
    using System.Windows.Controls;

    using LORRIRIA.Interfaces;

    /// <summary>
    /// Interaction logic for wndModifyOrder.xaml
    /// </summary>
    public partial class wndModifyOrder
    {
        #region Fields

        /// <summary>
        /// Gives access to the broker and the trailing manager; the SymbolUpdateNeeded subscription
        /// made on its broker must be undone when the window closes.
        /// </summary>
        private readonly Core _core;

        /// <summary>
        /// The order being edited. It is only read here and supplies the unchanged fields and the
        /// identity (ticket, broker, symbol) for every request.
        /// </summary>
        private readonly Order _order;

        /// <summary>
        /// Symbol parameters, loaded lazily by UpdateUI. While this is null, UpdatePipsMArgin does
        /// nothing and the spinners keep their default step and format.
        /// </summary>
        private OrderParams _orderParams;

        /// <summary>
        /// The latest price the order would fill at: ask for a Buy, bid for a Sell. BtnOK_Click
        /// checks a pending order's entered rate against it, and it stays 0 until the first quote
        /// is handled.
        /// </summary>
        private double _rate;

        #endregion Fields

        #region Constructors and Destructors

        /// <summary>
        /// Must run on the UI thread because it sets controls. The pips handlers are attached first
        /// so that later spinner changes recompute the offset buttons.
        /// </summary>
        public wndModifyOrder(Core core, Order order)
        {
            InitializeComponent();
            this.nudLimitPips.ValueChanged += this.NudPips_OnValueChanged;
            this.nudStopPips.ValueChanged += this.NudPips_OnValueChanged;
            this.nudRatePips.ValueChanged += this.NudPips_OnValueChanged;
            this._core = core;
            this._order = order;
            this._core.Broker.SymbolUpdateNeeded += this.BrokerOnSymbolUpdateNeeded;
            // A market order can only be closed, while a pending order is deleted and also shows
            // the entry-rate panel.
            this.btnClose.Content = this._order.Type == EOrderType.Market ? "Close" : "Delete";
            this.pnlEntryOrderRate.Visibility = this._order.Type == EOrderType.Market ? Visibility.Collapsed : Visibility.Visible;
            this.nudRate.Value = this._order.OpenPrice;
            // The sign shows on which side of the market the entry lies: a Buy Stop shows '>' and
            // a Buy Limit '<', with Sell reversed. BtnOK_Click enforces the same rule.
            if (this._order.Side == EOrderSide.Buy)
            {
                this.txtRateCondition.Text = this._order.Type == EOrderType.Stop ? ">" : "<";
            }
            else
            {
                this.txtRateCondition.Text = this._order.Type == EOrderType.Stop ? "<" : ">";
            }

            // Take-profit lies above the price for buys and below for sells, and stop-loss is the
            // opposite.
            this.txtLimitCondition.Text = this._order.Side == EOrderSide.Buy ? ">" : "<";
            this.txtStopCondition.Text = this._order.Side == EOrderSide.Sell ? ">" : "<";

            this.Title += $" #{this._order.Ticket} - {this._order.Symbol}";
            this.nudStop.Value = this._order.SL;
            this.nudLimit.Value = this._order.TP;
            // A TP or SL of 0 means none is set, so its box starts unchecked. A spinner left at 0
            // is later seeded with a market price by UpdateUI.
            this.chkLimit.IsChecked = this._order.TP != 0;
            this.chkStop.IsChecked = this._order.SL != 0;
            // With no cached quote, the prices stay blank until the first SymbolUpdateNeeded for
            // this account and symbol.
            var quote = this._core.Broker.CurrentBroker.GetQuote(this._order.Symbol, order.BrokerID);
            if (quote != null)
            {
                this.UpdateUI(quote.Symbol, quote.BidPrice, quote.AskPrice);
            }

            if (this._order.Type != EOrderType.Market)
            {
                this.expirationGrid.Visibility = Visibility.Visible;
                // An expiration equal to the broker's epoch start is read as no expiration: the
                // box stays unchecked and the picker is pre-filled with a time one day ahead.
                if (this._order.Expiration != Core.GlobalCore.Broker.CurrentBroker.UnixBeginEpocheTime)
                {
                    this.cbxExpiration.IsChecked = true;
                    this.dtpExpiration.Value = this._order.Expiration;
                }
                else
                {
                    this.dtpExpiration.Value = DateTime.Now.AddDays(1);
                }
            }

            // Uses the stored trailing settings for this ticket, or defaults with both margins 5
            // and the symbol's Point as pip size, falling back to 0.00001 when the broker returns
            // no parameters. Only the type and margin reach the controls.
            var trailing = this._core.TrailingManager.GetDescription(order.Ticket);
            if (trailing == null)
            {
                var orderParams = this._core.Broker.CurrentBroker.GetOrderParams(order.Symbol);
                trailing = new TrailingDescription
                               {
                                   OrderSide = order.Side,
                                   SLMgn = 5, TPMgn = 5,
                                   PipSize = orderParams !=null ? (decimal)orderParams.Point : (decimal)0.00001
                               };
            }

            this.cbxSLTrailingType.SelectedItem = trailing.SLTrailingType;
            // The margin box shows the stored margin only for Stop trailing, otherwise 5.
            this.nudSLTrailingMargin.Value = trailing.SLTrailingType == ETrailingType.Stop ? trailing.SLMgn : 5;


        }

        #endregion Constructors and Destructors

        #region Methods

        /// <summary>
        /// Called only after a successful modify, to bring the trailing manager in line with the
        /// chosen type and the stop-loss now in effect. A new description is registered only when
        /// the type is not None and the SL is nonzero. An existing one is removed when the type
        /// becomes None or the SL becomes 0. Otherwise nothing is added or removed, and only the
        /// fields set below change on the description.
        /// </summary>
        private void UpdateTrailing()
        {
            var isNew = false;
            var trailing = this._core.TrailingManager.GetDescription(this._order.Ticket);
            if (trailing == null)
            {
                var orderParams = this._core.Broker.CurrentBroker.GetOrderParams(this._order.Symbol);
                isNew = true;
                trailing = new TrailingDescription
                {
                    OrderSide = this._order.Side,
                    SLMgn = 5,
                    TPMgn = 5,
                    PipSize = orderParams != null ? (decimal)orderParams.Point : (decimal)0.00001
                };
            }

            // The combo box is expected to hold ETrailingType values, since SelectedItem is cast
            // directly.
            trailing.SLTrailingType = (ETrailingType)this.cbxSLTrailingType.SelectedItem;
            if (trailing.SLTrailingType == ETrailingType.Stop)
            {
                if (this.nudSLTrailingMargin.Value != null)
                {
                    trailing.SLMgn = (decimal)this.nudSLTrailingMargin.Value;
                }
                else
                {
                    // Stop trailing with an empty margin box leaves the trailing state
                    // untouched, neither added nor removed.
                    return;
                }
            }
            else
            {
                // Other trailing types always get a fixed margin of 0.1.
                trailing.SLMgn = (decimal)0.1;
            }

            // The SL is rebuilt from the controls with the same rules as BtnOK_Click: checked with
            // a value takes the spinner, unchecked forces 0, and a null box or spinner keeps the
            // order's current SL.
            var sl = this._order.SL;
            if (this.chkStop.IsChecked != null)
            {
                if (this.chkStop.IsChecked.Value)
                {
                    if (this.nudStop.Value != null)
                    {
                        sl = (double)this.nudStop.Value;
                    }
                }
            }

            if (this.chkStop.IsChecked != null)
            {
                if (this.chkStop.IsChecked == false)
                {
                    sl = 0;
                }
            }

            // Example: no stored description, type Stop and the stop box checked at 1.1050 gives
            // sl 1.1050, so a clone of the order is registered with the manager.
            if (isNew && trailing.SLTrailingType != ETrailingType.None && (decimal)sl != 0)
            {
                this._core.TrailingManager.AddOrder(this._order.Clone(), trailing);
            }

            if (!isNew)
            {
                if (trailing.SLTrailingType == ETrailingType.None || (decimal)sl == 0)
                {
                    this._core.TrailingManager.RemoveOrder(this._order.Ticket);
                }
            }
        }

        /// <summary>
        /// Ignores quotes for other accounts or symbols, with symbols compared case-insensitively.
        /// When raised off the UI thread, it re-posts UpdateUI to the dispatcher, since the
        /// controls may only be used there.
        /// </summary>
        private void BrokerOnSymbolUpdateNeeded(object sender, SymbolUpdateNeadedEventArgs args)
        {
            if (this._core.Broker == null || args.BrokerAccount != this._order.BrokerID)
            {
                return;
            }

            if (!args.Symbol.Equals(this._order.Symbol, StringComparison.InvariantCultureIgnoreCase))
            {
                return;
            }

            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    this.UpdateUI(args.Symbol, args.Bid, args.Ask);
                }));

                return;
            }

            this.UpdateUI(args.Symbol, args.Bid, args.Ask);
        }

        private void UpdateUI(string symbol, double bid, double ask)
        {
            // While no parameters are loaded, every call retries the lookup. Digits above 3 give a
            // step of 0.0001 and otherwise 0.01, with format N plus Digits; for example, Digits 5
            // gives step 0.0001 and format N5.
            if (this._orderParams == null)
            {
                this._orderParams = this._core.Broker.CurrentBroker.GetOrderParams(symbol);
                if (this._orderParams != null)
                {
                    this.nudStop.Increment = this.nudLimit.Increment = this.nudRate.Increment = this._orderParams.Digits > 3 ? 0.0001 : 0.01;
                    this.nudLimit.FormatString = this.nudStop.FormatString = this.nudRate.FormatString = "N" + this._orderParams.Digits;
                }

                // A zero SL or TP spinner is seeded with the price the position would close at:
                // ask for a Sell, bid for a Buy.
                if (this.nudStop.Value == 0)
                {
                    this.nudStop.Value = (this._order.Side == EOrderSide.Sell) ? ask : bid;
                }
                if (this.nudLimit.Value == 0)
                {
                    this.nudLimit.Value = this._order.Side == EOrderSide.Sell ? ask : bid;
                }
            }

            // txtRateLimit holds the current entry price, which UpdatePipsMArgin parses back as
            // the base for the rate button.
            this._rate = (this._order.Side == EOrderSide.Buy) ? ask : bid;
            var sellRate = this._rate.ToString(this.nudRate.FormatString);
            this.txtRateLimit.Text = sellRate;
            // For market orders, the SL/TP reference is the closing price. For pending orders, it
            // is the entry rate typed in nudRate, which NudRate_OnValueChanged keeps in step.
            var sltpRate = this._order.Side == EOrderSide.Sell ? ask.ToString(this.nudRate.FormatString) : bid.ToString(this.nudRate.FormatString);
            if (this._order.Type == EOrderType.Market)
            {
                this.txtLimitPrice.Text = sltpRate;
                this.txtStopPrice.Text = sltpRate;
            }
            else
            {
                this.txtLimitPrice.Text = this.nudRate.Text;
                this.txtStopPrice.Text = this.nudRate.Text;
            }
            this.UpdatePipsMArgin();

            // Close/Delete is enabled only while the OCO manager still lists an order with this
            // ticket and broker ID (compared case-insensitively). This is re-evaluated on every
            // quote.
            this.btnClose.IsEnabled =
                Core.GlobalCore.OCOManager.GetAvailableOrders().Any(
                    p =>
                    p.Ticket.Equals(this._order.Ticket)
                    && p.BrokerID.Equals(this._order.BrokerID, StringComparison.InvariantCultureIgnoreCase));
        }

        /// <summary>
        /// Reads the reference prices back from the text blocks, so it does nothing until they hold
        /// numbers, and also while _orderParams or any pips spinner is null. Each offset is pips ×
        /// order PipSize × 10. Example: 20 pips with PipSize 0.00001 gives 0.002, so a Buy with
        /// references 1.1000 shows TP 1.10200 and SL 1.09800 at Digits 5.
        /// </summary>
        private void UpdatePipsMArgin()
        {
            double limit, sl, rate;
            if (!double.TryParse(this.txtLimitPrice.Text, out limit) || !double.TryParse(this.txtStopPrice.Text, out sl) || !double.TryParse(this.txtRateLimit.Text, out rate))
            {
                return;
            }

            if (this._orderParams != null)
            {
                if (this.nudStopPips.Value != null)
                {
                    if (this.nudLimitPips.Value != null)
                    {
                        if (this.nudRatePips.Value != null)
                        {
                            var pipSize = (double)this.nudLimitPips.Value * this._order.PipSize * 10;
                            var limitPrice = this._order.Side == EOrderSide.Buy ? pipSize + limit : limit - pipSize;

                            this.btnLimitPips.Content = limitPrice.ToString("N" + this._orderParams.Digits);

                            pipSize = (double)this.nudStopPips.Value * this._order.PipSize * 10;
                            var slPrice = this._order.Side == EOrderSide.Sell ? pipSize + sl : sl - pipSize;
                            this.btnStopPips.Content = slPrice.ToString("N" + this._orderParams.Digits);

                            pipSize = (double)this.nudRatePips.Value * this._order.PipSize * 10;
                            // For the rate button, Buy Limit and Sell Stop move the entry below
                            // the market rate, and Buy Stop and Sell Limit move it above.
                            if ((this._order.Type == EOrderType.Limit && this._order.Side == EOrderSide.Buy)
                                || (this._order.Type == EOrderType.Stop && this._order.Side == EOrderSide.Sell))
                            {
                                slPrice = rate - pipSize;
                            }
                            else if ((this._order.Type == EOrderType.Stop && this._order.Side == EOrderSide.Buy)
                                || (this._order.Type == EOrderType.Limit && this._order.Side == EOrderSide.Sell))
                            {
                                slPrice = rate + pipSize;
                            }

                            this.btnRatePips.Content = slPrice.ToString("N" + this._orderParams.Digits);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gathers all values on the UI thread and then calls the broker from a pool thread, so the
        /// dialog stays responsive. The result returns through ProcessModifyActionResult.
        /// </summary>
        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            // Starts from the order's own values, so a null box or spinner leaves that field as it
            // was. An unchecked box sends 0, meaning no TP or SL.
            var limit = this._order.TP;
            var sl = this._order.SL;
            var rate = this._order.OpenPrice;

            if (this.chkLimit.IsChecked != null)
            {
                if (this.chkLimit.IsChecked.Value)
                {
                    if (this.nudLimit.Value != null)
                    {
                        limit = (double)this.nudLimit.Value;
                    }
                }
            }

            if (this.chkLimit.IsChecked != null)
            {
                if (this.chkLimit.IsChecked == false)
                {
                    limit = 0;
                }
            }

            if (this.chkStop.IsChecked != null)
            {
                if (this.chkStop.IsChecked.Value)
                {
                    if (this.nudStop.Value != null)
                    {
                        sl = (double)this.nudStop.Value;
                    }
                }
            }

            if (this.chkStop.IsChecked != null)
            {
                if (this.chkStop.IsChecked == false)
                {
                    sl = 0;
                }
            }

            // Only pending orders check the rate, against _rate. Example: a Buy Stop with ask
            // 1.1000 accepts 1.1050 but rejects 1.0950 with a message, and nothing is sent.
            if (this._order.Type == EOrderType.Limit || this._order.Type == EOrderType.Stop)
            {
                if (this.nudRate.Value != null)
                {
                    //BUY LIMIT and SELL STOP price value can be less or equal then current rate value
                    //BUY STOP and SELL LIMIT price value can be greater or euqal then current rate value

                    var invalid = false;
                    if (this._order.Side == EOrderSide.Buy)
                    {
                        if (this._order.Type == EOrderType.Stop && (double)this.nudRate.Value < this._rate || this._order.Type != EOrderType.Stop && (double)this.nudRate.Value > this._rate)
                        {
                            invalid = true;
                        }
                    }
                    else
                    {
                        if (this._order.Type == EOrderType.Stop && (double)this.nudRate.Value > this._rate || this._order.Type != EOrderType.Stop && (double)this.nudRate.Value < this._rate)
                        {
                            invalid = true;
                        }
                    }

                    if (invalid)
                    {
                        MessageBox.Show("Invalid rate value");
                        return;
                    }


                    rate = (double)this.nudRate.Value;

                }
            }

            // DateTime.MinValue is sent when expiration is switched off or the picker is empty.
            var expiration = DateTime.MinValue;
            if (this.cbxExpiration.IsChecked != null)
            {
                if (this.cbxExpiration.IsChecked.Value)
                {
                    if (this.dtpExpiration.Value != null)
                    {
                        expiration = (DateTime)this.dtpExpiration.Value;
                    }
                }
            }

            // The lambda uses only captured locals and _order, so no control is read off the UI
            // thread.
            ThreadPool.QueueUserWorkItem(
                state =>
                {
                    var result = this._core.Broker.CurrentBroker.ModifyOrder(
                        new Order
                            {
                                Type = this._order.Type,
                                Side = this._order.Side, 
                                Ticket = this._order.Ticket,
                                BrokerID = this._order.BrokerID,
                                Rate = rate,
                                SL = sl,
                                TP = limit, 
                                Expiration = expiration,
                                Symbol = this._order.Symbol
                            });

                    this.ProcessModifyActionResult(result);
                });
        }

        /// <summary>
        /// Re-posts itself to the dispatcher when called from the pool thread. On success, it runs
        /// UpdateTrailing, which reads controls and so needs the UI thread, and then closes with
        /// true only while the window is still visible. On failure, it shows the broker's message
        /// and leaves the dialog open for another try.
        /// </summary>
        private void ProcessModifyActionResult(ActionResult result)
        {
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke(new Action(() => this.ProcessModifyActionResult(result)));

                return;
            }

            if (result.State)
            {
                this.UpdateTrailing();
                if (this.IsVisible)
                {
                    this.DialogResult = true;
                }
            }
            else
            {
                MessageBox.Show(this, result.Msg, "Order info", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        /// <summary>
        /// Setting DialogResult closes a window opened with ShowDialog.
        /// </summary>
        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        /// <summary>
        /// After a Yes, a market order is closed and a Limit or Stop order deleted on a pool
        /// thread. For any other type no call is made, no result is processed and the dialog stays
        /// open.
        /// </summary>
        private void BtnClose_OnClick(object sender, RoutedEventArgs e)
        {
            var message = string.Format(this._order.Type == EOrderType.Market ? "Close order #{0}?" : "Remove order #{0}?", this._order.Ticket);
            var result = MessageBox.Show(this, message, string.Empty, MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (result == MessageBoxResult.Yes)
            {
                ThreadPool.QueueUserWorkItem(
                    state =>
                    {
                        ActionResult close = null;
                        if (this._order.Type == EOrderType.Market)
                        {
                            close = this._core.Broker.CurrentBroker.CloseOrder(this._order);
                        }

                        if (this._order.Type == EOrderType.Limit || this._order.Type == EOrderType.Stop)
                        {
                            close = this._core.Broker.CurrentBroker.DeleteOrder(this._order);
                        }

                        if (close != null)
                        {
                            this.ProcessRemoveActionResult(close);
                        }                       
                    });
            }
        }

        /// <summary>
        /// Makes the same dispatcher hop as ProcessModifyActionResult. Success closes the dialog
        /// with true, but trailing settings are not touched here.
        /// </summary>
        private void ProcessRemoveActionResult(ActionResult result)
        {
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke(new Action(() => this.ProcessRemoveActionResult(result)));

                return;
            }

            if (result.State)
            {
                if (this.IsVisible)
                {
                    this.DialogResult = true;
                }
            }
            else
            {
                MessageBox.Show(this, result.Msg, "Order info", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        /// <summary>
        /// A change to any of the three pips spinners recomputes all three buttons.
        /// </summary>
        private void NudPips_OnValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            this.UpdatePipsMArgin();
        }

        /// <summary>
        /// The pips buttons carry their computed price as content. Clicking parses it back into the
        /// matching spinner and does nothing if the text is not a number.
        /// </summary>
        private void BtnRatePips_OnClick(object sender, RoutedEventArgs e)
        {
            double rate;
            if (!double.TryParse(this.btnRatePips.Content.ToString(), out rate))
            {
                return;
            }

            this.nudRate.Value = rate;
        }

        private void BtnLimitPips_OnClick(object sender, RoutedEventArgs e)
        {
            double limit;
            if (!double.TryParse(this.btnLimitPips.Content.ToString(), out limit))
            {
                return;
            }

            this.nudLimit.Value = limit;
        }

        private void BtnStopPips_OnClick(object sender, RoutedEventArgs e)
        {
            double sl;
            if (!double.TryParse(this.btnStopPips.Content.ToString(), out sl))
            {
                return;
            }

            this.nudStop.Value = sl;
        }

        /// <summary>
        /// A past expiration is replaced by one minute from now. Setting Value raises this handler
        /// again, and that new value passes the check.
        /// </summary>
        private void DtpExiration_OnValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (!(e.NewValue is DateTime))
            {
                return;
            }

            if ((DateTime)e.NewValue < DateTime.Now)
            {
                this.dtpExpiration.Value = DateTime.Now.AddMinutes(1);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Undoes the constructor's subscriptions. Without this, the broker event would still
        /// reference this window and keep calling UpdateUI after it closes.
        /// </summary>
        private void WndModifyOrder_OnClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            this._core.Broker.SymbolUpdateNeeded -= this.BrokerOnSymbolUpdateNeeded;

            if (this.nudLimitPips != null)
            {
                this.nudLimitPips.ValueChanged -= this.NudPips_OnValueChanged;
            }

            if (this.nudStopPips != null)
            {
                this.nudStopPips.ValueChanged -= this.NudPips_OnValueChanged;
            }

            if (this.nudRatePips != null)
            {
                this.nudRatePips.ValueChanged -= this.NudPips_OnValueChanged;
            }
        }

        /// <summary>
        /// Pending orders use the entered rate as their SL/TP reference, so changing it refreshes
        /// both reference texts and the pips buttons. Market orders take their references from
        /// quotes instead.
        /// </summary>
        private void NudRate_OnValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (this._order.Type != EOrderType.Market)
            {
                this.txtLimitPrice.Text = this.nudRate.Text;
                this.txtStopPrice.Text = this.nudRate.Text;
                this.UpdatePipsMArgin();
            }
        }

        #endregion Methods
    }
}
