/*
 * Hosts the WPF application. It logs startup and exit and starts analytics tagged with the given
 * user name. Unhandled exceptions from the UI dispatcher and from the app domain are sent to one
 * crash path: a fatal log entry, analytics stopped, and a modal crash window shown.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Threading;

using LORRIRIA.Helpers;

using NLog;

namespace LORRIRIA
{
    internal class App : Application
    {
        private static Logger _logger = LogManager.GetCurrentClassLogger();

        public App( string username )
        {
            AnalyticHelper.Start();
            AnalyticHelper.SetInstallationInfo( username );

            // Dispatcher exceptions arise on this application's UI thread, while the domain
            // handler sees exceptions from any thread that reach the domain.
            DispatcherUnhandledException += OnDispatcherUnhandledException;
            AppDomain.CurrentDomain.UnhandledException += CurrentDomainOnUnhandledException;
            
            _logger.Info( "============= APPLICATION STARTED =============" );
            _logger.Info( Assembly.GetExecutingAssembly( ).GetName( ).FullName );

            // Program passes the main window to Run, so closing that window ends Run and leads to
            // OnExit.
            ShutdownMode = ShutdownMode.OnMainWindowClose;
        }

        private void OnDispatcherUnhandledException( object sender, DispatcherUnhandledExceptionEventArgs e )
        {
            // A NullReferenceException on a dispatcher whose thread name starts with "Web" ends
            // the handler early, so nothing is logged, analytics keep running and no crash window
            // appears.
            if ( e.Dispatcher.Thread.Name != null 
                && e.Exception is NullReferenceException 
                && e.Dispatcher.Thread.Name.StartsWith( "Web" ) )
            {
                return;
            }
            AnalyticHelper.Stop();

            _logger.Fatal( "DISPATCHER UNHANDLED EXCEPTION: " + e.Exception );
            
            var window = new wndApplicationCrash();
            window.ShowDialog();
        }

        private void CurrentDomainOnUnhandledException( object sender, UnhandledExceptionEventArgs e )
        {
            _logger.Fatal( "DOMAIN UNHANDLED EXCEPTION: " + e.ExceptionObject );

            AnalyticHelper.Stop();

            var window = new wndApplicationCrash();
            window.ShowDialog();
        }

        protected override void OnExit( ExitEventArgs e )
        {
            // Stop is reached here on normal exit as well as from either crash handler, so it can
            // be called more than once in one run.
            AnalyticHelper.Stop();
            
            base.OnExit( e );

            _logger.Info( "============= APPLICATION EXIT =============" );
        }
    }
}
