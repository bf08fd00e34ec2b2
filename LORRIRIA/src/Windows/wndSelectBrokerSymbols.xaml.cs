using System.ComponentModel;
using System.Windows;
using LORRIRIA.MVVM;

namespace LORRIRIA.Windows
{
    /// <summary>
    /// Picks broker symbols into the view model's SelectedSymbolsCollection; the window closes
    /// when the view model sets its DialogResult.
    /// </summary>
    public partial class wndSelectBrokerSymbols : Window
    {
        public wndSelectBrokerSymbols()
        {
            InitializeComponent();
            var viewModel = (SelectBrokerSymbolsViewModel)DataContext;
            viewModel.SymbolsViewModel.SelectedSymbols = lstSymbols.SelectedItems;
            viewModel.PropertyChanged += ViewModelOnPropertyChanged;
        }

        private void ViewModelOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "DialogResult")
                DialogResult = ((DialogViewModel)sender).DialogResult;
        }
    }
}
