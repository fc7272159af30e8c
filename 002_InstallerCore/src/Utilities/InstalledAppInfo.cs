/*
 * Reads an installed application's DisplayName, DisplayVersion and Publisher values from a key
 * under HKEY_LOCAL_MACHINE. The path is normalized once in the constructor, and each property
 * getter reopens the key and reads its value again, so results reflect the registry at the time of
 * access.
 */
using Installer.Core.Utilities.Logging;
using Microsoft.Win32;
using System;
using System.Linq;

namespace Installer.Core.Utilities
{
    /// <summary>
    /// Common information about application from Registry.
    /// </summary>
    public class InstalledAppInfo
    {
        private readonly string _registryKeyPath;
        private readonly string _cleanRegKeyPath;

        /// <summary>
        /// Name of the application.
        /// </summary>
        public string Name => GetAppProperty("DisplayName") ?? string.Empty;

        /// <summary>
        /// Version of the application.
        /// </summary>
        public string Version => GetAppProperty("DisplayVersion");

        /// <summary>
        /// Publisher of the application.
        /// </summary>
        public string Publisher => GetAppProperty("Publisher");

        /// <param name="registryKeyPath">Local machine registry personal key path.</param>
        /// <exception cref="ArgumentNullException"></exception>
        public InstalledAppInfo(string registryKeyPath)
        {
            _registryKeyPath = registryKeyPath ?? throw new ArgumentNullException(nameof(registryKeyPath));
            // Paths carrying the hive name, such as RegistryKey.ToString output, must lose it
            // because OpenSubKey on Registry.LocalMachine takes a path relative to the hive.
            _cleanRegKeyPath = CleanRegistryKeyPath(registryKeyPath);
        }

        private static string CleanRegistryKeyPath(string registryKeyPath)
        {
            if (registryKeyPath.Contains("HKEY_LOCAL_MACHINE", StringComparison.OrdinalIgnoreCase))
            {
                var splitedRegKeyPath = registryKeyPath.Split('\\', StringSplitOptions.RemoveEmptyEntries);
                // The first segment is dropped, e.g. HKEY_LOCAL_MACHINE\SOFTWARE\App becomes
                // SOFTWARE\App.
                return string.Join('\\', splitedRegKeyPath.Skip(1));
            }
            return registryKeyPath;
        }

        private string GetAppProperty(string propertyName)
        {
            try
            {
                using var localMachineRegistry = Registry.LocalMachine.OpenSubKey(_cleanRegKeyPath);

                if (localMachineRegistry is not null)
                    return localMachineRegistry.GetValue(propertyName)?.ToString();
            }
            catch (Exception exception)
            {
                Logger.Exception(exception, $"Something went wrong while getting app property. Property name = \"{propertyName ?? "NULL"}\".");
            }

            return null;
        }
    }
}
