/*
 * Reports a device's installed driver as corrupted when a file that its INF copies is missing from
 * its destination folder. It finds the models entry in the INF that matches the device, collects
 * the CopyFiles directives for that entry, and checks each one. A directive's single file name is
 * looked up under DefaultDestDir. Each file in its CopyFiles sections is looked up under that
 * section's DestinationDirs entry, or DefaultDestDir when the section has none. The
 * DestinationDirs section is cached at the start of every check and read by the path helpers, so
 * it must be set before any of them run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Installer.Core.Managers.DeviceOperation.OperationTypes.Driver.DriverBehaviourSelector.SelectorBase.CompatibilityValidator;
using Installer.Core.Models;
using Installer.Core.Models.Enums;
using Installer.Core.Models.InfReader.Directives;
using Installer.Core.Models.InfReader.Sections.DestinationDirs;
using Installer.Core.Models.InfReader.Sections.DirectivesSections.Files.CopyFiles;
using Installer.Core.Models.InfReader.Sections.Models;
using Installer.Core.Utilities.Logging;
using System.IO;

namespace Installer.Utilities.PreInstallViewManager.ErrorProtection.DeviceCorruptionChecker.Validators
{
    /// <summary>
    /// Checks device corruption by checking the files of the installed driver for a specific device.
    /// </summary>
    public class DeviceFilesValidator : IDeviceValidator
    {
        private readonly DriverDataBundle _infUsedByDeviceWithDevice;
        /// <summary>
        /// Null until SetDestinationDirsSection runs. It is refreshed at the start of each
        /// IsDeviceCorruptedAsync call.
        /// </summary>
        private DestinationDirsSection? _listOfDestinationDirs;

        /// <summary>
        /// Constructs <see cref="DeviceFilesValidator"/> validator.
        /// </summary>
        public DeviceFilesValidator(DriverDataBundle infUsedByDeviceWithDevice)
        {
            _infUsedByDeviceWithDevice = infUsedByDeviceWithDevice
                ?? throw new ArgumentNullException(nameof(infUsedByDeviceWithDevice));
        }

        /// <summary>
        /// Gets a type of device corruption which this validator checks.
        /// </summary>
        public DeviceCorruptionType DeviceCorruptionType => DeviceCorruptionType.FilesCorruption;

        /// <summary>
        /// Gets a path of the INF file for loggin purpose.
        /// </summary>
        private string InfFilePathToLog => _infUsedByDeviceWithDevice.InfFile.InfFilePath ?? "NULL";

        /// <summary>
        /// Gets a name of the device for logging purpose.
        /// </summary>
        private string DeviceNameToLog => _infUsedByDeviceWithDevice.Device?.DisplayName ?? "NULL";

        /// <summary>
        /// Checks if the specified device is corrupted by file.
        /// </summary>
        /// <returns>True if the specified device has file corruption; False otherwise.</returns>
        public async Task<bool> IsDeviceCorruptedAsync()
        {
            try
            {
                // Must come first, because the file-existence helpers read _listOfDestinationDirs
                // and would otherwise see null.
                SetDestinationDirsSection();

                Logger.Message("Checking files of the installed driver(path = \"" + InfFilePathToLog + "\") and device(name = \"" + DeviceNameToLog + ")\".");

                var copyFilesDirectives = await CollectCopyFilesDirectivesInInfFileAsync().ConfigureAwait(false);

                // One entry per non-null directive. An INF with no directives leaves the list
                // empty, which reports not corrupted.
                List<bool> results = new List<bool>();

                foreach (var copyFilesDirective in copyFilesDirectives)
                {
                    if (copyFilesDirective is not null)
                    {
                        // Each directive is checked on its own and every one is visited, so all
                        // missing files are logged, not just the first.
                        results.Add(IsFileCorrectForCopyFilesDirective(copyFilesDirective));
                    }
                }

                Logger.Message("Checking files of the installed driver has been successfully completed.");

                // This returns true if any directive failed, which is the "corrupted" result.
                return AnyResultFalse(results);
            }
            catch (Exception e)
            {
                Logger.Exception(e, "Something went wrong while checking files of the installed driver(path = \"" + InfFilePathToLog + "\") and device(name = \"" + DeviceNameToLog + ")\".");
            }

            // Reached only after a logged exception. A failure to check is reported as not
            // corrupted.
            return false;
        }

        /// <summary>
        /// For example, [true, false, true] gives true, meaning one directive had a missing file.
        /// An empty list gives false.
        /// </summary>
        private static bool AnyResultFalse(IEnumerable<bool> results)
        {
            return results.Any(r => !r);
        }

        private static void LogFileExistence(string filePath)
        {
            Logger.Message($"File exists. Path = \"{filePath}\".");
        }

        private static void LogFileNonExistence(string filePath)
        {
            Logger.Message($"\tFile does not exist. Path = {filePath}");
        }

        /// <summary>
        /// A null directory leaves the bare file name, which File.Exists then resolves against the
        /// process's current directory.
        /// </summary>
        private static string CombineDestinationWithSectionFileName(string? directory, string fileName) => Path.Combine(directory ?? string.Empty, fileName);

        private async Task<ICollection<CopyFilesDirective>> CollectCopyFilesDirectivesInInfFileAsync()
        {
            // Null when no models entry matches the device. It is passed on as is to the INF's
            // directive collection.
            string modelsEntry = await GetInfFileModelsEntryForDeviceAsync().ConfigureAwait(false);
            return _infUsedByDeviceWithDevice.InfFile.CollectCopyFilesDirectivesForModelsEntry(modelsEntry);
        }

        private bool IsFileCorrectForCopyFilesDirective(CopyFilesDirective copyFilesDirective)
        {
            // An empty or null FileName skips the single-file check, and a directive with no
            // sections skips the section check. A directive with FileName "a.sys" and two sections
            // passes only if both checks pass.
            if (!string.IsNullOrEmpty(copyFilesDirective.FileName) && !IsFileExistForFileName(copyFilesDirective.FileName))
            {
                return false;
            }
            if (copyFilesDirective.CopyFilesSections.Count > 0 && !AreFilesExistForCopyFilesSections(copyFilesDirective.CopyFilesSections))
            {
                return false;
            }
            return true;
        }

        private async Task<string?> GetInfFileModelsEntryForDeviceAsync()
        {
            var compatibilityValidation = new CompatibilityValidationManager(_infUsedByDeviceWithDevice.Device);
            // The matching runs on a thread-pool thread. The null-conditional gives null when no
            // models entry matches.
            return (await Task.Run(() => compatibilityValidation.MatchingModelsEntryForDevice(_infUsedByDeviceWithDevice.InfFile)).ConfigureAwait(false))?.InstallSectionName;
        }

        private void SetDestinationDirsSection()
        {
            _listOfDestinationDirs = _infUsedByDeviceWithDevice.InfFile.DestinationDirsSection;
        }

        private bool IsFileExistForFileName(string fileName)
        {
            try
            {
                if (fileName is null)
                {
                    throw new ArgumentNullException(nameof(fileName));
                }

                // This exception is caught below and turns into false. So a directive that names a
                // file in an INF without DefaultDestDir counts as a missing file, and the device
                // is reported as corrupted.
                if (_listOfDestinationDirs?.DefaultDestDir?.Directory is null)
                {
                    throw new InvalidOperationException("The DestinationDirs section does not contain DefaultDestDirId for fileName: " + fileName);
                }

                string fileNameWithDestinationDirectory = Path.Combine(_listOfDestinationDirs.DefaultDestDir.Directory.FullName, fileName);

                bool fileExists = File.Exists(fileNameWithDestinationDirectory);

                if (fileExists)
                {
                    Logger.Message($"File exists. Path = \"{fileNameWithDestinationDirectory}\".");
                }
                else
                {
                    Logger.Message("File does not exist. Path = " + fileNameWithDestinationDirectory);
                }

                return fileExists;
            }
            catch (Exception e)
            {
                Logger.Exception(e);
            }

            return false;
        }

        /// <summary>
        /// Returns true for sections that have no entries.
        /// </summary>
        private bool AreFilesExistForCopyFilesSections(ICollection<CopyFilesSection> copyFilesSections)
        {
            try
            {
                // Every file is checked and logged; a missing one, or an exception such as a
                // section without a destination, returns false.
                bool allFilesExist = true;
                foreach (var copyFilesSection in copyFilesSections)
                {
                    foreach (var copyFilesListEntry in copyFilesSection.CopyFilesListEntries)
                    {
                        string filePath = CombineDestinationWithSectionFileName(GetDestinationDirectoryAndThrowExceptionIfNull(copyFilesSection.CopyFilesSectionName), copyFilesListEntry.DestinationFileName);
                        
                        // Uses &= instead of returning early, so every file is still checked and
                        // logged after the first one is found missing.
                        allFilesExist &= LogResultDependedOnFileExistence(filePath);
                    }
                }

                return allFilesExist;
            }
            catch (Exception e)
            {
                Logger.Exception(e, "Something went wrong while checking files existence for copy sections.");
            }

            return false;
        }

        private static bool LogResultDependedOnFileExistence(string filePath)
        {
            bool fileExists = File.Exists(filePath);
            if (fileExists)
            {
                LogFileExistence(filePath);
            }
            else
            {
                LogFileNonExistence(filePath);
            }

            return fileExists;
        }

        /// <summary>
        /// Throws instead of returning null, so AreFilesExistForCopyFilesSections stops at the
        /// first section without a destination and reports false.
        /// </summary>
        private string GetDestinationDirectoryAndThrowExceptionIfNull(string copyFilesSectionName)
        {
            string? copyFilesSectionDestination = GetCopyFilesSectionDestinationPath(copyFilesSectionName);

            if (copyFilesSectionDestination is null)
            {
                throw new InvalidOperationException("The destination directory is NULL.");
            }

            return copyFilesSectionDestination;
        }

        private string? GetCopyFilesSectionDestinationPath(string copyFileSectionName)
        {
            // The section name is matched case-insensitively against FileListName, and the first
            // matching entry wins.
            var entry = _listOfDestinationDirs?.DestinationDirsEntries?.FirstOrDefault(ent => ent.FileListName?.Equals(copyFileSectionName, StringComparison.OrdinalIgnoreCase) == true);

            // A file list with no entry of its own is copied to the DefaultDestDir.
            if (entry is null)
            {
                return _listOfDestinationDirs?.DefaultDestDir?.Directory?.FullName;
            }

            // An entry that exists but has no Directory returns null here, without falling back to
            // DefaultDestDir, so the caller throws.
            return entry.Directory?.FullName;
        }

        private void StopCheckingIfDeviceModelsEntryIsNull(string? deviceModelsEntryName)
        {
            if (deviceModelsEntryName is null)
            {
                throw new InvalidOperationException("The specified device is not compatible with INF file. "
                    + "InfFilePath = \"" + InfFilePathToLog + "\", "
                    + "DeviceName = \"" + DeviceNameToLog + "\".");
            }
        }
    }
}
