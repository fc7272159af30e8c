/*
 * Gathers device lists from Device Manager data and exposes them as three AsyncLazy results. The
 * graphics list joins display-category devices with unknown devices whose enumerator name matches
 * the PCI enumerator constant. The Intel graphics list filters that same combined result, so
 * awaiting it also awaits GfxAndOtherDevices. The audio list joins Intel media-category devices
 * with unknown devices that match the audio enumerator constant. Each collector catches and logs
 * its own exceptions and returns an empty list instead of failing. The shared DeviceInfoSet and
 * the lazily created categories are released in Dispose.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Installer.Core.Models;
using Installer.Core.Models.DeviceReader;
using Installer.Core.Models.DeviceReader.DeviceManagerApi;
using Installer.Core.Models.DeviceReader.Devices;
using Installer.Core.Models.DeviceReader.Devices.Factory;
using Installer.Core.Models.Enums;
using Installer.Core.Utilities.Logging;

namespace Installer.Core.Utilities
{
    public sealed class DevicesCollectionUtility : SingletonBase<DevicesCollectionUtility>, IDisposable
    {
        /// <summary>
        /// Opened in the constructor and shared by every GetOtherDevicesAsync query, whatever
        /// enumerator it filters on.
        /// </summary>
        private readonly DeviceInfoSet _deviceInfoSet;
        /// <summary>
        /// Stays null until DisplayCategory is first read, so Dispose uses null-conditional calls
        /// on both category fields.
        /// </summary>
        private DeviceCategory<DisplayDevice> _displayDeviceCategory;
        private DeviceCategory<MediaDevice> _mediaDeviceCategory;

        public DevicesCollectionUtility()
        {
            _deviceInfoSet = new DeviceInfoSet(true);
            // Only the factory delegates are stored here; no device enumeration runs in the
            // constructor.
            GfxAndOtherDevices = new AsyncLazy<ICollection<IDevice>>(GetGfxAndOtherDevicesAsync);
            IntelGfxAndOtherDevices = new AsyncLazy<ICollection<IDevice>>(GetIntelGfxAndOtherDevicesAsync);
            IntelAudioAndOtherDevices = new AsyncLazy<ICollection<IDevice>>(GetIntelAudioAndOtherDevicesAsync);
        }

        public AsyncLazy<ICollection<IDevice>> IntelGfxAndOtherDevices { get; }
        public AsyncLazy<ICollection<IDevice>> IntelAudioAndOtherDevices { get; }
        public AsyncLazy<ICollection<IDevice>> GfxAndOtherDevices { get; }

        private DeviceCategory<DisplayDevice> DisplayCategory =>
            _displayDeviceCategory ?? (_displayDeviceCategory = new DeviceCategory<DisplayDevice>(DeviceSetupClassType.Display));

        private DeviceCategory<MediaDevice> MediaCategory =>
            _mediaDeviceCategory ?? (_mediaDeviceCategory = new DeviceCategory<MediaDevice>(DeviceSetupClassType.Media));

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Null and empty lists are treated alike and logged as an error. Any exception thrown
        /// while formatting the details is logged and swallowed, so a logging failure cannot fail
        /// the collection.
        /// </summary>
        private static void LogGfxAndOtherDevices(ICollection<IDevice> devices)
        {
            try
            {
                if (devices == null || devices.Count == 0)
                {
                    Logger.Error("We cannot find any Graphics and Other Devices in Device Manager.");
                    return;
                }

                Logger.Message(devices.PrepareDetailedInfoAboutDevices("\nList of Graphics and Other Devices in Device Manager:"));
            }
            catch (Exception e)
            {
                Logger.Exception(e, "Something went wrong while logging information about gfx and other devices.");
            }
        }

        private async Task<ICollection<IDevice>> GetIntelAudioAndOtherDevicesAsync()
        {
            try
            {
                // Runs on the thread pool so that media filtering overlaps with the unknown-device
                // scan started on the next statement.
                var intelMediaDevicesTask = Task.Run(async () =>
                {
                    var allMediaDevices = await MediaCategory.Devices;
                    if (allMediaDevices.Count == 0)
                    {
                        Logger.Message("No Media devices were found.");
                        return new List<MediaDevice>();
                    }

                    var intelMediaDevices = allMediaDevices.Where(d => d.IsIntelDevice).ToList();
                    if (intelMediaDevices.Count == 0)
                    {
                        Logger.Message("No Intel media devices were found.");
                        return new List<MediaDevice>();
                    }

                    return intelMediaDevices;
                });

                var otherDevicesTask = GetOtherDevicesAsync(Constants.EnumeratorForIntelAudioDevices);

                // If either task faults, control goes to the catch below and the whole result is
                // an empty list. The awaits that follow only read results that are already
                // complete.
                await Task.WhenAll(intelMediaDevicesTask, otherDevicesTask).ConfigureAwait(false);

                var mediaDevices = await intelMediaDevicesTask.ConfigureAwait(false);
                var otherDevices = await otherDevicesTask.ConfigureAwait(false);

                var result = new List<IDevice>();
                // In the result, media devices come before unknown devices.
                result.AddRange(mediaDevices);
                result.AddRange(otherDevices);

                return result;
            }
            catch (Exception e)
            {
                Logger.Exception(e, "Something went wrong while collecting audio and other devices.");
            }

            return new List<IDevice>();
        }

        private async Task<ICollection<UnknownDevice>> GetOtherDevicesAsync(string deviceEnumerator)
        {
            try
            {
                // The UnknownDevices snapshot is filtered on a pool thread. A device is kept when
                // its enumerator property equals deviceEnumerator, ignoring case.
                var unknownDevices = await Task.Run(() => _deviceInfoSet.UnknownDevices
                                                                       .ToList()
                                                                       .Where(
                                                                           dev => dev.TryGetProperty<string>(
                                                                                      DevicePropertiesRepository.DeviceEnumeratorName)
                                                                                 .Equals(
                                                                                      deviceEnumerator,
                                                                                      StringComparison.OrdinalIgnoreCase))
                                                                       .ToList())
                                              .ConfigureAwait(false);
                if (unknownDevices.Count == 0)
                {
                    Logger.Message("No Unknown PCI devices were found.");
                    return new List<UnknownDevice>();
                }

                // Each matched entry is converted concurrently, so the results go into a
                // ConcurrentBag. Any result that is not an UnknownDevice is dropped, and the bag
                // does not keep the order of unknownDevices.
                var deviceFactory = new DeviceFactory();
                var devicesBag = new ConcurrentBag<UnknownDevice>();
                await Task.WhenAll(unknownDevices.Select(async devInfo =>
                {
                    if (await deviceFactory.CreateDeviceAsync(devInfo).ConfigureAwait(false) is UnknownDevice device)
                    {
                        devicesBag.Add(device);
                    }
                })).ConfigureAwait(false);

                return devicesBag.ToList();
            }
            catch (Exception e)
            {
                Logger.Exception(e, "Something went wrong while getting data about other devices from Device Manager.");
            }

            return new List<UnknownDevice>();
        }

        private async Task<ICollection<DisplayDevice>> GetGraphicsDevicesAsync()
        {
            try
            {
                // An empty category gives a new empty list, so callers never receive null.
                var gfxDevices = await DisplayCategory.Devices;
                if (gfxDevices.Count == 0)
                {
                    Logger.Message("No Graphics devices were found.");
                    return new List<DisplayDevice>();
                }

                return gfxDevices;
            }
            catch (Exception e)
            {
                Logger.Exception(e, "Something went wrong while collecting data about graphics devices from Device Manager.");
            }

            return new List<DisplayDevice>();
        }

        private async Task<ICollection<IDevice>> GetIntelGfxAndOtherDevicesAsync()
        {
            try
            {
                // Reuses the shared GfxAndOtherDevices result, so enumeration and logging are not
                // repeated. AsOrdered keeps the graphics-then-other order while the filter runs in
                // parallel, e.g. [IntelGpu, OtherGpu, IntelPci] becomes [IntelGpu, IntelPci].
                return (await GfxAndOtherDevices).AsParallel().AsOrdered().Where(d => d.IsIntelDevice).ToList();
            }
            catch (Exception e)
            {
                Logger.Exception(e, "Something went wrong while collecting Intel graphics and unknown devices.");
            }


            return new List<IDevice>();
        }

        private async Task<ICollection<IDevice>> GetGfxAndOtherDevicesAsync()
        {
            try
            {
                // Both tasks start before either is awaited, so the display query and the PCI scan
                // run at the same time.
                var gfxDevicesTask = GetGraphicsDevicesAsync();
                var otherDevicesTask = GetOtherDevicesAsync(Constants.EnumeratorForPciDevices);

                await Task.WhenAll(gfxDevicesTask, otherDevicesTask).ConfigureAwait(false);

                var gfxDevices = await gfxDevicesTask.ConfigureAwait(false);
                var pciDevices = await otherDevicesTask.ConfigureAwait(false);

                var gfxAndOtherDevices = new List<IDevice>();
                gfxAndOtherDevices.AddRange(gfxDevices);
                gfxAndOtherDevices.AddRange(pciDevices);

                // This is the only logging call, so only the full list is logged, not the
                // Intel-only subset.
                LogGfxAndOtherDevices(gfxAndOtherDevices);

                return gfxAndOtherDevices;
            }
            catch (Exception e)
            {
                Logger.Exception(e, "Something went wrong while collecting graphics and other devices.");
            }

            return new List<IDevice>();
        }

        /// <summary>
        /// Only managed members are released. With disposing false nothing happens.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                _deviceInfoSet?.Dispose();
                _displayDeviceCategory?.Dispose();
                _mediaDeviceCategory?.Dispose();
            }
        }
    }
}
