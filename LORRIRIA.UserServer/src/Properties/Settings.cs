using System.Configuration;

namespace LORRIRIA.UserServer.Properties
{
    /// <summary>
    /// Application settings of the user server client.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>
        /// The build's set; UserServer skips the update check for one value of it.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("0")]
        public int Set
        {
            get { return (int)this["Set"]; }
        }
    }
}
