/*
 * Finds audio INF files in the driver store for one device: the one the device currently uses, and
 * the Intel ones whose OS-compatible models sections match the device. Both searches are wrapped
 * in AsyncLazy and read the shared DriversCollectionUtility.DriverStoreIntelAudioInfFiles
 * collection. Failures are logged and give null or an empty list.
 */
using Installer.Core.Managers.DeviceOperation.OperationTypes.Driver.DriverBehaviourSelector.SelectorBase.CompatibilityValidator;
using Installer.Core.Managers.DeviceOperation.OperationTypes.Driver.DriverBehaviourSelector.SelectorBase.CompatibilityValidator.Validators;
using Installer.Core.Models;
using Installer.Core.Models.DeviceReader.Devices;
using Installer.Core.Models.InfReader.InfFiles;
using Installer.Core.Models.InfReader.InfFiles.InfFileTypes;
using Installer.Core.Utilities;
using Installer.Core.Utilities.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Installer.Core.Managers.DeviceOperation.OperationTypes.Driver.DriverBehaviourSelector.SelectorBase.DriverStoreInfSelector.Selectors
{
    public class MediaClassSelector : IDriverStoreInfSelector
    {
        /// <summary>
        /// Built once per selector and shared by every INF check, so the parallel filter below
        /// calls the same validators from several threads.
        /// </summary>
        readonly CompatibilityValidationManager _compatibilityValidationManager;

        public MediaClassSelector(IDevice device)
        {
            Device = device ?? throw new ArgumentNullException(nameof(device));
            _compatibilityValidationManager = new CompatibilityValidationManager(Device);

            // Construction starts no search; each search method is handed to an AsyncLazy and runs
            // from there.
            DriverInUse = new AsyncLazy<IInfFile>(SearchDriverInUseAsync);
            // Holds every Intel-manufacturer INF that supports the device, newest version first;
            // the INF found by DriverInUse is not filtered out of this list.
            UnusedIntelDriversForDevice = new AsyncLazy<ICollection<IInfFile>>(SearchIntelAudioInfFilesSupportingDeviceAsync);
        }

        public IDevice Device { get; }

        public AsyncLazy<IInfFile?> DriverInUse { get; }
        public AsyncLazy<ICollection<IInfFile>> UnusedIntelDriversForDevice { get; }

        private async Task<ICollection<IInfFile>> SearchIntelAudioInfFilesSupportingDeviceAsync()
        {
            try
            {
                // AsOrdered keeps the store order through the parallel filter, and the final
                // OrderByDescending on Version puts the newest INF first.
                return (await DriversCollectionUtility.DriverStoreIntelAudioInfFiles)
                            .AsParallel()
                            .AsOrdered()
                            .Where(i => i.IsIntelManufacturer && _compatibilityValidationManager.IsSupportedByInf(i))
                            .OrderByDescending(inf => inf?.Version)
                        .Cast<IInfFile>().ToList();
            }
            catch (Exception e)
            {
                Logger.Exception(e, $"Something went wrong while searching for INF files that support device: {Device?.DisplayName ?? "NULL"}");
            }
            return new List<IInfFile>();
        }

        private async Task<IInfFile?> SearchDriverInUseAsync()
        {
            try
            {
                // Without a driver version on the device, no in-use INF is looked up and null is
                // returned.
                if (Device?.Version == null)
                    return null;

                var driverStoreLocationPath = Device?.DriverStoreLocationPath;
                if (driverStoreLocationPath == null)
                    return null;

                // The in-use INF is the store entry whose path equals the device's
                // DriverStoreLocationPath, ignoring case; if none matches, the result is null.
                return (from inf in await DriversCollectionUtility.DriverStoreIntelAudioInfFiles
                        where inf.InfFilePath.Equals(driverStoreLocationPath, StringComparison.OrdinalIgnoreCase)
                        select inf).FirstOrDefault();
            }
            catch (Exception e)
            {
                Logger.Exception(e, $"Something went wrong while searching for a driver in the device's use, device: {Device?.DisplayName ?? "NULL"}.");
            }
            return null;
        }
    }
}
