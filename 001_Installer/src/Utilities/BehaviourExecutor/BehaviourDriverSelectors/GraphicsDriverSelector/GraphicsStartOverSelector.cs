#region

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Installer.Core.Managers.DeviceOperation.OperationTypes.Driver.DriverBehaviourSelector.SelectorBase.DriverStoreInfSelector;
using Installer.Core.Models;
using Installer.Core.Models.InfReader.InfFiles.InfFileTypes;

#endregion

#pragma warning disable 1591

namespace Installer.Utilities.BehaviourExecutor.BehaviourDriverSelectors.GraphicsDriverSelector
{
    public class GraphicsStartOverSelector : IDriverSelector
    {
        private readonly ICollection<DeviceDataBundle> _devicesData;
        private ConcurrentBag<DriverDataBundle>        _driversToInstall;


        /// <summary>
        /// Devices are searched lazily, so the collection is read when a driver list is first
        /// requested, not at construction.
        /// </summary>
        public GraphicsStartOverSelector(ICollection<DeviceDataBundle> devicesData)
        {
            _devicesData      = devicesData ?? throw new ArgumentNullException(nameof(devicesData));
            // The uninstall search starts only when DriversToUninstall is first awaited.
            DriversToUninstall = new AsyncLazy<ConcurrentBag<DriverDataBundle>>(SearchDriversToUninstallAsync);
        }


        public AsyncLazy<ConcurrentBag<DriverDataBundle>> DriversToUninstall { get; }


        public ConcurrentBag<DriverDataBundle> DriversToInstall
            => _driversToInstall ??= SearchDriversToInstall();


        /// <summary>
        /// Adds one entry per device that has a matching installer INF; devices without one are
        /// skipped, so an empty device list gives an empty bag.
        /// </summary>
        private ConcurrentBag<DriverDataBundle> SearchDriversToInstall()
        {
            var infsToInstall = new ConcurrentBag<DriverDataBundle>();

            // ConcurrentBag is needed because devices are processed in parallel; the bag keeps no
            // order.
            Parallel.ForEach(_devicesData, dev =>
            {
                var matchingInstallerInf = dev.MatchingInstallerInf;
                if (matchingInstallerInf != null)
                {
                    infsToInstall.Add(new DriverDataBundle(dev.Device, matchingInstallerInf));
                }
            });

            return infsToInstall;
        }


        private async Task<ConcurrentBag<DriverDataBundle>> SearchDriversToUninstallAsync()
        {
            var infsToUninstall = new ConcurrentBag<DriverDataBundle>();

            // All devices are searched concurrently and the result is returned only after every
            // device finishes; a failure in one device faults the whole task.
            await Task.WhenAll(_devicesData.Select(async dev =>
            {
                var selector = new DriverStoreInfSelectorsManager(dev.Device);


                // Store packages not in use are collected only when the helper permits removing
                // old drivers.
                if (DriverSelectorHelpers.CanUninstallOldDrivers())
                {
                    foreach (var inf in await selector.UnusedIntelDriversForDevice)
                    {
                        infsToUninstall.Add(new DriverDataBundle(dev.Device, inf));
                    }
                }

                // For a clean reinstall the driver the device currently uses is also removed, but
                // only if it is an Intel display INF.
                if (dev.InfUsedByDevice is DisplayInfFile display && display.IsIntelManufacturer)
                {
                    infsToUninstall.Add(new DriverDataBundle(dev.Device, display));
                }
            })).ConfigureAwait(false);

            return infsToUninstall;
        }
    }
}
