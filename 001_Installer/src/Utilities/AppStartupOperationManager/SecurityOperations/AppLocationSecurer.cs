/*
 * Fails startup when the installer sits in a system location. One list of special folders is
 * unsafe together with everything beneath it, and another is unsafe only as the exact folder. The
 * check yields true, false, or null for an unknown location, and Execute passes only on a definite
 * false.
 */
using System;
using Installer.Core;
using Installer.Core.Helpers;
using Installer.Core.Models.Enums;
using Installer.Core.Resources.Languages;
using Installer.Core.Utilities.Logging;
using Installer.Models;

namespace Installer.Utilities.AppStartupOperationManager.SecurityOperations
{
    /// <summary>
    /// Represents the app startup operation that is responsible for protecting and informing the user about the unsafe application location.
    /// </summary>
    /// <seealso cref="OtherOperations.StartupInformer"/>
    public sealed class AppLocationSecurer : IAppStartupSecurer
    {
        /// <inheritdoc/>
        public AppStartupSecurerType AppStartupSecurerType =>
            AppStartupSecurerType.AppLocation;

        /// <inheritdoc/>
        public bool ShutdownAfterFailed =>
            false;

        /// <inheritdoc/>
        public bool Execute()
        {
            try
            {
                // Comparing with false instead of negating makes a null result, meaning an unknown
                // location, count as a failure.
                return IsAppLocatedInUnsafeDirectory() == false;
            }
            catch (Exception e)
            {
                if (!Logger.IsLoggerPrepared)
                {
                    throw;
                }

                Logger.Exception(e, "Something went wrong while checking if application is located in unsafe directory.");
            }

            return false;
        }

        /// <inheritdoc/>
        public bool CanUseLogger =>
            true;

        /// <inheritdoc/>
        public string MessageWhenSecurerBroken =>
            "The application cannot be started. Please move the installer package to non-system directory.";

        /// <inheritdoc/>
        public HandledStartupErrorModel ErrorModel =>
            new()
            {
                Header = Lang.AppStartupProtector_UnsafeAppLocationHeader,
                Description = Lang.AppStartupProtector_UnsafeAppLocationInfo
            };

        private static bool? IsAppLocatedInUnsafeDirectory()
        {
            string? appLocation = GeneralHelpers.GetInstallerExeLocation(false);

            if (appLocation == null)
            {
                return null;
            }

            // The subtree list is checked first, and each list returns true on its first match.
            foreach (Environment.SpecialFolder specialFolder in Core.Constants.UnsafeSpecialFoldersWithSubFolders)
            {
                string unsafeDir = Environment.GetFolderPath(specialFolder);

                // A case-insensitive prefix test, so any location under the folder matches; if the
                // folder is C:\Windows, then C:\Windows\Temp\pkg is unsafe.
                if (appLocation.StartsWith(unsafeDir, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }

            foreach (Environment.SpecialFolder specialFolder in Core.Constants.UnsafeSpecialFolders)
            {
                string unsafeDir = Environment.GetFolderPath(specialFolder);

                // These folders are unsafe only themselves; a subfolder of one of them passes,
                // since only equality is tested.
                if (appLocation.Equals(unsafeDir, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }

            return false;

        }
    }
}
