/*
 * Holds one event category for a selectable list: its display name, its enum value and a selection
 * flag, each raising a change notification only when the value differs.
 */
using System.Windows;
using LORRIRIA.Interfaces.EconomicCalendar;

namespace LORRIRIA.EconomicCalendar.Presentation.ViewModel
{
    /// <summary>
    /// The VM for <see cref="ECEconomicEventCategory"/>
    /// </summary>
    public class ECEconomicEventCategoryVM:ViewModelBase
    {
        private string _categoryName { get; set; }
        /// <summary>
        /// The category name
        /// </summary>
        public string CategoryName
        {
            get { return _categoryName; }
            set
            {
                // Strings compare by value here, so assigning an equal string raises no
                // notification.
                if (_categoryName != value)
                {
                    _categoryName = value;
                    OnPropertyChanged("CategoryName");
                }
            }
        }

        private ECEconomicEventCategory _category { get; set; }
        /// <summary>
        /// Category
        /// </summary>
        public ECEconomicEventCategory Category
        {
            get { return _category; }
            set
            {
                if (_category != value)
                {
                    _category = value;
                    OnPropertyChanged("Category");
                }
            }
        }

        private bool _isSelected { get; set; }
        /// <summary>
        /// Is Selected
        /// </summary>
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    OnPropertyChanged("IsSelected");
                }
            }
        }


        /// <summary>
        /// Clone this object
        /// </summary>
        /// <returns></returns>
        public ECEconomicEventCategoryVM Clone()
        {
            // Copies the three values into a new instance, so ticking the copy leaves the original
            // unchanged; a cloned list can be edited and discarded without touching the source.
            return new ECEconomicEventCategoryVM()
                {
                    IsSelected = this.IsSelected,
                    CategoryName = this.CategoryName,
                    Category = this.Category
                };
        }
    }
}
