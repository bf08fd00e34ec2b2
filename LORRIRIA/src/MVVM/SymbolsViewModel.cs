/*
 * Builds the symbol picker's four filtered lists (forex, stock, crypto, favorites) and tracks
 * which of them is the active tab. The constructor copies symbol lists from GlobalCore into
 * collection views that all share one search filter. SearchCommand stores the typed text,
 * refreshes every view against it and resets each list's selected index to the first row. Three
 * tab flags stand for stock, favorite and crypto, and forex is active when none is set. Every flag
 * change writes the active tab back to GlobalCore.GeneralSettingsManager, and the constructor
 * reads it from there to restore the tab.
 */
using System.Windows.Data;
using static LORRIRIA.Core;
using LORRIRIA.Interfaces;
using LORRIRIA.SettingsManagers;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;

namespace LORRIRIA.MVVM
{
    public class SymbolsViewModel : ViewModelBase
    {
        private ICollectionView _forexSymbols;
        private ICollectionView _stockSymbols;
        private ICollectionView _cryptoSymbols;
        private ICollectionView _favoriteSymbols;
        private bool _isStockSelected;
        private bool _isFavoriteSelected;
        private bool _isCryptoSelected;
        /// <summary>
        /// Search text read by the shared filter; it stays null until the first search, so every
        /// symbol passes until then.
        /// </summary>
        private string _lastSymbolSearch;
        private ICommand _searchCommand;
        private int _selectedStockIndex;
        private int _selectedForexIndex;
        private int _selectedCryptoIndex;
        private int _selectedFavoriteIndex;
        public ICommand SearchCommand
        {
            get { return _searchCommand; }
            set
            {
                // Skips the change notification when the same command instance is assigned again.
                if (Equals(_searchCommand, value))
                    return;
                _searchCommand = value;
                OnPropertyChanged(nameof(SearchCommand));
            }
        }

        public bool IsStockSelected
        {
            get { return _isStockSelected; }
            set
            {
                if (_isStockSelected != value)
                {
                    _isStockSelected = value;
                    // The field is already updated here, so SetSelectedTab sees the new value. The
                    // tab is saved on every change, including a change to false, so clearing the
                    // last flag saves Forex.
                    SetSelectedTab(IsCryptoSelected, IsStockSelected, IsFavoriteSelected);
                    OnPropertyChanged(nameof(IsStockSelected));
                }
            }
        }

        public bool IsFavoriteSelected
        {
            get { return _isFavoriteSelected; }
            set
            {
                if (_isFavoriteSelected != value)
                {
                    _isFavoriteSelected = value;
                    SetSelectedTab(IsCryptoSelected, IsStockSelected, IsFavoriteSelected);
                    OnPropertyChanged(nameof(IsFavoriteSelected));
                }
            }
        }

        public bool IsCryptoSelected
        {
            get { return _isCryptoSelected; }
            set
            {
                if (_isCryptoSelected != value)
                {
                    _isCryptoSelected = value;
                    SetSelectedTab(IsCryptoSelected, IsStockSelected, IsFavoriteSelected);
                    OnPropertyChanged(nameof(IsCryptoSelected));
                }
            }
        }


        public ICollectionView StockSymbols
        {
            get { return _stockSymbols; }
            set
            {
                // Equals guards keep a reassignment of the same view from raising a redundant
                // notification.
                if (Equals(value, _stockSymbols))
                    return;
                _stockSymbols = value;
                OnPropertyChanged(nameof(StockSymbols));
            }
        }

        public ICollectionView ForexSymbols
        {
            get { return _forexSymbols; }
            set
            {
                if (Equals(value, _forexSymbols))
                    return;
                _forexSymbols = value;
                OnPropertyChanged(nameof(ForexSymbols));
            }
        }

        public ICollectionView CryptoSymbols
        {
            get { return _cryptoSymbols; }
            set
            {
                if (Equals(value, _cryptoSymbols))
                    return;
                _cryptoSymbols = value;
                OnPropertyChanged(nameof(CryptoSymbols));
            }
        }

