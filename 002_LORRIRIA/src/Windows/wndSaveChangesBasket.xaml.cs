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
        /// The dialog always closes with true, even when saving fails or throws, so callers cannot
        /// tell from DialogResult whether the save happened.
        /// </summary>
        private void btnOK_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                Result saveResult = _core.SaveBasket(_basketSave);
                if (!saveResult.Status)
                {
                    MessageBox.Show(saveResult.Error, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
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
