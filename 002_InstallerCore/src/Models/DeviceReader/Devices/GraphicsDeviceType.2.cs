namespace Installer.Core.Models.DeviceReader.Devices
{
    /// <summary>
    /// Kind of the graphics device.
    /// </summary>
    public enum GraphicsDeviceType
    {
        /// <summary>
        /// Unknown is last, so default(GraphicsDeviceType) is Integrated, not Unknown.
        /// </summary>
        Integrated,
        Discrete,
        Unknown,
    }
}
