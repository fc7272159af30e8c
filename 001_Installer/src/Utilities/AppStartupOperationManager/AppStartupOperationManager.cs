using System;
using System.Collections.Generic;
using System.Linq;
using Installer.Core.Utilities;
using Installer.Core.Utilities.Logging;
using Installer.Utilities.AppStartupOperationManager.OtherOperations;
using Installer.Utilities.AppStartupOperationManager.SecurityOperations;
using Installer.ViewModels;
using Installer.Views;

namespace Installer.Utilities.AppStartupOperationManager
{
    /// <summary>
    /// Represents the main class to manage app start-up operations such as: preparing launch parameters or securing vulnerable aspects.
    /// </summary>
    public static class AppStartupOperationManager
    {
        /// <summary>
        /// Tries to execute all available app startup operations.
        /// </summary>
        /// <returns><see langword="true"/> if all operations were successfully completed, otherwise <see langword="false"/> or <see langword="null"/> if something went wrong.</returns>
        public static bool? ExecuteOperations()
        {
            // Operations run in ascending priority, so the command line is parsed before culture,
            // and the logger exists before anything that logs. Reordering the list changes what
            // each later step can rely on.
            foreach (IStartupOperation? operation in StartupOperations.OrderBy(o => o.Priority).Select(o => o.AppOperation))
            {
                try
                {
                    // A null entry is treated as a fault and routed to the catch below rather than
                    // skipped.
                    if (operation == null)
                    {
                        throw new InvalidOperationException();
                    }

                    // The first failing operation stops the whole sequence; later operations never
                    // run.
                    if (!operation.Execute())
                    {
                        bool windowShown = operation is IAppStartupSecurer securer && InformUserAboutBrokenSecurer(securer);

                        // Operations that ask for it close the app here; a shown error window
                        // closes it through its buttons. Otherwise nothing would close it, since
                        // shutdown is explicit, so it is closed with the code those buttons use.
                        if (operation.ShutdownAfterFailed)
                        {
                            AppShutdownManager.CloseApp(false, Core.Models.Enums.WinExitCodes.PLATFORM_UNSUPPORTED, false);
                        }
                        else if (!windowShown)
                        {
                            AppShutdownManager.CloseApp(false, Core.Models.Enums.WinExitCodes.ERROR, false);
                        }

                        return false;
                    }
                }
                catch (Exception e)
                {
                    // Before the logger is prepared there is nowhere to record the error, so it is
                    // rethrown to the caller instead of being swallowed.
                    if (!Logger.IsLoggerPrepared)
                    {
                        throw;
                    }

                    Logger.Exception(e, "Something went wrong while executing all startup operations.");

                    // Null means an exception, false means an operation reported failure.
                    return null;
                }
            }

            return true;
        }

        /// <returns><see langword="true"/> if the error window was shown.</returns>
        private static bool InformUserAboutBrokenSecurer(IAppStartupSecurer securer)
        {
            if (securer.CanUseLogger && Logger.IsLoggerPrepared)
            {
                Logger.Message(securer.MessageWhenSecurerBroken);
            }

            // With an undefined start-up mode no window is shown, so the user learns of the
            // failure only through the log.
            if (Core.Utilities.AppStartupManagamentUtility.StartUpMode != Core.Utilities.StartUpModeType.Undefined)
            {
                HandledStartupErrorWindow window = new()
                {
                    DataContext = new HandledStartupErrorViewModel(securer.ErrorModel)
                };

                window.Show();
                return true;
            }

            return false;
        }
        /// <summary>
        /// Priorities must stay distinct; OrderBy keeps list order for ties, so equal values would
        /// silently depend on position here.
        /// </summary>
        private static readonly IEnumerable<(int Priority, IStartupOperation AppOperation)> StartupOperations = new List<(int, IStartupOperation)>
        {
            (-1, new CommandLinePreparer()),
            (0, new UiCulturePreparer()),
            (1, new AppInstanceSecurer()),
            (2, new LoggerPreparer()),
            (3, new StartupInformer()),
            (4, new AppLocationSecurer()),
            (5, new BitLockerSecurer()),
            (6, new TPMSecurer()),
            (7, new PerformanceCounter())
        };
    }
}
