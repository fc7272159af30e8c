using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Installer.Core.Managers.DeviceOperation.OperationTypes.Driver.DriverBehaviourSelector.SelectorBase.DriverStoreInfSelector;
using Installer.Core.Models;

namespace Installer.Utilities.BehaviourExecutor.BehaviourDriverSelectors.AudioDriverSelector
{
    /// <summary>
    /// Update keeps the driver in use: only unused store packages are removed before the matching
    /// installer INF is installed.
    /// </summary>
    public class AudioUpdateSelector : IDriverSelector
    {
        private readonly ICollection<DeviceDataBundle> _devicesData;

        private ConcurrentBag<DriverDataBundle> _driversToInstall;

        public AudioUpdateSelector(ICollection<DeviceDataBundle> devicesData)
        {
            _devicesData       = devicesData ?? throw new ArgumentNullException(nameof(devicesData));
            DriversToUninstall = new AsyncLazy<ConcurrentBag<DriverDataBundle>>(SearchDriversToUninstallAsync);
        }

        public AsyncLazy<ConcurrentBag<DriverDataBundle>> DriversToUninstall { get; }


        public ConcurrentBag<DriverDataBundle> DriversToInstall
            => _driversToInstall ??= SearchDriversToInstall();


        /// <summary>
        /// Devices without a matching installer INF are skipped, so an empty result means nothing
        /// to install.
        /// </summary>
        private ConcurrentBag<DriverDataBundle> SearchDriversToInstall()
        {
            var infsToInstall = new ConcurrentBag<DriverDataBundle>();

            // Runs in parallel; the bag keeps no order.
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
        /// Unlike the other actions, the current driver is never added here, only unused store
        /// packages.
        /// </summary>
        private async Task<ConcurrentBag<DriverDataBundle>> SearchDriversToUninstallAsync()
        {
            var infsToUninstall = new ConcurrentBag<DriverDataBundle>();

            await Task.WhenAll(_devicesData.Select(async dev =>
            {
                var selector = new DriverStoreInfSelectorsManager(dev.Device);

                // When removing old drivers is not allowed, the result is empty for every device.
                if (DriverSelectorHelpers.CanUninstallOldDrivers())
                {
                    foreach (var inf in await selector.UnusedIntelDriversForDevice)
                    {
                        infsToUninstall.Add(new DriverDataBundle(dev.Device, inf));
                    }
                }
            })).ConfigureAwait(false);

            return infsToUninstall;
        }
    }
}
