/*
 * Persists user-scoped application settings as one small XML file per settings group, stored under
 * the user's Documents folder. The settings runtime calls GetPropertyValues to load and
 * SetPropertyValues to save. Both resolve the file from the "GroupName" entry in the settings
 * context. Loading first builds default values and then overlays whatever the file holds, so a
 * missing or unreadable file yields defaults. Saving rewrites the whole file from the current
 * values.
 */
using System;
using System.Collections.Specialized;
using System.Configuration;
using System.IO;
using System.Text;
using System.Xml;

using Logger = NLog.Logger;
using LogManager = NLog.LogManager;

namespace LORRIRIA.GlobalSettings
{
    public class LocalSettingsProvider : SettingsProvider
    {
        #region Class Member Declarations

        /// <summary>
        /// For example, this resolves to &lt;Documents&gt;\Ultimate Charting\Settings. DocumentRoot
        /// is a const, so it is already available while this static field initializes.
        /// </summary>
        private static readonly string SettingsDirectory = Path.Combine(UltimateChartSettings.MyDocumentFolder, DocumentRoot);
        static Logger Logger = LogManager.GetCurrentClassLogger();
        static readonly string GroupName = "GroupName";
        private const string DocumentRoot = "Settings";

        #endregion

        #region SettingsProvider Overrides

        public override void Initialize(string name, NameValueCollection config)
        {
            // The provider is always registered under its class name, whatever name the
            // configuration passes.
            base.Initialize(typeof(LocalSettingsProvider).Name, config);
        }

        public override SettingsPropertyValueCollection GetPropertyValues(SettingsContext context, SettingsPropertyCollection collection)
        {
            SettingsPropertyValueCollection values = new SettingsPropertyValueCollection();
            foreach (SettingsProperty prop in collection)
            {
                SettingsPropertyValue value = new SettingsPropertyValue(prop);
                // Freshly created values are marked clean so that loading does not by itself count
                // as a change to save.
                value.IsDirty = false;

                values.Add(value);
            }

            // This runs outside the try, so a context without "GroupName" throws to the caller
            // instead of being logged.
            string fileName = GetSettingsFileName(context);
            if (!File.Exists(fileName))
                return values;

            try
            {
                using (XmlTextReader reader = new XmlTextReader(fileName) { XmlResolver = null })
                {
                    reader.ReadStartElement(DocumentRoot);
                    // The reader moves forward only, so stored elements are matched in the order
                    // of the property collection. An element whose name does not match the current
                    // property is left for later properties to test.
                    foreach (SettingsPropertyValue value in values)
                    {
                        if (IsUserScoped(value.Property) && reader.IsStartElement(value.Name))
                        {
                            reader.ReadStartElement(value.Name);
                            if (reader.HasValue)
                            {
                                // The stored text becomes the serialized form, and
                                // SettingsPropertyValue deserializes it into the property type
                                // when the value is read.
                                value.SerializedValue = reader.ReadContentAsObject();
                                reader.ReadEndElement();
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any parse error leaves the values read so far, plus defaults for the rest.
                Logger.ErrorException("Failed while reading settings values", e);
            }

            return values;
        }

        public override void SetPropertyValues(SettingsContext context, SettingsPropertyValueCollection collection)
        {
            // The file is overwritten each time, and its directory must already exist.
            using (XmlTextWriter writer = new XmlTextWriter(GetSettingsFileName(context), Encoding.UTF8) { Formatting = Formatting.Indented })
            {
                writer.WriteStartDocument();
                writer.WriteStartElement(DocumentRoot);

                foreach (SettingsPropertyValue value in collection)
                {
                    if (IsUserScoped(value.Property))
                    {
                        // Only string-serialized, non-blank values are written. Omitted properties
                        // fall back to defaults on the next load.
                        string text = value.SerializedValue as string;
                        if (!String.IsNullOrWhiteSpace(text))
                        {
                            writer.WriteStartElement(value.Name);
                            writer.WriteValue(text);
                            writer.WriteEndElement();
                        }
                    }
                }

                writer.WriteEndElement();
                writer.WriteEndDocument();
            }
        }

        #endregion

        #region Class Helper Methods

        public override string ApplicationName { get; set; }
        private static string GetSettingsFileName(SettingsContext context)
        {
            // Callers must supply the group name through the settings context, for example group
            // "Chart" maps to Chart.settings.
            if(!context.ContainsKey(GroupName))
                throw new NotSupportedException();

            return Path.Combine(SettingsDirectory, (string) context[GroupName] + ".settings");
        }


        private static bool IsUserScoped(SettingsProperty property)
        {
            // Application-scoped properties are never read or written by this provider.
            return property.Attributes.ContainsKey(typeof(UserScopedSettingAttribute));
        }
        #endregion
    }
}
