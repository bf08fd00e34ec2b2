/*
 * A WPF user control that shows one market item, binds to its own properties, and opens buy or
 * sell market-order trade windows through the global Core. The shown item can be replaced through
 * InternalMarketItem or SetMarketItem, which raises PropertyChanged so the bindings refresh. A
 * mouse press on the border raises Captured for whoever hosts the control.
 */
using System;
using System.Linq;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using LORRIRIA.Classes;
using LORRIRIA.Interfaces;

namespace LORRIRIA.Custom_Controls
{
    public partial class ucMarketSymbolWatch : INotifyPropertyChanged
    {
        public event Action Captured;

        /// <summary>
        /// Starts with a placeholder item, so the bindings have data before a host supplies a real
        /// one.
        /// </summary>
        private MarketInfoViewModel _internalMarketItem = new MarketInfoViewModel("USDAUD", 1.0);

        public ucMarketSymbolWatch()
        {
            // The XAML bindings resolve against this control's own properties, such as
            // InternalMarketItem.
            DataContext = this;
            InitializeComponent();
        }
        public MarketInfoViewModel InternalMarketItem
        {
            get { return _internalMarketItem; }

            set
            {
                // Assigning the same instance again is skipped, so no redundant PropertyChanged is
                // raised.
                if (value == _internalMarketItem) return;
                _internalMarketItem = value;
                RaisePropertyChanged("InternalMarketItem");
            }
        }

        public void SetMarketItem(MarketInfoViewModel value)
        {
            InternalMarketItem = value;
        }

        private void Buy_OnClick(object sender, MouseButtonEventArgs e)
        {
            Core core = Core.GlobalCore;
            // The market comes from the clicked Border's Tag, not from InternalMarketItem; if the
            // Tag is not a MarketInfoViewModel, market is null and the click is ignored.
            MarketInfoViewModel market = ((Border) sender).Tag as MarketInfoViewModel;
            if (!core.Broker.CurrentBroker.IsConnected || market == null) return;
            string symbol = market.Symbol;
            // The symbol match ignores case, so "usdaud" is accepted when the broker lists
            // "USDAUD".
            if (!core.Broker.CurrentBroker.AllowedSymbols.Any(p => p.Equals(symbol, StringComparison.InvariantCultureIgnoreCase)))
            {
                MessageBox.Show(core.MainWindow, "Broker doesn't contain symbol " + market.Symbol);
                return;
            }
            // Passes null in the fourth argument, alongside the item's quantity.
            Core.GlobalCore.MainWindow.AddTradeWindow(EOrderType.Market, EOrderSide.Buy, symbol, null, market.Qty);
        }   

        private void Sell_OnClick(object sender, MouseButtonEventArgs e)
        {
            Core core = Core.GlobalCore;
            MarketInfoViewModel market = ((Border) sender).Tag as MarketInfoViewModel;
            if (!core.Broker.CurrentBroker.IsConnected || market == null) return;
            string symbol = market.Symbol;
            if (!core.Broker.CurrentBroker.AllowedSymbols.Any(p => p.Equals(symbol, StringComparison.InvariantCultureIgnoreCase)))
            {
                MessageBox.Show(core.MainWindow, "Broker doesn't contain symbol " + market.Symbol);
                return;
            }
            // Same checks as Buy_OnClick; only the order side differs.
            Core.GlobalCore.MainWindow.AddTradeWindow(EOrderType.Market, EOrderSide.Sell, symbol, null, market.Qty);
        }

        private void Border_MouseDown(object sender, MouseButtonEventArgs e)
        {
            RaiseCaptured();
        }

        private void RaiseCaptured()
        {
            if (Captured != null)
                Captured();
        }
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void RaisePropertyChanged(string propertyName)
        {
            // The handler is copied to a local first, so it cannot become null between the check
            // and the call.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
