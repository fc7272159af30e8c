using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Installer.Core.Managers.DeviceOperation.OperationTypes.Driver.DriverBehaviourSelector.SelectorBase.DriverStoreInfSelector;
using Installer.Core.Models;
using Installer.Core.Models.InfReader.InfFiles.InfFileTypes;

namespace Installer.Utilities.BehaviourExecutor.BehaviourDriverSelectors.GraphicsDriverSelector
{
    /// <summary>
    /// Uninstall only: nothing is installed, and each read of DriversToInstall returns a new empty
    /// bag.
    /// </summary>
    public class GraphicsUninstallSelector : IDriverSelector
    {
        private readonly ICollection<DeviceDataBundle> _devicesData;

        public GraphicsUninstallSelector(ICollection<DeviceDataBundle> devicesData)
        {
            _devicesData       = devicesData ?? throw new ArgumentNullException(nameof(devicesData));
            DriversToUninstall = new AsyncLazy<ConcurrentBag<DriverDataBundle>>(SearchDriversToUninstallAsync);
        }

        public AsyncLazy<ConcurrentBag<DriverDataBundle>> DriversToUninstall { get; }
        public ConcurrentBag<DriverDataBundle>            DriversToInstall   => new ConcurrentBag<DriverDataBundle>();


        /// <summary>
        /// Collects unused store packages, when allowed, and the Intel display INF each device
        /// currently uses.
        /// </summary>
        private async Task<ConcurrentBag<DriverDataBundle>> SearchDriversToUninstallAsync()
        {
            var infsToUninstall = new ConcurrentBag<DriverDataBundle>();

            // Devices are searched concurrently; the bag is shared, so no order is kept among
            // entries.
            await Task.WhenAll(_devicesData.Select(async dev =>
            {
                var selector = new DriverStoreInfSelectorsManager(dev.Device);

                if (DriverSelectorHelpers.CanUninstallOldDrivers())
                {
                    foreach (var inf in await selector.UnusedIntelDriversForDevice)
                    {
                        infsToUninstall.Add(new DriverDataBundle(dev.Device, inf));
                    }
                }

                // Only Intel display INFs are removed; a device on another vendor's driver keeps
                // it.
                if (dev.InfUsedByDevice is DisplayInfFile display && display.IsIntelManufacturer)
                {
                    infsToUninstall.Add(new DriverDataBundle(dev.Device, display));
                }
            })).ConfigureAwait(false);

            return infsToUninstall;
        }
    }
}
