/*
 * Finds the file path that a named NLog file target would write to now. It renders the target's
 * file-name layout against an event stamped with the current time.
 */
using System;
using NLog;
using NLog.Targets;

namespace LORRIRIA {
    public static class NlogHelper {
        public static string GetCurrentLogFile(string targetName) {
            var fileTarget = LogManager.Configuration.FindTargetByName(targetName) as FileTarget;
            if (fileTarget == null) {
                throw new ArgumentException(string.Format("NLog target '{0}' was not found", targetName), targetName);
            }
            // Only the timestamp is set, so time-based layout parts resolve to the present moment.
            var logEventInfo = new LogEventInfo {TimeStamp = DateTime.Now};
            return fileTarget.FileName.Render(logEventInfo);
        }
    }
}
