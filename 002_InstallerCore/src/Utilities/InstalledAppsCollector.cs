/*
 * Finds installed applications through two uninstall key paths under HKEY_LOCAL_MACHINE, one
 * directly under SOFTWARE and one under Wow6432Node. GetAllInstalledApps wraps every subkey of
 * both paths in an InstalledAppInfo, while GetInformationAboutApp probes both for one product key
 * name. Registry keys are opened and disposed within each call; the InstalledAppInfo objects keep
 * only path strings and read values later. Failures are logged and turned into empty lists, false
 * or null.
 */
using Installer.Core.Utilities.Logging;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Installer.Core.Utilities
{
    /// <summary>
    /// Contains tools to obtain data about installed apps.
    /// </summary>
    public static class InstalledAppsCollector
    {
        private const string Win32UninstallAppRegKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
        private const string Win64UninstallAppRegKey = @"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall";

        /// <summary>
        /// Gets all installed apps infornation.
        /// </summary>
        /// <returns>All installed apps infornation.</returns>
        public static ICollection<InstalledAppInfo> GetAllInstalledApps()
        {
            try
            {
                var win32Apps = EnumerateInstalledApps(Win32UninstallAppRegKey);
                var win64Apps = EnumerateInstalledApps(Win64UninstallAppRegKey);

                // Apps from the first path come before those of the second; no duplicates are
                // removed, so an app registered under both appears twice.
                return win32Apps.Concat(win64Apps).ToList();
            }
            catch (Exception exception)
            {
                Logger.Exception(exception, "Something went wrong while getting all installed apps.");
            }

            return new List<InstalledAppInfo>();
        }

        /// <summary>
        /// Gets information about the application with the specified product guid.
        /// Returns null if the product is not installed.
        /// </summary>
        /// <param name="productGuid">Product guid.</param>
        /// <returns>Instance of <see cref="InstalledAppInfo"/> with information about the application.</returns>
        public static InstalledAppInfo GetInformationAboutApp(string productGuid)
        {
            try
            {
                // The first path is checked first, so a product present under both is reported
                // from it; the combined path has no hive prefix, so InstalledAppInfo uses it
                // unchanged.
                if (IsInstalledWin32(productGuid))
                    return new InstalledAppInfo(Path.Combine(Win32UninstallAppRegKey, productGuid));
                else if (IsInstalledWin64(productGuid))
                    return new InstalledAppInfo(Path.Combine(Win64UninstallAppRegKey, productGuid));
            }
            catch (Exception exception)
            {
                Logger.Exception(exception, $"Something went wrong while getting information about application. Product guid = \"{productGuid ?? "NULL"}\".");
            }

            return null;
        }

        /// <summary>
        /// True only when both the uninstall key and the productGuid subkey open; a null
        /// productGuid makes OpenSubKey throw, which is logged and gives false.
        /// </summary>
        private static bool IsInstalledWin32(string productGuid)
        {
            try
            {
                using var baseKey = Registry.LocalMachine.OpenSubKey(Win32UninstallAppRegKey);
                if (baseKey is null)
                    return false;

                using var softwareBaseKey = baseKey.OpenSubKey(productGuid);
                if (softwareBaseKey is not null)
                    return true;
            }
            catch (Exception exception)
            {
                Logger.Exception(exception, $"Something went wrong while checking if product is installed as Win32 application. Product guid = \"{productGuid ?? "NULL"}\".");
            }

            return false;
        }

        /// <summary>
        /// Same check as IsInstalledWin32, against the Wow6432Node path.
        /// </summary>
        private static bool IsInstalledWin64(string productGuid)
        {
            try
            {
                using var baseKey = Registry.LocalMachine.OpenSubKey(Win64UninstallAppRegKey);
                if (baseKey is null)
                    return false;

                using var softwareBaseKey = baseKey.OpenSubKey(productGuid);
                if (softwareBaseKey is not null)
                    return true;
            }
            catch (Exception exception)
            {
                Logger.Exception(exception, $"Something went wrong while checking if product is installed as Win64 application. Product guid = \"{productGuid ?? "NULL"}\".");
            }

            return false;
        }

        private static ICollection<InstalledAppInfo> EnumerateInstalledApps(string localMachineSubPath)
        {
            try
            {
                using var allApplicationsKey = Registry.LocalMachine.OpenSubKey(localMachineSubPath);
                // A missing uninstall key means no applications rather than an error.
                if (allApplicationsKey is null)
                    return new List<InstalledAppInfo>();

                var applicationsFound = new List<InstalledAppInfo>();
                // An exception from any single subkey abandons the whole list for this path, yet
                // GetAllInstalledApps still returns the other path's apps.
                var applicationIDs = allApplicationsKey.GetSubKeyNames();
                foreach (var appId in applicationIDs)
                {
                    using var appKey = allApplicationsKey.OpenSubKey(appId);

                    if (appKey is not null)
                        applicationsFound.Add(new InstalledAppInfo(appKey.ToString()));
                }

                return applicationsFound;
            }
            catch (Exception exception)
            {
                Logger.Exception(exception, $"Something went wrong while enumerating installed applications. SubPath = \"{localMachineSubPath ?? "NULL"}\".");
            }

            return new List<InstalledAppInfo>();
        }
    }
}
