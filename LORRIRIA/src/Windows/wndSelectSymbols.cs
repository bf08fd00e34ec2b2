using System.ComponentModel;
using System.Windows;
using LORRIRIA.MVVM;

namespace LORRIRIA.Windows
{
    /// <summary>
    /// Interaction logic for wndSelectSymbols.xaml
    /// </summary>
    public partial class wndSelectSymbols : Window
    {
        /// <summary>
        /// Symbol picker window over SelectSymbolsViewModel; the lists hand their selections to the
        /// view model.
        /// </summary>
        public wndSelectSymbols()
        {
            InitializeComponent();
            var viewModel = (SelectSymbolsViewModel)DataContext;
            viewModel.SymbolsViewModel.SelectedForexSymbols = lstForex.SelectedItems;
            viewModel.SymbolsViewModel.SelectedStockSymbols = lstStock.SelectedItems;
            viewModel.SymbolsViewModel.SelectedCryptoSymbols = lstCrypto.SelectedItems;
            viewModel.SymbolsViewModel.SelectedFavoriteSymbols = lstFavorite.SelectedItems;
            viewModel.PropertyChanged += ViewModelOnPropertyChanged;
        }

        /// <summary>
        /// The window closes when the view model sets its DialogResult.
        /// </summary>
        private void ViewModelOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "DialogResult")
                DialogResult = ((DialogViewModel)sender).DialogResult;
        }
    }
}
