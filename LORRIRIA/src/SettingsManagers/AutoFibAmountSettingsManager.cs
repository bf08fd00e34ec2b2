using System;

namespace LORRIRIA.SettingsManagers
{
    /// <summary>
    /// Manager of the automatic Fibonacci tools' settings, loaded and saved with the others.
    /// Nothing in the program reads such a setting, so it keeps none and has nothing to load or
    /// save.
    /// </summary>
    public class AutoFibAmountSettingsManager : ISettingsManager
    {
        /// <param name="settings">Путь к папке с настроками приложения</param>
        public AutoFibAmountSettingsManager(String settings)
        {
        }

        public void LoadSettings()
        {
        }

        public void SaveSettings()
        {
        }
    }
}
