/*
 * Ranks the installer's media INF files that support a device and hands them out one at a time.
 * SortedInfFilesForDevice takes the MediaInfFile entries from
 * DriversCollectionUtility.InstallerInfFiles, checks them in parallel with the compatibility
 * validator, and sorts the survivors. MatchingInfToDevice returns the top entry and resets a
 * cursor to 0. Each later call to GetNextMatchingInfToDeviceAsync moves the cursor forward and
 * returns the next entry, or null once the list is used up. Errors are logged and turned into null
 * or an empty list.
 */
using Installer.Core.Managers.DeviceOperation.OperationTypes.Driver.DriverBehaviourSelector.SelectorBase.CompatibilityValidator;
using Installer.Core.Models;
using Installer.Core.Models.DeviceReader.Devices;
using Installer.Core.Models.InfReader.InfFiles;
using Installer.Core.Models.InfReader.InfFiles.InfFileTypes;
using Installer.Core.Utilities;
using Installer.Core.Utilities.Logging;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Installer.Core.Managers.DeviceOperation.OperationTypes.Driver.DriverBehaviourSelector.SelectorBase.InstallerInfSelector.Selectors
{
    public class MediaClassSelector : IInstallerInfSelector
    {
        /// <summary>
        /// Static, so every MediaClassSelector instance locks on this same object, even though each
        /// instance keeps its own cursor.
        /// </summary>
        private static readonly object SyncObject = new object();

        private readonly CompatibilityValidationManager _compatibilityValidationManager;

        /// <summary>
        /// Index in the sorted list of the INF handed out last. Index 0 is the one
        /// MatchingInfToDevice returns.
        /// </summary>
        private int _indexOfLastInfTaken;

        public MediaClassSelector(
            IDevice device)
        {
            Device = device ?? throw new ArgumentNullException(nameof(device));

            _compatibilityValidationManager = new CompatibilityValidationManager(Device);
            MatchingInfToDevice = new AsyncLazy<IInfFile>(GetMostSuitableInfAsync);
            SortedInfFilesForDevice = new AsyncLazy<ICollection<MediaInfFile>>(CollectMediaInfFilesForDeviceAsync);
        }

        public IDevice Device { get; }

        public AsyncLazy<IInfFile> MatchingInfToDevice { get; }

        /// <summary>
        /// Each read and each write of the cursor is done under SyncObject.
        /// </summary>
        private int IndexOfLastInfTaken
        {
            get
            {
                lock (SyncObject)
                {
                    return _indexOfLastInfTaken;
                }
            }

            set
            {
                lock (SyncObject)
                {
                    _indexOfLastInfTaken = value;
                }
            }
        }

        private AsyncLazy<ICollection<MediaInfFile>> SortedInfFilesForDevice { get; }

        #region Public methods

        public async Task<IInfFile> GetNextMatchingInfToDeviceAsync()
        {
            var result = default(IInfFile);

            try
            {
                // The cursor starts at 0, so the first call reads index 1, the entry after the top
                // one. With two entries, the next call reads index 2, and ElementAtOrDefault gives
                // null.
                ++IndexOfLastInfTaken;

                result = (await SortedInfFilesForDevice).ElementAtOrDefault(IndexOfLastInfTaken);
            }
            catch (Exception ex)
            {
                Logger.Exception(ex, $"Something went wrong while getting next matching INF file for media device: {Device?.DisplayName ?? "NULL"}.");
            }

            return result;
        }

        #endregion

        #region Helper methods

        private async Task<IInfFile> GetMostSuitableInfAsync()
        {
            var result = default(IInfFile);

            try
            {
                // Resets the cursor so that following GetNext calls continue from the entry after
                // the top one.
                IndexOfLastInfTaken = 0;

                result = (await SortedInfFilesForDevice).FirstOrDefault();
            }
            catch (Exception ex)
            {
                Logger.Exception(ex, $"Something went wrong while getting most suitable INF file for media device: {Device?.DisplayName ?? "NULL"}.");
            }

            return result;
        }

        private async Task<ICollection<MediaInfFile>> CollectMediaInfFilesForDeviceAsync()
        {
            var result = default(ICollection<MediaInfFile>);

            try
            {
                // Keeps only the MediaInfFile entries from the installer's INF collection.
                var availableMediaInfFiles = (await DriversCollectionUtility.InstallerInfFiles).Where(inf => inf is MediaInfFile);

                // Sorts by Version, highest first. Ties are broken by file name without extension,
                // in descending order: with equal versions, "b.inf" comes before "a.inf".
                result = (await SearchCompatibleMediaInfFilesAsync(availableMediaInfFiles).ConfigureAwait(false))
                    .OrderByDescending(inf => inf.Version)
                    .ThenByDescending(inf => Path.GetFileNameWithoutExtension(inf.InfFilePath))
                    .Where(inf => inf != default)
                    .ToList();
            }
            catch (Exception ex)
            {
                Logger.Exception(ex, $"Something went wrong while finalizing collection of the available INF files for media device: {Device?.DisplayName ?? "NULL"}.");
            }

            // If an exception left result null, an empty list is returned so callers can always
            // enumerate.
            return result ?? new List<MediaInfFile>();
        }

        private Task<List<MediaInfFile>> SearchCompatibleMediaInfFilesAsync(
            IEnumerable<IInfFile> searchableList)
        {
            // Task.Run moves the parallel compatibility check off the calling thread. A
            // ConcurrentBag takes the concurrent adds from Parallel.ForEach. The bag has no set
            // order, which is why the caller sorts afterwards.
            return Task.Run(() =>
            {
                var filteredList = new ConcurrentBag<MediaInfFile>();

                Parallel.ForEach(searchableList, inf =>
                {
                    if (inf is MediaInfFile castedInf &&
                        _compatibilityValidationManager.IsSupportedByInf(castedInf))
                    {
                        filteredList.Add(castedInf);
                    }
                });

                return filteredList.ToList();
            });
        }

        #endregion
    }
}
