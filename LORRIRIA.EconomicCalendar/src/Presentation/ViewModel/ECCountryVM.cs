using LORRIRIA.Interfaces.EconomicCalendar;

namespace LORRIRIA.EconomicCalendar.Presentation.ViewModel
{
    /// <summary>
    /// The VM for <see cref="ECCountry"/>
    /// </summary>
    public class ECCountryVM:ViewModelBase
    {
        public ECCountryVM(ECCountry country)
        {
            ShortName = country.ShortName;
        }

        /// <summary>
        /// The country code; the filter matches events on it.
        /// </summary>
        public string ShortName { get; private set; }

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
        public ECCountryVM Clone()
        {
            return new ECCountryVM(new ECCountry { ShortName = ShortName }) { IsSelected = this.IsSelected };
        }
    }
}
