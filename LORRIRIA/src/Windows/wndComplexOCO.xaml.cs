using System.Linq;
using System.Windows;
using LORRIRIA.Interfaces;

namespace LORRIRIA.Windows
{
    /// <summary>
    /// Joins two or more placed pending orders, not yet in a group, into one OCO group: when one
    /// of them fills, the OCO manager deletes the others.
    /// </summary>
    public partial class wndComplexOCO : Window
    {
        private readonly Core _core;

        public wndComplexOCO(Core core)
        {
            InitializeComponent();
            _core = core;
            dgOrders.ItemsSource = _core.OCOManager.GetAvailableOrders();
        }

        private void BtnCreate_OnClick(object sender, RoutedEventArgs e)
        {
            var orders = dgOrders.SelectedItems.Cast<Order>().ToList();
            if (orders.Count < 2)
            {
                MessageBox.Show(this, "Select two or more orders.", "Info", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            var id = _core.OCOManager.CreateOCO(txtTitle.Text, orders);
            if (string.IsNullOrEmpty(id))
            {
                MessageBox.Show(this, "The OCO group can't be created.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            DialogResult = true;
        }
    }
}
