using System;
using System.Reflection;
using NLog;

namespace LORRIRIA.Helpers
{
    /// <summary>
    /// Usage analytics: a session from Start to Stop, the installation it runs on and the features
    /// used in it. The analytics service is not part of this program and can't be reached from it,
    /// so what would be sent is written to the program's log instead.
    /// </summary>
    public static class AnalyticHelper
    {
        private static readonly Logger Logger = LogManager.GetLogger("Analytics");
        private static readonly object Locker = new object();
        private static bool _started;

        public static void Start()
        {
            lock (Locker)
            {
                if (_started)
                    return;
                _started = true;
            }
            Logger.Info("Session started");
        }

        public static void SetInstallationInfo(string user)
        {
            Logger.Info("Installation: user {0}, version {1}, OS {2}, CLR {3}", user,
                        Assembly.GetExecutingAssembly().GetName().Version, Environment.OSVersion, Environment.Version);
        }

        /// <summary>
        /// Features are counted only within a session.
        /// </summary>
        public static void TrackFeature(EFeatureGroup group, string feature)
        {
            lock (Locker)
            {
                if (!_started)
                    return;
            }
            Logger.Info("Feature used: {0} / {1}", group, feature);
        }

        /// <summary>
        /// Ends the session; a second call does nothing.
        /// </summary>
        public static void Stop()
        {
            lock (Locker)
            {
                if (!_started)
                    return;
                _started = false;
            }
            Logger.Info("Session stopped");
        }
    }
}
