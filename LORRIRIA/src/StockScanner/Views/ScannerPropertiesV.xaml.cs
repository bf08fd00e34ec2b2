using System.ComponentModel;
using System.Windows;
using LORRIRIA.MVVM;
using LORRIRIA.StockScanner.ViewModels;

namespace LORRIRIA.StockScanner.Views
{
    /// <summary>
    /// Edits a scanner's name, bars, script and symbols (ScannerPropertiesVM); closes when the view
    /// model gives its DialogResult.
    /// </summary>
    public partial class ScannerPropertiesV : Window
    {
        public ScannerPropertiesV()
        {
            InitializeComponent();
            var vm = (ScannerPropertiesVM)DataContext;
            vm.ShowScriptGuideCommand = new DelegateCommand(o => Core.GlobalCore.MainWindow.OpenTradeScriptManual());
            vm.PropertyChanged += ViewModelOnPropertyChanged;
        }

        private void ViewModelOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "DialogResult")
                DialogResult = ((DialogViewModel)sender).DialogResult;
        }
    }
}
