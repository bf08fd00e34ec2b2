using System.Configuration;
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("LORRIRIA.Tests")]

namespace LORRIRIA.KiBotXignite.Properties
{
    /// <summary>
    /// Application settings of the Kibot history feed.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>
        /// Address that registers the client; {0} is the user, {1} the password. The reply
        /// starts with "1:" or "CREATED" when the login is taken.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("")]
        public string KiBotClientCreationFormat
        {
            get { return (string)this["KiBotClientCreationFormat"]; }
        }

        /// <summary>
        /// Address of a history download; {0} is the symbol, {1} the KiBotPeriodicity interval,
        /// {2} the number of days back, {3} "bars" for the regular session or "ebars" with pre-
        /// and post-market. The reply is CSV, one bar a line.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("")]
        public string KiBotDownloadFormat
        {
            get { return (string)this["KiBotDownloadFormat"]; }
        }

        /// <summary>
        /// Writes every history reply to Logs\KiBotXignite.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("False")]
        public bool LogHistory
        {
            get { return (bool)this["LogHistory"]; }
        }
    }
}
