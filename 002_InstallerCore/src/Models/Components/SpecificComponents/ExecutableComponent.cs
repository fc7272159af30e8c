/*
 * Installs a component by running its executable, with an optional argument, and reads its
 * versions from the file's version resource and from the list of installed applications.
 * RunSilentInstallation picks the launch with or without the argument, waits for the process to
 * exit and leaves the verdict to EndedUpSuccessfully; any exception becomes false after logging.
 * Both version getters log failures and return null, which ExtrasComponent does not cache.
 */
using Installer.Core.Extensions;
using Installer.Core.Utilities;
using Installer.Core.Utilities.Logging;
using System;
using System.Diagnostics;
using System.Linq;

namespace Installer.Core.Models.Components.SpecificComponents
{
    public class ExecutableComponent : ExtrasComponent, ISupportsSilentInstall
    {
        /// <summary>
        /// Null or empty means the executable is started with no arguments; the factory passes -s.
        /// </summary>
        private readonly string _parameter;

        public ExecutableComponent(string installerPath, string parameter) : base(installerPath)
        {
            _parameter = parameter;
        }

        public bool RunSilentInstallation()
        {
            try
            {
                return string.IsNullOrEmpty(_parameter)
                    ? RunInstallerPathWithoutParameter()
                    : RunInstallerPathWithParameter(_parameter);
            }
            catch (Exception e)
            {
                var filePath = this.InstallerPath ?? "NULL";
                var parameter = _parameter ?? "NULL";
                Logger.Exception(e, $"Something went wrong while installing executable file. File path = \"{filePath}\", Parameter = \"{parameter}\".");
                
            }

            // Only exceptions reach this line; a process that ran but failed returns from inside
            // the try.
            return false;
        }

        protected override Version GetCurrentVersion()
        {
            try
            {
                if (string.IsNullOrEmpty(InstallerPath))
                {
                    // Unlike a failure, which returns null, a missing path or missing
                    // ProductVersion yields version 0.0.
                    return new Version();
                }

                var versionInfo = FileVersionInfo.GetVersionInfo(InstallerPath);
                
                return string.IsNullOrEmpty(versionInfo.ProductVersion)
                    ? new Version()
                    : new Version(versionInfo.ProductVersion);
            }
            catch (Exception e)
            {
                Logger.Exception(e, "Something went wrong while getting current version of the extras component. " +
                    $"File name = \"{InstallerPath ?? "NULL"}\".");
            }

            return null;
        }

        protected override Version GetAlreadyInstalledVersion()
        {
            try
            {
                var installedApps = InstalledAppsCollector.GetAllInstalledApps();
                var versionInfo = FileVersionInfo.GetVersionInfo(InstallerPath);
                var productName = versionInfo.ProductName;

                if (string.IsNullOrEmpty(productName))
                {
                    return null;
                }

                // Product names match case-insensitively, and only the first matching app's
                // version is used; an unparseable version string gives null.
                var matchingApps = installedApps
                    .Where(app => app.Name.Equals(productName, StringComparison.OrdinalIgnoreCase))
                    .ToList();

                if (matchingApps.Any())
                {
                    var versionString = matchingApps.FirstOrDefault()?.Version;

                    if (versionString != null && Version.TryParse(versionString, out var version))
                    {
                        return version;
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Exception(e, "Something went wrong while getting installed version of the executable component. " +
                                    $"Path = \"{InstallerPath ?? "NULL"}\".");
            }
            
            return null;
        }

        private bool RunInstallerPathWithParameter(string parameters)
        {
            if (string.IsNullOrEmpty(InstallerPath))
            {
                throw new InvalidOperationException("None component installer file path");
            }

            // Process.Start can return null when no new process is started, hence the check.
            using (var process = Process.Start(InstallerPath, parameters))
            {
                if (process == null)
                {
                    throw new InvalidOperationException(
                        $"Cannot start extras component installation process with parameters \"{parameters}\".");
                }

                // WaitForExit has no timeout, so the call blocks for as long as the installer
                // runs.
                process.WaitForExit();
                return process.EndedUpSuccessfully();
            }
        }

        private bool RunInstallerPathWithoutParameter()
        {
            if (string.IsNullOrEmpty(InstallerPath))
            {
                throw new InvalidOperationException("None component installer file path");
            }

            using (var process = Process.Start(InstallerPath))
            {
                if (process == null)
                {
                    throw new InvalidOperationException("Cannot start extras component installation process without parameters.");
                }

                process.WaitForExit();
                return process.EndedUpSuccessfully();
            }
        }
    }
}
