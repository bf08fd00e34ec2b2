/*
 * Presents the current broker's allowed symbols as a sorted, filterable collection view for
 * binding. SearchCommand stores its string parameter as the search text, refreshes the view so the
 * filter re-runs, and moves the selection to the first row. The filter keeps only strings that
 * start with that text, ignoring case, and shows everything when the text is blank.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;
using LORRIRIA.Broker;
using static LORRIRIA.Core;
using LORRIRIA.Interfaces;

namespace LORRIRIA.MVVM
{
    public class BrokerSymbolsViewModel : ViewModelBase
    {
        private ICollectionView _symbols;

        private string _lastSymbolSearch;

        private ICommand _searchCommand;

        public ICommand SearchCommand
        {
            get { return _searchCommand; }
            set
            {
                if (_searchCommand == value) return;
                _searchCommand = value;
                OnPropertyChanged();
            }
        }


        public ICollectionView Symbols
        {
            get
            {
                return _symbols;
            }
            set
            {
                if (Equals(value, _symbols)) return;
                _symbols = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Set from outside and not change-notified. SelectBrokerSymbolsViewModel reads it to find
        /// which rows to add.
        /// </summary>
        public IList SelectedSymbols { get; set; }
        private int _selectedIndex;
        public int SelectedIndex
        {
            get
            {
                return _selectedIndex;
            }
            set
            {
                if (value == _selectedIndex) return;
                _selectedIndex = value;
                OnPropertyChanged();
            }
        }

        public BrokerSymbolsViewModel()
        {
            SearchCommand = new DelegateCommand(SearchExecute, SearchCanExecute);
            // ToList takes a snapshot, so symbols the broker allows later do not appear until a
            // new view model is built.
            Symbols = CollectionViewSource.GetDefaultView(GlobalCore.Broker.CurrentBroker.AllowedSymbols.ToList());

            // A SortDescription with no property name sorts each string by its own value, in
            // ascending order.
            Symbols.SortDescriptions.Add(new SortDescription());
            Symbols.Filter = SymbolStockFilterPredicate;
        }



        /// <summary>
        /// Non-string items are always hidden. For example, the search text "eu" keeps "EURUSD" and
        /// "EurGbp" but drops "GBPEUR".
        /// </summary>
        private bool SymbolStockFilterPredicate(object o)
        {
            var symbol = o as string;
            if (symbol == null) return false;
            return string.IsNullOrWhiteSpace(_lastSymbolSearch) || symbol.StartsWith(_lastSymbolSearch, StringComparison.InvariantCultureIgnoreCase);
        }

        private void SearchExecute(object o)
        {
            // A null parameter clears the search. A parameter that is not a string makes this cast
            // throw.
            _lastSymbolSearch = (string)o;

            Symbols.Refresh();
            // If the index is already 0, the setter returns early and raises no change
            // notification.
            SelectedIndex = 0;
        }

        private bool SearchCanExecute(object o)
        {
            return true;
        }


    }
}
