/*
 * Sets up the logger on the default log file and an optional extra file named on the command line.
 * Those paths are first handed to the log-file security utility, which may also delete the old
 * log. An IOException still counts as success, and other failures are rethrown while the logger is
 * not yet prepared.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Installer.Core.Managers;
using Installer.Core.Utilities;
using Installer.Core.Utilities.Logging;
using Installer.Core.Utilities.Security;
using Installer.Utilities.CommandLineArgsParser;

namespace Installer.Utilities.AppStartupOperationManager.OtherOperations
{
    /// <summary>
    /// Represents the app startup operation that is responsible for preparing the logger.
    /// </summary>
    public class LoggerPreparer : IStartupOperation
    {
        /// <inheritdoc/>
        public bool CanUseLogger =>
            false;

        /// <inheritdoc/>
        public bool ShutdownAfterFailed =>
            true;

        /// <summary>
        /// Built anew on each read; the default path always comes first and the extra path, when
        /// present, second.
        /// </summary>
        private static IEnumerable<string> LogFilePaths
        {
            get
            {
                List<string> paths = new() { LoggerHelpers.DefaultLogFilePath };

                if (AdditionalLogFilePath != null)
                {
                    paths.Add(AdditionalLogFilePath);
                }

                return paths;
            }
        }

        private static string? AdditionalLogFilePath
        {
            get
            {
                if (ArgsParserUtility.Instance.ParsedSwitches?.Report != null)
                {
                    return ArgsParserUtility.Instance.ParsedSwitches?.Report;
                }

                // Without a Report switch, the extra path comes from a special MUP mode value such
                // as LOGFILE="C:\Logs\setup.log", matched case-insensitively. The split keeps the
                // piece between the first and any second '=', with quotes removed, which gives
                // C:\Logs\setup.log. A value without '=' gives null.
                if (ArgsParserUtility.Instance.ParsedSwitches?.SpecialMupMode?.StartsWith("LOGFILE", StringComparison.OrdinalIgnoreCase) != true)
                {
                    return null;
                }

                string[]? logFilePathArray = ArgsParserUtility.Instance.ParsedSwitches?.SpecialMupMode?.Split('=');

                return logFilePathArray?.Length >= 2 ?
                    logFilePathArray[1]?.Replace("\"", string.Empty, StringComparison.Ordinal) : null;
            }
        }

        /// <summary>
        /// Old logs are deleted only when signature verification is explicitly not disabled and no
        /// automatic install mode was given.
        /// </summary>
        private static bool DeleteOldLogFile =>
            ArgsParserUtility.Instance.ParsedSwitches.DisableDigitalSignatureVerification == false
            && ArgsParserUtility.Instance.ParsedSwitches.AutoInstallMode == null;

        /// <inheritdoc/>
        public bool Execute()
        {
            try
            {
                // Securing runs first, so any deletion of the old log happens before the logger is
                // prepared on the same paths.
                LoggerSecurityUtility.SecureFiles(LogFilePaths, DeleteOldLogFile);
                Logger.PrepareLogger(LogFilePaths);

                return true;
            }
            catch (IOException)
            {
                // The application could be launched with log file directory which not exists.
                return true;
            }
            catch (Exception e)
            {
                if (!Logger.IsLoggerPrepared)
                {
                    throw;
                }

                Logger.Exception(e, "Something went wrong while preparing logger.");
            }

            return false;
        }
    }
}
