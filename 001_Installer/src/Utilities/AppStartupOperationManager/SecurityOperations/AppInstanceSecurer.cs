/*
 * Blocks a second concurrent installer by trying to create and own a named system mutex: the
 * process that creates it passes, and a later one finds it already existing and fails. The answer
 * is cached in static fields. When the check fails, the startup manager shows this securer's error
 * model, and because CanUseLogger is false the failure message is not logged.
 */
using System;
using System.Threading;
using Installer.Core.Models.Enums;
using Installer.Core.Resources.Languages;
using Installer.Core.Utilities;
using Installer.Core.Utilities.Logging;
using Installer.Models;

namespace Installer.Utilities.AppStartupOperationManager.SecurityOperations
{
    /// <summary>
    /// Represents the app startup operation that is responsible for protection against multiple app launches.
    /// </summary>
    /// <seealso cref="OtherOperations.StartupInformer"/>
    public sealed class AppInstanceSecurer : IAppStartupSecurer
    {
        /// <summary>
        /// Kept in a static field so the mutex stays referenced, and thus held, for as long as the
        /// process runs.
        /// </summary>
        private static Mutex? _initialiseMutex;
        private static bool? _isNewInstance;
        private static bool? IsFirstAppLaunched
        {
            get
            {
                if (_isNewInstance.HasValue)
                {
                    return _isNewInstance;
                }

                try
                {
                    // createdNew is false when a mutex of this name already exists on the system.
                    _initialiseMutex = new Mutex(true, "InstallerInstance", out bool createdNew);
                    _isNewInstance = createdNew;

                    return _isNewInstance;
                }
                catch (Exception e)
                {
                    if (!Logger.IsLoggerPrepared)
                    {
                        throw;
                    }

                    Logger.Exception(e, "Something went wrong while checking if application is running the second instance of the installer.");
                }

                // A failure stores null, which the check above does not treat as cached, so the
                // next read tries again; Execute maps null to false.
                return _isNewInstance = null;
            }
        }

        /// <inheritdoc/>
        public bool Execute() =>
            IsFirstAppLaunched ?? default;

        /// <inheritdoc/>
        public bool CanUseLogger =>
            false;

        /// <inheritdoc/>
        public bool ShutdownAfterFailed =>
            false;

        /// <inheritdoc/>
        public string MessageWhenSecurerBroken =>
            "The application cannot be started. Only one installer instance can be run at once.";

        /// <inheritdoc/>
        public AppStartupSecurerType AppStartupSecurerType =>
            AppStartupSecurerType.AppInstance;

        /// <inheritdoc/>
        public HandledStartupErrorModel ErrorModel =>
            new()
            {
                Header = Lang.AppStartupProtector_AppInstanceHeader,
                Description = Lang.AppStartupProtector_AppInstanceInfo
            };
    }
}