        public ICollectionView FavoriteSymbols
        {
            get { return _favoriteSymbols; }
            set
            {
                if (Equals(value, _favoriteSymbols))
                    return;
                _favoriteSymbols = value;
                OnPropertyChanged(nameof(FavoriteSymbols));
            }
        }


        public IEnumerable<Symbol> AllSymbols
        {
            // Enumerating a collection view yields only the items that pass its filter, so this
            // holds the symbols matching the current search. Favorites are not included.
            get { return StockSymbols.OfType<Symbol>().Concat(ForexSymbols.OfType<Symbol>()).Concat(CryptoSymbols.OfType<Symbol>()); }
        }


        /// <summary>
        /// Assigned from outside, for example by the view's multi-selection; SelectedSymbols reads
        /// these lists, so they must be set before it is read.
        /// </summary>
        public IList SelectedStockSymbols
        {
            get;
            set;
        }

        public IList SelectedForexSymbols
        {
            get;
            set;
        }

        public IList SelectedCryptoSymbols
        {
            get;
            set;
        }

        public IList SelectedFavoriteSymbols
        {
            get;
            set;
        }

        public bool IsStockHasSymbols
        {
            // Counts the filtered items, so a search that matches nothing in this list makes it
            // false.
            get { return StockSymbols.OfType<Symbol>().Count() > 0; }
        }

        public bool IsForexHasSymbols
        {
            get { return ForexSymbols.OfType<Symbol>().Count() > 0; }
        }

        public bool IsCryptoHasSymbols
        {
            get { return CryptoSymbols.OfType<Symbol>().Count() > 0; }
        }

        /// <summary>
        /// Forex has no flag of its own; it counts as selected whenever the other three flags are
        /// all false.
        /// </summary>
        public bool IsForexSelected { get { return !IsStockSelected && !IsFavoriteSelected && !IsCryptoSelected; } }

        public List<Symbol> SelectedSymbols
        {
            get
            {
                // Flags are checked in the order stock, favorite, crypto. If several are true, the
                // earlier one in this order decides which selection is returned.
                if (IsStockSelected)
                {
                    return SelectedStockSymbols.OfType<Symbol>().ToList();
                }
                if (IsFavoriteSelected)
                {
                    return SelectedFavoriteSymbols.OfType<Symbol>().ToList();
                }
                if (IsCryptoSelected)
                {
                    return SelectedCryptoSymbols.OfType<Symbol>().ToList();
                }
                return SelectedForexSymbols.OfType<Symbol>().ToList();
            }
        }

        #region Selected Indexes

        public int SelectedStockIndex
        {
            get
            {
                return _selectedStockIndex;
            }

            set
            {
                if (value == _selectedStockIndex) return;
                _selectedStockIndex = value;
                OnPropertyChanged(nameof(SelectedStockIndex));
            }
        }

        public int SelectedForexIndex
        {
            get
            {
                return _selectedForexIndex;
            }

            set
            {
                if (value == _selectedForexIndex) return;
                _selectedForexIndex = value;
                OnPropertyChanged(nameof(SelectedForexIndex));
            }
        }

        public int SelectedCryptoIndex
        {
            get
            {
                return _selectedCryptoIndex;
            }

            set
            {
                if (value == _selectedCryptoIndex) return;
                _selectedCryptoIndex = value;
                OnPropertyChanged(nameof(SelectedCryptoIndex));
            }
        }

        public int SelectedFavoriteIndex
        {
            get
            {
                return _selectedFavoriteIndex;
            }

            set
            {
                if (value == _selectedFavoriteIndex) return;
                _selectedFavoriteIndex = value;
                OnPropertyChanged(nameof(SelectedFavoriteIndex));
            }
        }

        #endregion

