using System;
using System.IO;
using LORRIRIA.Helper;
using NLog;

namespace LORRIRIA.SettingsManagers
{
	/// <summary>
	/// Serialized form of the application flags; both default to true, so the licence prompt shows
	/// when no file exists.
	/// </summary>
	[Serializable]
	public class ApplicationSettings
	{
		public bool ShowLicense { get; set; }
		public bool ShowLicenseJune2017 { get; set; }
		public ApplicationSettings()
		{
			ShowLicenseJune2017=true;
		    ShowLicense = true;
		}
	}

    /// <summary>
    /// "Менеджер" для сохранения и загрузки настроек приложения, которые представленны типом <see cref="ApplicationSettings"/>
    /// </summary>
    public class ApplicationSettingsManager : ISettingsManager
    {
        /// <summary>
        /// Logger для программы
        /// </summary>
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Файл для настроек
        /// </summary>
        private const String ScannerFileName = @"ApplicationSettings.set";

        /// <summary>
        /// Полное имя файла с настройками
        /// </summary>
        private readonly String _settingsFullFileName;

		private bool _showLicense;
		public bool ShowLicense
		{
			get { return _showLicense; }
			set
			{
				_showLicense = value;
				// Every assignment writes the file at once, so setting the same value twice also
				// saves twice.
				SaveSettings();
			}
		}

        /// <summary>
        /// Базовый контсруктор для "Менеджера" настроек
        /// </summary>
        /// <param name="settings">Путь к папке с настроками приложения</param>
        public ApplicationSettingsManager(String settings)
        {
            _settingsFullFileName = Path.Combine(settings, ScannerFileName);
        }

        /// <summary>
        /// Загрузка настроек с диска
        /// </summary>
        public void LoadSettings()
        {
            ApplicationSettings savestate;
            try
            {
                  // A missing file throws here and is handled as a load failure: it is logged and
                  // the defaults are used.
                  savestate = SerializerHelper.XmlDeserialize<ApplicationSettings>(File.ReadAllText(_settingsFullFileName));
            }
            catch (Exception e)
            {
                Logger.ErrorException(null, e);
                savestate = new ApplicationSettings();
            }
            if (savestate == null)
            {
                savestate = new ApplicationSettings();
            }
			// Only the newer flag is read; the older ShowLicense value in the file has no effect
			// on the prompt.
			_showLicense = savestate.ShowLicenseJune2017;
        }

        /// <summary>
        /// Сохранение настроек приложения на диск
        /// </summary>
        public void SaveSettings()
        {
            var saveState = new ApplicationSettings();
			saveState.ShowLicense = ShowLicense;
			// Both flags are written with the same value, keeping the older field in step with the
			// one that is read back.
			saveState.ShowLicenseJune2017 = ShowLicense;
			try
            {
                var tmp = SerializerHelper.XmlSerialize(saveState);
                File.WriteAllText(_settingsFullFileName, tmp);
            }
            catch (Exception e)
            {
                Logger.ErrorException(null, e);
            }
        }
    }
}
