/*
 * Shows the baskets returned by the core in a list, lets the user delete one after confirming, and
 * hands several picked baskets back to the caller. The constructor fills an observable collection
 * bound to the list, so adding or removing an item updates the view at once. Load copies the
 * selection into SelectedBasketCollection and closes the dialog with a true result, so the caller
 * should read that list only after ShowDialog returns true.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace LORRIRIA.Windows
{
    /// <summary>
    /// Interaction logic for wndLoadBasket.xaml
    /// </summary>
    public partial class wndLoadBasket : Window
    {
        private readonly Core _core;
        private readonly ObservableCollection<BasketOrder> _baskets;

        /// <summary>
        /// Empty until Load is clicked, then holds the selected baskets in selection order.
        /// </summary>
        public List<BasketOrder> SelectedBasketCollection { get; private set; }

        public wndLoadBasket(Core core)
        {
            InitializeComponent();
            _core = core;
            _baskets = new ObservableCollection<BasketOrder>();
            SelectedBasketCollection = new List<BasketOrder>();
            lstBaskets.ItemsSource = _baskets;
            LoadBaskets();
        }

        private void LoadBaskets()
        {
            foreach (var basket in _core.LoadBasket())
            {
                _baskets.Add(basket);
            }
        }

        private void Load_OnClick(object sender, RoutedEventArgs e)
        {
            SelectedBasketCollection.Clear();
            foreach (var basket in lstBaskets.SelectedItems)
            {
                // The "as" cast gives null for any item that is not a BasketOrder.
                SelectedBasketCollection.Add(basket as BasketOrder);
            }
            DialogResult = true;
        }


        private void Delete_OnClick(object sender, RoutedEventArgs e)
        {
            // With several rows selected, SelectedItem is the first one, so only that basket is
            // deleted.
            var basket = lstBaskets.SelectedItem as BasketOrder;
            if (basket == null) return;

            if (MessageBox.Show(string.Format("Delete Basket '{0}'", lstBaskets.SelectedItem), "Delete",
               MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                _core.DeleteBasket(basket);
                // Removing the basket from the bound collection drops its row from the list
                // without a reload.
                _baskets.Remove(basket);
            }
        }

        private void LstBaskets_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Both buttons share one rule: something must be selected and its text form must be
            // non-empty.
            btnDelete.IsEnabled = btnLoad.IsEnabled = lstBaskets.SelectedItem != null &&
                                                  !string.IsNullOrEmpty(lstBaskets.SelectedItem.ToString());
        }
    }
}
