/*
 * Finds the directories that hold unpacked driver files by asking each resource manager in turn
 * and caching the first non-empty answer. The unpacked-drivers manager is asked before the
 * embedded one, and later managers are skipped once a manager yields a directory. A manager
 * exception is logged and rethrown, so DirectoriesWithUnzippedDriverFiles then faults instead of
 * returning an empty list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Installer.Core.Models;
using Installer.Core.Utilities.ComponentsResourcesManagement;
using Installer.Core.Utilities.ComponentsResourcesManagement.DriverResourcesManagament;
using Installer.Core.Utilities.Logging;

namespace Installer.Core.Utilities
{
    public sealed class DriverResourcesManagementUtility : SingletonBase<DriverResourcesManagementUtility>
    {
        /// <summary>
        /// The list order is the search order: the embedded manager is asked only when the unpacked
        /// one gives no directories.
        /// </summary>
        private readonly List<IResourcesManager> _driverResourceManagers = new List<IResourcesManager>
        {
            UnpackedDriversResourcesManager.Instance,
            EmbeddedDriversResourcesManager.Instance
        };

        private ICollection<string> _driverDirectories;

        public DriverResourcesManagementUtility()
        {
            DirectoriesWithUnzippedDriverFiles = new AsyncLazy<ICollection<string>>(GetDirectoriesWithUnzippedDriverFilesAsync);
        }

        public AsyncLazy<ICollection<string>> DirectoriesWithUnzippedDriverFiles { get; private set; }

        private async Task<ICollection<string>> GetDirectoriesWithUnzippedDriverFilesAsync()
        {
            // Returns the cached list, which includes an empty list cached by an earlier call.
            if (_driverDirectories != null)
                return _driverDirectories;

            foreach (var manager in _driverResourceManagers)
            {
                try
                {
                    var preparedFolders = await manager.PrepareResourcesAsync().ConfigureAwait(false);

                    // Only DirectoryInfo entries count, so a manager that returns only files
                    // yields an empty list and the loop moves on.
                    _driverDirectories = preparedFolders.OfType<DirectoryInfo>()
                                                        .Select(directory => directory.FullName)
                                                        .ToList();

                    if (_driverDirectories.Any())
                        return _driverDirectories;
                }
                catch (Exception e)
                {
                    Logger.Exception(e);
                    throw;
                }
            }

            // When no manager gives a directory, the last manager's empty list is returned, or a
            // new one if the list was never set.
            return _driverDirectories ?? (_driverDirectories = new List<string>());
        }
    }
}
