/*
 * Pairs an email address with a selection flag for a tickable list; only IsSelected notifies the
 * view, so a later change to Email is not shown by a bound view.
 */
namespace LORRIRIA.EconomicCalendar.Presentation.ViewModel
{
    /// <summary>
    /// The VM for the email selection mechanism
    /// </summary>
    public class EmailSelectableVM:ViewModelBase
    {
        /// <summary>
        /// Email
        /// </summary>
        public string Email { get; set; }

        private bool _isSelected { get; set; }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if(_isSelected!=value)
                {
                    _isSelected = value;
                    OnPropertyChanged("IsSelected");
                }
            }
        }
    }
}
