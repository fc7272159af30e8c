using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Installer.Core.Managers.DeviceOperation.OperationTypes.Driver.DriverBehaviourSelector.SelectorBase.DriverStoreInfSelector;
using Installer.Core.Models;
using Installer.Core.Models.InfReader.InfFiles.InfFileTypes;

namespace Installer.Utilities.BehaviourExecutor.BehaviourDriverSelectors.AudioDriverSelector
{
    /// <summary>
    /// Uninstall only: each read of DriversToInstall gives a new empty bag.
    /// </summary>
    public class AudioUninstallSelector : IDriverSelector
    {
        private readonly ICollection<DeviceDataBundle> _devicesData;


        public AudioUninstallSelector(ICollection<DeviceDataBundle> devicesData)
        {
            _devicesData       = devicesData ?? throw new ArgumentNullException(nameof(devicesData));
            DriversToUninstall = new AsyncLazy<ConcurrentBag<DriverDataBundle>>(SearchDriversToUninstallAsync);
        }

        public AsyncLazy<ConcurrentBag<DriverDataBundle>> DriversToUninstall { get; }


        public ConcurrentBag<DriverDataBundle> DriversToInstall => new ConcurrentBag<DriverDataBundle>();


        /// <summary>
        /// Collects unused store packages, when allowed, plus the Intel audio driver each device
        /// uses.
        /// </summary>
        private async Task<ConcurrentBag<DriverDataBundle>> SearchDriversToUninstallAsync()
        {
            var infsToUninstall = new ConcurrentBag<DriverDataBundle>();

            // Devices are searched concurrently into a shared bag with no defined order.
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

                // Only Intel audio media INFs are removed; other vendors' drivers stay.
                if (dev.InfUsedByDevice is MediaInfFile mediaInfFile && mediaInfFile.IsIntelAudioDriver)
                {
                    infsToUninstall.Add(new DriverDataBundle(dev.Device, mediaInfFile));
                }
            })).ConfigureAwait(false);

            return infsToUninstall;
        }
    }
}
