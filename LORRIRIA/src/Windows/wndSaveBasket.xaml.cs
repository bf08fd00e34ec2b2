/*
 * Lets the user name a basket and save it to disk through Core. The save button checks the typed
 * name, stores it on the passed basket and calls Core.SaveBasket. The dialog result tells the
 * caller whether a save happened.
 */
using System;
using System.IO;
using System.Windows;

namespace LORRIRIA.Windows
{
    public partial class wndSaveBasket : Window
    {
        #region Fields

        private readonly BasketOrder _basketSave;

        private readonly Core _core;

        #endregion

        #region Constructor(s)

        /// <summary>
        /// basketSave is the caller's own object, so a successful save leaves its Name changed to
        /// the typed text.
        /// </summary>
        public wndSaveBasket(BasketOrder basketSave, Core core)
        {
            InitializeComponent();
            _basketSave = basketSave;
            _core = core;
        }

        #endregion

        #region Events

        private void BtnCancel_OnClick(object sender, RoutedEventArgs e)
        {
            // When the window was opened with ShowDialog, setting DialogResult closes it, and
            // false tells the caller nothing was saved.
            DialogResult = false;
        }

        private void BtnSave_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // The checks run in order: forbidden file-name characters, then an empty name,
                // then an existing file. The first check that fails shows a message and keeps the
                // dialog open.
                if (!string.IsNullOrEmpty(txtName.Text) && txtName.Text.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
                {
                    MessageBox.Show("A name can't contain special characters: \\/:*?\"<>|", "Info", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }

                if (string.IsNullOrEmpty(txtName.Text))
                {
                    MessageBox.Show("Basket name can't be empty.", "Info", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }

                // The path is the baskets directory plus name and extension, so a name "Tech" is
                // looked up as Tech followed by Core.BasketsExtension in that directory.
                if (File.Exists(Path.Combine(Core.BasketsDirectory, txtName.Text + Core.BasketsExtension)))
                {
                    MessageBox.Show("Basket with same name already exist.", "Info", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }

                // The name is set on the caller's basket before saving and put back when the save
                // fails.
                var oldName = _basketSave.Name;
                _basketSave.Name = txtName.Text;
                var saveResult = _core.SaveBasket(_basketSave);
                if (!saveResult.Status)
                {
                    _basketSave.Name = oldName;
                    MessageBox.Show(saveResult.Error, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
            }
            catch (Exception ex)
            {
                // Any exception from the checks or the save is shown and the dialog stays open, so
                // the user can change the name and retry.
                MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            // Only reached after a successful save, so the dialog closes with a true result.
            DialogResult = true;
        }

        #endregion
    }
}
