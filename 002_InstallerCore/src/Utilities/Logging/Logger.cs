using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

using Installer.Core.Models.Logging;

namespace Installer.Core.Utilities.Logging
{
    /// <summary>
    /// Appends time-stamped, levelled lines to every prepared log file. Until
    /// <see cref="PrepareLogger"/> succeeds, messages are not written anywhere.
    /// </summary>
    public static class Logger
    {
        private static readonly object Threadlock = new object();
        private static List<string> _logFilePaths = new List<string>();

        /// <summary>
        /// True once <see cref="PrepareLogger"/> has opened every log file.
        /// </summary>
        public static bool IsLoggerPrepared { get; private set; }

        /// <summary>
        /// Sets the files to log into (the default path when none is given) and checks that each
        /// can be opened for appending; an IOException leaves the logger unprepared.
        /// </summary>
        public static void PrepareLogger(IEnumerable<string> logFilePaths)
        {
            var paths = logFilePaths?.Where(p => !string.IsNullOrWhiteSpace(p)).Distinct(StringComparer.OrdinalIgnoreCase).ToList()
                ?? new List<string>();
            if (paths.Count == 0)
            {
                paths.Add(LoggerHelpers.DefaultLogFilePath);
            }

            lock (Threadlock)
            {
                foreach (var path in paths)
                {
                    File.AppendAllText(path, string.Empty);
                }

                _logFilePaths = paths;
                IsLoggerPrepared = true;
            }
        }

        public static void Message(string message) =>
            Write("INFO", message);

        public static void Warning(string message) =>
            Write("WARNING", message);

        public static void Error(string message) =>
            Write("ERROR", message);

        public static void Exception(Exception ex, string message = null) =>
            Write("EXCEPTION", message == null ? ex?.ToString() : $"{message}{Environment.NewLine}{ex}");

        /// <summary>
        /// Logs a detail of the installation and hands it to the observers of
        /// <see cref="InstallationDetailsLogger"/>. The format is used as it is when no arguments
        /// are given.
        /// </summary>
        public static void LogInstallationDetail(string format, params object[] args)
        {
            var message = args == null || args.Length == 0
                ? format
                : string.Format(CultureInfo.CurrentCulture, format, args);

            Message(message);
            SingletonBase<InstallationDetailsLogger>.Instance.Log(new LoggerMessage(message));
        }

        private static void Write(string level, string message)
        {
            var line = $"{DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture)} [{level}] {message}{Environment.NewLine}";

            lock (Threadlock)
            {
                if (!IsLoggerPrepared)
                {
                    return;
                }

                foreach (var path in _logFilePaths)
                {
                    try
                    {
                        File.AppendAllText(path, line);
                    }
                    catch (IOException)
                    {
                        // A log file that became unavailable doesn't stop logging into the others.
                    }
                }
            }
        }
    }
}
