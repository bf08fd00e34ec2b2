using System.ComponentModel;
using System.Windows;
using LORRIRIA.MVVM;

namespace LORRIRIA.StockScanner.Views
{
    /// <summary>
    /// Edits the script of one scanner symbol (ScannerItemPropertiesVM); closes when the view model
    /// gives its DialogResult.
    /// </summary>
    public partial class ScannerItemPropertiesV : Window
    {
        public ScannerItemPropertiesV()
        {
            InitializeComponent();
            ((DialogViewModel)DataContext).PropertyChanged += ViewModelOnPropertyChanged;
        }

        private void ViewModelOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "DialogResult")
                DialogResult = ((DialogViewModel)sender).DialogResult;
        }
    }
}
