/*
 * Contract for an object that loads and saves its settings on request.
 */
namespace LORRIRIA.SettingsManagers
{
    public interface ISettingsManager
    {
        void LoadSettings();
        void SaveSettings();
    }
}
