/*
 * Builds two pending orders on one symbol that share amount, comment, expiration and account,
 * places them one after the other on a worker thread, and on success asks Core.OCOManager to group
 * the two resulting tickets. Picking a symbol sets _symbolChanged, blanks the price fields and
 * fetches a quote on the thread pool. That quote, and later broker quote events for the default
 * connected account and Order1's symbol, are moved to the UI thread and passed to UpdateUI.
 * UpdateUI caches bid/ask, fills empty price fields and, on the first quote after a symbol change,
 * applies lot limits and price formatting. The quote subscription made in the constructor is
 * removed in OnClosing.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using static LORRIRIA.Core;
using LORRIRIA.Interfaces;


namespace LORRIRIA.Windows
{
	/// <summary>
	/// Interaction logic for wndSimpleOCO.xaml
	/// </summary>
	public partial class wndSimpleOCO : Window
	{
		protected readonly LORRIRIA.Core Core;
		/// <summary>
		/// Latest prices passed to UpdateUI; GetOrderType compares an order's rate against them,
		/// and both are 0 until the first quote arrives.
		/// </summary>
		private double _lastBid;
		private double _lastAsk;
		private readonly bool _placeOnExit;
		/// <summary>
		/// Set by CbxSymbol_OnSelectionChanged and cleared at the end of UpdateUI's setup block, so
		/// only the first quote after a symbol switch resets lot limits, formats and stop/limit
		/// defaults.
		/// </summary>
		private bool _symbolChanged;
	    public Order Order1 { get; private set; }
	    public Order Order2 { get; private set; }

        public wndSimpleOCO(LORRIRIA.Core core)
		{
			Core = core;
		    
		    // The side handlers read Order1 and Order2 without a null check, so both orders exist
		    // before InitializeComponent builds the controls that raise those handlers.
		    this.Order1 = new Order();
		    this.Order2 = new Order();

			InitializeComponent();

			// Quote pushes reach BrokerOnSymbolUpdateNeeded from here on; OnClosing removes this
			// handler.
			Core.Broker.SymbolUpdateNeeded += BrokerOnSymbolUpdateNeeded;

			nudAmount.Value = 0.1;

		    // For a demo stock broker the amount becomes a share count starting at 1 with step 1,
		    // and the pip labels and counts switch to points.
		    if (Core.Broker.IsDemo && GlobalCore.Broker.IsStock)
		    {
                UpdateUIDemo(Core.Broker.CurrentBroker);                
		    }

		    // Side and Type come from substrings of the combo item text: text containing "Buy"
		    // gives Buy, otherwise Sell; text containing "Limit" gives Limit, otherwise Stop.
		    // cbxSide and cbxSide1 must already have a selected item here.
		    Order1.Side = GetSide(cbxSide.SelectedItem.ToString());
            Order1.Type = GetType(cbxSide.SelectedItem.ToString());
		    // An empty amount falls back to 0.1; BtnOK_Click overwrites Size from the field again
		    // before placing.
		    Order1.Size = nudAmount.Value == null ? 0.1 : nudAmount.Value.Value;

            Order2.Side = GetSide(cbxSide1.SelectedItem.ToString());
            Order2.Type = GetType(cbxSide1.SelectedItem.ToString());
            Order2.Size = nudAmount.Value == null ? 0.1 : nudAmount.Value.Value;

			// The combo box binds to the default collection view of AllowedSymbols with a
			// default-constructed SortDescription added.
			var items = System.Windows.Data.CollectionViewSource.GetDefaultView(this.Core.Broker.CurrentBroker.AllowedSymbols);
			items.SortDescriptions.Add(new System.ComponentModel.SortDescription());
			cbxSymbol.ItemsSource = items;
		    // Selecting index 0 raises CbxSymbol_OnSelectionChanged, which gives both orders their
		    // symbol and queues the first quote request.
		    cbxSymbol.SelectedIndex = 0;

            if (txtLimitCondition != null && txtStopCondition != null)
            {
                // The limit condition shows ">" for a Buy and "<" for a Sell, and the stop
                // condition shows the reverse, so the signs match the side of the market each
                // level sits on.
                txtLimitCondition.Text = IsBuy1() ? ">" : "<";
                txtStopCondition.Text = !IsBuy1() ? ">" : "<";
            }

            if (txtLimitCondition1 != null && txtStopCondition1 != null)
            {
                txtLimitCondition1.Text = IsBuy2() ? ">" : "<";
                txtStopCondition1.Text = !IsBuy2() ? ">" : "<";
            }

            // Entry-rate sign for Order1: Buy Limit "<", Buy Stop ">", Sell Limit ">", Sell Stop
            // "<". CbxSide1_OnSelectionChanged repeats the same table.
            if (txtRate1Condition != null)
            {
                if (IsBuy1())
                {
                    txtRate1Condition.Text = Order1.Type == EOrderType.Limit ? "<" : ">";
                }
                else
                {
                    txtRate1Condition.Text = Order1.Type == EOrderType.Limit ? ">" : "<";
                }
            }

            if (txtRate2Condition != null)
            {
                if (IsBuy2())
                {
                    txtRate2Condition.Text = Order2.Type == EOrderType.Limit ? "<" : ">";
                }
                else
                {
                    txtRate2Condition.Text = Order2.Type == EOrderType.Limit ? ">" : "<";
                }
            }

            // Prepopulate the date to avoid getting validation error
            dtpExiration.Value = DateTime.Now.AddDays(1);
		}

		/// <summary>
		/// Runs only on the UI thread; both callers marshal to it first. Example after a symbol
		/// change with bid 1.1000, ask 1.1002 and Order1 a Buy: empty or zero nudStop and nudLimit
		/// become 1.1000 (bid), and nudRate, zeroed by DisableLimits, becomes 1.1002 (ask).
		/// </summary>
		private void UpdateUI(double bid, double ask, string symbol)
		{
			_lastAsk = ask;
			_lastBid = bid;

			if (_symbolChanged)
			{
			    // Only empty or zero stop/limit fields are seeded, so values the user typed
			    // survive; Buy orders take the bid and Sell orders the ask.
			    if (!nudStop.Value.HasValue || nudStop.Value == 0)
			    {
			        nudStop.Value = IsBuy1() ? bid : ask;
			    }

			    if (!nudLimit.Value.HasValue || nudLimit.Value == 0)
			    {
			        nudLimit.Value = IsBuy1() ? bid : ask;
			    }

                if (!nudStop1.Value.HasValue || nudStop1.Value == 0)
                {
                    nudStop1.Value = IsBuy2() ? bid : ask;
                }

                if (!nudLimit1.Value.HasValue || nudLimit1.Value == 0)
                {
                    nudLimit1.Value = IsBuy2() ? bid : ask;
                }

				// GetOrderParams may return null; then lot range, formats and increments keep
				// their old values, but the limit controls are still shown again.
				var info = Core.Broker.CurrentBroker.GetOrderParams(symbol);
				if (info != null)
				{
					nudAmount.Minimum = info.MinLot;
					nudAmount.Maximum = info.MaxLot;
					nudAmount.Increment = info.LotStep;

					// An amount outside the new symbol's range is reset to MinLot; e.g. 0.1 with
					// MinLot 1 and MaxLot 100 becomes 1.
					if (nudAmount.Value < info.MinLot || nudAmount.Value > info.MaxLot)
					{
						nudAmount.Value = info.MinLot;
					}

					// Decimal places come from the string length of LotStep minus the "0." prefix:
					// 0.01 prints as "0.01", length 4, giving "N2"; a step of 1 prints as "1",
					// giving -1, clamped to "N0".
					var digits = info.LotStep.ToString().Length - 2;
					if (digits <= 0)
					{
						digits = 0;
					}
					nudAmount.FormatString = "N" + digits;

                    // All price fields use "N" plus the symbol's Digits (5 gives "N5") and step by
                    // one Point per click.
                    nudStop.FormatString = nudStop.FormatString = nudLimit.FormatString = nudLimit1.FormatString = nudStop1.FormatString = nudRate1.FormatString = nudRate.FormatString = GetStringFormat(info.Digits);
                    nudStop.Increment = nudStop.Increment = nudLimit.Increment = nudLimit1.Increment = nudStop1.Increment = nudRate1.Increment = nudRate.Increment = info.Point;
				}

				EnableLimits();
				_symbolChanged = false;
			}

			txtRate.Text = string.Format("Bid: {0} / Ask: {1}", bid.ToString(nudRate1.FormatString), ask.ToString(nudRate1.FormatString));
		    // Rates are refilled only when zero, which DisableLimits sets on every symbol change;
		    // Order1 Buy takes the ask, Sell the bid. A null rate is not equal to 0 and stays null
		    // until BtnOK_Click rejects it.
		    if (nudRate.Value == 0)
		    {
		        nudRate.Value = IsBuy1() ? ask : bid;
		    }

		    if (nudRate1.Value == 0)
		    {
		        nudRate1.Value = IsBuy2() ? ask : bid;
		    }


            // Shows the market price each order's side would trade at: the ask for a Buy, the bid
            // for a Sell.
            txtRate1.Text = IsBuy1() ? ask.ToString(nudRate.FormatString) : bid.ToString(nudRate.FormatString);
            txtRate2.Text = IsBuy2() ? ask.ToString(nudRate1.FormatString) : bid.ToString(nudRate1.FormatString);
		}

        private void UpdateUIDemo(IBroker broker)
        {
            txtBlockAmount.Text = "Amount (shares)";
            txtBlockRate.Text = "Price";
            nudAmount.Value = 1;
            nudAmount.Increment = 1;

            txtStopPips1.Text = txtPipsMgn.Text = txtStopPips.Text = txtLimitPips1.Text = "points";
                nudStopPips.Value = nudStopPips1.Value = nudLimitPips.Value = nudLimitPips1.Value = 1;

            nudLimitPips.Increment = nudStopPips1.Increment = nudLimitPips1.Increment = nudStopPips.Increment = 1;
        }

		/// <summary>
		/// Suggests limit and stop prices offset from Order1's price text by the pip counts and
		/// shows them on the pip buttons. Example with Point 0.00001, 20 pips and both prices
		/// 1.1000: the offset is 20 × 0.00001 × 10 = 0.002, so a Buy shows limit 1.1020 and stop
		/// 1.0980, and a Sell shows limit 1.0980 and stop 1.1020. Missing params, controls or
		/// unparseable text leave the buttons unchanged.
		/// </summary>
		private void UpdatePipsMargin1()
		{
			if (Order1 == null)
			{
				return;
			}

			var info = Core.Broker.CurrentBroker.GetOrderParams(Order1.Symbol);

			if (info == null || txtLimitPrice == null || txtStopPrice == null)
			{
				return;
			}

			double limit, stop;
			if (!double.TryParse(txtLimitPrice.Text, out limit) ||
				!double.TryParse(txtStopPrice.Text, out stop))
			{
				return;
			}

			if (nudLimitPips.Value != null &&
				nudStopPips.Value != null)
			{
				var pips = (double) nudLimitPips.Value*info.Point*10;
				var calcLimit = Order1.Side == EOrderSide.Buy ? pips + limit : limit - pips;
				btnLimitPips.Content = calcLimit.ToString(nudRate.FormatString);

				pips = (double) nudStopPips.Value*info.Point*10;
				var calcStop = Order1.Side == EOrderSide.Sell ? pips + stop : stop - pips;
				btnStopPips.Content = calcStop.ToString(nudRate.FormatString);
			}
		}

        /// <summary>
        /// Same calculation as UpdatePipsMargin1 for Order2, reading the second set of price texts
        /// and pip counts and formatting with nudRate1's format.
        /// </summary>
        private void UpdatePipsMargin2()
        {
            if (Order2 == null)
            {
                return;
            }

            var info = Core.Broker.CurrentBroker.GetOrderParams(Order2.Symbol);

            if (info == null || txtLimitPrice1 == null || txtStopPrice1 == null)
            {
                return;
            }

            double limit, stop;
            if (!double.TryParse(txtLimitPrice1.Text, out limit) ||
                !double.TryParse(txtStopPrice1.Text, out stop))
            {
                return;
            }

            if (nudLimitPips1.Value != null &&
                nudStopPips1.Value != null)
            {
                var pips = (double)nudLimitPips1.Value * info.Point * 10;
                var calcLimit = Order2.Side == EOrderSide.Buy ? pips + limit : limit - pips;
                btnLimitPips1.Content = calcLimit.ToString(nudRate1.FormatString);

                pips = (double)nudStopPips1.Value * info.Point * 10;
                var calcStop = Order2.Side == EOrderSide.Sell ? pips + stop : stop - pips;
                btnStopPips1.Content = calcStop.ToString(nudRate1.FormatString);
            }
        }

		/// <summary>
		/// Hides Order1's stop/limit price and condition texts while a new symbol loads. Zeroing
		/// the rate, stop and limit fields of both orders makes UpdateUI reseed them from the next
		/// quote; a rate that actually changes also raises its value-changed handler, which copies
		/// 0 into the stop/limit price texts.
		/// </summary>
		private void DisableLimits()
		{
					txtStopPrice.Visibility = Visibility.Hidden;
					txtStopPrice.Visibility =
					txtLimitCondition.Visibility =
					txtLimitPrice.Visibility =
					txtStopCondition.Visibility = Visibility.Hidden;

            nudRate.Value =
            nudLimit.Value =
            nudStop.Value = 0;

            nudRate1.Value =
            nudLimit1.Value =
            nudStop1.Value = 0;

			txtRate.Text = string.Empty;
		}

		/// <summary>
		/// Called by UpdateUI once the first quote for the selected symbol has been applied.
		/// </summary>
		private void EnableLimits()
		{
					txtStopPrice.Visibility = Visibility.Visible;
					txtStopPrice.Visibility =
					txtLimitCondition.Visibility =
					txtLimitPrice.Visibility =
					txtStopCondition.Visibility = Visibility.Visible;
		}

		/// <summary>
		/// Handles pushed quotes, reaching UpdateUI only when a broker exists, a connected default
		/// account exists and matches the event's account, Order1 has a symbol, and the event
		/// symbol equals it ignoring case.
		/// </summary>
		private void BrokerOnSymbolUpdateNeeded(object sender, SymbolUpdateNeadedEventArgs args)
		{
			if (GlobalCore.Broker == null)
			{
				return;
			}

			var account = GlobalCore.Broker.CurrentBroker.Accounts
				.ToList()
				.FirstOrDefault(p => p.IsConnected && p.IsDefault);

			if (account == null || args.BrokerAccount != account.AccountID)
			{
				return;
			}

			if (Order1 == null || string.IsNullOrWhiteSpace(Order1.Symbol))
			{
				return;
			}

			if (!args.Symbol.Equals(Order1.Symbol, StringComparison.InvariantCultureIgnoreCase))
			{
				return;
			}
			

			// The event may arrive off the UI thread; BeginInvoke queues UpdateUI on the window's
			// dispatcher and returns without waiting.
			if (!Dispatcher.CheckAccess()) 
			{
				Dispatcher.BeginInvoke((Action) (() => UpdateUI(args.Bid, args.Ask, args.Symbol)));
				return;
			}

			UpdateUI(args.Bid, args.Ask, args.Symbol);
		}
       

		/// <summary>
		/// Both orders always share the selected symbol. The handler sets _symbolChanged and clears
		/// the price fields before the quote is requested, so the quote that comes back goes
		/// through UpdateUI's setup block.
		/// </summary>
		private void CbxSymbol_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (Order1 == null || Order2 == null)
			{
				return;
			}

			_symbolChanged = true;
			DisableLimits();

			if (cbxSymbol.SelectedItem == null)
			{
				// An empty selection with items present selects index 0, which raises this handler
				// again with a real item.
				if (cbxSymbol.Items.Count > 0)
				{
					cbxSymbol.SelectedIndex = 0;
				}

				return;
			}

			Order1.Symbol = cbxSymbol.SelectedItem.ToString();
		    Order2.Symbol = cbxSymbol.SelectedItem.ToString();

			var requestedSymbol = Order1.Symbol;
			// The quote is fetched on a pool thread. The dispatcher callback applies it only if
			// Order1.Symbol still equals the requested symbol (ordinal), so a slow quote for a
			// symbol the user already left is dropped.
			ThreadPool.QueueUserWorkItem(state =>
				{
					var q = Core.Broker.CurrentBroker.GetQuote(requestedSymbol);
					if(q != null)
					{
						Dispatcher.BeginInvoke((Action) (() =>
							{
								if (string.Equals(requestedSymbol, Order1.Symbol, StringComparison.Ordinal))
								{
									UpdateUI(q.BidPrice, q.AskPrice, q.Symbol);
								}
							}));
					}
				});
		}

		private void BtnCancel_Click(object sender, RoutedEventArgs e)
		{
			DialogResult = false;
		}

		/// <summary>
		/// Validates the amount, each checked SL/TP field and both rates, and returns after the
		/// first failure before any order is changed. It then copies the form into both orders,
		/// resolves the default connected account, runs AreValidStopAndLimit and places the orders
		/// on a pool thread with the form disabled.
		/// </summary>
		protected virtual void BtnOK_Click(object sender, RoutedEventArgs e)
		{
			if (nudAmount.Value == null)
			{
				MessageBox.Show(this, "Invalid order Amount.");
				return;
			}
            if (chkStop.IsChecked != null && chkStop.IsChecked.Value)
            {
                if (nudStop.Value == null)
                {
                    MessageBox.Show(this, "Invalid order SL.");
                    return;
                }
            }

            if (chkLimit.IsChecked != null && chkLimit.IsChecked.Value)
            {
                if (nudLimit.Value == null)
                {
                    MessageBox.Show(this, "Invalid order TP.");
                    return;
                }
            }

            if (chkStop1.IsChecked != null && chkStop1.IsChecked.Value)
            {
                if (nudStop1.Value == null)
                {
                    MessageBox.Show(this, "Invalid order SL.");
                    return;
                }
            }

            if (chkLimit1.IsChecked != null && chkLimit1.IsChecked.Value)
            {
                if (nudLimit1.Value == null)
                {
                    MessageBox.Show(this, "Invalid order TP.");
                    return;
                }
            }

            if (nudRate.Value == null || nudRate1.Value == null)
			{
				MessageBox.Show(this, "Invalid order Rate.");
				return;
			}
		   
			Order1.Size = nudAmount.Value.Value;
		    Order2.Size = nudAmount.Value.Value;

            // An unchecked stop or limit box sends 0 for that level; the earlier checks guarantee
            // a value whenever the box is checked.
            Order1.SL = chkStop.IsChecked != null && chkStop.IsChecked.Value ? nudStop.Value.Value : 0;
            Order1.TP = chkLimit.IsChecked != null && chkLimit.IsChecked.Value ? nudLimit.Value.Value : 0;

            Order2.SL = chkStop1.IsChecked != null && chkStop1.IsChecked.Value ? nudStop1.Value.Value : 0;
			Order2.TP = chkLimit1.IsChecked != null && chkLimit1.IsChecked.Value ? nudLimit1.Value.Value : 0;

            // Expiration is set only when the box is checked and a date exists; otherwise
            // DateTime.MinValue is sent.
            if (cbxExpiration.IsChecked != null && cbxExpiration.IsChecked.Value)
            {
                if (dtpExiration.Value != null)
                {
                    Order1.Expiration = dtpExiration.Value.Value;
                    Order2.Expiration = dtpExiration.Value.Value;
                }
                else
                {
                    Order1.Expiration = DateTime.MinValue;
                    Order2.Expiration = DateTime.MinValue;
                }
            }
            else
            {
                Order1.Expiration = DateTime.MinValue;
                Order2.Expiration = DateTime.MinValue;
            }

            Order1.Comment = txtComment.Text;
            Order1.Magic  = -1;
            Order2.Comment = txtComment.Text;
            Order2.Magic = -1;

			// set price
			var price = nudRate.Value.Value;
            var price1 = nudRate1.Value.Value;
			
			Order1.Rate = price;
            Order2.Rate = price1;
		   
			// Both orders go to the same account, the first connected account marked default.
			var defaultAccount = Core.Broker.CurrentBroker.Accounts
				.FirstOrDefault(p => p.IsConnected && p.IsDefault);

			if (defaultAccount == null)
			{
				MessageBox.Show(this, "Default trading account not found.");
				return;
			}

			Order1.BrokerID = defaultAccount.AccountID;
            Order2.BrokerID = defaultAccount.AccountID;

			if (!AreValidStopAndLimit())
			    return;

            // The form stays disabled until ShowMsg re-enables it on the UI thread after placement
            // finishes.
            container.IsEnabled = false;

            // Order2 is placed only if Order1 succeeds. If Order2 then fails, Order1 is deleted
            // and Order2's message is shown. If both succeed, their tickets are looked up among
            // OCOManager's available orders and grouped; a null or empty group result counts as
            // failure.
            ThreadPool.QueueUserWorkItem(state =>
		    {
		        var res = Core.Broker.CurrentBroker.PlaceOrder(Order1);
		        if (res.State)
		        {
		            var res1 = Core.Broker.CurrentBroker.PlaceOrder(Order2);
                    if (res1.State)
                    {
                        var orders = Core.OCOManager.GetAvailableOrders().Where(p => p.Ticket == res.Obj.Ticket || p.Ticket == res1.Obj.Ticket).ToList();                           
                        var ret = Core.OCOManager.CreateOCO("Simple OCO", orders);
                        if (String.IsNullOrEmpty(ret))
                            ShowMsg("Failed to create OCO group.", false);
                        else
                            ShowMsg("OCO group created.", true);
                    }
                    else
                    {
                        Core.Broker.CurrentBroker.DeleteOrder(res.Obj);
                        ShowMsg(res1.Msg, false);
                    }
		        }
		        else
		        {
		            ShowMsg(res.Msg, false);
		        }
		    });
		}

        /// <summary>
        /// Re-enters itself on the dispatcher when called from a worker thread. Nothing is shown,
        /// and the form stays disabled, if the window is no longer visible; close is true only on
        /// the group-created path, which ends the dialog with DialogResult true.
        /// </summary>
        private void ShowMsg(string msg, bool close)
	    {
	        if (!Dispatcher.CheckAccess())
	        {
	            Dispatcher.BeginInvoke((Action)(() => ShowMsg(msg, close)));
	            return;
	        }

            if (IsVisible)
            {
                container.IsEnabled = true;
                MessageBox.Show(this, msg, "Info", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                if (close)
                    DialogResult = true;
            }
	    }

		/// <summary>
		/// Classifies an order against the cached quote. A Buy below the ask is a Limit, otherwise
		/// a Stop; a Sell above the bid is a Limit, otherwise a Stop. Example with ask 1.1002: a
		/// Buy at 1.0990 gives Limit. Before any quote the cached prices are 0, so a Buy with a
		/// positive rate gives Stop. Null returns the sentinel (EOrderType)(-1).
		/// </summary>
		private EOrderType GetOrderType(Order order)
		{
			if (order == null)
			{
				return (EOrderType) (-1);
			}

			if (order.Side == EOrderSide.Buy)
			{
				return order.Rate < _lastAsk ? EOrderType.Limit : EOrderType.Stop;
			}

			return order.Rate > _lastBid ? EOrderType.Limit : EOrderType.Stop;
		}

		/// <summary>
		/// Checks each checked stop and limit against its order's price text, which the rate
		/// handlers keep equal to the entry rate. For a Buy the stop must not exceed the price and
		/// the limit must not be below it; a Sell is mirrored. Unparseable price text skips that
		/// check, and a null field compares false. Any message is shown in one box and the method
		/// returns false.
		/// </summary>
		private bool AreValidStopAndLimit()
		{
			var areValid = true;
			var errorMessage = string.Empty;
            if (chkStop.IsChecked != null && chkStop.IsChecked.Value)
            {
                double stopPrice = 0;
                if (double.TryParse(txtStopPrice.Text, out stopPrice))
                {
                    if (Order1.Side == EOrderSide.Buy && nudStop.Value > stopPrice)
                    {
                        errorMessage = "Incorrect Predefined Stop";
                    }
                    else if (Order1.Side == EOrderSide.Sell && nudStop.Value < stopPrice)
                    {
                        errorMessage = "Incorrect Predefined Stop";
                    }

                    if (!String.IsNullOrEmpty(errorMessage))
                    {
                        errorMessage += Environment.NewLine;
                    }
                }
            }

            if (chkLimit.IsChecked != null && chkLimit.IsChecked.Value)
            {
                double takeProfitPrice = 0;
                if (double.TryParse(txtLimitPrice.Text, out takeProfitPrice))
                {
                    if (Order1.Side == EOrderSide.Buy && nudLimit.Value < takeProfitPrice)
                    {
                        errorMessage += "Incorrect Predefined Limit";
                    }
                    else if (Order1.Side == EOrderSide.Sell && nudLimit.Value > takeProfitPrice)
                    {
                        errorMessage += "Incorrect Predefined Limit";
                    }
                }
            }

            //order 2
            if (chkStop1.IsChecked != null && chkStop1.IsChecked.Value)
            {
                double stopPrice1 = 0;
                if (double.TryParse(txtStopPrice1.Text, out stopPrice1))
                {
                    if (Order2.Side == EOrderSide.Buy && nudStop1.Value > stopPrice1)
                    {
                        errorMessage = "Incorrect Predefined Stop";
                    }
                    else if (Order2.Side == EOrderSide.Sell && nudStop1.Value < stopPrice1)
                    {
                        errorMessage = "Incorrect Predefined Stop";
                    }

                    if (!String.IsNullOrEmpty(errorMessage))
                    {
                        errorMessage += Environment.NewLine;
                    }
                }
            }

            if (chkLimit1.IsChecked != null && chkLimit1.IsChecked.Value)
            {
                double takeProfitPrice1 = 0;
                if (double.TryParse(txtLimitPrice1.Text, out takeProfitPrice1))
                {
                    if (Order2.Side == EOrderSide.Buy && nudLimit1.Value < takeProfitPrice1)
                    {
                        errorMessage += "Incorrect Predefined Limit";
                    }
                    else if (Order2.Side == EOrderSide.Sell && nudLimit1.Value > takeProfitPrice1)
                    {
                        errorMessage += "Incorrect Predefined Limit";
                    }
                }
            }
            
            if (!String.IsNullOrEmpty(errorMessage))
			{
				areValid = false;
				MessageBox.Show(errorMessage, "Warning", MessageBoxButton.OK);
			}

			return areValid;
		}

        /// <summary>
        /// Builds a numeric format from a digit count, e.g. 5 gives "N5".
        /// </summary>
        private string GetStringFormat(int digit)
		{
			return "N" + digit;
		}

		/// <summary>
		/// Builds a fixed format with one zero per decimal place of the value's invariant text:
		/// 0.0001 splits into "0" and "0001", giving "0.0000"; a whole number has no '.' and gives
		/// "0.".
		/// </summary>
		private string GetStringFormat(double digit)
		{
			var ret = "0.";
			var ar = digit.ToString(System.Globalization.CultureInfo.InvariantCulture).Split('.');
			if (ar.Length < 2)
			{
				return ret;
			}

			for (var i = 0; i < ar[1].Length; i++)
			{
				ret += "0";
			}

			return ret;
		}

        private bool IsLimit1()
        {
            return Order1.Type == EOrderType.Limit;
        }

        private bool IsBuy1()
        {
            return Order1.Side == EOrderSide.Buy;
        }

        private bool IsLimit2()
        {
            return Order2.Type == EOrderType.Limit;
        }

        private bool IsBuy2()
        {
            return Order2.Side == EOrderSide.Buy;
        }

		
		/// <summary>
		/// Removing the handler stops the broker from calling UpdateUI on a closed window.
		/// </summary>
		protected override void OnClosing(CancelEventArgs e)
		{
			base.OnClosing(e);

			if (Core == null)
			{
				return;
			}

			Core.Broker.SymbolUpdateNeeded -= BrokerOnSymbolUpdateNeeded;
		}

		/// <summary>
		/// A new Order1 rate is copied into both the stop and limit price texts; a null value
		/// leaves them unchanged. Pip suggestions are then recalculated.
		/// </summary>
		private void NudRate_OnValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
		{
			if (txtStopPrice == null || txtLimitPrice == null)
			{
				return;
			}
			if (e.NewValue is double)
			{
				// Stop and limit are the same initially
				txtStopPrice.Text = ((double) e.NewValue).ToString(nudRate.FormatString);
				txtLimitPrice.Text = ((double) e.NewValue).ToString(nudRate.FormatString);
			}

			UpdatePipsMargin1();
			UpdatePipsMargin2();
		}

        /// <summary>
        /// Mirrors NudRate_OnValueChanged for Order2's price texts, formatting with nudRate1's
        /// format.
        /// </summary>
        private void NudRate1_OnValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (txtStopPrice1 == null || txtLimitPrice1 == null)
            {
                return;
            }
            if (e.NewValue is double)
            {
                // Stop and limit are the same initially
                txtStopPrice1.Text = ((double)e.NewValue).ToString(nudRate1.FormatString);
                txtLimitPrice1.Text = ((double)e.NewValue).ToString(nudRate1.FormatString);
            }

			UpdatePipsMargin1(); 
            UpdatePipsMargin2();
        }

        /// <summary>
        /// A past date is replaced with one minute from now. Setting Value raises this handler
        /// again, but the new date is not in the past, so the second call returns at once.
        /// </summary>
        private void DtpExiration_OnValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (!(e.NewValue is DateTime))
                return;
            var expdate = (DateTime)e.NewValue;
            if (!(expdate < DateTime.Now))
                return;

            // dont allow past dates
            dtpExiration.Value = DateTime.Now.AddMinutes(1);
            e.Handled = true;
        }

		/// <summary>
		/// Unchecking hides the SL/TP grid and clears all four stop/limit boxes, so BtnOK_Click
		/// sends 0 for every level.
		/// </summary>
		private void chkPredefinedProperty_Click(object sender, RoutedEventArgs e)
		{
			if (chkPredefinedProperty.IsChecked != null && !chkPredefinedProperty.IsChecked.Value)
			{
				chkStop.IsChecked = false;
				chkLimit.IsChecked = false;
                chkStop1.IsChecked = false;
                chkLimit1.IsChecked = false;
				gridSLTP.Visibility = Visibility.Collapsed;
				return;
			}
			gridSLTP.Visibility = Visibility.Visible;
		}

		/// <summary>
		/// Copies the suggestion computed by UpdatePipsMargin1 into the stop field; content that
		/// does not parse as a number leaves the field unchanged.
		/// </summary>
		private void BtnStopPips_OnClick(object sender, RoutedEventArgs e)
		{
			double value;
			if (!double.TryParse(btnStopPips.Content.ToString(), out value))
			{
				return;
			}
			nudStop.Value = value;
		}

		private void BtnLimitPips_OnClick(object sender, RoutedEventArgs e)
		{
			double value;
			if (!double.TryParse(btnLimitPips.Content.ToString(), out value))
			{
				return;
			}
			nudLimit.Value = value;
		}

        private void BtnStopPips1_OnClick(object sender, RoutedEventArgs e)
        {
            double value;
            if (!double.TryParse(btnStopPips1.Content.ToString(), out value))
            {
                return;
            }
            nudStop1.Value = value;
        }

        private void BtnLimitPips1_OnClick(object sender, RoutedEventArgs e)
        {
            double value;
            if (!double.TryParse(btnLimitPips1.Content.ToString(), out value))
            {
                return;
            }
            nudLimit1.Value = value;
        }

		/// <summary>
		/// Changing a pip count refreshes only Order1's suggested prices; NudPips1_OnValueChanged
		/// handles Order2.
		/// </summary>
		private void NudPips_OnValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
		{
			UpdatePipsMargin1();
		}

        private void NudPips1_OnValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            UpdatePipsMargin2();
        }

        
        /// <summary>
        /// Reads cbxSide and updates Order1's side, type and condition signs with the same rules
        /// the constructor uses; a null selection changes nothing.
        /// </summary>
        private void CbxSide1_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbxSide.SelectedItem != null)
            {

                Order1.Side = GetSide(cbxSide.SelectedItem.ToString());
                Order1.Type = GetType(cbxSide.SelectedItem.ToString());

                if (txtLimitCondition != null && txtStopCondition != null)
                {
                    txtLimitCondition.Text = IsBuy1() ? ">" : "<";
                    txtStopCondition.Text = !IsBuy1() ? ">" : "<";
                }

                if (txtRate1Condition != null)
                {
                    if (IsBuy1())
                    {
                        txtRate1Condition.Text = Order1.Type == EOrderType.Limit ? "<" : ">";
                    }
                    else
                    {
                        txtRate1Condition.Text = Order1.Type == EOrderType.Limit ? ">" : "<";
                    }
                }
            }
        }

        /// <summary>
        /// Reads cbxSide1 and updates Order2 in the same way as the Order1 handler above.
        /// </summary>
        private void CbxSide2_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbxSide1.SelectedItem != null)
            {
                Order2.Side = GetSide(cbxSide1.SelectedItem.ToString());
                Order2.Type = GetType(cbxSide1.SelectedItem.ToString());

                if (txtLimitCondition1 != null && txtStopCondition1 != null)
                {
                    txtLimitCondition1.Text = IsBuy2() ? ">" : "<";
                    txtStopCondition1.Text = !IsBuy2() ? ">" : "<";
                }

                if (txtRate2Condition != null)
                {
                    if (IsBuy2())
                    {
                        txtRate2Condition.Text = Order2.Type == EOrderType.Limit ? "<" : ">";
                    }
                    else
                    {
                        txtRate2Condition.Text = Order2.Type == EOrderType.Limit ? ">" : "<";
                    }
                }
            }
        }

        /// <summary>
        /// The match is case-sensitive, and any text without "Buy", including an empty string,
        /// gives Sell.
        /// </summary>
        private EOrderSide GetSide(string str)
        {
            if (str.Contains("Buy"))
                return EOrderSide.Buy;
            else
                return EOrderSide.Sell;
        }

        /// <summary>
        /// The match is case-sensitive, and any text without "Limit" gives Stop.
        /// </summary>
        private EOrderType GetType(string str)
        {
            if (str.Contains("Limit"))
                return EOrderType.Limit;
            else
                return EOrderType.Stop;
        }
		
	}
}
