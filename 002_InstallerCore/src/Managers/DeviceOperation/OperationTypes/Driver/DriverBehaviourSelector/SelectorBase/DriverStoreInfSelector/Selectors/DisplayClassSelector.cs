/*
 * Finds the Intel display INF files in the driver store for one device: the INF the device
 * currently uses, and the supported INFs that no device uses. The constructor wraps each search in
 * an AsyncLazy. The unused search awaits IntelDisplayDriversForDevice, and that list is built by
 * filtering DriversCollectionUtility.DriverStoreIntelDisplayInfFiles. Each search catches and logs
 * its exceptions. Instead of throwing, it returns null or an empty list.
 */
using Installer.Core.Managers.DeviceOperation.OperationTypes.Driver.DriverBehaviourSelector.SelectorBase.CompatibilityValidator;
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
    public class DisplayClassSelector : IDriverStoreInfSelector
    {
        /// <summary>
        /// Validator bound to this device; it decides whether a given INF supports the device.
        /// </summary>
        private readonly CompatibilityValidationManager _compatibilityValidationManager;

        public DisplayClassSelector(
            IDevice device)
        {
            Device = device ?? throw new ArgumentNullException(nameof(device));

            _compatibilityValidationManager = new CompatibilityValidationManager(Device);
            DriverInUse = new AsyncLazy<IInfFile>(SearchDriverInUseAsync);
            IntelDisplayDriversForDevice = new AsyncLazy<ICollection<DisplayInfFile>>(SearchIntelDisplayInfFilesSupportingDeviceAsync);
            // Depends on IntelDisplayDriversForDevice, which is created on the line above.
            UnusedIntelDriversForDevice = new AsyncLazy<ICollection<IInfFile>>(SearchUnusedIntelDriversForDeviceAsync);
        }

        public IDevice Device { get; }

        public AsyncLazy<IInfFile> DriverInUse { get; }

        public AsyncLazy<ICollection<IInfFile>> UnusedIntelDriversForDevice { get; }

        /// <summary>
        /// Intermediate list of supported Intel display INFs, newest first. It is the input for the
        /// unused-driver search.
        /// </summary>
        private AsyncLazy<ICollection<DisplayInfFile>> IntelDisplayDriversForDevice { get; }

        #region Helper methods

        private async Task<IInfFile> SearchDriverInUseAsync()
        {
            try
            {
                // A device with no Version is treated as having no driver in use.
                if (Device?.Version is null)
                {
                    return null;
                }

                var driverStoreLocationPath = Device?.DriverStoreLocationPath;

                if (driverStoreLocationPath is null)
                {
                    return null;
                }

                // Compares the device's driver store path with each INF path, ignoring case, and
                // returns the first match or null. For example, paths that differ only in letter
                // case still match.
                return (await DriversCollectionUtility.DriverStoreIntelDisplayInfFiles)
                    .FirstOrDefault(inf => inf.InfFilePath.Equals(driverStoreLocationPath, StringComparison.OrdinalIgnoreCase));
            }
            catch (Exception ex)
            {
                Logger.Exception(ex, $"Something went wrong while searching for a driver in the device's use, device: {Device?.DisplayName ?? "NULL"}.");
            }

            // Reached only after an exception has been logged, so the result is null.
            return default;
        }

        /// <summary>
        /// Keeps only INFs from an Intel manufacturer that the validator accepts, then sorts by
        /// Version, highest first. ToList materializes the parallel query once, so the sort is not
        /// repeated.
        /// </summary>
        private async Task<ICollection<DisplayInfFile>> SearchIntelDisplayInfFilesSupportingDeviceAsync()
        {
            try
            {
                // Filter out non-Intel display drivers
                // Filter out non-supported INF models so we return the appropriate INF
                return (await DriversCollectionUtility.DriverStoreIntelDisplayInfFiles)
                    .AsParallel()
                    .AsOrdered()
                    .Where(i => i.IsIntelManufacturer && _compatibilityValidationManager.IsSupportedByInf(i))
                    .OrderByDescending(inf => inf?.Version)
                    .ToList();
            }
            catch (Exception ex)
            {
                Logger.Exception(ex, $"Something went wrong while searching for INF files that support device: {Device?.DisplayName ?? "NULL"}");
            }

            // On failure the result is an empty list, not null, so callers can enumerate it
            // without a check.
            return new List<DisplayInfFile>();
        }

        private async Task<ICollection<IInfFile>> SearchUnusedIntelDriversForDeviceAsync()
        {
            try
            {
                // Search for unused display driver inf files
                var matchingDisplayDrivers = await IntelDisplayDriversForDevice;
                var unusedDriversForDevice = new List<DisplayInfFile>();

                // Awaits each INF's IsInUseByAnyDevice one at a time, so the newest-first order
                // carries over into the result.
                foreach (var drv in matchingDisplayDrivers)
                {
                    if (!await drv.IsInUseByAnyDevice)
                    {
                        unusedDriversForDevice.Add(drv);
                    }
                }

                // Converts each DisplayInfFile to IInfFile so the result fits the interface's
                // collection type.
                return unusedDriversForDevice.Select(u => u as IInfFile).ToList();
            }
            catch (Exception ex)
            {
                Logger.Exception(ex, $"Something went wrong while searching for unused Intel drivers for device: {Device?.DisplayName ?? "NULL"}.");
            }

            return new List<IInfFile>();
        }

        #endregion
    }
}
