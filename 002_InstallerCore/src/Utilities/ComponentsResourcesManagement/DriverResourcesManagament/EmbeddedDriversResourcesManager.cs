/*
 * Finds the .zip driver archives in the installer executable's directory and, when preparation
 * runs, extracts each one into its own temporary subdirectory. Every extracted directory is added
 * to PreparedResources. GetResourcesAmountAsync only counts the archives and extracts nothing.
 * Both it and the preparation step use GetSourceDriversDirectory, which throws when the executable
 * location is unknown.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Installer.Core.Helpers;
using Installer.Core.Utilities.Logging;
// ReSharper disable MemberCanBeProtected.Global

namespace Installer.Core.Utilities.ComponentsResourcesManagement.DriverResourcesManagament
#nullable enable
{
    [SuppressMessage("ReSharper", "UnusedMember.Global")]
    public class EmbeddedDriversResourcesManager : ComponentsResourcesManagerBase<EmbeddedDriversResourcesManager>
    {
        public override async Task<int> GetResourcesAmountAsync()
        {
            var directoryInfo = GetSourceDriversDirectory();
            // The file search runs on a thread-pool thread through Task.Run, so the caller is not
            // blocked on disk I/O.
            var driverArchives = await Task.Run(() => PathsManagementHelpers.GetFiles(directoryInfo.FullName,"*.zip", 1)).ConfigureAwait(false);
            return driverArchives.Count;
        }
        protected override async Task PrepareResourcesForBeingUsedAsync()
        {
            try
            {
                var directoryInfo = GetSourceDriversDirectory();
                // Path.Combine turns each returned name into a full path under the source
                // directory; if the helper already returns rooted paths, Combine keeps them
                // unchanged.
                var driverArchives = (await Task.Run(() => PathsManagementHelpers.GetFiles(directoryInfo.FullName,"*.zip", 1)).ConfigureAwait(false)).Select(n => new FileInfo(Path.Combine(directoryInfo.FullName, n))).ToList();
                // Archives are extracted one after another, not in parallel, and because each
                // extraction rethrows, the first failure stops the loop.
                foreach (var driverPath in driverArchives)
                    await ExtractDriverZipToTempAsync(driverPath).ConfigureAwait(false);
            }
            catch (Exception exception)
            {
                Logger.Exception(exception);
                throw;
            }
        }

        private static DirectoryInfo GetSourceDriversDirectory()
        {
            var installerExeLocation = GeneralHelpers.GetInstallerExeLocation();
            if (installerExeLocation == null)
                throw new InvalidOperationException("Installer executable location is NULL.");

            return new DirectoryInfo(installerExeLocation);
        }
        private async Task ExtractDriverZipToTempAsync(FileInfo filePath)
        {
            // The subdirectory name is the file name up to its first dot, so "gfx.v2.zip" extracts
            // into "gfx".
            var zipFolderName = filePath.Name.Split('.').First();
            try
            {
                Logger.Message($"Extracting driver \"{filePath.FullName}\" to the temporary directory.");
                Logger.LogInstallationDetail(Resources.Languages.Lang.ExtractingDriverFilesToTemp, filePath.FullName);

                var directoryInfo = await SingletonBase<TempFolderManagementUtility>.Instance.ExtractFilesToTempSubDirectoryAsync(filePath, zipFolderName).ConfigureAwait(false);
                PreparedResources.Add(directoryInfo);
            }
            catch (Exception exception)
            {
                Logger.Exception(exception);
                throw;
            }
        }
    }
}
