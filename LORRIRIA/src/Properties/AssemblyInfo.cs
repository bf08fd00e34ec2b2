using System.Reflection;
using LORRIRIA.GlobalSettings;

// The program's version is the product version the settings hold: the title shows it, the login
// sends it, and saved charts and scanners are stamped with it.
[assembly: AssemblyVersion(UltimateChartSettings.Version)]
