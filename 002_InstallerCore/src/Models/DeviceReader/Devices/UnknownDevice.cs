using Installer.Core.Managers.RegistryEditorOperation;
using Installer.Core.Models.Enums;
using Installer.Core.Models.InfReader.Sections.DirectivesSections.Registry.AddRegistry;
using Installer.Core.Models.InfReader.Sections.Models.Identifiers;
using Installer.Core.Models.DeviceReader.DeviceManagerApi;

namespace Installer.Core.Models.DeviceReader.Devices
{
    /// <summary>
    /// Represents unknown device.
    /// </summary>
    public class UnknownDevice : BaseDevice, IDevice
    {
        #region Public Constructors

        /// <inheritdoc/>
        public UnknownDevice(DeviceInfo deviceInfo) : base(deviceInfo)
        {
        }
        #endregion Public Constructors
    }
}
