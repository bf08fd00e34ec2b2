/*
 * Hosts the stock scanner view as a child window and passes each window call (state loading and
 * saving, closing, parent dragging) straight to its DataContext, cast to IViewActionsConsumer.
 */
using System.Windows.Controls;
using LORRIRIA.MwiWindows;
using LORRIRIA.Views;

namespace LORRIRIA.StockScanner.Views
{
    /// <summary>
    /// Interaction logic for ucStockScanners.xaml
    /// </summary>
    public partial class ucStockScanners : UserControl, IMwiChildContent
    {
        /// <summary>
        /// View for the stock scanner list; its behaviour is in StockScannersVM.
        /// </summary>
        public ucStockScanners()
        {
            InitializeComponent();
        }

        #region IMwiChildContent

        public MwiChild ParentWindow { get; set; }

        private IViewActionsConsumer ViewModel
        {
            // DataContext must be an IViewActionsConsumer before any member below is called;
            // otherwise the cast or the forwarded call throws.
            get { return (IViewActionsConsumer)DataContext; }
        }

        public void LoadState(object state)
        {
            ViewModel.LoadState(state);
        }

        public object SaveState()
        {
            return ViewModel.SaveState();
        }

        public bool OnClosing()
        {
            return ViewModel.OnClosing();
        }

        public void OnParentDragging(bool isDragging)
        {
            ViewModel.OnParentDragging(isDragging);
        }

        #endregion
    }
}
