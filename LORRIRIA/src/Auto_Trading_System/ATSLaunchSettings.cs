using System.Collections.ObjectModel;
using LORRIRIA.EconomicCalendar.Presentation.ViewModel;

namespace LORRIRIA.Auto_Trading_System
{
    /// <summary>
    /// What a chart does when its trading system opens or closes positions: e-mail the selected
    /// addresses on opening, on closing or both.
    /// </summary>
    public class ATSLaunchSettings
    {
        public bool UseEmail { get; set; }

        public ObservableCollection<EmailSelectableVM> Emails { get; set; }

        public bool SendOnOpen { get; set; }

        public bool SendOnClose { get; set; }

        public ATSLaunchSettings()
        {
            Emails = new ObservableCollection<EmailSelectableVM>();
            SendOnOpen = true;
            SendOnClose = true;
        }
    }
}
