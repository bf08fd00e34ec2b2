/*
 * Dialog for building a list of up to about forty broker symbols from the searchable
 * BrokerSymbolsViewModel. Add copies the rows highlighted on the left, Add all copies every row
 * that passes the current search, and both skip symbols already chosen. Remove and Remove all take
 * symbols out again. OK closes with true, and Cancel closes with false.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using LORRIRIA.Interfaces;

namespace LORRIRIA.MVVM
{
    public class SelectBrokerSymbolsViewModel : DialogViewModel
    {
        private BrokerSymbolsViewModel _symbolsViewModel;

        private ObservableCollection<string> _selectedSymbolsCollection;

        public ObservableCollection<string> SelectedSymbolsCollection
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

        public BrokerSymbolsViewModel SymbolsViewModel
        {
            get { return _symbolsViewModel; }
            set
            {
                if (_symbolsViewModel == value) return;
                _symbolsViewModel = value;
                OnPropertyChanged();
            }
        }

        #endregion

        #region Constructor and inits

        public SelectBrokerSymbolsViewModel()
        {
            // Building the inner view model reads the broker's allowed symbols now, so the broker
            // must already be set up.
            SymbolsViewModel = new BrokerSymbolsViewModel();
            SelectedSymbolsCollection = new ObservableCollection<string>();

            // The limit is checked only before a command runs, not per item. With 39 symbols
            // chosen, one Add all can push the count well past 40, and OK stays disabled until
            // removals bring it back under 40.
            AddSymbolCommand = new DelegateCommand(
                AddSymbolOnExecute, o => (SelectedSymbolsCollection != null && SelectedSymbolsCollection.Count < 40));

            AddAllSymbolsCommand = new DelegateCommand(
                AddAllSymbolsOnExecute, o => (SelectedSymbolsCollection != null && SelectedSymbolsCollection.Count < 40));

            RemoveSymbolCommand = new DelegateCommand(
                       RemoveSymbolOnExecute, o => true);

            RemoveAllSymbolsCommand = new DelegateCommand(
                RemoveAllSymbolsOnExecute, o => SelectedSymbolsCollection.Count > 0);

            OkCommand = new DelegateCommand(
                OkOnExecute, o => (SelectedSymbolsCollection != null && SelectedSymbolsCollection.Count < 40));
            CancelCommand = new DelegateCommand(
                CancelOnExecute, o => true);
        }

        #endregion

        #region Private Methods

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
            // The parameter must be an ObservableCollection of objects, such as a list box's
            // selection. Any other type makes this a no-op, and non-string items are skipped.
            var symbols = obj as ObservableCollection<object>;
            if (symbols == null) return;
            foreach (var symbol in symbols.OfType<string>().ToList())
            {
                SelectedSymbolsCollection.Remove(symbol);
            }
        }

        private void AddAllSymbolsOnExecute(object obj)
        {
            // Enumerating the collection view yields only the rows that pass the current search,
            // in sorted order. Except drops symbols already chosen and repeats.
            foreach (var item in SymbolsViewModel.Symbols.OfType<string>().Except(SelectedSymbolsCollection).ToList())
            {
                SelectedSymbolsCollection.Add(item);
            }
        }

        private void AddSymbolOnExecute(object obj)
        {
            // Read as the view left it. Except also drops duplicates in the highlighted rows.
            IEnumerable<string> symbols = SymbolsViewModel.SelectedSymbols.OfType<string>();
            foreach (var item in symbols.Except(SelectedSymbolsCollection))
            {
                SelectedSymbolsCollection.Add(item);
            }
        }

        #endregion
    }
}
