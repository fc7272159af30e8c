/*
 * Provides static path and locale values for device operations. Most members call Environment
 * again on each read, so they reflect the current process. The two CUI properties search the
 * driver store each time they are read and return the newest matching folder. The installer
 * directory is found once, then cached in a static field.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Installer.Core.Helpers;
using Installer.Core.Utilities;
using Installer.Core.Utilities.Logging;

namespace Installer.Core.Managers.DeviceOperation.OperationDefinitions
{
    public static class OperationVariables
    {
        private const string ProductName = "Intel(R) Processor Graphics";

        private static string _installerDirectoryPath;

        public static string InstalledDriverDirectoryPath =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "Intel", ProductName);

        public static string SystemDirectoryPath => Environment.GetFolderPath(Environment.SpecialFolder.System);

        /// <summary>
        /// On a 32-bit OS this yields an empty string; on 64-bit it returns the same folder as
        /// SystemDirectoryPath.
        /// </summary>
        public static string System64DirectoryPath => Environment.Is64BitOperatingSystem
            ? Environment.GetFolderPath(Environment.SpecialFolder.System)
            : string.Empty;

        public static string ProgramFilesDirectory =>
            Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);

        /// <summary>
        /// Returns the same value as ProgramFilesDirectory, so both report the running process's
        /// view of Program Files.
        /// </summary>
        public static string ProgramFilesDirectoryForCurrentOs => ProgramFilesDirectory;

        public static string CuiDchDriverDirectoryPath
        {
            get
            {
                // The wildcard matches folders whose names begin with cui_dch.inf. Folders are
                // sorted oldest-first by last write time, so LastOrDefault picks the newest. If no
                // folder matches, a warning is logged and the property returns null.
                var cuiDchDriverDirectories = (DriversCollectionUtility.DriverStoreDirectory
                        .GetDirectories("cui_dch.inf*")
                        .OrderBy(directory => directory.LastWriteTimeUtc)).ToList()
                    ?? new List<DirectoryInfo>();
                if (!cuiDchDriverDirectories.Any())
                    Logger.Warning("Could not find the directory with CUI_DCH driver in the drivers store.");
                var mostRecentCuiDchDriverDirectory = cuiDchDriverDirectories.LastOrDefault();
                return mostRecentCuiDchDriverDirectory?.FullName;
            }
        }

        public static string CuiDcDriverDirectoryPath
        {
            get
            {
                // Same lookup as the DCH variant, applied to cui_dc.inf folders; it also returns
                // null when no folder matches.
                var cuiDcDriverDirectories = (DriversCollectionUtility.DriverStoreDirectory
                        .GetDirectories("cui_dc.inf*")
                        .OrderBy(directory => directory.LastWriteTimeUtc)).ToList()
                    ?? new List<DirectoryInfo>();
                if (!cuiDcDriverDirectories.Any())
                    Logger.Warning("Could not find the directory with CUI_DC driver in the drivers store.");
                var mostRecentCuiDcDriverDirectory = cuiDcDriverDirectories.LastOrDefault();
                return mostRecentCuiDcDriverDirectory?.FullName;
            }
        }

        public static string WindowsDirectory => Environment.GetFolderPath(Environment.SpecialFolder.Windows);

        public static string LogPath => LoggerHelpers.DefaultLogFilePath;

        /// <summary>
        /// This returns the installer directory, not a file within it.
        /// </summary>
        public static string SetupFilePath => InstallerDirectoryPath;

        /// <summary>
        /// The first non-null result is stored. If the lookup returns null, it throws without
        /// caching, so the next read tries again.
        /// </summary>
        public static string InstallerDirectoryPath =>
            _installerDirectoryPath ?? (_installerDirectoryPath =
                GeneralHelpers.GetInstallerExeLocation(false) ??
                throw new InvalidOperationException("Installer directory path is NULL"));

        /// <summary>
        /// InstalledUICulture is the OS install language (for example "en-US"), not the current
        /// thread's culture.
        /// </summary>
        public static string InstallerLanguageName => CultureInfo.InstalledUICulture.Name;
    }
}
