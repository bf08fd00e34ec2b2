/*
 * A dialog filled from an order and its current trailing description. OK copies the controls into
 * four result properties and closes with true.
 */
using System.Windows;
using LORRIRIA.Interfaces;

namespace LORRIRIA.Trading
{
    /// <summary>
    /// Edits the trailing of an order's stop-loss and take-profit. A side whose level is not set
    /// (0) cannot trail; the caller reads the chosen types and margins after OK.
    /// </summary>
    public partial class wndEditTrailing : Window
    {
        public wndEditTrailing(TrailingDescription description, Order order)
        {
            InitializeComponent();
            txtOrder.Text = string.Format("#{0} {1} {2}", order.Ticket, order.Side, order.Symbol);
            cbxStopTrailingType.SelectedItem = description.SLTrailingType;
            cbxLimitTrailingType.SelectedItem = description.TPTrailingType;
            nudStopTrailingPips.Value = description.SLMgn;
            nudLimitTrailingPips.Value = description.TPMgn;
            // Each side's type box and margin box are enabled together. BtnOK_OnClick reads the
            // type box's IsEnabled, so this flag also decides the result, not only the look.
            cbxStopTrailingType.IsEnabled = nudStopTrailingPips.IsEnabled = order.SL != 0;
            cbxLimitTrailingType.IsEnabled = nudLimitTrailingPips.IsEnabled = order.TP != 0;
        }

        /// <summary>
        /// These four keep their default values unless OK was pressed, so read them only after
        /// ShowDialog returned true.
        /// </summary>
        public ETrailingType SLSelectedTrailingType { get; private set; }

        public ETrailingType TPSelectedTrailingType { get; private set; }

        public decimal SLSelectedTrailingMgn { get; private set; }

        public decimal TPSelectedTrailingMgn { get; private set; }

        private void BtnOK_OnClick(object sender, RoutedEventArgs e)
        {
            // A disabled or empty type box gives None, whatever type was preselected from the
            // description.
            SLSelectedTrailingType = cbxStopTrailingType.IsEnabled && cbxStopTrailingType.SelectedItem != null ? (ETrailingType)cbxStopTrailingType.SelectedItem : ETrailingType.None;
            TPSelectedTrailingType = cbxLimitTrailingType.IsEnabled && cbxLimitTrailingType.SelectedItem != null ? (ETrailingType)cbxLimitTrailingType.SelectedItem : ETrailingType.None;
            // Margins are read even for a disabled side, and an empty numeric box gives 0.
            SLSelectedTrailingMgn = nudStopTrailingPips.Value ?? 0;
            TPSelectedTrailingMgn = nudLimitTrailingPips.Value ?? 0;
            DialogResult = true;
        }
    }
}
