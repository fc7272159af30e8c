/*
 * Finds driver-store INF files for a device of any class. It resolves the INF the device currently
 * uses, lists the INFs that support the device, and keeps those that no device uses. Unlike the
 * display selector, it loads the in-use INF directly from the device's driver store path. It also
 * builds the candidate list from DriversCollectionUtility.DriverStoreIntelInfFiles without a
 * manufacturer check. The constructor wraps each search in an AsyncLazy.
 * UnusedIntelDriversForDevice awaits DriversForDevice, and every search logs its exceptions and
 * returns null or an empty list instead of throwing.
 */
using Installer.Core.Managers.DeviceOperation.OperationTypes.Driver.DriverBehaviourSelector.SelectorBase.CompatibilityValidator;
using Installer.Core.Models;
using Installer.Core.Models.DeviceReader.Devices;
using Installer.Core.Models.InfReader.InfFiles;
using Installer.Core.Models.InfReader.InfFiles.Factory;
using Installer.Core.Utilities;
using Installer.Core.Utilities.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Installer.Core.Managers.DeviceOperation.OperationTypes.Driver.DriverBehaviourSelector.SelectorBase.DriverStoreInfSelector.Selectors
{
    public class GeneralClassSelector : IDriverStoreInfSelector
    {
        /// <summary>
        /// Validator bound to this device; it decides whether a given INF supports the device.
        /// </summary>
        private readonly CompatibilityValidationManager _compatibilityValidationManager;

        public GeneralClassSelector(
            IDevice device)
        {
            Device = device ?? throw new ArgumentNullException(nameof(device));

            _compatibilityValidationManager = new CompatibilityValidationManager(Device);
            DriverInUse = new AsyncLazy<IInfFile>(SearchDriverInUseAsync);
            DriversForDevice = new AsyncLazy<ICollection<IInfFile>>(SearchInfFilesSupportingDeviceAsync);
            // Depends on DriversForDevice, which is created on the line above.
            UnusedIntelDriversForDevice = new AsyncLazy<ICollection<IInfFile>>(SearchUnusedIntelDriversForDeviceAsync);
        }

        public IDevice Device { get; }

        public AsyncLazy<IInfFile> DriverInUse { get; }

        public AsyncLazy<ICollection<IInfFile>> UnusedIntelDriversForDevice { get; }

        /// <summary>
        /// Public here, unlike the display selector's private list: every supported driver-store
        /// INF, highest version first.
        /// </summary>
        public AsyncLazy<ICollection<IInfFile>> DriversForDevice { get; }

        #region Helper methods

        private async Task<IInfFile> SearchDriverInUseAsync()
        {
            try
            {
                // A device with no Version is treated as having no driver in use, so no INF file
                // is read.
                if (Device?.Version is null)
                {
                    return null;
                }

                var driverStoreLocationPath = Device?.DriverStoreLocationPath;

                if (driverStoreLocationPath is null)
                {
                    return null;
                }

                // Builds the INF object from the path rather than looking it up in the scanned
                // collection. This means the file at the device's path is read even if the scan
                // did not keep it.
                var infFileFactory = new InfFileFactory();

                // Collect the INF for the device in use
                var driverStoreInf = await infFileFactory
                    .CreateInfFileAsync(driverStoreLocationPath)
                    .ConfigureAwait(false);

                return driverStoreInf;
            }
            catch (Exception ex)
            {
                Logger.Exception(ex, $"Something went wrong while searching for a driver in the device's use, device: {Device?.DisplayName ?? "NULL"}.");
            }

            // Reached only after an exception has been logged, so the result is null.
            return default;
        }

        private async Task<ICollection<IInfFile>> SearchUnusedIntelDriversForDeviceAsync()
        {
            try
            {
                // Search for unused display driver inf files
                var matchingDrivers = await DriversForDevice;
                var unusedDriversForDevice = new List<IInfFile>();

                // Checks each candidate's IsInUseByAnyDevice in turn, so the result keeps the
                // highest-version-first order of DriversForDevice.
                foreach (var drv in matchingDrivers)
                {
                    if (!await drv.IsInUseByAnyDevice)
                    {
                        unusedDriversForDevice.Add(drv);
                    }
                }

                return unusedDriversForDevice;
            }
            catch (Exception ex)
            {
                Logger.Exception(ex, $"Something went wrong while searching for unused Intel drivers for device: {Device?.DisplayName ?? "NULL"}.");
            }

            return new List<IInfFile>();
        }

        /// <summary>
        /// Applies only the validator's compatibility check, then sorts by Version, highest first.
        /// ToList runs the parallel query once and fixes the order.
        /// </summary>
        private async Task<ICollection<IInfFile>> SearchInfFilesSupportingDeviceAsync()
        {
            try
            {
                // Searches every INF that the driver store scan keeps, not only the display ones.
                return (await DriversCollectionUtility.DriverStoreIntelInfFiles)
                    .AsParallel()
                    .AsOrdered()
                    .Where(inf => _compatibilityValidationManager.IsSupportedByInf(inf))
                    .OrderByDescending(inf => inf?.Version)
                    .ToList();
            }
            catch (Exception ex)
            {
                Logger.Exception(ex, $"Something went wrong while searching for INF files that support device: {Device?.DisplayName ?? "NULL"}");
            }

            // On failure the result is an empty list, not null.
            return new List<IInfFile>();
        }

        #endregion
    }
}
