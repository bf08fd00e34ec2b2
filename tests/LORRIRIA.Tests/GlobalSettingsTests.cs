/*
 * Checks that LocalSettingsProvider stores a group of user settings in a file named after the
 * group, under a folder made for the test. It reads the file back, treats blank values as absent,
 * and refuses a context without a group name.
 */
using System.Configuration;
using System.IO;
using LORRIRIA.GlobalSettings;
using NUnit.Framework;

namespace LORRIRIA.Tests
{
    [TestFixture]
    public class GlobalSettingsTests
    {
        static SettingsProperty UserProperty(string name)
        {
            // User-scoped string property with "none" as default, so unsaved or blank values are
            // recognizable.
            var property = new SettingsProperty(name)
            {
                PropertyType = typeof(string),
                SerializeAs = SettingsSerializeAs.String,
                DefaultValue = "none"
            };
            property.Attributes.Add(typeof(UserScopedSettingAttribute), new UserScopedSettingAttribute());
            return property;
        }

        [Test]
        public void LocalSettingsProvider_WritesAGroupFileAndReadsItBack()
        {
            // A random temporary folder keeps the test away from the user's real documents and
            // from earlier runs.
            UltimateChartSettings.MyDocumentFolder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            string settingsFolder = Path.Combine(UltimateChartSettings.MyDocumentFolder, UltimateChartSettings.MainSettingsFolder);
            Directory.CreateDirectory(settingsFolder);
            var provider = new LocalSettingsProvider();
            // GroupName selects the file: "Chart" is stored as Chart.settings.
            var context = new SettingsContext { { "GroupName", "Chart" } };
            var properties = new SettingsPropertyCollection { UserProperty("Theme"), UserProperty("Empty") };

            var values = provider.GetPropertyValues(context, properties);
            Assert.AreEqual("none", values["Theme"].PropertyValue, "no file yet: defaults");
            values["Theme"].PropertyValue = "Dark";
            values["Empty"].PropertyValue = " ";
            provider.SetPropertyValues(context, values);

            Assert.IsTrue(File.Exists(Path.Combine(settingsFolder, "Chart.settings")));
            var read = provider.GetPropertyValues(context, properties);
            Assert.AreEqual("Dark", read["Theme"].PropertyValue);
            Assert.AreEqual("none", read["Empty"].PropertyValue, "a blank value is not written and loads as the default");

            // A context with no GroupName entry is refused with NotSupportedException.
            Assert.Throws<System.NotSupportedException>(() => provider.GetPropertyValues(new SettingsContext(), properties));
            Directory.Delete(UltimateChartSettings.MyDocumentFolder, true);
        }
    }
}
