/*
 * Validates the log file paths given on the command line: the Report switch and the path inside a
 * LOGFILE= special MUP mode. IsParsingSuccessful runs the format check before the location check,
 * and && skips the location check once the format check fails. Each check stops at the first bad
 * path after storing its localized message in _errorMessage, which GenerateMessageOnError returns.
 * A path that is absent from the switches passes both checks.
 */
using System;
using System.Linq;

using IO = System.IO;

using Installer.Core.Resources.Languages;
using Installer.Utilities.CommandLineArgsParser.ArgsParserSwitches;

namespace Installer.Utilities.CommandLineArgsParser.ArgsParserCustomChecker.Checkers
{
    public class LogFileCustomChecker : ICustomParserChecker
    {
        #region Fields

        private readonly Switches _switches;

        /// <summary>
        /// Holds the message of the check that last failed.
        /// </summary>
        private string _errorMessage = string.Empty;

        #endregion

        #region Constructors

        public LogFileCustomChecker(Switches switches)
        {
            _switches = switches ?? throw new ArgumentNullException(nameof(switches));
        }

        #endregion

        #region Implementation of ICustomParserChecker

        public bool IsParsingSuccessful()
        {
            return CheckAdditionalLogFilePathsFormat() && CheckAdditionalLogFilePathsLocation();
        }

        public string GenerateMessageOnError()
        {
            return _errorMessage;
        }

        private static bool IsLogFileFormatValid(string filePath)
        {
            // The comparison is ordinal and case-sensitive: report.log passes, report.LOG and
            // report.txt.bak fail.
            return IO.Path.GetExtension(filePath).Equals(".log", StringComparison.Ordinal) ||
                   IO.Path.GetExtension(filePath).Equals(".txt", StringComparison.Ordinal);
        }

        private static bool IsLogFileLocationSafe(string filePath)
        {
            // A null directory for the path as given, such as for a root path or null input,
            // rejects it before GetFullPath runs.
            var logFileDir = IO.Path.GetDirectoryName(filePath);

            if (logFileDir == null)
            {
                return false;
            }

            // A relative path is resolved against the current directory, so the folder checks
            // compare absolute paths.
            logFileDir = IO.Path.GetDirectoryName(IO.Path.GetFullPath(filePath));

            if (logFileDir == null)
            {
                return false;
            }

            // Rejected if the directory lies under a folder from the first list (prefix match, any
            // case) or is exactly a folder from the second list; subfolders of the second list
            // pass.
            return !Core.Constants.UnsafeSpecialFoldersWithSubFolders.Any(f =>
                       logFileDir.StartsWith(Environment.GetFolderPath(f), StringComparison.OrdinalIgnoreCase)) &&
                   !Core.Constants.UnsafeSpecialFolders.Any(f =>
                       logFileDir.Equals(Environment.GetFolderPath(f), StringComparison.OrdinalIgnoreCase));
        }

        private bool CheckAdditionalLogFilePathsFormat()
        {
            var errorMessage = Lang.CommandLineParser_LogFilePathInvalidFormatError;

            if (_switches.Report != null && !IsLogFileFormatValid(_switches.Report))
            {
                _errorMessage = errorMessage;
                return false;
            }

            if (GetAdditionalMupLogFilePath(_switches.SpecialMupMode) is { } mupLogFilePath &&
                !IsLogFileFormatValid(mupLogFilePath))
            {
                _errorMessage = errorMessage;
                return false;
            }

            return true;
        }

        private bool CheckAdditionalLogFilePathsLocation()
        {
            var errorMessage = Lang.CommandLineParser_LogFilePathInvalidLocationError;

            if (_switches.Report != null && !IsLogFileLocationSafe(_switches.Report))
            {
                _errorMessage = errorMessage;
                return false;
            }

            if (GetAdditionalMupLogFilePath(_switches.SpecialMupMode) is { } mupLogFilePath &&
                !IsLogFileLocationSafe(mupLogFilePath))
            {
                _errorMessage = errorMessage;
                return false;
            }

            return true;
        }

        private static string GetAdditionalMupLogFilePath(string specialModeStr)
        {
            // Only modes beginning with LOGFILE, in any case, carry a path; other modes return
            // null and skip both checks.
            if (specialModeStr?.StartsWith("LOGFILE", StringComparison.OrdinalIgnoreCase) == true)
            {
                var logFilePathOption = specialModeStr.Split('=');
                // Example: LOGFILE="c:\logs\a.log" splits into two parts and yields c:\logs\a.log
                // once the quotes are removed; only the text between the first and second '=' is
                // used.
                if (logFilePathOption.Length >= 2)
                {
                    // Remove "\" and Microsoft-powered UAC hack: /SMU "LOGFILE=c:\foo\" (pay attention to trailing "\" and quotes).
                    return logFilePathOption[1].Replace("\"", string.Empty, StringComparison.Ordinal);
                }
            }

            return null;
        }

        #endregion
    }
}
