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
    /// Clean reinstall for audio: removes unused store packages and the Intel audio driver in use,
    /// then installs the matching installer INF.
    /// </summary>
    public class AudioStartOverSelector : IDriverSelector
    {
        private readonly ICollection<DeviceDataBundle> _devicesData;

        private ConcurrentBag<DriverDataBundle> _driversToInstall;

        public AudioStartOverSelector(ICollection<DeviceDataBundle> devicesData)
        {
            _devicesData       = devicesData ?? throw new ArgumentNullException(nameof(devicesData));
            DriversToUninstall = new AsyncLazy<ConcurrentBag<DriverDataBundle>>(SearchDriversToUninstallAsync);
        }


        public AsyncLazy<ConcurrentBag<DriverDataBundle>> DriversToUninstall { get; }


        public ConcurrentBag<DriverDataBundle> DriversToInstall
            => _driversToInstall ??= SearchDriversToInstall();


        /// <summary>
        /// Devices with no matching installer INF are left out, so they end with their driver
        /// removed and nothing installed.
        /// </summary>
        private ConcurrentBag<DriverDataBundle> SearchDriversToInstall()
        {
            var infsToInstall = new ConcurrentBag<DriverDataBundle>();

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

            // All devices are searched concurrently; one failing device faults the returned task.
            await Task.WhenAll(_devicesData.Select(async dev =>
            {
                var selector = new DriverStoreInfSelectorsManager(dev.Device);

                // Store cleanup is skipped for every device when the helper disallows removing old
                // drivers.
                if (DriverSelectorHelpers.CanUninstallOldDrivers())
                {
                    foreach (var inf in await selector.UnusedIntelDriversForDevice)
                    {
                        infsToUninstall.Add(new DriverDataBundle(dev.Device, inf));
                    }
                }

                // The current driver is removed only when it is a media INF for Intel audio.
                if (dev.InfUsedByDevice is MediaInfFile mediaInfFile && mediaInfFile.IsIntelAudioDriver)
                {
                    infsToUninstall.Add(new DriverDataBundle(dev.Device, mediaInfFile));
                }
            })).ConfigureAwait(false);

            return infsToUninstall;
        }
    }
}
