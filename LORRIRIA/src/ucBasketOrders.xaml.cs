/*
 * Lets the user pick symbols from the current broker's allowed list into a buy basket and a sell
 * basket, set one amount and optional stop-loss and take-profit distances, then place one market
 * order per symbol. Two observable collections back the buy and sell lists. SaveBasket copies them
 * and the form fields into the BasketOrder property, and LoadBasket does the reverse, so
 * SaveBasket has to run before anything reads BasketOrder. Orders are built on the UI thread and
 * placed on a thread-pool thread, and the dispatcher then re-enables the form and reports the
 * results. Broker connect and disconnect events refresh the symbol list until OnClosing
 * unsubscribes them.
 */
#region Using

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Microsoft.Win32;
using LORRIRIA.Helpers;
using LORRIRIA.Interfaces;
using LORRIRIA.MwiWindows;
using LORRIRIA.Windows;

#endregion

namespace LORRIRIA
{
    public partial class ucBasketOrders : IMwiChildContent
    {
        #region Fields (5) 
        /// <summary>
        /// Shared core taken from Core.GlobalCore. Its Broker supplies the symbols, quotes and
        /// order parameters, and it places the orders.
        /// </summary>
        private readonly Core _core;
        /// <summary>
        /// Symbols to sell, bound to lstSell. Adding never checks for an existing entry, so the
        /// same symbol can appear more than once.
        /// </summary>
        private readonly System.Collections.ObjectModel.ObservableCollection<string> _sell;
        /// <summary>
        /// Symbols to buy, bound to lstBuy, with the same duplicate behaviour as _sell.
        /// </summary>
        private readonly System.Collections.ObjectModel.ObservableCollection<string> _buy; 
        private MwiChild _parentWindow;
        #endregion Fields 

        #region Properties (1) 

        /// <summary>
        /// Stored form of the basket. Its lists and values match the form only after SaveBasket has
        /// run.
        /// </summary>
        public BasketOrder BasketOrder { get; set; }
        #endregion Properties 

        #region Constructors (1) 

        public ucBasketOrders()
        {
            InitializeComponent();
            BasketOrder = new BasketOrder();
            _core = Core.GlobalCore;
            UpdateSymbolList();
            _sell = new System.Collections.ObjectModel.ObservableCollection<string>();
            _buy = new System.Collections.ObjectModel.ObservableCollection<string>();
            lstBuy.ItemsSource = _buy;
            lstSell.ItemsSource = _sell;
            // Must come after the two collections are created, because LoadBasket clears and fills
            // them.
            LoadBasket(BasketOrder);

            // On a demo stock account the amount field is relabelled as shares, set to 1 and
            // stepped by 1.
            if (_core.Broker.IsDemo && Core.GlobalCore.Broker.IsStock)
            {
                UpdateUIDemo(_core.Broker.CurrentBroker);
            }

            // OnClosing removes these handlers again. Until then the broker holds references back
            // into this control.
            _core.Broker.BrokerConnected += BrokerOnBrokerChanged;
            _core.Broker.BrokerDisconnected += BrokerOnBrokerChanged;
        }

        /// <summary>
        /// Broker events may arrive off the UI thread. The refresh sets a control property, so it
        /// runs directly only on the dispatcher thread; otherwise it is queued without waiting.
        /// </summary>
        private void BrokerOnBrokerChanged(object sender, EventArgs eventArgs)
        {
            if (Dispatcher.CheckAccess())
            {
                UpdateSymbolList();
                return;
            }
            Dispatcher.BeginInvoke(new Action(UpdateSymbolList));
        }

        private void UpdateSymbolList()
        {
            // Uses whichever broker is current at call time, so each connect or disconnect
            // re-binds the list to that broker's AllowedSymbols.
            var mydata = System.Windows.Data.CollectionViewSource.GetDefaultView(_core.Broker.CurrentBroker.AllowedSymbols);
            // A SortDescription with no property name sorts the items by their own value,
            // ascending.
            mydata.SortDescriptions.Add(new SortDescription());
            lstInstruments.ItemsSource = mydata;
        }
        #endregion Constructors 

        #region Event Handled Methods (10) 

        /// <summary>
        /// Appends each selected instrument as its string form. An instrument already in the list
        /// is added again.
        /// </summary>
        private void BtnBuyAdd_OnClick(object sender, RoutedEventArgs e)
        {
            if (lstInstruments.SelectedItems == null)
            {
                return;
            }
            foreach (var item in lstInstruments.SelectedItems)
            {
                _buy.Add(item.ToString());
            }
        }


