/*
 * A dialog that edits an existing Order whose rate is first set to the given level's price. The
 * constructor preselects accounts, fills the spinners from the order, and queues a first UpdateUI
 * call. That first call applies the symbol's lot limits and price formats from the broker's order
 * params. The value-changed handlers then keep the reference stop and limit prices and the
 * pip-stop button in step. BtnOK_Click validates the inputs, writes them back into Order and
 * closes with DialogResult true. PlaceTargets clones the order for each target and account on a
 * worker thread, and ShowMsg brings the outcome back to the UI thread.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using LORRIRIA.Interfaces;
using LORRIRIA.MwiWindows;

namespace LORRIRIA.SmartToolsTrading
{
    public partial class wndConfigureSmartFibsOrder
    {
        /// <summary>
        /// Taken from Core.GlobalCore; it supplies the broker, the main window used as the
        /// message-box owner, and the multi-target manager.
        /// </summary>
        protected readonly Core Core;
        /// <summary>
        /// When true, the next UpdateUI call also does the symbol setup (default stop and limit,
        /// lot bounds, formats); the constructor sets it and UpdateUI clears it.
        /// </summary>
        private bool _symbolChanged;
        private MwiChild _parentWindow;
        private Window _parentDialogWindow;

        /// <summary>
        /// Edited in place: BtnOK_Click copies the control values into this object, so the caller
        /// reads the result here after DialogResult is true.
        /// </summary>
        public Order Order { get; set; }
        /// <summary>
        /// Stays empty until BtnOK_Click finds at least one selected account; it then holds the
        /// AccountID of each selected row.
        /// </summary>
        public List<string> SelectedBrokerIDs { get; private set; }

        /// <summary>
        /// PlaceTargets places one order per entry for each allowed account, with the entry's
        /// Amount as the order size.
        /// </summary>
        private readonly List<TargetDescription> _targets = new List<TargetDescription>();

        public wndConfigureSmartFibsOrder(Order order, SmartFibLevel fiboLine, List<string> brokerIDs)
        {
            // The order's own Rate is overwritten with the level price on the next lines, so any
            // rate it arrived with is dropped.
            if (order == null)
            {
                throw new ArgumentNullException();
            }
            Order = order;
            Order.Rate = fiboLine.Price;

            Core = Core.GlobalCore;
            SelectedBrokerIDs = new List<string>();
            InitializeComponent();
            // Only active accounts are listed, so an ID in brokerIDs that belongs to an inactive
            // account is never preselected.
            AccountsGrid.ItemsSource = Core.Broker.CurrentBroker.Accounts.ToList().Where(p => p.IsActive);

            // brokerIDs must be non-null here, because Contains is called on it for each active
            // account row.
            foreach (var account in AccountsGrid.ItemsSource)
            {
                var broker = account as AccountParams;
                if (broker != null && brokerIDs.Contains(broker.AccountID))
                {
                    AccountsGrid.SelectedItems.Add(broker);
                }
            }
            // The fallback default account is searched among all accounts, not only the active
            // ones bound to the grid.
            if (AccountsGrid.SelectedItems.Count == 0)
            {
                var broker = Core.Broker.CurrentBroker.Accounts.ToList().FirstOrDefault(p => p.IsDefault);
                if (broker != null)
                {
                    AccountsGrid.SelectedItem = broker;
                    AccountsGrid.Focus();
                }
            }

            // Side and type are both required; these checks run after the grid is filled, so a bad
            // order still throws out of the constructor.
            if (Order.Side == EOrderSide.None)
                throw new Exception("Order must have side");
            if (Order.Type == EOrderType.None)
                throw new Exception("Order must have type");

            nudAmount.Value = Order.Size;

            // Demo stock brokers get share and point labels with unit increments instead of
            // lot-based ones.
            if (Core.Broker.IsDemo && Core.Broker.IsStock)
            {
                UpdateUIDemo(Core.Broker.CurrentBroker);
            }

            nudLimit.Value = order.TP;
            nudStop.Value = order.SL;
            CollectionViewSource.GetDefaultView(Core.Broker.CurrentBroker.AllowedSymbols).SortDescriptions.Add(new SortDescription());
            txtSymbol.Text = Order.Symbol;
            txtInfo.Text = string.Format("{0} {1}", (IsBuy() ? "Buying" : "Selling"), Order.Symbol);

            // For a buy, the limit is shown as above the reference price and the stop as below it;
            // a sell reverses both signs.
            txtLimitCondition.Text = IsBuy() ? ">" : "<";
            txtStopCondition.Text = !IsBuy() ? ">" : "<";
            txtRate.Text = Order.Rate.ToString();
            // Only Limit and Stop orders get an editable rate; market orders keep the read-only
            // rate text.
            if (IsEntry())
            {
                InitializeEntryOrderUI();
                nudRate.Value = Order.Rate;
            }

            // These run after UpdateUIDemo, so the order's own size, stop and limit replace the
            // demo default of 1.
            nudAmount.Value = order.Size;
            nudStop.Value = order.SL;
            nudLimit.Value = order.TP;
            txtComment.Text = order.Comment;

            _symbolChanged = true;
            // Queued so that UpdateUI runs on the UI thread after construction, with the order
            // rate used as both bid and ask.
            ThreadPool.QueueUserWorkItem(state =>
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        UpdateUI(order.Rate, order.Rate, order.Symbol);
                        txtRate.Text = order.Rate.ToString(nudRate.FormatString);
                    })));
        }

        /// <summary>
        /// Relabels the amount and pip fields for share trading and makes each spinner click a
        /// whole unit.
        /// </summary>
        private void UpdateUIDemo(IBroker broker)
        {
            txtBlockAmount.Text = "Amount (shares)";
            txtBlockRate.Text = "Price";

            nudAmount.Value = 1;
            nudAmount.Increment = 1;

            txtPipsMgn.Text = "points";
            nudStopPips.Value = 1;
            nudStopPips.Increment = 1;
        }

        /// <summary>
        /// Swaps the read-only rate for the editable panel; the sign is "&gt;" for buy limit and
        /// sell stop, and "&lt;" for buy stop and sell limit.
        /// </summary>
        private void InitializeEntryOrderUI()
        {
            txtRate.Visibility = Visibility.Collapsed;
            pnlEntryOrderRate.Visibility = Visibility.Visible;
            if (Order.Side == EOrderSide.Buy)
                txtRateCondition.Text = (IsLimit() ? ">" : "<");
            else
                txtRateCondition.Text = (IsLimit( ) ? "<" : ">");
        }

        /// <summary>
        /// When _symbolChanged is set, an empty or zero stop or limit is seeded with the bid for a
        /// buy or the ask for a sell. For example, a buy with SL 0 and bid 1.2000 gets stop 1.2000.
        /// </summary>
        private void UpdateUI(double bid, double ask, string symbol)
        {
            if (_symbolChanged)
            {
                if (!nudStop.Value.HasValue || nudStop.Value == 0)
                    nudStop.Value = IsBuy() ? bid : ask;
                if (!nudLimit.Value.HasValue || nudLimit.Value == 0)
                    nudLimit.Value = IsBuy() ? bid : ask;

                // If the broker has no params for the symbol, the amount bounds, increments and
                // formats stay as they were.
                var orderParams = Core.Broker.CurrentBroker.GetOrderParams(Core.SymbolToBrokerFormat(symbol));
                if (orderParams != null)
                {
                    nudAmount.Minimum = orderParams.MinLot;
                    nudAmount.Maximum = orderParams.MaxLot;
                    nudAmount.Increment = orderParams.LotStep;

                    // An amount outside the lot range is reset to MinLot; for example, MinLot
                    // 0.01, MaxLot 100 and value 0 give 0.01.
                    if (nudAmount.Value < orderParams.MinLot || nudAmount.Value > orderParams.MaxLot)
                        nudAmount.Value = orderParams.MinLot;

                    // The decimal count comes from the text length of LotStep: "0.01" is 4
                    // characters, giving 2 and "N2"; a step of 1 gives 0 and "N0".
                    int precision = (orderParams.LotStep.ToString().Length > 2) ? (orderParams.LotStep.ToString().Length - 2) : (0);
                    nudAmount.FormatString = string.Format("N{0}", precision);

                    // Each click on the price spinners moves by one Point, and all three spinners
                    // show Digits decimals.
                    nudRate.Increment = nudStop.Increment = nudLimit.Increment = orderParams.Point;
                    nudStop.FormatString = nudRate.FormatString = nudLimit.FormatString = GetStringFormat(orderParams.Digits);
                }

                EnableLimits();
                _symbolChanged = false;
            }
            // Market orders always follow the current quote, while entry orders keep a rate the
            // user entered unless it is zero.
            if (nudRate.Value == 0 || !IsEntry())
                nudRate.Value = IsBuy() ? ask : bid;

            // The rate reference is the ask for a buy and the bid for a sell; IsValidRate reads it
            // back from this text.
            txtRateLimit.Text = IsBuy() ? ask.ToString(nudRate.FormatString) : bid.ToString(nudRate.FormatString);
            if (!IsEntry())
            {
                // For market orders the stop and limit reference is the closing-side quote, so a
                // buy is measured from the bid.
                var tempPrice = IsBuy() ? bid.ToString(nudRate.FormatString) : ask.ToString(nudRate.FormatString);
                txtLimitPrice.Text = tempPrice;
                txtStopPrice.Text = tempPrice;
            }

            UpdatePipsMargin();
        }

        /// <summary>
        /// Sets the pip-stop button to a price that lies nudStopPips × Point × 10 away from the
        /// stop reference. It is above that reference for a sell and below it otherwise. For
        /// example, 5 pips with Point 0.00001 gives 0.0005, so a buy at 1.2000 becomes 1.1995. If
        /// either reference text fails to parse, the button keeps its old text.
        /// </summary>
        private void UpdatePipsMargin()
        {
            var orderParams = Core.Broker.CurrentBroker.GetOrderParams(Core.SymbolToBrokerFormat(Order.Symbol));
            // The control checks guard against a call that comes before those fields are assigned.
            if (orderParams == null || txtLimitPrice == null || txtStopPrice == null)
                return;
            double limitPrice;
            double stopPrice;
            if (!double.TryParse(txtLimitPrice.Text, out limitPrice) || !double.TryParse(txtStopPrice.Text, out stopPrice))
                return;
            if (nudStopPips.Value.HasValue)
            {
                var pipsPrice = nudStopPips.Value.Value * orderParams.Point * 10;
                var price = Order.Side == EOrderSide.Sell ? pipsPrice + stopPrice : stopPrice - pipsPrice;
                btnStopPips.Content = price.ToString(nudRate.FormatString);
            }
        }

        /// <summary>
        /// Shows the reference prices and condition signs once the symbol setup has run.
        /// </summary>
        private void EnableLimits()
        {
            txtRateLimit.Visibility = txtStopPrice.Visibility = txtStopPrice.Visibility = txtLimitCondition.Visibility = txtLimitPrice.Visibility =
            txtRateCondition.Visibility = txtStopCondition.Visibility = Visibility.Visible;
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        /// <summary>
        /// Each check shows a message and leaves the dialog open at the first failure. The order is
        /// accounts, amount, the entry rate and its range, then stop and limit.
        /// </summary>
        protected virtual void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            var account = AccountsGrid.SelectedItems.Cast<AccountParams>().ToList();
            if (account.Count == 0)
            {
                MessageBox.Show(Core.MainWindow, "Select broker accounts.");
                return;
            }
            // Recorded before the later checks, so this can change even when OK is then rejected.
            SelectedBrokerIDs = account.Select(p => p.AccountID).ToList();

            if (nudAmount.Value == null)
            {
                MessageBox.Show(Core.MainWindow, "Invalid order Amount.");
                return;
            }
            if (IsEntry())
            {
                if (nudRate.Value == null)
                {
                    MessageBox.Show(Core.MainWindow, "Invalid order Rate.");
                    return;
                }
            }
            if (IsEntry() && !IsValidRate())
            {
                return;
            }
            if (nudStop.Value == null || nudLimit.Value == null)
            {
                MessageBox.Show(Core.MainWindow, "Invalid order Stop or Limit.");
                return;
            }

            // Order is updated before AreValidStopAndLimit runs, so a rejected stop or limit still
            // leaves these new values on the order.
            Order.Size = nudAmount.Value.Value;
            Order.SL = nudStop.Value.Value;
            Order.TP = nudLimit.Value.Value;
            // An unchecked box or an empty picker both store DateTime.MinValue as the expiration.
            if (cbxExpiration.IsChecked != null && cbxExpiration.IsChecked.Value)
            {
                if (dtpExiration.Value != null)
                    Order.Expiration = dtpExiration.Value.Value;
                else
                    Order.Expiration = DateTime.MinValue;
            }
            else
            {
                Order.Expiration = DateTime.MinValue;
            }
            Order.Comment = txtComment.Text;
            Order.Magic = -1;
            // For market orders this is the current quote that UpdateUI keeps writing into
            // nudRate.
            Order.Rate = nudRate.Value.Value;

            if (!AreValidStopAndLimit())
                return;

            DialogResult = true;
        }

        /// <summary>
        /// An account is blocked when it already holds a Market order whose symbol matches this one
        /// by CompareSymbols; only unblocked accounts receive orders.
        /// </summary>
        private void PlaceTargets()
        {
            var accounts = AccountsGrid.SelectedItems.Cast<AccountParams>().ToList();

            var allowedAccount = new List<AccountParams>();
            var notAllowedAccount = new List<AccountParams>();

            foreach (var account in accounts)
            {
                if (Core.Broker.CurrentBroker.GetOrders(p => p.BrokerID == account.AccountID).Any(p => p.Type == EOrderType.Market && CompareSymbols(p.Symbol, Order.Symbol)))
                    notAllowedAccount.Add(account);
                else
                    allowedAccount.Add(account);
            }

            // If every selected account is blocked, nothing is placed and the dialog stays
            // enabled.
            if (allowedAccount.Count == 0)
            {
                MessageBox.Show(Core.MainWindow,
                        "Prohibited by FIFO rule: You have a current position opened. You must first close any older positions before placing a new position with multiple stops/limits.",
                        "Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            // The container stays disabled until ShowMsg re-enables it on the UI thread.
            container.IsEnabled = false;
            // The id keeps the last third of the tick digits; an 18-digit tick count keeps its
            // last 6 digits. All targets in one call share this id.
            string id = DateTime.Now.Ticks.ToString();
            int lengt = id.Length / 3;
            if (lengt < 6 && id.Length > 6)
                id = id.Substring(id.Length - lengt);
            else
                id = id.Substring(id.Length - lengt);

            // The broker calls run on a pool thread, so none of them may touch controls directly.
            ThreadPool.QueueUserWorkItem(state =>
            {
                var errors = new List<string>();
                foreach (var target in _targets)
                {
                    var order = Order.Clone();
                    order.Size = (double)target.Amount;
                    // Every target's comment starts with "Target #id", followed by the user's
                    // comment when there is one.
                    if (!String.IsNullOrEmpty(order.Comment))
                    {
                        order.Comment = string.Format("Target #{0}: {1}", id, order.Comment);
                    }
                    else
                    {
                        order.Comment = string.Format("Target #{0}", id);
                    }

                    var result = new List<ActionResult>();
                    foreach (var brokerID in allowedAccount.Select(p => p.AccountID).ToList())
                    {
                        // Each account gets its own clone, so setting BrokerID does not change the
                        // per-target order. A null result is skipped, and a failed one adds its
                        // message to errors.
                        var order1 = order.Clone();
                        order1.BrokerID = brokerID;
                        var r = Core.Broker.CurrentBroker.PlaceOrder(order1);
                        if (r != null)
                        {
                            result.Add(r);
                            if (!r.State)
                                errors.Add(String.Format("Broker ID #{0}: {1}", r.AccountID, r.Msg));
                        }
                    }

                    // Only successful results that carry an object are registered with the
                    // manager, together with their target.
                    foreach (var r in result.Where(r => r.State && r.Obj != null))
                    {
                        Core.MultyTargetsManager.AddOrder(r.Obj, r.AccountID, target);
                    }
                }

                foreach (var ac in notAllowedAccount)
                {
                    errors.Add(String.Format("Order not placed by '{0}' broker accounts fro FIFO rules.", ac.Name));
                }
                // The dialog always closes with DialogResult false, even when orders were placed;
                // an empty error list shows no message box.
                ShowMsg(String.Join(Environment.NewLine, errors), true);
            });
        }

        /// <summary>
        /// Calls from other threads are re-posted to the dispatcher; if the window is no longer
        /// visible, nothing happens.
        /// </summary>
        private void ShowMsg(string msg, bool close)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    ShowMsg(msg, close);
                }));
                return;
            }
            if (IsVisible)
            {
                container.IsEnabled = true;
                if (!String.IsNullOrEmpty(msg))
                    MessageBox.Show(Core.MainWindow, msg, "Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                if (close)
                    DialogResult = false;
            }
        }

        /// <summary>
        /// A buy stop must not be above the stop reference and a buy limit must not be below the
        /// limit reference; a sell reverses both. For example, a buy with reference 1.2000 and stop
        /// 1.2010 warns "Incorrect Predefined Stop". A null spinner value compares false, so it
        /// never triggers a warning. Both messages can appear together, separated by a newline.
        /// </summary>
        private bool AreValidStopAndLimit()
        {
            bool is_valid = true;
            string message = String.Empty;

            double stop = 0;
            if (Double.TryParse(txtStopPrice.Text, out stop))
            {
                if (Order.Side == EOrderSide.Buy)
                {
                    if (nudStop.Value > stop)
                        message = "Incorrect Predefined Stop";
                }
                if (Order.Side == EOrderSide.Sell)
                {
                    if (nudStop.Value < stop)
                        message = "Incorrect Predefined Stop";
                }
                if (!String.IsNullOrEmpty(message))
                    message += Environment.NewLine;
            }

            double limit = 0;
            if (Double.TryParse(txtLimitPrice.Text, out limit))
            {
                if (Order.Side == EOrderSide.Buy)
                {
                    if (nudLimit.Value < limit)
                        message += "Incorrect Predefined Limit";
                }
                if (Order.Side == EOrderSide.Sell)
                {
                    if (nudLimit.Value > limit)
                        message += "Incorrect Predefined Limit";
                }
            }

            if (!String.IsNullOrEmpty(message))
            {
                is_valid = false;
                MessageBox.Show(Core.MainWindow, message, "Warning", MessageBoxButton.OK);
            }

            return is_valid;
        }

        /// <summary>
        /// Checks the entry rate against the current quote in txtRateLimit. A buy limit must be at
        /// or below the ask and a buy stop at or above it. A sell limit must be at or above the bid
        /// and a sell stop at or below it. For example, a buy limit at 1.2050 with the ask at
        /// 1.2000 fails. Text that cannot be parsed passes.
        /// </summary>
        private bool IsValidRate()
        {
            bool is_valid = true;
            string message = "Incorrect Rate value";

            double rate = 0;
            if (Double.TryParse(txtRateLimit.Text, out rate))
            {
                if (nudRate.Value != null)
                {
                    if (Order.Side == EOrderSide.Buy)
                    {
                        if (IsLimit())
                            if (rate < (double)nudRate.Value.Value)
                                is_valid = false;
                        if (!IsLimit())
                            if (rate > (double)nudRate.Value.Value)
                                is_valid = false;
                    }
                    else
                    {
                        if (IsLimit())
                            if (rate > (double)nudRate.Value.Value)
                                is_valid = false;
                        if (!IsLimit())
                        {
                            if (rate < (double)nudRate.Value.Value)
                            is_valid = false;
                        }
                    }
                }
            }
            if (!is_valid)
            {
                MessageBox.Show(message, "Warning", MessageBoxButton.OK);
            }
            return is_valid;
        }

        /// <summary>
        /// A Digits value of 5 gives "N5", that is, five decimals.
        /// </summary>
        private string GetStringFormat(int digit)
        {
            return string.Format("N{0}", digit);
        }

        /// <summary>
        /// Limit and Stop count as entry orders; every other type is handled as a market order.
        /// </summary>
        private bool IsEntry()
        {
            return Order.Type == EOrderType.Limit || Order.Type == EOrderType.Stop;
        }

        private bool IsLimit()
        {
            return Order.Type == EOrderType.Limit;
        }

        private bool IsBuy()
        {
            return Order.Side == EOrderSide.Buy;
        }

        /// <summary>
        /// For entry orders, the stop and limit references follow the entered rate instead of the
        /// quote, and the pip-stop button is recomputed.
        /// </summary>
        private void NudRate_OnValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (txtStopPrice == null || txtLimitPrice == null)
                return;

            if (IsEntry() && e.NewValue is double)
            {
                txtStopPrice.Text = ((double)e.NewValue).ToString(nudRate.FormatString);
                txtLimitPrice.Text = ((double)e.NewValue).ToString(nudRate.FormatString);
            }

            UpdatePipsMargin();
        }

        /// <summary>
        /// A time already in the past is replaced with one minute from now.
        /// </summary>
        private void DtpExiration_OnValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (!(e.NewValue is DateTime))
                return;

            if ((DateTime)e.NewValue < DateTime.Now)
            {
                dtpExiration.Value = DateTime.Now.AddMinutes(1);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Copies the computed pip-stop price into the stop spinner; nothing changes if the button
        /// text does not parse.
        /// </summary>
        private void BtnStopPips_OnClick(object sender, RoutedEventArgs e)
        {
            double value;
            if (!double.TryParse(btnStopPips.Content.ToString(), out value))
                return;
            nudStop.Value = value;
        }

        private void NudPips_OnValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            UpdatePipsMargin();
        }

        private void NudAmount_OnValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
        }

        /// <summary>
        /// Case-insensitive prefix match in either direction after removing "^"; for example,
        /// "EURUSD" and "EURUSDm" match.
        /// </summary>
        private bool CompareSymbols(string symbol1, string symbol2)
        {
            var s1 = symbol1.Replace("^", string.Empty).ToUpper();
            var s2 = symbol2.Replace("^", string.Empty).ToUpper();
            return s1.StartsWith(s2, StringComparison.InvariantCultureIgnoreCase) ||
            s2.StartsWith(s1, StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// A click with no modifier keys toggles the row's selection, so several accounts can be
        /// picked without Ctrl. Clicks with modifier keys are left to the grid.
        /// </summary>
        private void AccountRowClick_OnHandler(object sender, MouseButtonEventArgs e)
        {
            if (!(sender is DataGridRow))
                return;

            if (Keyboard.Modifiers != ModifierKeys.None)
                return;

            // Walks up the visual tree to the owning grid so that it takes focus before the row
            // toggles.
            DependencyObject v = VisualTreeHelper.GetParent((DataGridRow)sender);
            while (!(v is DataGrid) && v != null)
            {
                v = VisualTreeHelper.GetParent(v);
            }
            var dg = v as DataGrid;
            if (dg != null && !dg.IsFocused)
            {
                dg.Focus();
            }
            ((DataGridRow)sender).IsSelected = !((DataGridRow)sender).IsSelected;

            // Marks the click handled so the grid does not apply its own selection change on top
            // of the toggle.
            e.Handled = true;
        }
    }
}
