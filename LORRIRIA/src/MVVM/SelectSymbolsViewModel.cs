/*
 * Dialog for choosing Symbol objects from SymbolsViewModel, which keeps separate favourite, stock,
 * crypto and forex lists. Add copies the highlighted symbols, Add all copies the whole list that
 * is currently shown, and Remove and Remove all take them out. There is no count limit here, and
 * every command except Remove all is always enabled. OK and Cancel only set DialogResult.
 */
using System.Collections.ObjectModel;
using System.Linq;
using LORRIRIA.Interfaces;

namespace LORRIRIA.MVVM
{
    public class SelectSymbolsViewModel : DialogViewModel
    {
        private SymbolsViewModel _symbolsViewModel;

        private ObservableCollection<Symbol> _selectedSymbolsCollection;

        public ObservableCollection<Symbol> SelectedSymbolsCollection
        {
            get { return _selectedSymbolsCollection; }
            set
            {
                if (Equals(value, _selectedSymbolsCollection)) return;
                _selectedSymbolsCollection = value;
                OnPropertyChanged();
            }
        }

        #region Commands

        public DelegateCommand AddSymbolCommand { get; set; }
        public DelegateCommand AddAllSymbolsCommand { get; set; }
        public DelegateCommand RemoveSymbolCommand { get; set; }
        public DelegateCommand RemoveAllSymbolsCommand { get; set; }

        public SymbolsViewModel SymbolsViewModel
        {
            get { return _symbolsViewModel; }
            set
            {
                if (_symbolsViewModel == value) return;
                _symbolsViewModel = value;
                OnPropertyChanged();
            }
        }

        public SelectSymbolsViewModel()
        {
            SymbolsViewModel = new SymbolsViewModel();
            SelectedSymbolsCollection = new ObservableCollection<Symbol>();

            // Unlike the broker dialog, this one has no cap of 40.
            AddSymbolCommand = new DelegateCommand(
                AddSymbolOnExecute, o => (true)); 

            AddAllSymbolsCommand = new DelegateCommand(
                AddAllSymbolsOnExecute, o => (true));

            RemoveSymbolCommand = new DelegateCommand(
                       RemoveSymbolOnExecute, o => true);

            RemoveAllSymbolsCommand = new DelegateCommand(
                RemoveAllSymbolsOnExecute, o => SelectedSymbolsCollection.Count > 0);

            OkCommand = new DelegateCommand(
                OkOnExecute, o => (true));
            CancelCommand = new DelegateCommand(
                CancelOnExecute, o => true);
        }

        private void CancelOnExecute(object obj)
        {
            DialogResult = false;
        }

        private void OkOnExecute(object obj)
        {
            DialogResult = true;
        }

        private void RemoveAllSymbolsOnExecute(object obj)
        {
            SelectedSymbolsCollection.Clear();
        }

        private void RemoveSymbolOnExecute(object obj)
        {
            // Only an ObservableCollection of objects is handled. Non-Symbol items in it are
            // skipped.
            var symbols = obj as ObservableCollection<object>;
            if (symbols == null) return;
            foreach (var symbol in symbols.OfType<Symbol>().ToList())
            {
                SelectedSymbolsCollection.Remove(symbol);
            }
        }

        /// <summary>
        /// Copies the whole list that is currently shown. Favourites take precedence over stock,
        /// then crypto, and forex is used when none is selected. Items already present are skipped by
        /// Contains.
        /// </summary>
        private void AddAllSymbolsOnExecute(object obj)
        {
            // Favourites win even when another list is also flagged. Each item is checked against
            // the current selection and then cast to Symbol, which throws for any other type.
            if (SymbolsViewModel.IsFavoriteSelected)
            {
                foreach (object item in SymbolsViewModel.FavoriteSymbols)
                {
                    if (SelectedSymbolsCollection.Contains(item)) continue;
                    SelectedSymbolsCollection.Add((Symbol)item);
                }
            }
            else if (SymbolsViewModel.IsStockSelected)
            {
                foreach (object item in SymbolsViewModel.StockSymbols)
                {
                    if (SelectedSymbolsCollection.Contains(item)) continue;
                    SelectedSymbolsCollection.Add((Symbol)item);
                }
            }
            else
            {
                // With neither favourites nor stock flagged, the crypto list is used if it is
                // flagged; otherwise the forex list is used.
                foreach (object item in SymbolsViewModel.IsCryptoSelected ? SymbolsViewModel.CryptoSymbols : SymbolsViewModel.ForexSymbols)
                {
                    if (SelectedSymbolsCollection.Contains(item)) continue;
                    SelectedSymbolsCollection.Add((Symbol)item);
                }
            }
        }

        private void AddSymbolOnExecute(object obj)
        {
            // Except collects the chosen symbols into its set before it yields anything, so adding
            // inside this loop does not disturb the enumeration.
            foreach (var item in SymbolsViewModel.SelectedSymbols.Except(SelectedSymbolsCollection))
            {
                SelectedSymbolsCollection.Add(item);
            }
        }

        #endregion
    }
}
