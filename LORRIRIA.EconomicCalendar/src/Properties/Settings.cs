using System.Configuration;

namespace LORRIRIA.EconomicCalendar.Properties
{
    /// <summary>
    /// Application settings of the calendar service's client.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>
        /// The calendar service; "/eventdate/…" and "/event/{id}/historycsv/…" follow it.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("http://calendar.fxstreet.com")]
        public string CalendarUrl
        {
            get { return (string)this["CalendarUrl"]; }
        }

        /// <summary>
        /// The token service; its reply is the Authorization header of the calendar requests.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("http://token-server.example:8090/GetToken")]
        public string TokenUrl
        {
            get { return (string)this["TokenUrl"]; }
        }
    }
}
