using System;
using System.Windows;

namespace LORRIRIA.Windows
{
    /// <summary>
    /// Логика взаимодействия для wndSaveChangesBasket.xaml
    /// </summary>
    public partial class wndSaveChangesBasket 
    {
        private readonly BasketOrder _basketSave;
        private readonly Core _core;

        public bool SaveAsNew { get; private set; }
        

        public wndSaveChangesBasket(BasketOrder basketSave, Core core)
        {
            InitializeComponent();

            _basketSave = basketSave;
            _core = core;

            tbxOrderName.Text = basketSave.Name;
        }

        

        /// <summary>
        /// The dialog closes with true only when saving succeeds; if saving fails or throws, it stays
        /// open so the user can retry or cancel.
        /// </summary>
        private void btnOK_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                Result saveResult = _core.SaveBasket(_basketSave);
                if (!saveResult.Status)
                {
                    MessageBox.Show(saveResult.Error, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            DialogResult = true;
        }

        private void btnSaveNew_OnClick(object sender, RoutedEventArgs e)
        {
            // Nothing is saved here; the caller is expected to read SaveAsNew after a true result
            // and do the save itself.
            SaveAsNew = true;
            DialogResult = true;
        }

        private void bntCancel_OnClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
