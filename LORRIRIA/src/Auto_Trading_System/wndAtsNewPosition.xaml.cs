using System;
using System.Windows;

namespace LORRIRIA.Auto_Trading_System
{
    /// <summary>
    /// Edits the order of an alert's open-order action (wndAtsNewPositionViewModel).
    /// </summary>
    public partial class wndAtsNewPosition : Window
    {
        private readonly wndAtsNewPositionViewModel _viewModel = new wndAtsNewPositionViewModel();

        public wndAtsNewPosition(AtsOrder order)
        {
            _viewModel.Order = order;
            DataContext = _viewModel;
            InitializeComponent();
        }

        /// <summary>
        /// The edited order, read after the dialog returns true.
        /// </summary>
        public AtsOrder Order
        {
            get { return _viewModel.Order; }
        }

        private void Ok_OnClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void WndAtsNewPosition_OnClosed(object sender, EventArgs e)
        {
            _viewModel.Closed();
        }
    }
}
