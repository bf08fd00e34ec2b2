using System;
using System.IO;
using LORRIRIA.Helper;
using NLog;

namespace LORRIRIA.SettingsManagers
{
    /// <summary>
    /// Keeps how many automatic Fibonacci tools a chart draws, in one XML file in the settings
    /// folder; Settings holds the defaults until LoadSettings runs.
    /// </summary>
    public class AutoFibAmountSettingsManager : ISettingsManager
    {
        /// <summary>
        /// Logger для программы
        /// </summary>
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Файл для настроек
        /// </summary>
        private const String SettingsFileName = @"AutoFibAmount.set";

        /// <summary>
        /// Полное имя файла с настройками
        /// </summary>
        private readonly String _settingsFullFileName;

        public AutoFibAmountSettings Settings { get; private set; }

        /// <summary>
        /// Базовый контсруктор для "Менеджера" настроек
        /// </summary>
        /// <param name="settings">Путь к папке с настроками приложения</param>
        public AutoFibAmountSettingsManager(String settings)
        {
            _settingsFullFileName = Path.Combine(settings, SettingsFileName);
            Settings = new AutoFibAmountSettings();
        }

        /// <summary>
        /// Загрузка настроек с диска; a missing or unreadable file gives the defaults.
        /// </summary>
        public void LoadSettings()
        {
            AutoFibAmountSettings settings = null;
            if (File.Exists(_settingsFullFileName))
            {
                try
                {
                    settings = SerializerHelper.XmlDeserialize<AutoFibAmountSettings>(File.ReadAllText(_settingsFullFileName));
                }
                catch (Exception e)
                {
                    Logger.ErrorException(null, e);
                }
            }
            Settings = settings ?? new AutoFibAmountSettings();
        }

        /// <summary>
        /// Сохранение настроек на диск
        /// </summary>
        public void SaveSettings()
        {
            try
            {
                File.WriteAllText(_settingsFullFileName, SerializerHelper.XmlSerialize(Settings));
            }
            catch (Exception e)
            {
                Logger.ErrorException(null, e);
            }
        }
    }

    /// <summary>
    /// Serialized form; Amount is the number of automatic Fibonacci tools, one by default.
    /// </summary>
    [Serializable]
    public class AutoFibAmountSettings
    {
        public int Amount { get; set; }

        public AutoFibAmountSettings()
        {
            Amount = 1;
        }
    }
}
