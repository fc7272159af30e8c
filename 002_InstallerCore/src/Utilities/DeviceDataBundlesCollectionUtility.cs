/*
 * Builds the lists of device bundles that the installer works with, each pairing a device with the
 * driver-store INF in use and the installer INF that matches it. Two private source properties
 * take device lists from DevicesCollectionUtility.Instance, resolve both INFs per device through
 * CollectDriversForDevicesAsync, and log a summary. The public properties await those sources and
 * keep bundles according to which INF is present. DisplayAndAudioDevicesSupportedByInstaller
 * concatenates the display and audio lists. Every stage logs its own exception and returns an
 * empty list, so a failure upstream reaches later stages as an empty collection.
 */
using Installer.Core.Managers.DeviceOperation.OperationTypes.Driver.DriverBehaviourSelector.SelectorBase.DriverStoreInfSelector;
using Installer.Core.Managers.DeviceOperation.OperationTypes.Driver.DriverBehaviourSelector.SelectorBase.InstallerInfSelector;
using Installer.Core.Models;
using Installer.Core.Models.DeviceReader.Devices;
using Installer.Core.Models.InfReader.InfFiles;
using Installer.Core.Utilities.Logging;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Installer.Core.Utilities
{
    public static class DeviceDataBundlesCollectionUtility
    {
        /// <summary>
        /// Display bundles come first, then audio ones. Nothing is deduplicated, so a device
        /// present in both source lists appears twice.
        /// </summary>
        public static AsyncLazy<ICollection<DeviceDataBundle>> DisplayAndAudioDevicesSupportedByInstaller { get; }
            = new AsyncLazy<ICollection<DeviceDataBundle>>((async () =>
            {
                try
                {
                    List<DeviceDataBundle> displayAndAudioDeviecsSupportedByInstaller = new List<DeviceDataBundle>();

                    ICollection<DeviceDataBundle> displayAndOtherDevicesSupportedByInstaller = await DisplayAndOtherDevicesSupportedByInstaller;
                    ICollection<DeviceDataBundle> audioDevicesSupportedByInstaller = await AudioDevicesSupportedByInstaller;

                    displayAndAudioDeviecsSupportedByInstaller.AddRange(displayAndOtherDevicesSupportedByInstaller);
                    displayAndAudioDeviecsSupportedByInstaller.AddRange(audioDevicesSupportedByInstaller);

                    return displayAndAudioDeviecsSupportedByInstaller;
                }
                catch (Exception exc)
                {
                    Logger.Exception(exc, "Something went wrong while searching for display and audio devices supported by the installer.");
                }

                return new List<DeviceDataBundle>();
            }));

        public static AsyncLazy<ICollection<DeviceDataBundle>> DisplayAndOtherDevicesSupportedByInstaller { get; }
            = new AsyncLazy<ICollection<DeviceDataBundle>>(async () =>
            {
                try
                {
                    // Keeps only bundles for which the installer found a matching INF. Whether a
                    // driver is currently in use is not checked at this stage.
                    return (await DisplayAndOtherDevicesData).Where(dev => dev.MatchingInstallerInf != null).ToList();
                }
                catch (Exception exc)
                {
                    Logger.Exception(exc, "Something went wrong while searching for devices supported by the installer.");
                }

                return new List<DeviceDataBundle>();
            });

        public static AsyncLazy<ICollection<DeviceDataBundle>> IntelDisplayDevicesSupportedByInstallerWithDriversInUse { get; }
            = new AsyncLazy<ICollection<DeviceDataBundle>>(async () =>
            {
                try
                {
                    // Both conditions must hold: a device with a matching installer INF but no
                    // driver-store INF in use is left out, as is a device whose IsIntelDevice is
                    // false.
                    return (await DisplayAndOtherDevicesSupportedByInstaller).Where(d => (d.InfUsedByDevice != null) && d.Device.IsIntelDevice).ToList();
                }
                catch (Exception exc)
                {
                    Logger.Exception(exc, "Something went wrong while searching for Intel Graphics devices that are in use.");
                }

                return new List<DeviceDataBundle>();
            });

        public static AsyncLazy<ICollection<DeviceDataBundle>> AudioDevicesSupportedByInstallerWithDriverInUse { get; }
            = new AsyncLazy<ICollection<DeviceDataBundle>>(async () =>
            {
                try
                {
                    // Starts from the installer-supported audio list and keeps only devices that
                    // also have a driver in use.
                    return (await AudioDevicesSupportedByInstaller).Where(dev => dev.InfUsedByDevice != null).ToList();
                }
                catch (Exception exc)
                {
                    Logger.Exception(exc, "Something went wrong while searching for audio devices supported by the installer with driver in use.");
                }

                return new List<DeviceDataBundle>();
            });

        private static AsyncLazy<ICollection<DeviceDataBundle>> AudioDevicesSupportedByInstaller { get; }
            = new AsyncLazy<ICollection<DeviceDataBundle>>(async () =>
            {
                try
                {
                    // Applies the same installer-INF filter as the display chain, but to the audio
                    // source list.
                    return (await IntelMediaAndOtherDevicesData).Where(dev => dev.MatchingInstallerInf != null).ToList();
                }
                catch (Exception exc)
                {
                    Logger.Exception(exc, "Something went wrong while searching for audio devices supported by the installer.");
                }

                return new List<DeviceDataBundle>();
            });

        private static AsyncLazy<ICollection<DeviceDataBundle>> IntelMediaAndOtherDevicesData { get; }
            = new AsyncLazy<ICollection<DeviceDataBundle>>(async () =>
            {
                try
                {
                    // The inner await fetches the device list, and the outer one resolves the INFs
                    // for each of those devices.
                    ICollection<DeviceDataBundle> devicesData =
                        await CollectDriversForDevicesAsync(await DevicesCollectionUtility.Instance.IntelAudioAndOtherDevices).ConfigureAwait(false);

                    // The summary covers every collected bundle, including those with no matching
                    // installer INF, because filtering happens only in the properties that await
                    // this one.
                    LogSummaryAboutDriversForDevices(devicesData, "Found Intel Audio and Other devices with installer matching INF files:");

                    return devicesData;
                }
                catch (Exception exc)
                {
                    Logger.Exception(exc, "Something went wrong while collecting data about the graphics and other devices.");
                }

                return new List<DeviceDataBundle>();
            });

        private static AsyncLazy<ICollection<DeviceDataBundle>> DisplayAndOtherDevicesData { get; }
            = new AsyncLazy<ICollection<DeviceDataBundle>>(async () =>
            {
                try
                {
                    ICollection<DeviceDataBundle> devicesData =
                        await CollectDriversForDevicesAsync(await DevicesCollectionUtility.Instance.GfxAndOtherDevices).ConfigureAwait(false);

                    LogSummaryAboutDriversForDevices(devicesData, "Found Graphics and Other devices with matching INF files:");

                    return devicesData;
                }
                catch (Exception exc)
                {
                    Logger.Exception(exc, "Something went wrong while collecting data about the graphics and other devices.");
                }

                return new List<DeviceDataBundle>();
            });

        /// <summary>
        /// Returns one bundle per device, in no guaranteed order, because results are gathered
        /// concurrently in a ConcurrentBag.
        /// </summary>
        private static async Task<ICollection<DeviceDataBundle>> CollectDriversForDevicesAsync(IEnumerable<IDevice> devices)
        {
            string devicesNames;

            try
            {
                ConcurrentBag<DeviceDataBundle> deviceDataBundles = new ConcurrentBag<DeviceDataBundle>();

                // Select starts every device's lookup at once. If any lookup throws, this await
                // rethrows, and the catch discards the bundles already gathered for the other
                // devices.
                await Task.WhenAll(devices.Select(async (IDevice dev) =>
                {
                    // Task.Run puts the two lookups for the same device on pool threads so that
                    // they run in parallel. A fresh selector manager is created per device.
                    Task<IInfFile> infFileUsedByDeviceCollectionTask = Task.Run(async () =>
                    {
                        DriverStoreInfSelectorsManager driverStoreInfSelectorsManager = new DriverStoreInfSelectorsManager(dev);
                        return await driverStoreInfSelectorsManager.DriverInUse;
                    });

                    Task<IInfFile> matchingInstallerInfFileCollectionTask = Task.Run(async () =>
                    {
                        InstallerInfSelectorsManager installerInfSelectorsManager = new InstallerInfSelectorsManager(dev);
                        return await installerInfSelectorsManager.MatchingInfToDevice;
                    });

                    // Task.WhenAll returns results in argument order. Index 0 is therefore the
                    // driver-store INF in use and index 1 the installer's matching INF, passed to
                    // DeviceDataBundle with the device between them.
                    IInfFile[] createDataBundleProps = await Task.WhenAll(
                        infFileUsedByDeviceCollectionTask,
                        matchingInstallerInfFileCollectionTask).ConfigureAwait(false);

                    deviceDataBundles.Add(new DeviceDataBundle(
                        createDataBundleProps[0],
                        dev,
                        createDataBundleProps[1]));
                })).ConfigureAwait(false);

                return deviceDataBundles.ToList();
            }
            catch (Exception exc)
            {
                // A failure is reported against the whole batch, so every device name is listed
                // one per line, with NULL for a missing name.
                devicesNames = string.Join("\n", devices.Select(d => (d.DisplayName ?? "NULL")));
                Logger.Exception(
                    exc,
                    "Something went wrong while finding INF file used by device and matching INF file in installer directory.\n" +
                    $"Devices:\n{devicesNames}");
            }

            return new List<DeviceDataBundle>();
        }

        private static void LogSummaryAboutDriversForDevices(IEnumerable<DeviceDataBundle> devices, string header)
        {
            try
            {
                // An empty list produces a fixed error line instead of an empty braces block.
                if (!devices.Any())
                {
                    Logger.Error("We cannot find any graphics and other devices.");
                    return;
                }

                string message = DeviceDataBundleDetailsPreparer.PrepareDetailedInfoAboutDeviceBundles(devices, header);

                Logger.Message(message);
            }
            catch (Exception exc)
            {
                // This also catches a null sequence, which makes Any throw. The header is quoted
                // in the message, with NULL when it is absent.
                Logger.Exception(exc, $"Something went wrong while logging detailed information about device bundles. Header = \"{header ?? "NULL"}\".");
            }
        }
    }
}
