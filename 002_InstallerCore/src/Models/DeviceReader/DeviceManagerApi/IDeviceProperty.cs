namespace Installer.Core.Models.DeviceReader.DeviceManagerApi
{
    /// <summary>
    /// Dependency communication draft of device property - ultimate wrapper workaround for DEVPROPERTY windows structure.
    /// </summary>
    public interface IDeviceProperty
    {
        /// <summary>
        /// Device Property Key, which is unique for the property.
        /// You get it by DevPkey.Name.Bustype by Microsoft MSDN.
        /// </summary>
        GenericDevicePropertyKey Key
        {
            get;
        }

        /// <summary>
        /// Value of the property.
        /// </summary>
        object Value
        {
            // Typed object; callers cast it to the type that the Key's property holds.
            get;
        }
    }
}
