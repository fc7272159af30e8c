using System.IO;

namespace Installer.Core.Utilities.Logging
{
    /// <summary>
    /// The default log file and the lines that open and close a run in the log.
    /// </summary>
    public static class LoggerHelpers
    {
        /// <summary>
        /// The log file in the user's temporary folder, which always exists.
        /// </summary>
        public static string DefaultLogFilePath => Path.Combine(Path.GetTempPath(), "Installer.log");

        public static void AddMessageWithLoggingStart() =>
            Logger.Message("==================== Logging started ====================");

        public static void AddMessageWithLoggingEnd() =>
            Logger.Message("==================== Logging finished ====================");
    }
}
