/*
 * Runs the desktop program from start to finish. It takes a named mutex and queues three
 * background cleanup jobs: a machine registry key, old install subfolders, and per-user folders
 * under LocalApplicationData\Microsoft. It then reads the autoLogin switch, shows the license
 * unless auto login is on, and shows the login dialog. After a successful login it wires the data
 * manager, main window and alert manager onto the shared core and runs the App. When Run returns,
 * it shuts the core down and releases the mutex if this process created it.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security;
using System.Threading;
using System.Windows.Threading;

using Microsoft.Win32;

using LORRIRIA.DataManager;
using LORRIRIA.Helpers;

using NLog;

using Core = LORRIRIA.Core;

namespace LORRIRIA
{
    class Program
    {
        private static Logger _logger = LogManager.GetCurrentClassLogger();

        [STAThread]
        static void Main( )
        {

            // The mutex is created with initial ownership, but the createdNew result only decides
            // the release at shutdown, so a second instance still starts.
            bool createdNew;
            Mutex mutex = new Mutex(true, "Ultimate Charting is running", out createdNew);
            // These jobs run on pool threads at the same time as the dialogs below, and each one
            // catches and logs its own failures.
            ThreadPool.UnsafeQueueUserWorkItem(s => RemoveObsoleteRegKeys(), null);

            ThreadPool.UnsafeQueueUserWorkItem( s => RemoveObsoleteSetups( ), null );
            ThreadPool.UnsafeQueueUserWorkItem( s => RemoveObsoleteAppData( ), null );


            // The logger is assigned again here; the field initializer already set it before the
            // cleanup work was queued.
            _logger = LogManager.GetCurrentClassLogger();
            bool autoLogin = false;
            try
            {
                string[] args = Environment.GetCommandLineArgs();

                // A whole argument equal to "autoLogin" in any case matches, for example
                // "AUTOLOGIN", but "-autoLogin" does not.
                autoLogin = args.Length>0 && args.Any(p => p.Equals("autoLogin", StringComparison.InvariantCultureIgnoreCase));
            }
            catch (Exception)
            {

            }

            var core = Core.GlobalCore;

            if (!autoLogin)
            {
                // If the license is declined, the program ends before any login or App is created.
                if (!ShowLicense())
                {
                    return;
                }
            }

            LORRIRIA.Controls.NotResolvedTypes.BlankMethod();
            LORRIRIA.GlobalSettings.UltimateChartSettings.BlankMethod();

            if (autoLogin)
            {
                // This is done only on auto login runs, before the login dialog opens.
                core.TryCopyTurboTrader(true);

            }

            var vm = new LoginViewModel(Dispatcher.CurrentDispatcher, autoLogin);
            var wnd = new LoginView { DataContext = vm };
            // ShowDialog returns a nullable bool, so both null and false end the program here.
            var res = wnd.ShowDialog();
            if (!res.HasValue || !res.Value)
            {
                return;
            }

            // The App is created only after login, so its analytics get the signed-in user.
            var app = new App( vm.User );
            var dm = new DataManager.DataManager(vm.ForexFeed, vm.StockFeed, core);
            // The data manager must be on the core before DataManagersInitialized and before the
            // MainWindow, which is built from the core.
            core.DataManager = dm;
            core.DataManagersInitialized( );
            core.MainWindow = new MainWindow(core);
            core.AlertManager = new Chart.Alerts.AlertManager(core);

            // Run blocks until the main window closes.
            app.Run( core.MainWindow );

            core.ShutDown();

            if (createdNew)
            {
                mutex.ReleaseMutex();
            }
        }

        private static void RemoveObsoleteRegKeys()
        {
            try
            {
                // Passing false means a missing key is not an error, while access failures reach
                // the catch and are logged.
                Registry.LocalMachine.DeleteSubKeyTree("Software\\LORRIRIA", false);
            }
            catch (Exception exc)
            {
                _logger.ErrorException("", exc);
            }
        }

        private static void RemoveObsoleteSetups()
        {
            try
            {
                var asm = Assembly.GetEntryAssembly();
                var fi = new FileInfo( asm.Location );
                // If the entry assembly file was created today, the scan is skipped; otherwise it
                // goes ahead.
                if ( fi.CreationTime.Date == DateTime.Now.Date )
                {
                    return;
                }

                // Only immediate subfolders of the executable's own directory are checked.
                string root = Path.GetDirectoryName( asm.Location );
                string[] paths = Directory.GetDirectories( root );

                foreach ( var item in paths )
                {
                    // Any subfolder holding its own LORRIRIA.exe is deleted as a whole,
                    // recursively.
                    if ( Directory.GetFiles( item ).Select( Path.GetFileName ).Any(f=>"LORRIRIA.exe".Equals(f)) )
                    {
                        Directory.Delete( item, true );
                    }
                }
            }
            catch ( Exception exc )
            {
                _logger.ErrorException( "", exc );
            }
        }

        private static void RemoveObsoleteAppData( )
        {
            try
            {
                string path = Environment.GetFolderPath( Environment.SpecialFolder.LocalApplicationData );
                path = Path.Combine( path, "Microsoft" );
                string[] paths = Directory.GetDirectories( path );
                var dirs = paths.Select(d=>new DirectoryInfo(d)).ToList();
                foreach ( var item in dirs )
                {
                    // The prefix match is case-sensitive.
                    if ( item.Name.StartsWith( "LORRIRIA.exe_Url_" ) )
                    {
                        Directory.Delete( item.FullName, true );
                    }
                }
            }
            catch ( Exception exc )
            {
                // Any failure stops the loop, and folders already deleted stay deleted.
                _logger.ErrorException( "", exc );
            }
        }

        /// <summary>
        /// Returns true when startup may go on: either the license prompt is turned off or the user
        /// accepted it. Ticking DontShowAgain also clears the ShowLicense setting.
        /// </summary>
        static bool ShowLicense( )
        {
            var app = Core.GlobalCore.ApplicationSettingsManager;
            if (!app.ShowLicense)
            {
                return true;
            }
            var wnd = new LORRIRIA.Windows.wndLicense();
            wnd.License = LORRIRIA.Properties.Resources.License;
            var res = wnd.ShowDialog( );
            if ( res == true )
            {
                if ( wnd.DontShowAgain )
                {
                    app.ShowLicense = false;
                }
                return true;
            }
            return false;
        }
    }
}
