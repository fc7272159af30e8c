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
    public class GraphicsUpdateSelector : IDriverSelector
    {
        private readonly ICollection<DeviceDataBundle> _devicesData;

        /// <summary>
        /// Cached after the first read, so later changes to the device data do not alter it.
        /// </summary>
        private ConcurrentBag<DriverDataBundle> _driversToInstall;

        public GraphicsUpdateSelector(ICollection<DeviceDataBundle> devicesData)
        {
            _devicesData       = devicesData ?? throw new ArgumentNullException(nameof(devicesData));
            DriversToUninstall = new AsyncLazy<ConcurrentBag<DriverDataBundle>>(SearchDriversToUninstallAsync);
        }


        public AsyncLazy<ConcurrentBag<DriverDataBundle>> DriversToUninstall { get; }


        public ConcurrentBag<DriverDataBundle> DriversToInstall
            => _driversToInstall ??= SearchDriversToInstall();


        /// <summary>
        /// Picks, per device, the installer INF matching it; devices without a match get nothing.
        /// </summary>
        private ConcurrentBag<DriverDataBundle> SearchDriversToInstall()
        {
            var infsToInstall = new ConcurrentBag<DriverDataBundle>();

            // Runs in parallel, so the result is a ConcurrentBag with no order.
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


        /// <summary>
        /// Removes unused store packages, when allowed, and the current driver only in a narrower
        /// case than a clean reinstall.
        /// </summary>
        private async Task<ConcurrentBag<DriverDataBundle>> SearchDriversToUninstallAsync()
        {
            var infsToUninstall = new ConcurrentBag<DriverDataBundle>();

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

                // On update the current Intel display driver is removed only when it is a legacy
                // INF; a current non-legacy one stays in place.
                if (dev.InfUsedByDevice is DisplayInfFile { } display && display.IsLegacyInfFile() && display.IsIntelManufacturer)
                {
                    infsToUninstall.Add(new DriverDataBundle(dev.Device, display));
                }
            })).ConfigureAwait(false);

            return infsToUninstall;
        }
    }
}
