/*
 * Collects extra installer components from a subdirectory next to the installer executable: .exe
 * and .msi files, plus .zip archives whose single entry is an .exe. Preparation copies each .exe
 * or .msi into a shared temporary subdirectory, or extracts the archive there, and stores a
 * FileInfo for the runnable file in PreparedResources. GetEmbeddedComponentsAsync calls
 * PrepareResourcesAsync and then turns every prepared FileInfo into an ExtrasComponent through
 * ExtrasComponentFactory. When ExtrasDirectory is null or missing, the count is zero and nothing
 * is prepared.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using Installer.Core.Helpers;
using Installer.Core.Models.Components;
using Installer.Core.Utilities.Logging;

namespace Installer.Core.Utilities.ComponentsResourcesManagement
{
    public sealed class ExtraComponentsResourcesManager : ComponentsResourcesManagerBase<ExtraComponentsResourcesManager>
    {
        /// <summary>
        /// Computed once when the type is initialized; it can be replaced later, and the current
        /// value is read on each file lookup.
        /// </summary>
        public static DirectoryInfo? ExtrasDirectory { get; set; } = GetExtrasDirectory();

        public override async Task<int> GetResourcesAmountAsync()
        {
            var extrasFiles = await GetExtrasFilesAsync().ConfigureAwait(false);
            return extrasFiles.Count;
        }
        public async Task<ICollection<ExtrasComponent>> GetEmbeddedComponentsAsync()
        {
            try
            {
                await PrepareResourcesAsync().ConfigureAwait(false);
                return GetExtrasComponents();
            }
            catch (Exception exception)
            {
                // Logging and then rethrowing with throw; keeps the original stack trace for the
                // caller.
                Logger.Exception(exception);
                throw;
            }
        }
        protected override async Task PrepareResourcesForBeingUsedAsync()
        {
            var extrasFiles = await GetExtrasFilesAsync().ConfigureAwait(false);
            try
            {
                foreach (var extrasFilePath in extrasFiles)
                    await CopyExtrasFileToTempAsync(extrasFilePath).ConfigureAwait(false);
            }
            catch (Exception exception)
            {
                Logger.Exception(exception);
                throw;
            }
        }


        private static async Task<ICollection<string>> GetExtrasFilesAsync()
        {
            var extrasDirectory = ExtrasDirectory;
            if (extrasDirectory == null || !extrasDirectory.Exists)
                return new List<string>();
            var extrasFiles = extrasDirectory.GetFiles();
            var extrasResourcesBag = new ConcurrentBag<string>();
            // Each file's check runs concurrently on the thread pool, so results go into a
            // ConcurrentBag; the returned list's order therefore need not match the directory
            // order.
            await Task.WhenAll(extrasFiles.Select(async file =>
            {
                if (await Task.Run(() => IsSupportedExtrasFile(file)).ConfigureAwait(false))
                    extrasResourcesBag.Add(file.FullName);
            })).ConfigureAwait(false);
            return extrasResourcesBag.ToList();
        }
        private static bool IsSupportedExtrasFile(FileInfo extrasFile)
        {
            // && binds tighter than ||, so the archive content check applies only to .zip files.
            // Extension matching here is case-sensitive, so "SETUP.EXE" is not accepted.
            return extrasFile.Extension.Equals(Constants.ExeExtension, StringComparison.Ordinal) ||
                   extrasFile.Extension.Equals(Constants.MsiExtension, StringComparison.Ordinal) ||
                   extrasFile.Extension.Equals(Constants.ZipExtension, StringComparison.Ordinal) && IsSupportedZipFile(extrasFile);
        }
        private static bool IsSupportedZipFile(FileInfo archive)
        {
            return !string.IsNullOrEmpty(GetNameOfExeFileInZipArchive(archive));
        }
        private static string GetNameOfExeFileInZipArchive(FileInfo archive)
        {
            if (!archive.Extension.Equals(Constants.ZipExtension, StringComparison.OrdinalIgnoreCase))
                return string.Empty;
            using var zipArchive = ZipFile.Open(archive.FullName, ZipArchiveMode.Read);
            // Archives with more than one entry are rejected. An empty archive makes
            // FirstOrDefault return null, which IsSupportedZipFile treats the same as an empty
            // string.
            if (zipArchive.Entries.Count > 1)
                return string.Empty;
            // The text after the last dot of the entry's full name is compared to "exe" ignoring
            // case. "Setup.EXE" matches, while a name with no dot, such as "readme", is compared
            // whole and fails.
            return zipArchive.Entries.FirstOrDefault(entry =>
                entry.FullName.Split('.').Last().Equals(Constants.ExeExtension.TrimStart('.'), StringComparison.OrdinalIgnoreCase))?.Name;
        }
        private static async Task<FileInfo> GetExtrasFileInTempAsync(FileInfo sourceFileInfo)
        {
            if (sourceFileInfo.Extension.Equals(Constants.ExeExtension, StringComparison.Ordinal) ||
                sourceFileInfo.Extension.Equals(Constants.MsiExtension, StringComparison.Ordinal))
            {
                // Every extras file lands in the same temporary subdirectory, whatever its source.
                return SingletonBase<TempFolderManagementUtility>.Instance.CopyFileToTempSubDirectory(sourceFileInfo, Constants.InstallerExtrasResourcesTargetTempSubDirectory);
            }

            if (sourceFileInfo.Extension.Equals(Constants.ZipExtension, StringComparison.Ordinal))
            {
                var subDirectoryInfo = await SingletonBase<TempFolderManagementUtility>.Instance.ExtractFilesToTempSubDirectoryAsync(sourceFileInfo, Constants.InstallerExtrasResourcesTargetTempSubDirectory).ConfigureAwait(false);
                // The archive is opened a second time to recover the .exe name, which is joined to
                // the extraction directory to point at the runnable file.
                var fileNameInArchive = GetNameOfExeFileInZipArchive(sourceFileInfo);
                return new FileInfo(Path.Combine(subDirectoryInfo.FullName, fileNameInArchive));
            }

            throw new NotSupportedException("Unsupported extras file extension");
        }
        private static DirectoryInfo? GetExtrasDirectory()
        {
            var currentLocation = GeneralHelpers.GetInstallerExeLocation();
            return currentLocation == null
                ? null
                : new DirectoryInfo(Path.Combine(currentLocation, Constants.InstallerExtrasResourcesSourceSubDirectory));
        }

        private async Task CopyExtrasFileToTempAsync(string filePath)
        {
            var copiedFile = await GetExtrasFileInTempAsync(new FileInfo(filePath)).ConfigureAwait(false);
            // Prepared entries are FileInfo objects, which is the type GetExtrasComponents later
            // filters on.
            PreparedResources.Add(copiedFile);
        }
        private List<ExtrasComponent> GetExtrasComponents()
        {
            var components = new List<ExtrasComponent>();
            foreach (var fileInfo in PreparedResources.OfType<FileInfo>())
            {
                try
                {
                    var component = ExtrasComponentFactory.GetComponent(fileInfo.FullName);
                    components.Add(component);
                }
                catch (Exception exception)
                {
                    // A file the factory rejects is logged and skipped, so one bad file does not
                    // drop the rest.
                    Logger.Exception(exception);
                }
            }

            return components;
        }
    }
}
