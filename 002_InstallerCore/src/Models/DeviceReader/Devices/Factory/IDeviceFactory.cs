using Installer.Core.Models.DeviceReader.DeviceManagerApi;

using System.Threading.Tasks;

namespace Installer.Core.Models.DeviceReader.Devices.Factory
{
    /// <summary>
    /// Each call builds a new IDevice from the given DeviceInfo; await the task before reading any
    /// device property.
    /// </summary>
    public interface IDeviceFactory
    {
        /// <summary>
        /// Creates device abstraction from low-level device info structure which holds wide range of device info options.
        /// </summary>
        /// <param name="deviceInfo">Low-level DeviceManager APi device info structure, which holds whole bunch of operations and parameters for the device.</param>
        /// <returns>Newly instantiated device according to the input data.</returns>
        Task<IDevice> CreateDeviceAsync(DeviceInfo deviceInfo);
    }
}
