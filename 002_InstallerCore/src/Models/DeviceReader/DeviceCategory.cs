using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Installer.Core.Models.DeviceReader.DeviceManagerApi;
using Installer.Core.Models.DeviceReader.Devices;
using Installer.Core.Models.DeviceReader.Devices.Factory;
using Installer.Core.Models.Enums;
using Installer.Core.Utilities.Logging;

namespace Installer.Core.Models.DeviceReader
{
    /// <summary>
    /// Class responsible for identifying and working with specified category of devices.
    /// </summary>
    /// <typeparam name="T">Type of the device which will be handled by this instance.</typeparam>
    /// <seealso cref="System.IDisposable" />
    public class DeviceCategory<T> : IDisposable where T : IDevice
    {
        private readonly DeviceInterface _deviceInterface;
        private bool _disposedValue;

        /// <summary>Initializes a new instance of the
        /// <see cref="DeviceCategory{T}"/> class.</summary>
        /// <param name="setupClassType">The setup class type.</param>
        /// <exception cref="InvalidOperationException">Cannot create instance. {setupClassType} is not implemented.</exception>
        public DeviceCategory(DeviceSetupClassType setupClassType)
        {
            this.DeviceSetupClassType = setupClassType;

            // The check runs before the lookup below because FirstOrDefault on a missing value
            // would yield a default key rather than fail.
            if (!DeviceFactory.DeviceSetupClassesDefinitions.Any(def => def.Value.Equals(DeviceSetupClassType)))
            {
                throw new InvalidOperationException($"Cannot create instance. {DeviceSetupClassType} is not implemented.");
            }

            this._deviceInterface = new DeviceInterface(DeviceFactory.DeviceSetupClassesDefinitions
                .FirstOrDefault(def => def.Value.Equals(DeviceSetupClassType))
                .Key);

            // Enumeration is deferred until Devices is first awaited, so constructing a category
            // does not touch the device list.
            this.Devices = new AsyncLazy<ICollection<T>>(this.GetInterfaceDevicesAsync);
        }

        /// <summary>Gets the type of the device setup class.</summary>
        /// <value>The type of the device setup class.</value>
        public DeviceSetupClassType DeviceSetupClassType { get; }

        /// <summary>
        /// Disposes the managed and unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Disposes the unmanaged resources.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // Guards against a second Dispose call disposing the device interface twice.
            if (!this._disposedValue)
            {
                if (disposing)
                {
                    // Dispose managed state (managed objects)

                    this._deviceInterface.Dispose();
                }

                this._disposedValue = true;
            }
        }

        /// <summary>Gets the devices.</summary>
        /// <value>The devices.</value>
        public AsyncLazy<ICollection<T>> Devices { get; }

        /// <summary>
        /// Any failure while reading or building devices is logged and turns into an empty
        /// collection, so callers never see the exception and cannot tell an error from a class
        /// with no devices.
        /// </summary>
        private async Task<ICollection<T>> GetInterfaceDevicesAsync()
        {
            try
            {
                IEnumerable<DeviceInfo> devicesInfo = this._deviceInterface.Devices;
                DeviceFactory deviceFactory = new DeviceFactory();
                ConcurrentBag<T> devicesBag = new ConcurrentBag<T>();

                // Devices are built concurrently; the order of the result does not follow the
                // order of devicesInfo.
                await Task.WhenAll(devicesInfo.Select(async devInfo =>
                {
                    IDevice device = await deviceFactory.CreateDeviceAsync(devInfo).ConfigureAwait(false);

                    // Devices whose concrete type is not T are silently dropped, so T must match
                    // what the factory produces for this setup class.
                    if (device is T generalizedDevice)
                    {
                        devicesBag.Add(generalizedDevice);
                    }
                })).ConfigureAwait(false);

                return devicesBag.ToList();
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
            }

            return new List<T>();
        }
    }
}
