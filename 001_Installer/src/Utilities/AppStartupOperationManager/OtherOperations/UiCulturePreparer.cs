/*
 * Chooses the UI culture, which is the environment culture unless the command line names a
 * language code, and applies it through the language resources.
 */
using System;
using System.Globalization;
using Installer.Core.Utilities.Logging;
using Installer.Models.Multilingualism;
using Installer.Utilities.CommandLineArgsParser;

namespace Installer.Utilities.AppStartupOperationManager.OtherOperations
{
    /// <summary>
    /// Represents the app startup operation that is responsible for initializing the UI culture (language).
    /// </summary>
    public class UiCulturePreparer : IStartupOperation
    {
        /// <inheritdoc/>
        public bool ShutdownAfterFailed =>
            true;

        /// <inheritdoc/>
        public bool Execute()
        {
            try
            {
                CultureInfo culture = LanguageResources.EnvironmentCulture;

                // A code that the CultureInfo constructor does not accept throws, and control
                // lands in the catch below.
                if (ArgsParserUtility.Instance.ParsedSwitches?.LanguageCode != null)
                {
                    // Provided from command-line args.
                    culture = new CultureInfo(ArgsParserUtility.Instance.ParsedSwitches.LanguageCode);
                }

                // Applied whether or not a command-line code was given.
                LanguageResources.ChangeUiCulture(culture);

                return true;
            }
            catch (Exception e)
            {
                // LoggerPreparer is ordered after this operation, so the logger may not be
                // prepared yet, and in that case the exception is rethrown.
                if (!Logger.IsLoggerPrepared)
                {
                    throw;
                }

                Logger.Exception(e, "Something went wrong while setting start up UI culture.");
            }

            return false;
        }
    }
}
