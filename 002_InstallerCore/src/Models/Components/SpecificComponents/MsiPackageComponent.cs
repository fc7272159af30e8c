/*
 * Installs a component from an MSI package by running msiexec quietly. It reads the package's own
 * version and the installed product's version through the MSI and installed-apps helpers. Each of
 * its methods catches and logs exceptions, returning false for the install and null for the
 * versions.
 */
using Installer.Core.Extensions;
using Installer.Core.Utilities;
using Installer.Core.Utilities.Logging;
using Installer.Core.WindowsApi.MsiApi;
using System;
using System.Diagnostics;

namespace Installer.Core.Models.Components.SpecificComponents
{
    public class MsiPackageComponent : ExtrasComponent, ISupportsSilentInstall
    {
        public MsiPackageComponent(string installerPath) : base(installerPath)
        {
        }

        public bool RunSilentInstallation()
        {
            try
            {
                return SilentInstallMsiPackage();
            }
            catch (Exception e)
            {
                Logger.Exception(e, "Something went wrong while installing MSI package. " +
                                    $"File path = \"{InstallerPath ?? "NULL"}\".");
            }

            return false;
        }

        protected override Version GetCurrentVersion()
        {
            try
            {
                var productVersion = MsiApi.GetVersionInfo(InstallerPath);
                // A missing or unparseable version falls back to the base method, which returns
                // null, so that case looks the same as a failure.
                return !string.IsNullOrEmpty(productVersion) && Version.TryParse(productVersion, out var packageVersion) 
                    ? packageVersion 
                    : base.GetCurrentVersion();
            }
            catch (Exception e)
            {
                Logger.Exception(e, "Something went wrong while getting current version of the MSI package. " +
                                    $"File name = \"{InstallerPath ?? "NULL"}\".");
            }

            return null;
        }

        protected override Version GetAlreadyInstalledVersion()
        {
            try
            {
                // The installed version is found through the package's product code, not by
                // product name as ExecutableComponent does.
                var productCode = MsiApi.GetProductCode(InstallerPath);
                if (productCode == null)
                {
                    return null;
                }

                var installedApp = InstalledAppsCollector.GetInformationAboutApp(productCode);

                if (installedApp == null)
                {
                    return null;
                }
                
                var versionString = installedApp.Version;

                if (versionString != null && Version.TryParse(versionString, out var version))
                {
                    return version;
                }
                
                
            }
            catch (Exception e)
            {
                Logger.Exception(e, "Something went wrong while getting installed version of the MSI package. " +
                                    $"File name = \"{InstallerPath ?? "NULL"}\".");
            }
            
            return null;
        }

        private bool SilentInstallMsiPackage()
        {
            using (var process = new Process())
            {
                // /i installs the quoted package, /qn runs it with no user interface and
                // /norestart stops msiexec from restarting the machine.
                process.StartInfo = new ProcessStartInfo
                {
                    Arguments = $"/i  \"{InstallerPath}\"  /qn /norestart",
                    FileName = "msiexec"
                };

                // The return value of Start is ignored; if msiexec cannot be launched it throws,
                // which RunSilentInstallation turns into false.
                process.Start();
                process.WaitForExit();
                return process.EndedUpSuccessfully();
            }
        }
    }
}