        /// <summary>
        /// The selection is copied with ToList first, because removing items from _buy changes
        /// lstBuy.SelectedItems while the loop is still reading it.
        /// </summary>
        private void BtnBuyRemove_OnClick(object sender, RoutedEventArgs e)
        {
            if (lstBuy.SelectedItems == null)
            {
                return;
            }
            foreach (string item in lstBuy.SelectedItems.OfType<string>().ToList())
            {
                _buy.Remove(item);
            }
        }

        /// <summary>
        /// Same snapshot-then-remove pattern as the buy remove button.
        /// </summary>
        private void BtnSellRemove_OnClick(object sender, RoutedEventArgs e)
        {
            if (lstSell.SelectedItems == null)
            {
                return;
            }
            foreach (string item in lstSell.SelectedItems.OfType<string>().ToList())
            {
                _sell.Remove(item);
            }
        }

        /// <summary>
        /// Appends each selected instrument to the sell list, duplicates included.
        /// </summary>
        private void BtnSellAdd_OnClick(object sender, RoutedEventArgs e)
        {
            if (lstInstruments.SelectedItems == null)
            {
                return;
            }
            foreach (var item in lstInstruments.SelectedItems)
            {
                _sell.Add(item.ToString());
            }
        }

        /// <summary>
        /// Disables the whole form until BasketOrdersExecute re-enables it. That happens at once
        /// when nothing is selected, or after the background placement finishes. SaveBasket must
        /// run first because execution reads BasketOrder, not the lists.
        /// </summary>
        private void Ok_OnClick(object sender, RoutedEventArgs e)
        {
            container.IsEnabled = false;
            SaveBasket();
            BasketOrdersExecute();         
        }

