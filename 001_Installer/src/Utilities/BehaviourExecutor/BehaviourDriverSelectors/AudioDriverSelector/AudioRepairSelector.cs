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
    /// Repair reinstalls the Intel audio driver the device already uses instead of a new matching
    /// installer INF.
    /// </summary>
    public class AudioRepairSelector : IDriverSelector
    {
        private readonly ICollection<DeviceDataBundle> _devicesData;

        private ConcurrentBag<DriverDataBundle> _driversToInstall;

        public AudioRepairSelector(ICollection<DeviceDataBundle> devicesData)
        {
            _devicesData       = devicesData ?? throw new ArgumentNullException(nameof(devicesData));
            DriversToUninstall = new AsyncLazy<ConcurrentBag<DriverDataBundle>>(SearchDriversToUninstallAsync);
        }

        public AsyncLazy<ConcurrentBag<DriverDataBundle>> DriversToUninstall { get; }


        public ConcurrentBag<DriverDataBundle> DriversToInstall
            => _driversToInstall ??= SearchDriversToInstall();


        private ConcurrentBag<DriverDataBundle> SearchDriversToInstall()
        {
            var infsToInstall = new ConcurrentBag<DriverDataBundle>();

            // Devices are checked in parallel, so the result bag keeps no order.
            Parallel.ForEach(_devicesData, dev =>
            {
                // The "as" cast yields null for non-media INFs, and the property pattern below
                // rejects null, so those devices are skipped.
                var mediaInfFile = dev.InfUsedByDevice as MediaInfFile;
                if (mediaInfFile is { IsIntelAudioDriver: true })
                {
                    infsToInstall.Add(new DriverDataBundle(dev.Device, mediaInfFile));
                }
            });

            return infsToInstall;
        }


        /// <summary>
        /// Only devices on a media INF are searched, and the driver in use is never removed, since
        /// repair installs it again.
        /// </summary>
        private async Task<ConcurrentBag<DriverDataBundle>> SearchDriversToUninstallAsync()
        {
            var infsToUninstall = new ConcurrentBag<DriverDataBundle>();

            await Task.WhenAll(_devicesData.Select(async dev =>
            {
                // Devices whose current driver is not a media INF get no store cleanup at all.
                if (dev.InfUsedByDevice is MediaInfFile)
                {
                    var selector = new DriverStoreInfSelectorsManager(dev.Device);

                    if (DriverSelectorHelpers.CanUninstallOldDrivers())
                    {
                        foreach (var inf in await selector.UnusedIntelDriversForDevice)
                        {
                            infsToUninstall.Add(new DriverDataBundle(dev.Device, inf));
                        }
                    }
                }
            })).ConfigureAwait(false);

            return infsToUninstall;
        }
    }
}
