/*
 * Writes the start-of-logging marker and then a block of launch facts to the log: auto-install
 * state, installer version, raw arguments, UI culture, OS version, CPU clock and test-signing
 * status. It relies on the logger and the parsed switches set up by earlier startup operations. A
 * failure is logged and returns false, or is rethrown when the logger is not prepared.
 */
using System;
using Installer.Core.Helpers;
using Installer.Core.Resources.Languages;
using Installer.Core.Utilities.Logging;
using Installer.Utilities.CommandLineArgsParser;

namespace Installer.Utilities.AppStartupOperationManager.OtherOperations
{
    /// <summary>
    /// Represents the app startup operation that is responsible for informing the debugger about the app launch.
    /// </summary>
    public class StartupInformer : IStartupOperation
    {
        /// <inheritdoc/>
        public bool ShutdownAfterFailed =>
            true;

        /// <inheritdoc/>
        public bool Execute()
        {
            try
            {
                LoggerHelpers.AddMessageWithLoggingStart();
                LogAppStartUpParameters();

                return true;
            }
            catch (Exception e)
            {
                if (!Logger.IsLoggerPrepared)
                {
                    throw;
                }

                Logger.Exception(e, "Something went wrong while logging stat-up information.");
            }

            return false;
        }

        private static void LogAppStartUpParameters()
        {
            if (ArgsParserUtility.Instance.ParsedSwitches.AutoInstallMode != null)
            {
                Logger.Message("Automatic installation is enabled.");
            }

            Logger.Message($"Installer version: {GetAppVersion()}");
            Logger.Message($"The application has been launched with the parameters: {GetCommandLineParams()}");
            Logger.Message($"Language of the user interface: [{Lang.Culture}].");
            Logger.Message($"Operating system specification: {Environment.OSVersion.VersionString}");
            Logger.Message($"CPU base clock: {SystemHelpers.GetProcessorMaxClock()}Mhz.");
            Logger.Message($"Test Signing: {GetTestSigningStatus()}.");
        }

        /// <summary>
        /// Falls back to "NULL" when the assembly name carries no version.
        /// </summary>
        private static string GetAppVersion() =>
            typeof(App).Assembly.GetName()?.Version?.ToString() ?? "NULL";

        private static string GetCommandLineParams()
        {
            // An empty argument list prints "NULL"; otherwise the raw arguments are joined by
            // spaces, so ["/a", "/b"] prints "/a /b". A null list fails the Count comparison and
            // joins the empty array instead.
            return ArgsParserUtility.Instance.RawArgs?.Count == 0 ?
                "NULL" : string.Join(' ', ArgsParserUtility.Instance.RawArgs ?? Array.Empty<string>());
        }

        private static string GetTestSigningStatus()
        {
            // A null result from the helper means the state couldn't be determined, and it is
            // reported as UNKNOWN.
            bool? isTestSigningEnabled = SystemHelpers.IsTestSigningEnabled();

            if (isTestSigningEnabled.HasValue)
            {
                return isTestSigningEnabled.Value ? "ON" : "OFF";
            }

            return "UNKNOWN";
        }
    }
}
