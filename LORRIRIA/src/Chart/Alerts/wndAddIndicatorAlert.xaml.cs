using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace LORRIRIA.Chart.Alerts
{
  using Indicators;

  /// <summary>
  /// Interaction logic for wndAddIndicatorAlert.xaml
  /// </summary>
  public partial class wndAddIndicatorAlert : Window
  {

    private readonly Core _core;

    public wndAddIndicatorAlert()
    {
      _core = Core.GlobalCore;
      InitializeComponent();
    }

    /// <summary>
    /// A plain click on a row toggles its selection without clearing the others, and focuses the
    /// grid first.
    /// </summary>
    private void AccountRowClick_OnHandler(object sender, MouseButtonEventArgs e) {
      if (!(sender is DataGridRow) || Keyboard.Modifiers != ModifierKeys.None)
        return;
      DependencyObject item = VisualTreeHelper.GetParent((DataGridRow)sender);
      // Walk up the visual tree until the owning DataGrid is found, or until the root gives null.
      while (!(item is DataGrid) && item != null)
        item = VisualTreeHelper.GetParent(item);
      var dataGridControl = item as DataGrid;
      if (dataGridControl != null
          && !dataGridControl.IsFocused)
        dataGridControl.Focus();
      ((DataGridRow)sender).IsSelected = !((DataGridRow)sender).IsSelected;
      // Mark the click handled so the grid's own selection logic does not undo the toggle.
      e.Handled = true;
    }

    /// <summary>
    /// The window closes with the view model's DialogResult once the view model sets one.
    /// </summary>
    private void WndAddAlert_OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      AlertWindowHelper.CloseOnDialogResult(this, e.NewValue);
    }

    /// <summary>
    /// "Open order..." and "Close positions..." set the alert's trading action.
    /// </summary>
    private void TradingAction_OnClick(object sender, RoutedEventArgs e)
    {
      AlertWindowHelper.EditTradingAction(this, sender == btnCloseAction);
    }

    private void Accounts_OnLoaded(object sender, RoutedEventArgs e)
    {
      AlertWindowHelper.SelectAccounts((DataGrid)sender);
    }
  }
}