        /// <summary>
        /// Delete removes the selected buy symbols in the same way as the remove button; any other
        /// key is ignored.
        /// </summary>
        private void LstBuy_OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Delete)
            {
                return;
            }
            if (lstBuy.SelectedItems == null)
            {
                return;
            }
            foreach (string item in lstBuy.SelectedItems.OfType<string>().ToList())
            {
                _buy.Remove(item);
            }
        }

        /// <summary>
        /// Delete removes the selected sell symbols; any other key is ignored.
        /// </summary>
        private void LstSell_OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Delete)
            {
                return;
            }
            if (lstSell.SelectedItems == null)
            {
                return;
            }
            foreach (string item in lstSell.SelectedItems.OfType<string>().ToList())
            {
                _sell.Remove(item);
            }
        }

        /// <summary>
        /// Right arrow copies the selection to the sell list and Left arrow copies it to the buy
        /// list. Other keys do nothing.
        /// </summary>
        private void LstInstruments_OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (lstInstruments.SelectedItems == null)
            {
                return;
            }
            if (e.Key == Key.Right)
            {
                foreach (var item in lstInstruments.SelectedItems)
                {
                    _sell.Add(item.ToString());
                }
            }
            if (e.Key == Key.Left)
            {
                foreach (var item in lstInstruments.SelectedItems)
                {
                    _buy.Add(item.ToString());
                }
            }
        }

        /// <summary>
        /// A named basket first shows wndSaveChangesBasket, and if that dialog is not confirmed
        /// nothing more happens. wndSaveBasket opens only when that dialog reports SaveAsNew or
        /// when the basket has no name.
        /// </summary>
        private void Save_OnClick(object sender, RoutedEventArgs e)
        {
            SaveBasket();
            bool saveAs = true;
            if (!string.IsNullOrEmpty(BasketOrder.Name))
            {
                var window = new wndSaveChangesBasket(BasketOrder, _core);
                var result = window.ShowDialog();
                if (result.HasValue && result.Value)
                {
                    saveAs = window.SaveAsNew;
                }
                else
                {
                    return;
                }
            }
            if (saveAs)
            {
                var window = new wndSaveBasket(BasketOrder, _core);
                window.ShowDialog();
            }
            
        }

        /// <summary>
        /// Loads only on a true dialog result; false or null leaves the form unchanged.
        /// </summary>
        private void Load_OnClick(object sender, RoutedEventArgs e)
        {
            var window = new wndLoadBasket(_core);
            var result = window.ShowDialog();
            if (result != true)
            {
                return;
            }
            LoadBaskets(window.SelectedBasketCollection);
        }

        #endregion Event Handled Methods 

        #region Methods (6) 

        // Private Methods (5) 

        private BasketOrder MergeBaskets(List<BasketOrder> baskets)
        {
            // Joins the buy and sell lists of all baskets in order, keeping duplicates. Amount,
            // SL, TP and name keep the defaults of a new BasketOrder. For example, {Buy A,B} and
            // {Buy B, Sell C} give Buy A,B,B and Sell C.
            List<string> buy = new List<string>();
            List<string> sell = new List<string>();
            foreach (BasketOrder order in baskets)
            {
                buy.AddRange(order.Buy);
                sell.AddRange(order.Sell);
            }
            return new BasketOrder
                       {
                           Buy = buy, 
                           Sell = sell
                       };
        }

        private void LoadBaskets(List<BasketOrder> baskets)
        {
            // A single basket loads with its own amount, SL, TP and name, while several are merged
            // down to just their symbols. An empty list also goes through MergeBaskets, which
            // clears both lists.
            if (baskets.Count == 1)
            {
                LoadBasket(baskets[0]);
            }
            else
            {
                LoadBasket(MergeBaskets(baskets));
            }
        }

        private void LoadBasket(BasketOrder basket)
        {
            // Overwrites the form from basket and clears both lists first, so loading replaces the
            // current content rather than adding to it.
            nudAmount.Value = basket.Amount;
            _buy.Clear();
            _sell.Clear();
            foreach (string item in basket.Buy)
            {
                _buy.Add(item);
            }
            foreach (string item in basket.Sell)
            {
                _sell.Add(item);
            }
            chbxSL.IsChecked = basket.UseSL;
            chbxTP.IsChecked = basket.UseTP;
            // An enabled SL below 0.1 leaves the field at its current value, so 0.05 is not shown.
            // A disabled SL resets the field to 10, so ticking it again starts from 10.
            if (basket.UseSL)
            {
                if (basket.SL >= 0.1)
                {
                    nudSL.Value = basket.SL;
                }
            }
            else
            {
                nudSL.Value = 10;
            }
            // Same rule for TP: values below 0.1 are skipped, and a disabled TP resets the field
            // to 10.
            if (basket.UseTP)
            {
                if (basket.TP >= 0.1)
                {
                    nudTP.Value = basket.TP;
                }
            }
            else
            {
                nudTP.Value = 10;
            }
            // Only the name is copied into BasketOrder here. The symbols and values reach it on
            // the next SaveBasket.
            BasketOrder.Name = basket.Name;
        }

        
        private void SaveBasket()
        {
            // Clears and refills the existing lists in place rather than replacing them.
            BasketOrder.Buy.Clear();
            BasketOrder.Buy.AddRange(_buy);
            BasketOrder.Sell.Clear();
            BasketOrder.Sell.AddRange(_sell);
            // An empty amount field keeps the last amount, as an empty SL or TP field does.
            if (nudAmount.Value != null)
                BasketOrder.Amount = nudAmount.Value.Value;
            // A null, indeterminate checkbox leaves UseSL and SL as they were. An unticked box
            // sets UseSL to false but keeps the old SL value.
            if (chbxSL.IsChecked != null)
            {
                BasketOrder.UseSL = chbxSL.IsChecked.Value;
                if (BasketOrder.UseSL)
                {
                    if (nudSL.Value != null)
                    {
                        BasketOrder.SL = nudSL.Value.Value;
                    }
                }
            }
            // Same handling for TP: null leaves both fields alone, and unticked keeps the old TP
            // value.
            if (chbxTP.IsChecked != null)
            {
                BasketOrder.UseTP = chbxTP.IsChecked.Value;
                if (BasketOrder.UseTP)
                {
                    if (nudTP.Value != null)
                    {
                        BasketOrder.TP = nudTP.Value.Value;
                    }
                }
            }
        }

        /// <summary>
        /// Labels the amount in shares, starts it at 1 and steps it by 1.
        /// </summary>
        private void UpdateUIDemo(IBroker broker)
        {
            txtBlockAmount.Text = "Amount (shares)";
            nudAmount.Value = 1;
            nudAmount.Increment = 1;
        }

        #endregion Methods 
        public MwiChild ParentWindow
        {
            get { return _parentWindow; }
            set { _parentWindow = value; }
        }

        /// <summary>
        /// Any state that is not a BasketOrder, null included, is ignored.
        /// </summary>
        public void LoadState(object state)
        {
            if (state is BasketOrder)
            {
                LoadBasket((BasketOrder) state);
            }
        }

        /// <summary>
        /// Copies the form into BasketOrder first, so the returned object holds the current lists
        /// and values.
        /// </summary>
        public object SaveState()
        {
            SaveBasket();
            return BasketOrder;
        }

        /// <summary>
        /// Detaches the broker handlers and always allows the close.
        /// </summary>
        public bool OnClosing()
        {
            _core.Broker.BrokerConnected -= BrokerOnBrokerChanged;
            _core.Broker.BrokerDisconnected -= BrokerOnBrokerChanged;
            return true;
        }

        public void OnParentDragging(bool isDragging)
        {
        }

        private void BasketOrdersExecute()
        {
            // With no symbols, the form is re-enabled here because Ok_OnClick disabled it and no
            // background work will do so.
            if (BasketOrder.Buy.Count + BasketOrder.Sell.Count == 0)
            {
                MessageBox.Show(_core.MainWindow, "No symbols selected.", "Info",MessageBoxButton.OK, MessageBoxImage.Information);
                container.IsEnabled = true;
                return;
            }

            // Orders are built on the UI thread before the background work starts, so the worker
            // only reads this finished list.
            var orders = new List<Order>();
            foreach (var symbol in BasketOrder.Buy)
            {
                // Empty symbols are skipped. CreateOrder returns null when the broker has no order
                // parameters or quote, so such a symbol drops out without any message.
                if (!string.IsNullOrEmpty(symbol))
                {
                    var order = CreateOrder(BasketOrder, symbol, EOrderSide.Buy);
                    if(order != null)
                        orders.Add(order);
                }
            }
            foreach (var symbol in BasketOrder.Sell)
            {
                if (!string.IsNullOrEmpty(symbol))
                {
                    var order = CreateOrder(BasketOrder, symbol, EOrderSide.Sell);
                    if (order != null)
                        orders.Add(order);
                }
            }

            // Orders are placed one at a time on a thread-pool thread. A rejection adds a message
            // and the loop goes on to the next order.
            ThreadPool.QueueUserWorkItem(state =>
                                             {
                                                 var messages = new List<string>();
                                                 var placedCount = 0;
                                                 foreach (var order in orders)
                                                 {
                                                     var result = _core.Broker.CurrentBroker.PlaceOrder(order);
                                                     if (!result.State)
                                                     {
                                                         messages.Add(string.Format("Broker ID #{0}: {1}",
                                                                                    result.AccountID, result.Msg));
                                                     }
                                                     else
                                                     {
                                                         placedCount++;
                                                     }
                                                 }

                                                 // Invoke switches to the dispatcher thread, which is
                                                 // needed to touch container and show message boxes.
                                                 // The worker waits until both dialogs are closed.
                                                 Dispatcher.Invoke(new Action(() =>
                                                                                  {
                                                                                      container.IsEnabled = true;
                                                                                      if (messages.Count > 0)
                                                                                      {
                                                                                          MessageBox.Show(
                                                                                              _core.MainWindow,
                                                                                              string.Join(Environment.NewLine,
                                                                                                          messages),
                                                                                              "Info",
                                                                                              MessageBoxButton.OK,
                                                                                              MessageBoxImage.Information);
                                                                                      }
                                                                                      // The count is shown even after failures. For
                                                                                      // example, 5 orders with 2 rejections show the two
                                                                                      // broker messages and then "3 orders placed."
                                                                                      MessageBox.Show(_core.MainWindow,
                                                                                                      string.Format(
                                                                                                          "{0} orders placed.",
                                                                                                          placedCount),
                                                                                                      "Info",
                                                                                                      MessageBoxButton
                                                                                                          .OK,
                                                                                                      MessageBoxImage
                                                                                                          .Information);
                                                                                  }));
                                             });
        }

        private Order CreateOrder(BasketOrder order, string symbol, EOrderSide side)
        {
            // A market order sized by the basket amount, expiring one day from now. SL and TP stay
            // 0 unless enabled below.
            var newOrder = new Order
                               {
                                   Symbol = symbol,
                                   SL = 0,
                                   TP = 0,
                                   Type = EOrderType.Market,
                                   Side = side,
                                   Expiration = DateTime.Now.AddDays(1),
                                   Size = order.Amount,
                                   Comment = "Basket Order"
                               };
            // Without order parameters or a quote, no order is built and null is returned.
            var orderParams = _core.Broker.CurrentBroker.GetOrderParams(symbol);
            if (orderParams == null)
            {
                return null;
            }
            var quote = _core.Broker.CurrentBroker.GetQuote(symbol);
            if (quote == null)
            {
                return null;
            }
            // SL and TP are offset from an open price that DemoTradingHelper picks from bid and
            // ask for the given side.
            double refPrice = DemoTradingHelper.GetTickBasedOpenPrice(side, quote.BidPrice, quote.AskPrice);
            if (order.UseTP)
            {
                // The offset is the helper's signed result for Point × TP, multiplied by 10. For
                // example, Point 0.0001 and TP 20 pass 0.002 to the helper.
                newOrder.TP = refPrice + DemoTradingHelper.GetSignedTP(
                    side, 
                    orderParams.Point * order.TP) * 10;
            }
            if (order.UseSL)
            {
                // Same scheme for the stop-loss, with GetSignedSL choosing the sign for the side.
                newOrder.SL = refPrice + DemoTradingHelper.GetSignedSL(
                    side, 
                    orderParams.Point * order.SL) * 10;
            }
            return newOrder;
        }
    }
}
