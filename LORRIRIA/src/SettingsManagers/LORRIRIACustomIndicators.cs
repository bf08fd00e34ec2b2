using System;
using System.Collections.Generic;
using LORRIRIA.Classes;

namespace LORRIRIA.SettingsManagers
{
    /// <summary>
    /// A saved custom indicator set (.cind): its indicators, its name, the password that locks it
    /// (null when unlocked) and whether the chart shows the indicators' values.
    /// </summary>
    [Serializable]
    public class LORRIRIACustomIndicators
    {
        public List<IndicatorEx> Indicators { get; set; }

        public string Name { get; set; }

        public string Password { get; set; }

        public bool ShowValues { get; set; }

        public LORRIRIACustomIndicators()
        {
            Indicators = new List<IndicatorEx>();
        }
    }
}
