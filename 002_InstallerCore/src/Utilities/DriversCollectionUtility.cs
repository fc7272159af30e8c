/*
 * Finds INF files in three places and parses them into IInfFile objects with InfFileFactory: the
 * system DriverStore folder, the installer executable's folder, and, as a fallback, the unzipped
 * driver folders listed by DriverResourcesManagementUtility. Both root folders are resolved when
 * the static properties initialize. The display and audio sets filter the awaited
 * DriverStoreIntelInfFiles result instead of scanning again. The collection properties log
 * exceptions and return an empty list rather than throwing.
 */
using Installer.Core.Helpers;
using Installer.Core.Models;
using Installer.Core.Models.InfReader.InfFiles;
using Installer.Core.Models.InfReader.InfFiles.Factory;
using Installer.Core.Models.InfReader.InfFiles.InfFileTypes;
using Installer.Core.Utilities.Logging;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Installer.Core.Utilities
{
    /// <summary>
    /// Util class that gives access to all Intel INF files on the system.
    /// </summary>
    public static class DriversCollectionUtility
    {
        /// <summary>
        /// Depth limits passed to PathsManagementHelpers.GetFiles, one per search root:
        /// DriverStore, the installer folder and each unzipped driver folder.
        /// </summary>
        private const int DriverStoreSearchingFolderDepth = 1;
        private const int InstallerDirectorySearchingFolderDepth = 4;
        private const int TempFolderDirectorySearchingFolderDepth = 2;

        /// <summary>
        /// Gets DriverStore directory info.
        /// </summary>
        public static DirectoryInfo DriverStoreDirectory { get; set; } = GetDriverStoreDirectory();

        /// <summary>
        /// Gets installer directory info.
        /// </summary>
        public static DirectoryInfo InstallerDirectory { get; set; } = GetInstallerDirectory();

        /// <summary>
        /// Gets all INF files found in DriverStore directory.
        /// </summary>
        public static AsyncLazy<ICollection<IInfFile>> DriverStoreIntelInfFiles { get; } =
            new AsyncLazy<ICollection<IInfFile>>(async () =>
            {
                // A failure anywhere below, including a null DriverStoreDirectory inside the
                // Task.Run lambda, reaches the catch, so awaiting this property gives an empty
                // list instead of an exception.
                try
                {
                    // The directory walk blocks, so it runs on the thread pool through Task.Run.
                    var filesPaths = await Task.Run(() => PathsManagementHelpers.GetFiles(DriverStoreDirectory.FullName,
                        "*.inf", DriverStoreSearchingFolderDepth)).ConfigureAwait(false);

                    var infFileFactory = new InfFileFactory();
                    // The parse tasks below add to this bag concurrently, so the returned order
                    // need not match filesPaths.
                    var driverInfFiles = new ConcurrentBag<IInfFile>();

                    // One parse task per path, all running at once; if any parse throws, WhenAll
                    // faults and the catch discards the partial result in favour of an empty list.
                    await Task.WhenAll(filesPaths.Select(async path =>
                    {
                        var infFile = await infFileFactory.CreateInfFileAsync(path).ConfigureAwait(false);

                        // Null factory results are skipped, as are files whose manufacturer flag
                        // is false.
                        if (infFile is not null && infFile.IsIntelManufacturer)
                            driverInfFiles.Add(infFile);
                    })).ConfigureAwait(false);

                    return driverInfFiles.ToList();
                }
                catch (Exception exception)
                {
                    Logger.Exception(exception, "Something went wrong while searching for Intel INF files in DriverStore.");
                }

                return new List<IInfFile>();
            });

        /// <summary>
        /// Gets all display INF files found in DriverStore directory.
        /// </summary>
        public static AsyncLazy<ICollection<DisplayInfFile>> DriverStoreIntelDisplayInfFiles { get; } =
            new AsyncLazy<ICollection<DisplayInfFile>>(async () =>
            {
                try
                {
                    // Display files come from the shared DriverStore result, so they are always a
                    // subset of it; an empty result there gives an empty list here.
                    var intelInfFiles = await DriverStoreIntelInfFiles;
                    var foundFiles = new List<DisplayInfFile>();

                    // The type pattern keeps DisplayInfFile instances, including derived types,
                    // and skips every other IInfFile.
                    foreach (var file in intelInfFiles)
                        if (file is DisplayInfFile displayFile)
                            foundFiles.Add(displayFile);

                    return foundFiles;
                }
                catch (Exception exception)
                {
                    Logger.Exception(exception, "Something went wrong while searching for intel display INF files in DriverStore.");
                }

                return new List<DisplayInfFile>();
            });

        /// <summary>
        /// Gets all audio INF files found in DriverStore directory.
        /// </summary>
        public static AsyncLazy<ICollection<MediaInfFile>> DriverStoreIntelAudioInfFiles { get; } =
            new AsyncLazy<ICollection<MediaInfFile>>(async () =>
            {
                try
                {
                    // Same filtering as the display set, keeping MediaInfFile instances instead.
                    var intelInfFiles = await DriverStoreIntelInfFiles;
                    var foundFiles = new List<MediaInfFile>();

                    foreach (var file in intelInfFiles)
                        if (file is MediaInfFile mediaFile)
                            foundFiles.Add(mediaFile);

                    return foundFiles;
                }
                catch (Exception exception)
                {
                    Logger.Exception(exception, "Something went wrong while searching for intel audio INF files in DriverStore.");
                }

                return new List<MediaInfFile>();
            });

        /// <summary>
        /// Gets all INF files found in root installer directory.
        /// </summary>
        public static AsyncLazy<ICollection<IInfFile>> InstallerInfFiles { get; } =
            new AsyncLazy<ICollection<IInfFile>>(async () =>
            {
                try
                {
                    var installerFolderInfFiles = await GetInstallerDirectoryInfFilesAsync().ConfigureAwait(false);

                    // Only an empty installer result, including the empty list returned after a
                    // logged failure there, triggers the fallback; three installer files, for
                    // example, are returned without touching the temp folders.
                    if (installerFolderInfFiles.Count is 0)
                        return await GetAvailableInfFilesInTempFolderAsync().ConfigureAwait(false);

                    return installerFolderInfFiles;
                }
                catch (Exception exception)
                {
                    Logger.Exception(exception, "Something went wrong while searching for installer INF files.");
                }

                return new List<IInfFile>();
            });

        /// <summary>
        /// Searches each folder from GetInfFilesDirectoriesAsync in turn and parses files one at a
        /// time; no manufacturer filter is applied, and any failure discards everything collected
        /// so far.
        /// </summary>
        private static async Task<ICollection<IInfFile>> GetAvailableInfFilesInTempFolderAsync()
        {
            try
            {
                var infDirs = await GetInfFilesDirectoriesAsync().ConfigureAwait(false) ?? new List<string>();

                var infFileFactory = new InfFileFactory();
                var infsInTempDir = new List<IInfFile>();

                foreach (var dir in infDirs)
                {
                    var filesPaths = await Task.Run(() => PathsManagementHelpers.GetFiles(dir,
                        "*.inf", TempFolderDirectorySearchingFolderDepth)).ConfigureAwait(false);

                    foreach (var path in filesPaths)
                    {
                        var infFile = await infFileFactory.CreateInfFileAsync(path).ConfigureAwait(false);

                        if (infFile is not null)
                            infsInTempDir.Add(infFile);
                    }
                }

                return infsInTempDir;
            }
            catch (Exception exception)
            {
                Logger.Exception(exception, "Something went wrong while collecting available INF files in temporary directory.");
            }

            return new List<IInfFile>();
        }

        /// <summary>
        /// Parses the installer paths concurrently like the DriverStore scan, but keeps every
        /// non-null result regardless of manufacturer.
        /// </summary>
        private static async Task<ICollection<IInfFile>> GetInstallerDirectoryInfFilesAsync()
        {
            try
            {
                var installerInfPaths = await GetInstallerDirectoryInfFilePathsAsync().ConfigureAwait(false);

                var infFileFactory = new InfFileFactory();
                var availableInfs = new ConcurrentBag<IInfFile>();
                await Task.WhenAll(installerInfPaths.Select(async info =>
                {
                    var infFile = await infFileFactory.CreateInfFileAsync(info.FullName).ConfigureAwait(false);

                    if (infFile is not null)
                        availableInfs.Add(infFile);
                })).ConfigureAwait(false);

                return availableInfs.ToList();
            }
            catch (Exception exception)
            {
                Logger.Exception(exception, "Something went wrong while collecting available INF files in Installer directory");
            }

            return new List<IInfFile>();
        }

        private static async Task<ICollection<FileInfo>> GetInstallerDirectoryInfFilePathsAsync()
        {
            try
            {
                var rootDirectory = InstallerDirectory;
                // This exception is logged by the catch below, so the caller gets an empty list
                // and InstallerInfFiles falls back to the unzipped driver folders.
                if (rootDirectory is null)
                    throw new InvalidOperationException("Directory of the installer is NULL.");

                var paths = await Task.Run(() => PathsManagementHelpers.GetFiles(rootDirectory.FullName, "*.inf", InstallerDirectorySearchingFolderDepth))
                    .ConfigureAwait(false);
                // Only paths kept by FilterPathsInSafeDirectoryOnlyAsync are used; a null or empty
                // result is treated as no INF files.
                var safePaths = await paths.FilterPathsInSafeDirectoryOnlyAsync().ConfigureAwait(false);

                if (safePaths is null || safePaths.Count is 0)
                {
                    Logger.Warning($"The specified directory does not have any INF files. Directory root = \"{rootDirectory.FullName}\".");
                    return new List<FileInfo>();
                }

                return safePaths.Select(path => new FileInfo(path)).ToList();
            }
            catch (Exception exception)
            {
                Logger.Exception(exception, "Something went wrong while searching paths of the INF files in Installer directory.");
            }

            return new List<FileInfo>();
        }

        // Used https://stackoverflow.com/questions/2400922/difference-between-these-two-exe-locations/39298756#39298756
        // for getting correct directory path.
        private static DirectoryInfo GetInstallerDirectory()
        {
            // A null location leaves InstallerDirectory null, which
            // GetInstallerDirectoryInfFilePathsAsync later reports.
            var directory = GeneralHelpers.GetInstallerExeLocation(false);

            return directory is not null ? new DirectoryInfo(directory) : null;
        }

        [SuppressMessage("Reliability", "CA2000:Dispose objects before losing scope", Justification = "<Pending>")]
        private static DirectoryInfo GetDriverStoreDirectory()
        {
            // Only the drive root of the system folder is kept, e.g. C:\Windows\System32 gives
            // C:\. This runs in the static initializer, so a throw here or at the existence check
            // fails type initialization on first use of the class.
            var systemPath = Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.System));
            if (systemPath is null)
                throw new InvalidOperationException("An error occurred while getting the system disk name.");

            var path = Path.Combine(systemPath, Constants.DriverStorePathWithoutSystemDirectory);

            var driverStoreDirectory = new DirectoryInfo(path);
            if (!driverStoreDirectory.Exists)
                throw new InvalidOperationException($"No correct path to DriverStore. Path = \"{path}\".");

            return driverStoreDirectory;
        }

        private static async Task<ICollection<string>> GetInfFilesDirectoriesAsync()
        {
            // No try/catch here: failures propagate to GetAvailableInfFilesInTempFolderAsync,
            // which logs them and returns an empty list.
            var allDirectories = await DriverResourcesManagementUtility.Instance.DirectoriesWithUnzippedDriverFiles;
            var infFilesDirectories = new List<string>();

            foreach (var dir in allDirectories)
            {
                // Null entries are skipped; each other entry yields exactly one path.
                if (dir is not null)
                {
                    var infFilesDir = await GetDriverFilesDirectoryPathAsync(dir)
                                            .ConfigureAwait(false);
                    infFilesDirectories.Add(infFilesDir);
                }
            }

            return infFilesDirectories;
        }

        private static async Task<string> GetDriverFilesDirectoryPathAsync(string directoryPath)
        {
            // A missing folder makes GetDirectories throw, which aborts the whole fallback search
            // through the caller's catch.
            var directoryInfo = new DirectoryInfo(directoryPath);

            var directories = await Task.Run(() => directoryInfo
                .GetDirectories(Constants.DriverFolderSubPath, SearchOption.TopDirectoryOnly))
                .ConfigureAwait(false);
            // GetDirectories serves as an existence test for the driver subfolder: for a folder D
            // with a match the result is D combined with Constants.DriverFolderSubPath, otherwise
            // D unchanged.
            return directories.Any() ? Path.Combine(directoryPath, Constants.DriverFolderSubPath) : directoryPath;
        }
    }
}
