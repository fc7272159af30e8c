namespace Installer.Core.Models.DeviceReader.Devices
{
    /// <summary>
    /// Represents the type of the graphic device
    /// </summary>
    public enum GraphicsDeviceType
    {
        /// <summary>
        /// Integrated graphic device (iGfx). Unknown is last, so default(GraphicsDeviceType) is
        /// Integrated, not Unknown.
        /// </summary>
        Integrated,
        /// <summary>Discrete graphic device.</summary>
        Discrete,
        /// <summary>Unknown type.</summary>
        Unknown,
    }
}
