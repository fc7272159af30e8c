using Installer.Core.Models.DeviceReader.DeviceManagerApi;

namespace Installer.Core.Models.DeviceReader.Devices
{
    /// <summary>
    /// Represents general device. Implements all common methods and properties,
    /// regardless the device type.
    /// </summary>
    public class GeneralDevice : BaseDevice, IDevice
    {
        #region Public Constructors

        /// <inheritdoc/>
        public GeneralDevice(DeviceInfo deviceInfo) : base(deviceInfo)
        {
        }
        #endregion Public Constructors
    }
}
