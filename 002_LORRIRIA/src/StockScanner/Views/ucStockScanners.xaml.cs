using System.Windows.Controls;

namespace LORRIRIA.StockScanner.Views
{
    /// <summary>
    /// Interaction logic for ucStockScanners.xaml
    /// </summary>
    public partial class ucStockScanners : UserControl
    {
        /// <summary>
        /// View for the stock scanner list; its behaviour is in StockScannersVM.
        /// </summary>
        public ucStockScanners()
        {
            InitializeComponent();
        }
    }
}
