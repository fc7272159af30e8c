namespace Installer.Core.Models.DeviceReader.Devices
{
    /// <summary>
    /// Represents the type of the graphic device
    /// </summary>
    public enum GraphicsDeviceType
    {
        /// <summary>Unknown type.</summary>
        Unknown,
        /// <summary>Integrated graphic device (iGfx).</summary>
        Integrated,
        /// <summary>Discrete graphic device.</summary>
        Discrete
    }
}
