/*
 * Finds driver directories that are already unpacked beneath the installer executable's location;
 * a directory qualifies when it directly holds igdmd32.dll. GetResourcesAmountAsync returns how
 * many such directories were found. Preparation adds the ones that still exist to
 * PreparedResources as DirectoryInfo objects, without copying or extracting anything.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Installer.Core.Helpers;
using Installer.Core.Utilities.Logging;

namespace Installer.Core.Utilities.ComponentsResourcesManagement.DriverResourcesManagament
#nullable enable
{
    [SuppressMessage("ReSharper", "UnusedMember.Global")]
    public class UnpackedDriversResourcesManager : ComponentsResourcesManagerBase<UnpackedDriversResourcesManager>
    {
        public override async Task<int> GetResourcesAmountAsync()
        {
            var driversInAppFolder = await GetDriversInAppFolderAsync().ConfigureAwait(false);
            return driversInAppFolder.Count;
        }
        protected override async Task PrepareResourcesForBeingUsedAsync()
        {
            var driversInAppFolder = await GetDriversInAppFolderAsync().ConfigureAwait(false);
            // A null or empty result leaves PreparedResources untouched and returns without error.
            if (driversInAppFolder is not {Count: not 0})
            {
                return;
            }
            try
            {
                // Existence is checked again because a directory can be removed between the search
                // and this point.
                var existingFolders = driversInAppFolder.Where(folder => Directory.Exists(folder));
                var existingDirectories = existingFolders.Select(folder => new DirectoryInfo(folder));
                foreach (var directory in existingDirectories)
                    PreparedResources.Add(directory);
            }
            catch (Exception exception)
            {
                Logger.Exception(exception);
                throw;
            }
        }
        private static async Task<ICollection<string>> GetDriversInAppFolderAsync()
        {
            var assemblyDirectory = GeneralHelpers.GetInstallerExeLocation();
            // IsGraphicsDirectoryWithDriver serves both as the search condition and as a second
            // filter on the returned results.
            return (await Task.Run(() => DiskManagementHelpers.SearchForDirectoriesThatSatisfyCondition(assemblyDirectory,IsGraphicsDirectoryWithDriver, 2).ToList()).ConfigureAwait(false)).Where(IsGraphicsDirectoryWithDriver).ToList();
        }

        private static bool IsGraphicsDirectoryWithDriver(string directoryPath)
        {
            if (string.IsNullOrEmpty(directoryPath) || !Directory.Exists(directoryPath))
                return false;
            // GetFiles with this pattern looks only in the directory itself, not in its
            // subdirectories.
            return new DirectoryInfo(directoryPath).GetFiles("igdmd32.dll").Any();
        }

    }
}
