/*
 * Binds a grid to the view model's shortcut definitions. A key pressed in the key box becomes the
 * selected action's new shortcut, and the edited set goes to the view model's Apply only when OK
 * is pressed.
 */
using System.Windows;
using System.Windows.Input;
using LORRIRIA.Interfaces;

namespace LORRIRIA.Windows
{
    /// <summary>
    /// Shows the keyboard shortcut of every action and lets the user change them.
    /// </summary>
    public partial class wndKeyboardShortcuts : Window
    {
        private readonly KeyboardShortcutsViewModel _viewModel;

        public wndKeyboardShortcuts()
        {
            InitializeComponent();
            _viewModel = new KeyboardShortcutsViewModel(Core.GlobalCore.ShortCutManager);
            dgShortcuts.ItemsSource = _viewModel.Definitions;
        }

        private void TbKeys_OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Marked handled first so the key never reaches the text box or the window, even when
            // it is ignored below.
            e.Handled = true;
            // With Alt held, WPF reports Key.System and puts the real key in SystemKey; without
            // this step every Alt shortcut would be recorded as System.
            var key = e.Key == Key.System ? e.SystemKey : e.Key;
            var definition = dgShortcuts.SelectedItem as ShortCutDefinition;
            // A lone Ctrl, Shift or Alt press is ignored so the user can hold modifiers before the
            // main key. Keyboard.Modifiers supplies those modifiers when the main key arrives.
            if (definition == null || key == Key.LeftCtrl || key == Key.RightCtrl || key == Key.LeftShift ||
                key == Key.RightShift || key == Key.LeftAlt || key == Key.RightAlt)
                return;

            ShortCutDefinition previousOwner;
            if (!_viewModel.Assign(definition, Keyboard.Modifiers, key, out previousOwner))
            {
                MessageBox.Show(this, "This key can't be used as a shortcut.", "Info", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            // A non-null previousOwner means the keys moved from that action, so two rows changed.
            if (previousOwner != null)
                MessageBox.Show(this, string.Format("The keys were taken from '{0}'.", previousOwner.ActionName), "Info", MessageBoxButton.OK, MessageBoxImage.Information);
            // The grid is redrawn because the view model changed the definitions in place.
            dgShortcuts.Items.Refresh();
        }

        private void BtnReset_OnClick(object sender, RoutedEventArgs e)
        {
            _viewModel.ResetToDefault();
            // ItemsSource is set again after the reset so the grid shows the current Definitions.
            dgShortcuts.ItemsSource = _viewModel.Definitions;
        }

        private void BtnOk_OnClick(object sender, RoutedEventArgs e)
        {
            _viewModel.Apply();
            DialogResult = true;
        }
    }
}
