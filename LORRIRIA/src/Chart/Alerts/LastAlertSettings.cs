/*
 * Plain property bag of alert settings: frequency, trigger, optional expiry date, email recipients
 * and sound set, with boolean flags for expiry, email and sound use.
 */
using System.Collections.Generic;
using LORRIRIA.Chart.SoundManager;
using EmailItemViewModel = LORRIRIA.EconomicCalendar.Presentation.ViewModel.EmailSelectableVM;

namespace LORRIRIA.Chart.Alerts
{
    public class LastAlertSettings
    {
        public Frequency? Frequency { get; set; }

        public System.DateTime? ExpiryDate { get; set; }

        public Trigger Trigger { get; set; }

        public List<EmailItemViewModel> Emails { set; get; }

        public bool UseEmail { get; set; }

        public bool HasExpiryDate { get; set; }

        public SoundSet SoundSet { set; get; }

        public bool UseSound { set; get; }
    }
}
