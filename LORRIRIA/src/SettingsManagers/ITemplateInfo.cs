/*
 * Read-only description of a template with name, locked and default flags, plus the tab a new
 * chart opens on.
 */
using System.Diagnostics.CodeAnalysis;

namespace LORRIRIA.SettingsManagers
{
    public interface ITemplateInfo
    {
        string Name { get; }
        bool IsLocked { get; }
        bool IsDefault { get; }
    }

    public enum NewChartOpenedTab
    {
        Forex, Stock, Favorite, Crypto
    }
}
