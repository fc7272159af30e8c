/*
 * Root of the component hierarchy: it holds the installer path and drives installation.
 * RunInstallation refuses unsigned files, then dispatches to whichever install interface the
 * runtime type implements, preferring silent over standard when both are present.
 */
using Installer.Core.Models.Components.SpecificComponents;
using Installer.Core.Utilities.Logging;
using Installer.Core.WindowsApi.WintrustApi;
using System;

namespace Installer.Core.Models.Components
{
    public class InstallableComponent
    {
        protected InstallableComponent(string installerPath)
        {
            // Only null is rejected; an empty path is allowed, as BlankComponent uses it.
            if (installerPath == null)
            {
                throw new ArgumentNullException(nameof(installerPath));
            }

            InstallerPath = installerPath;
        }

        public string InstallerPath { get; }

        public bool RunInstallation()
        {
            try
            {
                // A failed or throwing signature check returns false before any installer runs.
                if (!IsComponentDigitallySigned(InstallerPath))
                {
                    return false;
                }

                if (this is ISupportsSilentInstall silentInstall)
                {
                    return silentInstall.RunSilentInstallation();
                }
                if (this is ISupportsStandardInstall standardInstall)
                {
                    return standardInstall.RunStandardInstallation();
                }

                throw new InvalidOperationException("Component has not defined installation process. " +
                    $"Component path = \"{InstallerPath ?? "NULL"}\".");
            }
            catch (Exception e)
            {
                // Every exception, including the one thrown for a component with no install
                // interface, is logged and rethrown to the caller.
                Logger.Exception(e, $"Something went wrong during extra component installation ({InstallerPath}).");
                throw;
            }
        }

        private static bool IsComponentDigitallySigned(string additionExePath)
        {
            try
            {
                return Wintrust.IsTrusted(additionExePath);
            }
            catch (Exception e)
            {
                Logger.Exception(e, "Something went wrong while checking if addition is digitally signed. " +
                    $"Path = \"{additionExePath ?? "NULL"}\".");
                return false;
            }
        }
    }
}
