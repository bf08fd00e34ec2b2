using System;
using System.Collections.Generic;

namespace LORRIRIA.Interfaces.EconomicCalendar
{
  /// <summary>How the user is told about an Economic Calendar trade. </summary>
  [Serializable]
  public class ECEconomicEventAlertSettings
  {
    /// <summary>Constructor used for serialization. </summary>
    public ECEconomicEventAlertSettings()
    {
      Emails = new List<string>();
    }

    /// <summary>Gets or sets the e-mail addresses alerts are sent to. </summary>
    public List<string> Emails { get; set; }

    /// <summary>Gets or sets value that tells us whether alerts are sent by e-mail. </summary>
    public bool SendEmails { get; set; }

    /// <summary>Gets or sets value that tells us whether alerts pop up. </summary>
    public bool ShowAlertPopUp { get; set; }

    /// <summary>Gets or sets value that tells us whether an alert pops up before the event. </summary>
    public bool ShowAlertPopUpBeforeEvent { get; set; }
  }
}
