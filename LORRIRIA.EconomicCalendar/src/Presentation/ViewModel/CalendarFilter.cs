/*
 * Holds the user's country, category and volatility choices for the economic calendar and turns
 * them into a filtered event list. The public constructor wraps the given countries and each
 * category enum value in selectable view-model items. DoFilter then reads their IsSelected flags
 * and VolatilityFilter to narrow a list of events. The four select and unselect commands switch
 * IsSelected on every item of one collection, and Clone builds an independent copy so one instance
 * can be edited while another stays applied.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using LORRIRIA.EconomicCalendar.Presentation.ViewModel.Command;
using LORRIRIA.Interfaces.EconomicCalendar;

namespace LORRIRIA.EconomicCalendar.Presentation.ViewModel
{
    /// <summary>
    /// The VM fr filterinG
    /// </summary>
    public class CalendarFilter : ViewModelBase
    {
        #region Fields

        /// <summary>
        /// Holds the minimum volatility that DoFilter keeps, compared by its integer value; until
        /// it is set it holds the enum's zero value.
        /// </summary>
        private ECEventVolatilityFilter _volatilityFilter;

        private ICommand _selectAllCountriesCommand;
        private ICommand _unSelectAllCountriesCommand;
        private ICommand _selectAllCategoriesCommand;
        private ICommand _unSelectAllCategoriesCommand;

        public ObservableCollection<ECCountryVM> Countries { get; set; }
        public ObservableCollection<ECEconomicEventCategoryVM> Categories { get; set; }

        public ECEventVolatilityFilter VolatilityFilter
        {
            get { return _volatilityFilter; }
            set
            {
                // Assigning the current value raises no PropertyChanged.
                if (_volatilityFilter != value)
                {
                    _volatilityFilter = value;
                    OnPropertyChanged("VolatilityFilter");
                }
            }
        }
        #endregion Fields

        #region Constructor

        /// <summary>
        /// Each country is wrapped in a new ECCountryVM. Categories are always built from the full
        /// enum, whatever countries are passed in.
        /// </summary>
        public CalendarFilter(List<ECCountry> countries) : this()
        {
            // A null list leaves Countries empty, so DoFilter finds no selected country and lets
            // every event through that stage.
            if (countries != null)
            {
                foreach (var ecCountry in countries)
                {
                    this.Countries.Add(new ECCountryVM(ecCountry));
                }
            }

            // Each category item gets its display name from the value's DescriptionAttribute, or
            // the enum name if it has none.
            foreach (var category in Enum.GetValues(typeof(ECEconomicEventCategory)))
            {
                Categories.Add(
                    new ECEconomicEventCategoryVM()
                        {
                            CategoryName = GetEnumDescription(
                                (ECEconomicEventCategory) category),
                            Category = (ECEconomicEventCategory) category
                        });
            }
        }

        /// <summary>
        /// Private so Clone can fill empty collections without building the enum categories twice.
        /// </summary>
        private CalendarFilter()
        {
            Countries = new ObservableCollection<ECCountryVM>();
            Categories = new ObservableCollection<ECEconomicEventCategoryVM>();

            // The commands are created here, not in the public constructor, so a clone also gets
            // commands that act on its own collections.
            SelectAllCountriesCommand = new DelegateCommand(SelectAllCountries);
            UnSelectAllCountriesCommand = new DelegateCommand(UnSelectAllCountries);

            SelectAllCategoriesCommand = new DelegateCommand(SelectAllCategories);
            UnSelectAllCategoriesCommand = new DelegateCommand(UnSelectAllCategories);
        }

        #endregion Constructor

        #region Public methods

        /// <summary>
        /// Applies the filters in order country, then category, then volatility. An empty country
        /// or category selection means "all", but the volatility threshold is always applied.
        /// </summary>
        public List<ECEconomicEvent> DoFilter(List<ECEconomicEvent> events)
        {
            var result = new List<ECEconomicEvent>();

            // Selection is read at call time, so changing IsSelected later does not alter a list
            // that was already returned.
            var selectedCountries = Countries.Where(d => d.IsSelected).ToList();

            if (selectedCountries.Count == 0)
            {
                // events must not be null; ToList copies it, so the returned list never shares
                // storage with the caller's list.
                result = events.ToList();
            }
            else
            {
                // The ShortName comparison uses string ==, which is ordinal and case-sensitive, so
                // names must match exactly.
                foreach (var ecEvent in events)
                {
                    // Countries are matched by ShortName, so an event whose Country is null would
                    // throw here.
                    if (
                        selectedCountries.FirstOrDefault(d => d.ShortName == ecEvent.Country.ShortName) !=
                        null)
                    {
                        result.Add(ecEvent);
                    }
                }
            }

            var categoryResult = new List<ECEconomicEvent>();

            var selectedCategories = Categories.Where(d => d.IsSelected).ToList();

            // With no category selected, the country result passes to the volatility stage
            // unchanged.
            if (selectedCategories.Count > 0)
            {
                foreach (var ecEvent in result)
                {
                    if (
                        selectedCategories.FirstOrDefault(d => d.Category == ecEvent.Category) !=
                        null)
                    {
                        categoryResult.Add(ecEvent);
                    }
                }

                result = categoryResult.ToList();
            }

            // The category list is reused for the volatility pass. Clearing it first is needed
            // because it may still hold the category results.
            categoryResult.Clear();
            // For example, if VolatilityFilter has the integer value 1, events whose Volatility is
            // 0 are dropped and those at 1 or 2 are kept.
            foreach (var ecEvent in result)
            {
                // This relies on the enum order: only events at or above the chosen volatility are
                // kept.
                if ((int)ecEvent.Volatility >= (int)this.VolatilityFilter)
                {
                    categoryResult.Add(ecEvent);
                }
            }
            // The caller gets a fresh list, separate from the working list used above.
            result = categoryResult.ToList();
            
            return result;
        }

        /// <summary>
        /// Deep-copies the selection items so edits on the clone do not affect this filter. The
        /// private constructor keeps the clone from adding a second set of categories.
        /// </summary>
        public CalendarFilter Clone()
        {
            // The clone starts with empty collections and its own commands, so only the copied
            // items below fill it.
            var clone = new CalendarFilter();

            foreach (var ecCountryVm in Countries)
            {
                clone.Countries.Add(ecCountryVm.Clone());
            }

            foreach (var ecCountryVm in Categories)
            {
                clone.Categories.Add(ecCountryVm.Clone());
            }

            // The threshold is an enum, so the clone holds its own value and later changes on
            // either side stay separate.
            clone.VolatilityFilter = VolatilityFilter;
            
            return clone;
        }

        private static string GetEnumDescription(Enum value)
        {
            // The field is looked up by the value's name; a numeric value with no named field
            // would leave fi null. Values taken from Enum.GetValues always have a field.
            var fi = value.GetType().GetField(value.ToString());

            var attributes = (DescriptionAttribute[])fi.GetCustomAttributes(
                typeof(DescriptionAttribute), false);

            if (attributes != null && attributes.Length > 0)
                return attributes[0].Description;
            else
                return value.ToString();
        }

        /// <summary>
        /// The command argument is ignored. Changing IsSelected only affects the next DoFilter
        /// call; the list already shown stays as it is.
        /// </summary>
        private void SelectAllCountries(object o)
        {
            foreach (var ecCountryVm in Countries)
            {
                ecCountryVm.IsSelected = true;
            }
        }

        /// <summary>
        /// After this runs, no country is selected, which DoFilter treats as all countries.
        /// </summary>
        private void UnSelectAllCountries(object o)
        {
            foreach (var ecCountryVm in Countries)
            {
                ecCountryVm.IsSelected = false;
            }
        }

        private void SelectAllCategories(object o)
        {
            foreach (var ecCountryVm in Categories)
            {
                ecCountryVm.IsSelected = true;
            }
        }

        /// <summary>
        /// After this runs, no category is selected, so the category stage lets every event
        /// through.
        /// </summary>
        private void UnSelectAllCategories(object o)
        {
            foreach (var ecCountryVm in Categories)
            {
                ecCountryVm.IsSelected = false;
            }
        }

        #endregion Public methods



        #region Properties

        public ICommand SelectAllCountriesCommand
        {
            get { return _selectAllCountriesCommand; }
            set
            {
                // The command properties are assigned once in the private constructor; assigning
                // an equal command raises no notification.
                if (Equals(value, _selectAllCountriesCommand)) return;
                _selectAllCountriesCommand = value;
                OnPropertyChanged("SelectAllCountriesCommand");
            }
        }

        public ICommand UnSelectAllCountriesCommand
        {
            get { return _unSelectAllCountriesCommand; }
            set
            {
                if (Equals(value, _unSelectAllCountriesCommand)) return;
                _unSelectAllCountriesCommand = value;
                OnPropertyChanged("UnSelectAllCountriesCommand");
            }
        }

        public ICommand SelectAllCategoriesCommand
        {
            get { return _selectAllCategoriesCommand; }
            set
            {
                if (Equals(value, _selectAllCategoriesCommand)) return;
                _selectAllCategoriesCommand = value;
                OnPropertyChanged("SelectAllCategoriesCommand");
            }
        }

        public ICommand UnSelectAllCategoriesCommand
        {
            get { return _unSelectAllCategoriesCommand; }
            set
            {
                if (Equals(value, _unSelectAllCategoriesCommand)) return;
                _unSelectAllCategoriesCommand = value;
                OnPropertyChanged("UnSelectAllCategoriesCommand");
            }
        }
        #endregion

    }
}
