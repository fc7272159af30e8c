/*
 * Chooses, for each device whose current INF is a display INF, which drivers to install and which
 * to remove during a graphics repair. The install list is built the first time DriversToInstall is
 * read, using a parallel loop, and is then kept in _driversToInstall. The uninstall list is
 * wrapped in an AsyncLazy that runs one async task per device and awaits them all. Both lists are
 * ConcurrentBag instances because devices are processed concurrently, so their entry order is not
 * fixed. Devices whose current INF is not a display INF add nothing to either list.
 */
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
    public class GraphicsRepairSelector : IDriverSelector
    {
        private readonly ICollection<DeviceDataBundle> _devicesData;
        private ConcurrentBag<DriverDataBundle> _driversToInstall;

        public GraphicsRepairSelector(ICollection<DeviceDataBundle> devicesData)
        {
            _devicesData = devicesData ?? throw new ArgumentNullException(nameof(devicesData));
            DriversToUninstall = new AsyncLazy<ConcurrentBag<DriverDataBundle>>(SearchDriversToUninstallAsync);
        }

        public AsyncLazy<ConcurrentBag<DriverDataBundle>> DriversToUninstall { get; }

        /// <summary>
        /// Built on the first read and stored, so later reads return the same bag without searching
        /// again.
        /// </summary>
        public ConcurrentBag<DriverDataBundle> DriversToInstall => _driversToInstall ??= SearchDriversToInstall();

        private ConcurrentBag<DriverDataBundle> SearchDriversToInstall()
        {
            var infsToInstall = new ConcurrentBag<DriverDataBundle>();

            // Collect drivers to install
            Parallel.ForEach(_devicesData, dev =>
            {
                switch (dev.InfUsedByDevice)
                {
                    case DisplayInfFile usedInf:
                        // A non-legacy INF in use is reinstalled as it is. A legacy one is swapped
                        // for the installer's matching INF, and if that is null the device gets no
                        // install entry.
                        var infToInstall = !usedInf.IsLegacyInfFile() ? usedInf : dev.MatchingInstallerInf;
                        if (infToInstall != null)
                            infsToInstall.Add(new DriverDataBundle(dev.Device, infToInstall));
                        break;

                    default:
                        break;
                }
            });

            // Each device adds at most one entry. For example, three display devices, one of which
            // has a legacy INF with no matching installer INF, give two entries.
            return infsToInstall;
        }

        /// <summary>
        /// For each display device, collects the unused Intel drivers from DriverStore when
        /// removing old drivers is allowed. It also adds the device's own INF when that INF is
        /// legacy and made by Intel.
        /// </summary>
        private async Task<ConcurrentBag<DriverDataBundle>> SearchDriversToUninstallAsync()
        {
            var infsToUninstall = new ConcurrentBag<DriverDataBundle>();

            // Collect drivers to uninstall
            await Task.WhenAll(_devicesData.Select(async dev =>
            {
                var usedInf = dev.InfUsedByDevice;
                switch (usedInf)
                {
                    case DisplayInfFile usedInfCasted:
                        {
                            // The DriverStore manager is created for every display device, but it
                            // is only queried when the NoUninstall switch is off.
                            var driverStore = new DriverStoreInfSelectorsManager(dev.Device);

                            // Gather other Intel drivers for the device from DriverStore
                            if (DriverSelectorHelpers.CanUninstallOldDrivers())
                            {
                                // The lookup is awaited inside each device's task, so lookups for
                                // different devices overlap under Task.WhenAll.
                                foreach (var driverStoreInf in await driverStore.UnusedIntelDriversForDevice)
                                    infsToUninstall.Add(new DriverDataBundle(dev.Device, driverStoreInf));
                            }

                            // There is no point in uninstalling one legacy driver.
                            // Microsoft uninstall all legacy drivers named same if there are more
                            // If we happen to find legacy drivers with different names, we should uninstall them as well as other drivers
                            if (usedInfCasted.IsLegacyInfFile() && usedInfCasted.IsIntelManufacturer)
                                infsToUninstall.Add(new DriverDataBundle(dev.Device, usedInfCasted));
                            break;
                        }

                    default:
                        break;
                }
            })).ConfigureAwait(false);

            // The bag can be empty, for example when NoUninstall is set and no device uses a
            // legacy Intel INF.
            return infsToUninstall;
        }
    }
}
