/*
 * Builds the alert-settings dialog state from saved settings and the list of known addresses, then
 * turns the user's choices back into a new settings object. The constructor marks each known
 * address as selected when the saved settings contain it and copies the three flags.
 * ResultSettings reads the selections and flags back out.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using LORRIRIA.Interfaces.EconomicCalendar;

namespace LORRIRIA.EconomicCalendar.Presentation.ViewModel
{
    /// <summary>
    /// The VM for the alers settings
    /// </summary>
    public class ECEconomicEventAlertSettingsVM:ViewModelBase
    {
        #region Constructor

        public ECEconomicEventAlertSettingsVM(ECEconomicEventAlertSettings alertSettings, List<string> emails)
        {
            Emails = new ObservableCollection<EmailSelectableVM>();

            // Matching ignores case under the invariant culture, so a known address written in
            // capitals is ticked when the saved list holds it in lower case. Saved addresses that
            // are not in the known list get no row.
            foreach (var email in emails)
            {
                var exists = alertSettings.Emails.FirstOrDefault(d =>
                                                                 string.Equals(d, email,
                                                                               System.StringComparison.
                                                                                   InvariantCultureIgnoreCase)) != null;
                
                Emails.Add(new EmailSelectableVM() { Email = email, IsSelected = exists});

            }

            // The flags are copied after the rows are built; the dialog edits these copies, not
            // the settings object passed in.
            this.ShowPopUP = alertSettings.ShowAlertPopUp;
            this.SendEmails = alertSettings.SendEmails;
            this.ShowPopUPBeforeEvent = alertSettings.ShowAlertPopUpBeforeEvent;
        }

        #endregion Constructor

        #region Properties

        public ObservableCollection<EmailSelectableVM> Emails { get; set; }

        #region ShowPopUP
       
        private bool _showPopUP { get; set; }
        /// <summary>
        /// Show the pop up
        /// </summary>
        public bool ShowPopUP
        {
            get { return _showPopUP; }
            set
            {
                // The notification is raised only on a real change, as with the other two flags.
                if (_showPopUP != value)
                {
                    _showPopUP = value;
                    OnPropertyChanged("ShowPopUP");
                }
            }
        }
        #endregion ShowPopUP

        #region SendEmails

        private bool _sendEmails { get; set; }
        /// <summary>
        /// Send Emails
        /// </summary>
        public bool SendEmails
        {
            get { return _sendEmails; }
            set
            {
                if (_sendEmails != value)
                {
                    _sendEmails = value;
                    OnPropertyChanged("SendEmails");
                }
            }
        }

        #endregion SendEmails

        #region ShowPopUPBeforeEvent

        private bool _showPopUPBeforeEvent { get; set; }
        /// <summary>
        /// Should we show alerts before the even occurs
        /// </summary>
        public bool ShowPopUPBeforeEvent
        {
            get { return _showPopUPBeforeEvent; }
            set
            {
                if (_showPopUPBeforeEvent != value)
                {
                    _showPopUPBeforeEvent = value;
                    OnPropertyChanged("ShowPopUPBeforeEvent");
                }
            }
        }

        #endregion ShowPopUPBeforeEvent

        #region ResultSettings

        /// <summary>
        /// Get the new settings
        /// </summary>
        public ECEconomicEventAlertSettings ResultSettings
        {
            // Each read builds a fresh object. Addresses appear in the order of the Emails rows,
            // and saved addresses that had no row are dropped, since only ticked rows are copied.
            get
            {
                var result = new ECEconomicEventAlertSettings()
                    {
                        Emails = Emails.Where(d => d.IsSelected).Select(d => d.Email).ToList(),
                        SendEmails = this.SendEmails,
                        ShowAlertPopUp = this.ShowPopUP,
                        ShowAlertPopUpBeforeEvent = this.ShowPopUPBeforeEvent,
                    };

                return result;
            }
        }

        #endregion ResultSettings

        #endregion Properties
    }
}
