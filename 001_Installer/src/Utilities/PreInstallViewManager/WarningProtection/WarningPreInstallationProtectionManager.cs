/*
 * Runs every registered warning protector against the devices to install and collects those that
 * report a broken protection. GetBrokenProtectorsAsync builds each protector from its factory and
 * awaits all checks concurrently, gathering hits in a concurrent bag, so the returned order
 * follows completion rather than the definition list. LogMessagesAboutBrokenProtectionsAsync
 * builds and checks a fresh set of protectors before asking each broken one to log its messages.
 */
using System;
using Installer.Utilities.PreInstallViewManager.WarningProtection.Protectors;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Collections.Concurrent;
using System.Linq;
using Installer.Core.Utilities.Logging;
using Installer.Core.Models;

namespace Installer.Utilities.PreInstallViewManager.WarningProtection
{
    public class WarningPreInstallationProtectionManager
    {
        private readonly ICollection<DeviceDataBundle> _devicesToInstall;

        /// <summary>
        /// Factories rather than instances, so each call gets new protectors with their own state
        /// for the given devices.
        /// </summary>
        private static readonly ICollection<Func<ICollection<DeviceDataBundle>, IWarningPreInstallProtector>> WarningPreInstallProtectorDefinitions =
            new List<Func<ICollection<DeviceDataBundle>, IWarningPreInstallProtector>>
            {
                (devices) => new DriverDigitalSignatureProtector(devices),
                (devices) => new OlderDriverInstallProtector(devices),
                (devices) => new ExtrasDigitalSignatureProtector(devices)
            };

        public WarningPreInstallationProtectionManager(ICollection<DeviceDataBundle> devicesToInstall)
        {
            _devicesToInstall = devicesToInstall ?? throw new ArgumentNullException(nameof(devicesToInstall));
        }

        public async Task<ICollection<IWarningPreInstallProtector>> GetBrokenProtectorsAsync()
        {
            try
            {
                ConcurrentBag<IWarningPreInstallProtector> brokenProtectorsBag = new ConcurrentBag<IWarningPreInstallProtector>();

                // Factories run inside the async lambda, so a constructor exception faults only
                // that task. An example is DriverDigitalSignatureProtector throwing when no device
                // has a matching INF. WhenAll then rethrows, and the catch returns an empty list,
                // discarding the other protectors' results.
                await Task.WhenAll(WarningPreInstallProtectorDefinitions.Select(async (p) =>
                {
                    var protector = p(_devicesToInstall);
                    if (await protector.IsProtectionBrokenAsync().ConfigureAwait(false))
                    {
                        brokenProtectorsBag.Add(protector);
                    }
                })).ConfigureAwait(false);

                return brokenProtectorsBag.ToList();
            }
            catch (Exception e)
            {
                Logger.Exception(e, "Something went wrong while getting broken protectors.");
            }

            return new List<IWarningPreInstallProtector>();
        }

        public async Task LogMessagesAboutBrokenProtectionsAsync()
        {
            var brokenProtectors = await GetBrokenProtectorsAsync().ConfigureAwait(false);

            foreach (var protector in brokenProtectors)
            {
                protector.LogMessageWhenProtectionBroken();
            }
        }
    }
}
