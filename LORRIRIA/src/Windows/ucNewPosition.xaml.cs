/*
 * Drives an order-entry panel that opens a position for one symbol on one or more selected broker
 * accounts, as a market order or as a limit or stop entry order. The constructor checks the order,
 * fills the account and symbol lists and subscribes to broker quote updates. Quotes reach UpdateUI
 * either from that subscription or from a thread-pool fetch after each symbol change. UpdateUI
 * refreshes the prices, lot limits and formats, and UpdatePipsMargin derives the suggested stop
 * and limit prices. On OK the order is checked and then cloned per account, or per target and
 * account, and placed on a worker thread. ShowMsg reports the results on the UI thread and closes
 * the host.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

using LORRIRIA.Helpers;
using LORRIRIA.Interfaces;
using LORRIRIA.MwiWindows;

namespace LORRIRIA.Windows
{
    /// <summary>
    /// Interaction logic for ucNewPosition.xaml
    /// </summary>
    public partial class ucNewPosition : IMwiChildContent
    {
        /// <summary>
        /// Set whenever the symbol selection changes and cleared by UpdateUI after the first quote
        /// for the new symbol, so the per-symbol setup in UpdateUI runs once per change.
        /// </summary>
        private bool _symbolChanged;
        private MwiChild _parentWindow;
        private Window _parentDialogWindow;

        /// <summary>
        /// Targets from the multiple-targets dialog. The list is replaced only when that dialog
        /// returns true, and PlaceTargets places one order per entry.
        /// </summary>
        private List<TargetDescription> _targets = new List<TargetDescription>();

        /// <summary>
        /// Taken from Core.GlobalCore in the constructor; every broker call, the trailing manager
        /// and the multi-target manager are reached through it.
        /// </summary>
        protected readonly Core Core;

        /// <summary>
        /// Get Or Set order parameters.
        /// </summary>
        public Order Order { get; set; }

        #region Properties

        #region IMwiChildContent Members

        public MwiChild ParentWindow
        {
            get { return _parentWindow; }
            set { _parentWindow = value; }
        }

        public Window ParentDialogWindow
        {
            get { return _parentDialogWindow; }
            set { _parentDialogWindow = value; }
        }

        public void LoadState(object state)
        {
        }

        public object SaveState()
        {
            return null;
        }

        /// <summary>
        /// Detaches the quote handler added in the constructor so the broker no longer calls into
        /// this closed panel, then returns true to let the close go ahead.
        /// </summary>
        public bool OnClosing()
        {
            Core.Broker.SymbolUpdateNeeded -= BrokerOnSymbolUpdateNeeded;
            return true;
        }

        public void OnParentDragging(bool isDragging)
        {
        }

        #endregion

        #endregion

        #region Constructors, destructors
        /// <summary>
        /// Throws ArgumentNullException for a null order before anything else touches it. The side
        /// and type checks come later, after the quote handler is already attached.
        /// </summary>
        public ucNewPosition(Order order)
        {
            if (order == null) { throw new ArgumentNullException(); }

            Order = order;
            Core = Core.GlobalCore;

            InitializeComponent();

            // Only active accounts are listed; the filter is deferred LINQ over a snapshot list,
            // so it is evaluated when the grid enumerates it.
            AccountsGrid.ItemsSource = Core.Broker.CurrentBroker.Accounts.ToList().Where(p => p.IsActive);
            

            // The default account is searched in all accounts, not only the active ones shown in
            // the grid.
            var accountToSelect = Core.Broker.CurrentBroker.Accounts.ToList().FirstOrDefault(p => p.IsDefault);
            if (accountToSelect != null)
            {
                AccountsGrid.SelectedItem = accountToSelect;
                AccountsGrid.Focus();
            }

            Core.Broker.SymbolUpdateNeeded += BrokerOnSymbolUpdateNeeded;

            if (Order.Side == EOrderSide.None) { throw new Exception("Order must have side"); }
            if (Order.Type == EOrderType.None) { throw new Exception("Order must have type"); }

            // Starts the amount box from the order's size; the demo stock branch below may
            // overwrite it with 1.
            nudAmount.Value = Order.Size;

            if (this.Core.Broker.IsDemo && this.Core.Broker.IsStock) 
            {
                UpdateUIDemo(Core.Broker.CurrentBroker);
            }

            // A nonzero TP or SL on the incoming order turns on the predefined stop/limit section
            // and copies the values into their boxes. For example, TP 1.25 and SL 0 checks only
            // the limit box and puts 1.25 in it.
            if ((order.TP.CompareTo(0d) != 0) || (order.SL.CompareTo(0d) != 0))
            {
                chkPredefinedProperty.IsChecked = true;
                if (order.TP.CompareTo(0d) != 0)
                {
                    chkLimit.IsChecked = true;
                    nudLimit.Value = order.TP;
                }
                if (order.SL.CompareTo(0d) != 0)
                {
                    chkStop.IsChecked = true;
                    nudStop.Value = order.SL;
                }
            }

            // Binds the symbol combo box to the broker's default collection view, with a sort
            // description added to that view.
            var lst = CollectionViewSource.GetDefaultView(Core.Broker.CurrentBroker.AllowedSymbols);
            lst.SortDescriptions.Add(new System.ComponentModel.SortDescription());

            cbxSymbol.ItemsSource = lst;

            // Selects the order's symbol when the broker allows it; otherwise the first symbol in
            // the list is selected.
            if (!string.IsNullOrEmpty(Order.Symbol))
            {
                if (Core.Broker.CurrentBroker.AllowedSymbols.Contains(Order.Symbol))
                {
                    cbxSymbol.SelectedItem = Order.Symbol;
                }
                else
                {
                    cbxSymbol.SelectedIndex = 0;
                }
            }
            else
            {
                cbxSymbol.SelectedIndex = 0;
            }

            txtInfo.Text = string.Format("{0} {1}", IsBuy() ? "Buying" : "Selling", Order.Symbol);

            // Shows the conditions beside the limit and stop boxes: a buy expects the limit above
            // and the stop below the price, and a sell the reverse.
            txtLimitCondition.Text = IsBuy() ? ">" : "<";
            txtStopCondition.Text = !IsBuy() ? ">" : "<";

            txtTargetsDesc.Text = "(--)";

            // Entry (limit or stop) orders show the editable rate and expiry controls, and start
            // the rate from the order's own rate.
            if (IsEntry())
            {
                InitializeEntryOrderUI();
                nudRate.Value = Order.Rate;
            }

        }
        #endregion

        #region Private methods

        /// <summary>
        /// Switches labels and steps to whole shares and points: the amount becomes 1, and all four
        /// pip boxes start at 1 with a step of 1.
        /// </summary>
        private void UpdateUIDemo(IBroker broker) 
        {
            
            this.txtBlockAmount.Text = "Amount (shares)";
            this.txtBlockRate.Text = "Price";
            
            this.nudAmount.Value = 1;
            this.nudAmount.Increment = 1;

            this.txtPipsMgn.Text = this.txtTrailingPipsMgn.Text = this.txtLimitPipsMgn.Text = this.txtLimitTrailingPipsMgn.Text = "points";

            this.nudStopPips.Value = this.nudStopTrailingPips.Value = this.nudLimitPips.Value = this.nudLimitTrailingPips.Value = 1;

            this.nudLimitTrailingPips.Increment = this.nudLimitPips.Increment = this.nudStopTrailingPips.Increment = this.nudStopPips.Increment = 1;
        
        }

        /// <summary>
        /// Swaps the read-only market rate for the editable entry-rate panel and shows the expiry
        /// controls, defaulting expiry to one day from now.
        /// </summary>
        private void InitializeEntryOrderUI()
        {
            txtRate.Visibility = Visibility.Collapsed;
            pnlEntryOrderRate.Visibility = Visibility.Visible;

            cbxExpiration.Visibility = Visibility.Visible;
            dtpExiration.Visibility = Visibility.Visible;

            dtpExiration.Value = DateTime.Now.AddDays(1);

            // The rate condition sign depends on side and type: a buy limit and a sell stop show
            // ">", and a buy stop and a sell limit show "<".
            if (Order.Side == EOrderSide.Buy)
            {
                txtRateCondition.Text = IsLimit() ? ">" : "<";
            }
            else
            {
                txtRateCondition.Text = IsLimit() ? "<" : ">";
            }
        }

        /// <summary>
        /// Applies a quote to the form. After a symbol change it first seeds empty or zero stop and
        /// limit boxes with the bid for a buy or the ask for a sell. It also loads lot bounds, lot
        /// step, point size and digits from GetOrderParams, and re-shows the price labels hidden by
        /// DisableLimits.
        /// </summary>
        private void UpdateUI(double bid, double ask, string symbol)
        {
            if (_symbolChanged)
            {
                if(!nudStop.Value.HasValue || nudStop.Value.Value == 0)
                    nudStop.Value = IsBuy() ? bid : ask;
                if (!nudLimit.Value.HasValue || nudLimit.Value.Value == 0)
                    nudLimit.Value = IsBuy() ? bid : ask;

                var orderParams = Core.Broker.CurrentBroker.GetOrderParams(symbol);
                if (orderParams!=null)
                {
                    nudAmount.Minimum = orderParams.MinLot;
                    nudAmount.Maximum = orderParams.MaxLot;
                    nudAmount.Increment = orderParams.LotStep;
                    // An amount outside the symbol's lot range is reset to the minimum lot. For
                    // example, with MinLot 0.01 and MaxLot 50, an amount of 100 becomes 0.01.
                    if (nudAmount.Value < orderParams.MinLot || nudAmount.Value>orderParams.MaxLot)
                        nudAmount.Value = orderParams.MinLot;
                    // Derives the number of decimals from the text of the lot step, minus the
                    // leading "0." characters. For example, 0.01 gives "0.01", length 4, so 2
                    // decimals and the format "N2". A step of 1 gives -1, which is clamped to 0,
                    // so "N0".
                    int digitsAfterComma = orderParams.LotStep.ToString().Length - 2;
                    if (digitsAfterComma <= 0) digitsAfterComma = 0;
                    nudAmount.FormatString = String.Format("N{0}", digitsAfterComma);

                    // Rate, stop and limit all move by one point per step and show the symbol's
                    // digit count.
                    nudRate.Increment = nudStop.Increment = nudLimit.Increment = orderParams.Point;
                    nudLimit.FormatString = nudRate.FormatString = nudStop.FormatString = GetStringFormat(orderParams.Digits);
                }

                EnableLimits();

                _symbolChanged = false;
            }

            // A market order's rate always follows the live price; an entry order's rate is only
            // filled while it is still zero, so a rate the user typed is kept.
            if (nudRate.Value == 0 || !IsEntry())
            {
                nudRate.Value = IsBuy() ? ask : bid;
            }

            // The opening side of the quote is shown: the ask for a buy and the bid for a sell.
            txtRateLimit.Text = txtRate.Text = IsBuy() 
                ? ask.ToString(nudRate.FormatString) 
                : bid.ToString(nudRate.FormatString);

            // For market orders the stop and limit reference prices are the closing side of the
            // quote (the bid for a buy, the ask for a sell). For entry orders
            // NudRate_OnValueChanged sets them from the entry rate instead.
            if (!IsEntry())
            {
                var tmp = IsBuy() ? bid.ToString(nudRate.FormatString) : ask.ToString(nudRate.FormatString); 

                txtLimitPrice.Text = tmp;
                txtStopPrice.Text = tmp;
            }
            UpdatePipsMargin();

        }

        /// <summary>
        /// Computes the prices behind the two pips buttons. It returns early if the symbol has no
        /// order parameters or either reference price text does not parse.
        /// </summary>
        private void UpdatePipsMargin()
        {
            var orderParams = Core.Broker.CurrentBroker.GetOrderParams(this.Order.Symbol);
            if (orderParams == null || txtLimitPrice == null || txtStopPrice == null)
                return;
            double limit, stop;
            if (!double.TryParse(txtLimitPrice.Text, out limit) 
                || !double.TryParse(txtStopPrice.Text, out stop)) return;

            if (nudLimitPips.Value != null)
            {
                if (nudStopPips.Value != null)
                {
                    // One pip is taken as ten points. For example, 5 pips with a point of 0.00001
                    // gives 0.0005. For a buy the limit button shows the limit reference plus that
                    // amount, and the stop button shows the stop reference minus it; a sell flips
                    // both.
                    var tmp = nudLimitPips.Value.Value * orderParams.Point*10;

                    var limitpng = Order.Side == EOrderSide.Buy 
                        ? tmp + limit 
                        : limit - tmp;
                    btnLimitPips.Content = limitpng.ToString(nudRate.FormatString);

                    tmp = nudStopPips.Value.Value * orderParams.Point*10;

                    var stoppng = Order.Side == EOrderSide.Sell
                        ? tmp + stop
                        : stop - tmp;
                    btnStopPips.Content = stoppng.ToString(nudRate.FormatString);
                }
            }
        }

        /// <summary>
        /// Hides the rate and stop/limit price labels and zeroes the rate, limit and stop boxes.
        /// UpdateUI later treats these zeros as empty and refills them from the next quote.
        /// </summary>
        private void DisableLimits()
        {
            txtRateLimit.Visibility = txtStopPrice.Visibility = txtStopPrice.Visibility = txtLimitCondition.Visibility = txtLimitPrice.Visibility = txtRateCondition.Visibility = txtStopCondition.Visibility = Visibility.Hidden;

            nudRate.Value = 0;
            nudLimit.Value = 0;
            nudStop.Value = 0;
            txtRate.Text = string.Empty;
        }
        private void EnableLimits()
        {
            txtRateLimit.Visibility = txtStopPrice.Visibility = txtStopPrice.Visibility = txtLimitCondition.Visibility = txtLimitPrice.Visibility = txtRateCondition.Visibility = txtStopCondition.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Accepts a broker quote only when it is for the connected default account and for this
        /// order's symbol, compared case-insensitively. Other events are ignored.
        /// </summary>
        private void BrokerOnSymbolUpdateNeeded(object sender, SymbolUpdateNeadedEventArgs args)
        {
            if (Core.Broker == null) { return; }

            var account = Core.Broker.CurrentBroker.Accounts.ToList().FirstOrDefault(p => p.IsConnected && p.IsDefault);
            if (account == null || args.BrokerAccount != account.AccountID)
            {
                return;
            }

            if (Order == null || string.IsNullOrWhiteSpace(Order.Symbol))
            {
                return;
            }

            if (!args.Symbol.Equals(Order.Symbol, StringComparison.InvariantCultureIgnoreCase))
            {
                return;
            }

            // Quote events can arrive off the UI thread; in that case the update is posted to the
            // dispatcher instead of touching the controls directly.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(() => UpdateUI(args.Bid, args.Ask, args.Symbol)));
                return;
            }

            UpdateUI(args.Bid, args.Ask, args.Symbol);

        }

        /// <summary>
        /// Marks the symbol as changed and clears the price boxes before anything else. If the
        /// selection became empty, it reselects the first item and stops, leaving the rest of the
        /// work to that new selection.
        /// </summary>
        private void CbxSymbol_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            _symbolChanged = true;
            this.DisableLimits();
            if (cbxSymbol.SelectedItem == null)
            {
                if (cbxSymbol.Items.Count > 0)
                {
                    cbxSymbol.SelectedIndex = 0;
                }
                return;
            }
            Order.Symbol = cbxSymbol.SelectedItem.ToString();
            txtInfo.Text=string.Format("{0} {1}", IsBuy() ? "Buying" : "Selling", Order.Symbol);
            // The symbol is captured so that a quote that arrives after the user has picked
            // another symbol is dropped by the equality check on the UI thread.
            var symbol = Order.Symbol;
            // The quote is fetched on the thread pool, and UpdateUI runs back on the dispatcher
            // once it returns.
            ThreadPool.QueueUserWorkItem(state =>
            {
                var quote = Core.Broker.CurrentBroker.GetQuote(symbol);
                if (quote != null)
                {
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        if (symbol == Order.Symbol) UpdateUI(quote.BidPrice, quote.AskPrice, quote.Symbol);
                    }));
                }
            });
        }

        /// <summary>
        /// Closes whichever host is present. For a WPF dialog, setting DialogResult to false closes
        /// it and reports a cancel to the caller.
        /// </summary>
        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            if (ParentWindow != null)
            {
                ParentWindow.Close(ParentWindow.IsWindowed == false);
            }
            else if (ParentDialogWindow != null)
            {
                ParentDialogWindow.DialogResult = false;
            }
        }

        /// <summary>
        /// Validates the form in order: at least one account, an amount, a stop or limit value if
        /// its box is checked, and an entry rate for entry orders. It then copies the values into
        /// Order. In multi-target mode it hands off to PlaceTargets; otherwise it places one clone
        /// per account on a worker thread.
        /// </summary>
        protected virtual void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            var accounts = AccountsGrid.SelectedItems.Cast<AccountParams>().ToList();
            if (accounts.Count == 0) 
            {
                MessageBox.Show(this.GetOwnerWindow(), "Select broker accounts.");
                return;
            }

            if (!nudAmount.Value.HasValue) 
            {
                MessageBox.Show(this.GetOwnerWindow(), "Invalid order Amount.");
                return;
            }
            if(chkStop.IsChecked.HasValue)
            {
                if(chkStop.IsChecked.Value)
                {
                    if(!nudStop.Value.HasValue)
                    {
                        MessageBox.Show(this.GetOwnerWindow(), "Invalid order SL.");
                        return;
                    }
                }
            }
            if(chkLimit.IsChecked.HasValue)
            {
                if(chkLimit.IsChecked.Value)
                {
                    if(!nudLimit.Value.HasValue)
                    {
                        MessageBox.Show(this.GetOwnerWindow(), "Invalid order TP.");
                        return;
                    }
                }
            }

            if (IsEntry()) 
            {
                if (!nudRate.Value.HasValue) 
                {
                    MessageBox.Show(this.GetOwnerWindow(), "Invalid order Rate.");
                    return;
                }
            }
            
            // The entry rate is checked against the market price only for limit and stop orders.
            if(IsEntry() && !IsValidRate()) return;

            Order.Size = nudAmount.Value.Value;
            // An unchecked stop or limit is stored as 0. The trailing setup below treats 0 as "no
            // stop" or "no limit".
            Order.SL = chkStop.IsChecked.HasValue && chkStop.IsChecked.Value ? nudStop.Value.Value : 0; 
            Order.TP = chkLimit.IsChecked.HasValue && chkLimit.IsChecked.Value ? nudLimit.Value.Value : 0;

            // Expiration is set only when the expiry box is checked and has a date; every other
            // case stores DateTime.MinValue.
            if (cbxExpiration.IsChecked.HasValue)
            {
                if(cbxExpiration.IsChecked.Value)
                {
                    if (dtpExiration.Value.HasValue)
                    {
                        Order.Expiration = dtpExiration.Value.Value;
                    }
                    else
                    {
                        Order.Expiration = DateTime.MinValue;
                    }
                }
                else
                {
                    Order.Expiration = DateTime.MinValue;
                }
            }
            else
            {
                Order.Expiration = DateTime.MinValue;
            }
            Order.Comment = txtComment.Text;
            Order.Magic = -1;

            Order.Rate = nudRate.Value.Value;

            if(cbxMultyTargets.IsChecked.HasValue)
            {
                if(cbxMultyTargets.IsChecked.Value)
                {
                    // Multi-target mode requires the target amounts to add up exactly to the order
                    // size. For example, size 3 with targets 1 and 1 is refused until the total is
                    // 3.
                    if(((decimal)Order.Size) != _targets.Sum(p => p.Amount))
                    {
                        MessageBox.Show(this.GetOwnerWindow(), "Multiple Stops/Limits are not setup.", "Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                        return;
                    }

                    PlaceTargets();
                    return;
                }
            }

            // Predefined stop and limit prices are checked against the market only on the
            // single-target path.
            if(!AreValidStopAndLimit()) return;

            // Disables the form while orders are being placed; ShowMsg re-enables it when the
            // worker finishes.
            container.IsEnabled = false;

            var useSLTrailing = cbxStopTrailingType.SelectedItem != null ? (ETrailingType) cbxStopTrailingType.SelectedItem : ETrailingType.None;
            var useTPTrailing = cbxLimitTrailingType.SelectedItem != null ? (ETrailingType) cbxLimitTrailingType.SelectedItem : ETrailingType.None;

            // Trailing is dropped for a side whose stop or limit is zero, because there is nothing
            // on that side to trail.
            if ((decimal)Order.SL == 0) useSLTrailing = ETrailingType.None;
            if ((decimal)Order.TP == 0) useTPTrailing = ETrailingType.None;

            var slmgn = nudStopTrailingPips.Value.HasValue ? nudStopTrailingPips.Value.Value : 0;
            var tpmgn = nudLimitTrailingPips.Value.HasValue ? nudLimitTrailingPips.Value.Value : 0;

            // For proximity trailing the margin typed in the box is replaced by a fixed 0.1.
            if (useSLTrailing == ETrailingType.Proximity) slmgn = 0.1;
            if (useTPTrailing == ETrailingType.Proximity) tpmgn = 0.1;

            ThreadPool.QueueUserWorkItem(state =>
                                         {
                                             var actionResults = new List<ActionResult>();
                                             // Each selected account gets its own clone of the
                                             // order, so that setting BrokerID and the symbol on
                                             // one clone does not alter the shared Order.
                                             foreach (var accountID in accounts.Select(p => p.AccountID).ToList())
                                             {
                                                 var orderClone = Order.Clone();
                                                 orderClone.BrokerID = accountID;

                                                var account = Core.Broker.CurrentBroker.Accounts.FirstOrDefault(p => p.AccountID == accountID);
                                                // If the account does not list the symbol, the first
                                                // allowed symbol that CurrencyHelper.AreSymbolsEqual
                                                // matches is used instead; with no match the symbol
                                                // is left unchanged.
                                                if (account != null && !account.AccountInfo.AllowedSymbols.Contains(orderClone.Symbol))
                                                {
                                                    var accountSymbol = account.AccountInfo.AllowedSymbols.FirstOrDefault(p => CurrencyHelper.AreSymbolsEqual(p, orderClone.Symbol));
                                                    if (!string.IsNullOrEmpty(accountSymbol))
                                                    {
                                                        orderClone.Symbol = accountSymbol;
                                                    }
                                                }
                                                 // A null result from PlaceOrder is skipped, so that
                                                 // account adds no line to the result message.
                                                 var action = Core.Broker.CurrentBroker.PlaceOrder(orderClone);
                                                 if (action!=null)
                                                 {
                                                     actionResults.Add(action);
                                                 }
                                             }
                                            // The pip size for trailing comes from the form's
                                            // symbol, falling back to 0.00001 when the broker
                                            // returns no parameters.
                                            var OrderParams = Core.Broker.CurrentBroker.GetOrderParams(Order.Symbol);
                                             foreach (var actionResult in actionResults)
                                             {
                                                 if (actionResult.State)
                                                 {
                                                     if (useSLTrailing != ETrailingType.None || useTPTrailing != ETrailingType.None)
                                                     {
                                                         // Only successful placements with trailing on at
                                                         // least one side are handed to the trailing manager,
                                                         // along with side, pip size and both margins.
                                                         Core.TrailingManager.AddOrder(actionResult.Obj, new TrailingDescription()
                                                                                                             {
                                                                                                                OrderSide = Order.Side,
                                                                                                                 PipSize = OrderParams != null ? (decimal)OrderParams.Point : 0.00001M,
                                                                                                                SLTrailingType = useSLTrailing,
                                                                                                                TPTrailingType = useTPTrailing,
                                                                                                                SLMgn = (decimal) slmgn,
                                                                                                                TPMgn = (decimal) tpmgn
                                                                                                            });
                                                     }
                                                 }
                                             }
                                             // Lists only failed accounts. The panel closes only
                                             // when every result succeeded; since All is true on
                                             // an empty list, it also closes when no result came
                                             // back at all.
                                             ShowMsg(string.Join(Environment.NewLine, actionResults.Where(p => p.State==false).Select(p => string.Format("Broker ID #{0}: {1}", p.AccountID, p.Msg))),
                                                 actionResults.All(p => p.State));

                                         });
        }

        /// <summary>
        /// Applies the same rule as BtnMultyTargets_OnClick: any account that already has a market
        /// order on a symbol matching CompareSymbols is left out. The remaining accounts get one
        /// order per target, and successful orders are registered with the multi-target manager.
        /// </summary>
        private void PlaceTargets()
        {
            var accounts = AccountsGrid.SelectedItems.Cast<AccountParams>().ToList();
            List<AccountParams> allowedAccount = new List<AccountParams>();
            List<AccountParams> notAllowedAccount = new List<AccountParams>();
            foreach (AccountParams account in accounts)
            {
                if(Core.Broker.CurrentBroker.GetOrders(p=>p.BrokerID == account.AccountID).Any(p=> p.Type == EOrderType.Market && this.CompareSymbols(p.Symbol, Order.Symbol)))
                {
                    notAllowedAccount.Add(account);
                }
                else
                {
                    allowedAccount.Add(account);
                }
            }
            if(allowedAccount.Count == 0)
            {
                MessageBox.Show(this.GetOwnerWindow(), "Prohibited by FIFO rule: You have a current position opened. You must first close any older positions before placing a new position with multiple stops/limits.", 
                    "Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            container.IsEnabled = false;

            // Builds a shared tag from the last third of the current tick count's digits, so all
            // orders of this batch carry the same id in their comment. For example, an 18-digit
            // tick string gives a cut of 6 and keeps its last 6 digits.
            var id = DateTime.Now.Ticks.ToString();
            var cut = id.Length / 3;
            if (cut < 6 && id.Length > 6)
            {
                id = id.Substring(id.Length - cut);
            }
            else
            {
                id = id.Substring(id.Length - cut);
            }

            ThreadPool.QueueUserWorkItem(state =>
                                         {
                                             var resultMsgs = new List<string>();
                                             foreach (var item in _targets)
                                             {
                                                 // Each target clones the order with the target's
                                                 // amount and a "Target #id" prefix on the comment,
                                                 // and is then cloned again per account to set
                                                 // BrokerID.
                                                 var orderClone = Order.Clone();
                                                 orderClone.Size = (double)item.Amount;
                                                 if (!String.IsNullOrEmpty(orderClone.Comment))
                                                 {
                                                     orderClone.Comment = String.Format("Target #{0}: {1}", id, orderClone.Comment);
                                                 }
                                                 else
                                                 {
                                                     orderClone.Comment = String.Format("Target #{0}", id);
                                                 }
                                                 var actionResults = new List<ActionResult>();
                                                 foreach (var accountId in allowedAccount.Select(p => p.AccountID).ToList())
                                                 {
                                                     var orderCloneV = orderClone.Clone();
                                                     orderCloneV.BrokerID = accountId;
                                                     var action = Core.Broker.CurrentBroker.PlaceOrder(orderCloneV);
                                                     if(action != null)
                                                     {
                                                        actionResults.Add(action);
                                                        if (!action.State)
                                                        {
                                                            resultMsgs.Add(string.Format("Broker ID #{0}: {1}", action.AccountID, action.Msg));
                                                        }
                                                     }
                                                 }

                                                 foreach (var actionResult in actionResults)
                                                 {
                                                     if (actionResult.State && actionResult.Obj!=null)
                                                     {
                                                         Core.MultyTargetsManager.AddOrder(actionResult.Obj, actionResult.AccountID, item);
                                                     }
                                                 }
                                             }
                                             // Accounts skipped by the market-order check are
                                             // listed in the result message. This path always
                                             // closes the panel, even when some placements failed.
                                             foreach (var item in notAllowedAccount)
                                             {
                                                 resultMsgs.Add(string.Format("Order not placed by '{0}' broker accounts fro FIFO rules.", item.Name));
                                             }
                                             ShowMsg(string.Join(Environment.NewLine, resultMsgs), true);
                                         });
        }

        /// <summary>
        /// Re-posts itself to the dispatcher when called from a worker thread. It does nothing once
        /// the panel is no longer visible; otherwise it re-enables the form, shows any non-empty
        /// message and optionally closes the host.
        /// </summary>
        private void ShowMsg(string msg, bool close)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(() => ShowMsg(msg, close)));
                return;
            }
            if (IsVisible)
            {
                container.IsEnabled = true;
                if (!String.IsNullOrEmpty(msg))
                {
                    MessageBox.Show(this.GetOwnerWindow(), msg, "Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
                if (close)
                {
                    if (ParentWindow != null)
                    {
                        ParentWindow.Close(ParentWindow.IsWindowed == false);
                    }
                    else if (ParentDialogWindow != null)
                    {
                        ParentDialogWindow.DialogResult = true;
                    }
                }
            }
        }

        /// <summary>
        /// Checks the predefined stop and limit against their reference prices. For a buy the stop
        /// must not be above, and the limit not below, the reference; a sell reverses both. For
        /// example, a buy with reference 1.1000 and stop 1.1050 is refused. Both errors are
        /// collected into one warning.
        /// </summary>
        private bool AreValidStopAndLimit()
        {
            var result = true;
            var errMgs = string.Empty;
            
            if(chkStop.IsChecked.HasValue)
            {
                if(chkStop.IsChecked.Value)
                {
                    double stop = 0.0;
                    if(double.TryParse(txtStopPrice.Text, out stop))
                    {
                        if (this.Order.Side == EOrderSide.Buy)
                        {
                            if(nudStop.Value > stop)
                            {
                                errMgs = "Incorrect Predefined Stop";
                            }
                        }
                        if (this.Order.Side == EOrderSide.Sell)
                        {
                            if(nudStop.Value < stop)
                            {
                                errMgs = "Incorrect Predefined Stop";
                            }
                        }
                        // Adds a line break after the stop error so a following limit error starts
                        // on its own line.
                        if(!string.IsNullOrEmpty(errMgs))
                        {
                            errMgs += Environment.NewLine;
                        }
                    }
                }
            }
            if(chkLimit.IsChecked.HasValue)
            {
                if(chkLimit.IsChecked.Value)
                {
                    double limit = 0.0;
                    if(double.TryParse(txtLimitPrice.Text, out limit))
                    {
                        if (Order.Side == EOrderSide.Buy)
                        {
                            if(nudLimit.Value < limit)
                            {
                                errMgs += "Incorrect Predefined Limit";
                            }
                        }
                        if (Order.Side == EOrderSide.Sell)
                        {
                            if (nudLimit.Value > limit)
                            {
                                errMgs += "Incorrect Predefined Limit";
                            }
                        }
                    }
                }
            }
            if(!string.IsNullOrEmpty(errMgs))
            {
                result = false;
                MessageBox.Show(this.GetOwnerWindow(), errMgs, "Warning", MessageBoxButton.OK);                
            }
            return result;
        }

        /// <summary>
        /// Compares the entry rate with the opening market price in txtRateLimit. A buy limit and a
        /// sell stop must not be above the market; a buy stop and a sell limit must not be below
        /// it. For example, a buy limit at 1.2000 with the market at 1.1900 is refused. The check
        /// is skipped if the text does not parse.
        /// </summary>
        private bool IsValidRate()
        {
            var res = true;
            const string str = "Incorrect Rate value";
            double rate = 0.0;
            if (double.TryParse(txtRateLimit.Text, out rate))
            {
                if(nudRate.Value.HasValue)
                {
                    if (Order.Side == EOrderSide.Buy)
                    {
                        if (IsLimit())
                        {
                            if (rate < nudRate.Value.Value)
                            {
                                res = false;
                            }
                        }
                            

                        if (!IsLimit())
                        {
                            if (rate > nudRate.Value.Value)
                            {
                                res = false;
                            }
                        }
                    }
                        
                    else
                    {
                        if (IsLimit())
                        {
                            if (rate > nudRate.Value.Value)
                            {
                                res = false;
                            }
                        }
                        if (!IsLimit())
                        {
                            if (rate < nudRate.Value.Value)
                            {
                                res = false;
                            }
                        }
                    }
                }
            }
            
            if(!res)
            {
                MessageBox.Show(str, "Warning", MessageBoxButton.OK);
            }

            return res;
        }

        private string GetStringFormat(int digit)
        {
            return string.Format("N{0}", digit);
        }

        /// <summary>
        /// Builds a fixed-point pattern with one zero per decimal digit of the value. For example,
        /// 0.001 gives "0.000", while a value without a decimal part gives just "0.".
        /// </summary>
        private string GetStringFormat(double digit)
        {
            var res = "0.";

            var tmp = digit.ToString(CultureInfo.InvariantCulture).Split('.');
            if (tmp.Length < 2) return res;
            
            for (int i = 0; i < tmp[1].Length; i++)
            {
                res += "0";
            }
            return res;
        }

        /// <summary>
        /// Limit and stop orders count as entry orders; any other type is handled as a market order
        /// here.
        /// </summary>
        private bool IsEntry()
        {
            return this.Order.Type == EOrderType.Stop || this.Order.Type == EOrderType.Limit;
        }

        private bool IsLimit()
        {
            return this.Order.Type == EOrderType.Limit;
        }

        private bool IsBuy()
        {
            return this.Order.Side == EOrderSide.Buy;
        }

        /// <summary>
        /// Message boxes belong to the dialog host when there is one, and otherwise to the
        /// application's main window.
        /// </summary>
        private Window GetOwnerWindow()
        {
            if (ParentDialogWindow != null)
            {
                return ParentDialogWindow;
            }
            return Core.GlobalCore.MainWindow;
        }

        /// <summary>
        /// Returns early while the price text blocks are still null. For entry orders, both the
        /// stop and limit reference prices follow the entry rate, so the pips buttons measure from
        /// the entry price rather than the market.
        /// </summary>
        private void NudRate_OnValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (txtStopPrice == null || txtLimitPrice == null)
                return;
            if (IsEntry())
            {
                if (e.NewValue is double)
                {
                    txtStopPrice.Text = ((double) e.NewValue).ToString(nudRate.FormatString);
                    txtLimitPrice.Text = ((double) e.NewValue).ToString(nudRate.FormatString);
                }
            }
            this.UpdatePipsMargin();
        }

        /// <summary>
        /// An expiry in the past is replaced with one minute from now.
        /// </summary>
        private void DtpExiration_OnValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (!(e.NewValue is DateTime))
            {
                return;
            }

            if ((DateTime)e.NewValue < DateTime.Now)
            {
                dtpExiration.Value = DateTime.Now.AddMinutes(1);
                e.Handled = true;
            }

        }

        private void ShowNotification(string txt)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(()=>ShowNotification(txt)));
                return;
            }
            MessageBox.Show(this.GetOwnerWindow(), txt, "Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }

        /// <summary>
        /// Unchecking the predefined section clears both stop and limit. Checking it turns off
        /// multi-target mode, since the two modes are kept exclusive.
        /// </summary>
        private void chkPredefinedProperty_Click(object sender, RoutedEventArgs e)
        {
            if(this.chkPredefinedProperty.IsChecked.HasValue)
            {
                if(!this.chkPredefinedProperty.IsChecked.Value)
                {
                    this.chkStop.IsChecked = false;
                    this.chkLimit.IsChecked = false;
                    return;
                }
            }
            this.cbxMultyTargets.IsChecked = false;
        }

        /// <summary>
        /// Copies the price shown on the stop pips button into the stop box; a button text that
        /// does not parse is ignored.
        /// </summary>
        private void BtnStopPips_OnClick(object sender, RoutedEventArgs e)
        {
            double val;
            if (!double.TryParse(btnStopPips.Content.ToString(), out val)) return;
            
            nudStop.Value = val;
            
        }
        private void BtnLimitPips_OnClick(object sender, RoutedEventArgs e)
        {
            double val;
            if (!double.TryParse(btnLimitPips.Content.ToString(), out val)) return;

            nudLimit.Value = val;

        }

        private void NudPips_OnValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            this.UpdatePipsMargin();
        }

        /// <summary>
        /// Opens the targets dialog for the accounts that pass the market-order check. It passes as
        /// the reference price the closing side of the quote, or the entry rate for non-market
        /// orders, together with the amount and clones of the current targets. The stored targets
        /// change only if the dialog returns true.
        /// </summary>
        private void BtnMultyTargets_OnClick(object sender, RoutedEventArgs e)
        {
            var accounts = AccountsGrid.SelectedItems.Cast<AccountParams>().ToList();
            List<AccountParams> allowedAccount = new List<AccountParams>();
            List<AccountParams> notAllowedAccount = new List<AccountParams>();
            foreach (AccountParams account in accounts)
            {
                if(Core.Broker.CurrentBroker.GetOrders(p=>p.BrokerID == account.AccountID).Any(p=> p.Type == EOrderType.Market && 
                    this.CompareSymbols(p.Symbol, Order.Symbol)))
                {
                    notAllowedAccount.Add(account);
                }
                else
                {
                    allowedAccount.Add(account);
                }
            }
            if(allowedAccount.Count == 0)
            {
                MessageBox.Show(this.GetOwnerWindow(), "Prohibited by FIFO rule: You have a current position opened. You must first close any older positions before placing a new position with multiple stops/limits.", 
                    "Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            var quote = Core.Broker.CurrentBroker.GetQuote(Order.Symbol);
            var orderParams = Core.Broker.CurrentBroker.GetOrderParams(Order.Symbol);
            double rate = 0.0;
            if (quote != null)
            {
                rate = Order.Side == EOrderSide.Buy ? quote.BidPrice : quote.AskPrice;
            }
            // For non-market orders the entry rate replaces the quote price whenever the rate box
            // has a value.
            if (Order.Type != EOrderType.Market)
            {
                if (nudRate.Value.HasValue)
                {
                    rate = nudRate.Value.Value;
                }
            }
            if (!nudAmount.Value.HasValue)
            {
                MessageBox.Show(this.GetOwnerWindow(), "Invalid order Amount.");
                return;
            }
            wndMultipleTargets wndMultipleTargets = new wndMultipleTargets(
                Order, nudLimit.FormatString, orderParams==null ? 0.00001 :  orderParams.Point, rate, (decimal)nudAmount.Value.Value, _targets.Select(p=> p.Clone()).ToList());
            var wndMultipleTargetsResult = wndMultipleTargets.ShowDialog();
            if(wndMultipleTargetsResult.HasValue && wndMultipleTargetsResult.Value)
            {
                _targets = wndMultipleTargets.Items.ToList();
                txtTargetsDesc.Text = string.Format("({0} targets)", _targets.Count);
            }
        }

        /// <summary>
        /// Turning on multi-target mode clears the predefined section and both of its boxes.
        /// </summary>
        private void CbxMultyTargets_OnChecked(object sender, RoutedEventArgs e)
        {
            this.chkPredefinedProperty.IsChecked = false;
            this.chkStop.IsChecked = false;
            this.chkLimit.IsChecked = false;
        }

        /// <summary>
        /// Changing the amount can break the rule, checked on OK, that the targets must sum to the
        /// order size, so the user is warned.
        /// </summary>
        private void NudAmount_OnValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            ShowUserWarning();
        }

        /// <summary>
        /// Warns only when targets exist and multi-target mode is checked; calls made off the UI
        /// thread are posted to the dispatcher first.
        /// </summary>
        private void ShowUserWarning()
        {
            if (!this.Dispatcher.CheckAccess())
            {
                this.Dispatcher.BeginInvoke(new Action(this.ShowUserWarning));
                return;
            }
            if (_targets.Count <= 0)
            {
                return;
            }
            if (this.cbxMultyTargets.IsChecked.HasValue)
            {
                if (this.cbxMultyTargets.IsChecked.Value)
                {
                    MessageBox.Show(this.GetOwnerWindow(), "Order amount was changed, please reconfigure your targets to have similar amounts.", "Info",
                        MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
            }
        }

        /// <summary>
        /// Removes "^" and upper-cases both names, then treats them as equal when either starts
        /// with the other. For example, "EURUSD^" and "EURUSD" match.
        /// </summary>
        private Boolean CompareSymbols(String symbol1, String symbol2)
        {
            string sym1 = symbol1.Replace("^","").ToUpper();
            string sym2 = symbol2.Replace("^","").ToUpper();
            return sym1.StartsWith(sym2, StringComparison.InvariantCultureIgnoreCase) 
                || sym2.StartsWith(sym1, StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// A plain click toggles the clicked row's selection and marks the event handled, so
        /// several accounts can be picked without Ctrl. With any modifier key held, the grid's
        /// normal selection handling runs instead.
        /// </summary>
        private void AccountRowClick_OnHandler(object sender, MouseButtonEventArgs e)
        {
            if (!(sender is DataGridRow)) return;
            if (Keyboard.Modifiers != ModifierKeys.None) return;

            // Walks up the visual tree to the enclosing DataGrid so it can take focus before the
            // row's selection changes.
            var v = VisualTreeHelper.GetParent((DataGridRow) sender);
            while (!(v is DataGrid) && v != null)
                v = VisualTreeHelper.GetParent(v);
            var datagrid = v as DataGrid;

            if (datagrid != null && !datagrid.IsFocused)
                datagrid.Focus();

            var newState = !((DataGridRow) sender).IsSelected;
            ((DataGridRow) sender).IsSelected = newState;
            e.Handled = true;
        }

        #endregion
    }
}
