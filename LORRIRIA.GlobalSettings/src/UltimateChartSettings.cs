/*
 * Holds fixed product identifiers and switch names, plus the per-user documents folder that other
 * settings code builds paths from.
 */
using System;
using System.IO;

namespace LORRIRIA.GlobalSettings
{
    public static class UltimateChartSettings
    {
        public const string Version = "2.1.3.1";
        public const string CompanyName = "LORRIRIA";
        public const string PlatformName = "Ultimate Charting";
        public static string MyDocumentFolder;
        public const string PlatformExecutableAssembly = "LORRIRIA.exe";

        static UltimateChartSettings()
        {
            // For example, this yields <Documents>\Ultimate Charting. It is computed once per
            // process from the user's personal folder.
            MyDocumentFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), PlatformName);
           
        }

        public const string MainSettingsFolder = "Settings";

        /// <summary>
        /// This text serves as the name of a mutex that signals the application is running.
        /// </summary>
        public const string ApplicationIsRunningMutex = "Ultimate Charting is running";
        public const string ShowDeveloperMenu="SHOW_DEVELOPER_MENU";
        public const string ShowOptimizedWorkspaces="SHOW_OPTIMIZE_WORKSPACES";

        public static void BlankMethod()
        {
        }
    }
}