        public SymbolsViewModel()
        {
            SearchCommand = new DelegateCommand(SearchExecute, SearchCanExecute);

            // Except removes every symbol also found in MainSubSymbols and drops duplicates. For
            // example, main {A, B, C} and sub {C} leave {A, B}. ToList hands the view a copy, so
            // later changes to the source lists do not reach it.
            ForexSymbols = CollectionViewSource.GetDefaultView(GlobalCore.DataManager.MainSymbols.Except(GlobalCore.DataManager.MainSubSymbols).ToList());
            ForexSymbols.SortDescriptions.Add(new SortDescription());
            // All four views use the same predicate, so a single search narrows every tab at once.
            ForexSymbols.Filter = SymbolStockFilterPredicate;

            StockSymbols = CollectionViewSource.GetDefaultView(GlobalCore.DataManager.AdditionalSymbols.ToList());
            StockSymbols.SortDescriptions.Add(new SortDescription());
            StockSymbols.Filter = SymbolStockFilterPredicate;

            FavoriteSymbols = CollectionViewSource.GetDefaultView(GlobalCore.Favorite.ToList());
            FavoriteSymbols.SortDescriptions.Add(new SortDescription());
            FavoriteSymbols.Filter = SymbolStockFilterPredicate;

            CryptoSymbols = CollectionViewSource.GetDefaultView(GlobalCore.DataManager.MainSubSymbols.ToList());
            CryptoSymbols.SortDescriptions.Add(new SortDescription());
            CryptoSymbols.Filter = SymbolStockFilterPredicate;
            // Restores the saved tab. Forex needs no flag, and setting a flag here triggers
            // SetSelectedTab, which writes the same value back.
            switch (GlobalCore.GeneralSettingsManager.DefaultNewChartLastOpenedTab)
            {
                case NewChartOpenedTab.Forex:
                    break;
                case NewChartOpenedTab.Stock:
                    IsStockSelected = true;
                    break;
                case NewChartOpenedTab.Favorite:
                    IsFavoriteSelected = true;
                    break;
                case NewChartOpenedTab.Crypto:
                    IsCryptoSelected = true;
                    break;
            }
        }

        private bool SymbolStockFilterPredicate(object o)
        {
            // Non-Symbol items are always hidden. A blank or whitespace-only search shows
            // everything; any other text is matched against the symbol's name and company.
            var symbol = o as Symbol;
            if (symbol == null)
                return false;
            if (string.IsNullOrWhiteSpace(_lastSymbolSearch))
                return true;
            if (Symbol.PartialSymbolMatchByNameAndCompany(_lastSymbolSearch, symbol))
                return true;
            return false;
        }

        private void SearchExecute(object o)
        {
            // The parameter is cast directly, so a non-string argument throws here. A null
            // argument clears the search, because the filter treats null as blank.
            _lastSymbolSearch = (string)o;
            // Refresh reapplies the filter with the new text; without it the views would keep the
            // old results.
            StockSymbols.Refresh();
            ForexSymbols.Refresh();
            CryptoSymbols.Refresh();
            FavoriteSymbols.Refresh();
            // Resets every list to its first row after filtering, since old indexes may no longer
            // point at the same symbol.
            SelectedForexIndex = 0;
            SelectedStockIndex = 0;
            SelectedCryptoIndex = 0;
            SelectedFavoriteIndex = 0;
        }

        private bool SearchCanExecute(object o)
        {
            return true;
        }

        /// <summary>
        /// Callers pass all three current flag values. Crypto outranks stock, which outranks
        /// favorite, so with crypto and stock both true the saved tab is Crypto.
        /// </summary>
        private void SetSelectedTab(bool crypto, bool stock, bool favorite)
        {
            NewChartOpenedTab lastOpenedTab = NewChartOpenedTab.Forex;
            if (crypto)
                lastOpenedTab = NewChartOpenedTab.Crypto;
            else if (stock)
                lastOpenedTab = NewChartOpenedTab.Stock;
            else if (favorite)
                lastOpenedTab = NewChartOpenedTab.Favorite;
            GlobalCore.GeneralSettingsManager.DefaultNewChartLastOpenedTab = lastOpenedTab;
        }

    }
}
