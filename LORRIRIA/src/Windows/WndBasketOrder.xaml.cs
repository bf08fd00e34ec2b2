/*
 * Edits a basket order in a dialog. The constructor copies the given BasketOrder into two
 * observable symbol lists and into the amount, stop-loss and take-profit controls. The user moves
 * symbols from the broker's allowed-symbol list into the buy or sell list with buttons or arrow
 * keys. LoadBasket fills the controls from a basket, and SaveBasket writes them back into the
 * BasketOrder property; both OK and Save call SaveBasket first. Several saved baskets loaded
 * together are merged into one before display.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using LORRIRIA.Interfaces;

namespace LORRIRIA.Windows
{
    /// <summary>
    /// Interaction logic for wndBasketOrder.xaml
    /// </summary>
    public partial class wndBasketOrder : Window
    {
        readonly Core _core;
        /// <summary>
        /// These collections back the sell and buy list boxes and hold the working state until
        /// SaveBasket copies them into BasketOrder.
        /// </summary>
        readonly ObservableCollection<String> _sell;
        readonly ObservableCollection<String> _buy;

        public BasketOrder BasketOrder
        {
            get; 
            set;
        }

        public wndBasketOrder(Core core, BasketOrder order)
        {
            InitializeComponent();
         
            // LoadBasket and SaveBasket both dereference BasketOrder, so a null order is rejected
            // up front.
            if (order == null)
            {
                throw new ArgumentNullException();
            }
            BasketOrder = order;
            _core = core;

            // The default view is shared with any other binding to the same collection, so the
            // sort added here affects those bindings too.
            var view = CollectionViewSource.GetDefaultView(_core.Broker.CurrentBroker.AllowedSymbols);
            view.SortDescriptions.Add(new System.ComponentModel.SortDescription());
            lstInstruments.ItemsSource = view;

            _sell = new ObservableCollection<string>();
            _buy = new ObservableCollection<string>();

            lstBuy.ItemsSource = _buy;
            lstSell.ItemsSource = _sell;

            // This call must come after the lists are created and bound, because it clears and
            // refills them.
            LoadBasket(order);

            // In demo stock mode this runs after LoadBasket, so the loaded amount is replaced by 1
            // share.
            if ( _core.Broker.IsDemo && Core.GlobalCore.Broker.IsStock )
                UpdateUIDemo(_core.Broker.CurrentBroker);
        }

        /// <summary>
        /// Adds every selected instrument to the buy list without checking for duplicates, so
        /// adding a symbol twice shows it twice.
        /// </summary>
        private void BtnBuyAdd_OnClick(object sender, RoutedEventArgs e)
        {
            if (lstInstruments.SelectedItems == null)
            {
                return;
            }

            foreach (var symbol in lstInstruments.SelectedItems)
            {
                _buy.Add(symbol.ToString());
            }
        }

        private void BtnBuyRemove_OnClick(object sender, RoutedEventArgs e)
        {
            if (lstBuy.SelectedItems == null)
            {
                return;
            }

            // The selection is copied into a list first, because removing items from _buy changes
            // SelectedItems during the loop.
            var remove = lstBuy.SelectedItems.OfType<String>().ToList();
            foreach (var symbol in remove)
            {
                _buy.Remove(symbol);
            }
        }

        private void BtnSellRemove_OnClick(object sender, RoutedEventArgs e)
        {
            if (lstSell.SelectedItems == null)
            {
                return;
            }

            var remove = lstSell.SelectedItems.OfType<String>().ToList();
            foreach (var symbol in remove)
            {
                _sell.Remove(symbol);
            }
        }

        private void BtnSellAdd_OnClick(object sender, RoutedEventArgs e)
        {
            if (lstInstruments.SelectedItems == null)
            {
                return;
            }

            foreach (var symbol in lstInstruments.SelectedItems)
            {
                _sell.Add(symbol.ToString());
            }
        }

        private void Cancel_OnClick(object sender, RoutedEventArgs e)
        {
            // Closes the dialog without writing anything into BasketOrder.
            this.DialogResult = false;
        }

        private void Ok_OnClick(object sender, RoutedEventArgs e)
        {
            // The controls are disabled before SaveBasket reads them and the dialog closes with a
            // true result.
            container.IsEnabled = false;
            SaveBasket();
            this.DialogResult = true;
        }

        /// <summary>
        /// Delete removes the selected buy symbols, just as the remove button does; other keys pass
        /// through.
        /// </summary>
        private void LstBuy_OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != System.Windows.Input.Key.Delete)
            {
                return;
            }
            if (lstBuy.SelectedItems == null)
            {
                return;
            }

            var remove = lstBuy.SelectedItems.OfType<String>().ToList();
            foreach (var symbol in remove)
            {
                _buy.Remove(symbol);
            }
        }

        private void LstSell_OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != System.Windows.Input.Key.Delete)
            {
                return;
            }
            if (lstSell.SelectedItems == null)
            {
                return;
            }

            var remove = lstSell.SelectedItems.OfType<String>().ToList();
            foreach (var symbol in remove)
            {
                _sell.Remove(symbol);
            }
        }

        /// <summary>
        /// Right copies the selected instruments to the sell list and Left copies them to the buy
        /// list; other keys do nothing.
        /// </summary>
        private void LstInstruments_OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if(lstInstruments.SelectedItems == null)
            {
                return;
            }

            if(e.Key == System.Windows.Input.Key.Right)
            {
                foreach(var symbol in lstInstruments.SelectedItems)
                {
                    _sell.Add(symbol.ToString());
                }
            }

            if (e.Key == System.Windows.Input.Key.Left)
            {
                foreach (var symbol in lstInstruments.SelectedItems)
                {
                    _buy.Add(symbol.ToString());
                }
            }
        }

        private void Save_OnClick(object sender, RoutedEventArgs e)
        {
            // SaveBasket runs first so the follow-up dialogs see the current edits. If the user
            // cancels below, BasketOrder still keeps those edits.
            SaveBasket();

            var saveAsNew = true;
            // A named basket first goes through wndSaveChangesBasket, whose SaveAsNew decides
            // whether wndSaveBasket opens. An unnamed basket always opens wndSaveBasket.
            if (!String.IsNullOrEmpty(BasketOrder.Name))
            {
                var wnd = new wndSaveChangesBasket(BasketOrder, _core);
                var result = wnd.ShowDialog();
                if (result ?? false)
                {
                     saveAsNew = wnd.SaveAsNew;
                }
                else
                {
                    return;
                }
            }

            if (saveAsNew)
            {
                var wndSaveLoad = new wndSaveBasket(BasketOrder, _core);
                wndSaveLoad.ShowDialog();
            }
        }

        private void Load_OnClick(object sender, RoutedEventArgs e)
        {
            var wndSaveLoad = new wndLoadBasket(_core);

            var result = wndSaveLoad.ShowDialog();

            // A null dialog result counts as cancel.
            if (result ?? false)
            {
                LoadBaskets(wndSaveLoad.SelectedBasketCollection);
            }
        }

        /// <summary>
        /// Concatenates the buy and sell lists in basket order and keeps duplicates; for example,
        /// Buy [A,B] and [B,C] give [A,B,B,C]. Amount, stop-loss, take-profit and name are not
        /// copied from any source basket.
        /// </summary>
        BasketOrder MergeBaskets(List<BasketOrder> baskets)
        {
            var buy = new List<string>();
            var sell = new List<string>();
            foreach (var basketOrder in baskets)
            {
                buy.AddRange(basketOrder.Buy);
                sell.AddRange(basketOrder.Sell);
            }

            return new BasketOrder() { Buy = buy, Sell = sell }; ;
        }

        void LoadBaskets(List<BasketOrder> baskets)
        {
            // A single basket loads as it is, with its name and settings. Zero or several baskets
            // go through MergeBaskets, so an empty selection clears both lists.
            if (baskets.Count == 1)
            {
                LoadBasket(baskets[0]);
            }
            else
            {
                LoadBasket(MergeBaskets(baskets));
            }
        }

        void LoadBasket(BasketOrder basket)
        {
            nudAmount.Value = basket.Amount;
            // Both lists are replaced, not appended to.
            _buy.Clear();
            _sell.Clear();

            foreach (var symbol in basket.Buy)
            {
                _buy.Add(symbol);
            }
            foreach (var symbol in basket.Sell)
            {
                _sell.Add(symbol);
            }

            chbxSL.IsChecked = basket.UseSL;
            chbxTP.IsChecked = basket.UseTP;

            // With stop-loss on, a stored value below 0.1 leaves the control unchanged; with it
            // off, the control resets to 10. Take-profit below follows the same rule.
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

            // Only Name is copied onto BasketOrder here; the other fields reach it only when
            // SaveBasket reads the controls.
            BasketOrder.Name = basket.Name;
        }

        /// <summary>
        /// Writes the controls into BasketOrder in place, clearing its lists first so repeated
        /// saves do not append. A null control value leaves the previous field value. SL and TP are
        /// written only while their box is checked, so unchecking keeps the old number.
        /// </summary>
        void SaveBasket()
        {
            BasketOrder.Buy.Clear();
            BasketOrder.Buy.AddRange(_buy);
            BasketOrder.Sell.Clear();
            BasketOrder.Sell.AddRange(_sell);
            if (nudAmount.Value != null)
            {
                BasketOrder.Amount = nudAmount.Value.Value;
            }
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

        void UpdateUIDemo(IBroker broker)
        {
            // Relabels the amount as a share count and sets both the value and the step to 1.
            this.txtBlockAmount.Text =  "Amount (shares)";
            this.nudAmount.Value = 1;
            nudAmount.Increment = 1;
        }




    }
}
