namespace Installer.Core.Models.Enums
{
    /// <summary>
    /// Device Setup Class Types.
    /// </summary>
    public enum DeviceSetupClassType
    {
        /// <summary>
        /// The device type is undefined.
        /// </summary>
        Unknown,

        /// <summary>
        /// Display device type. Graphics driver is considered to be a Display Device Type.
        /// </summary>
        Display,

        /// <summary>
        /// Media device type. Audio drivers are considered to be a Media Device Type.
        /// </summary>
        Media,

        /// <summary>
        /// Extension device type. Extensions are considered to be a Extension Device Type.
        /// </summary>
        Extension,

        /// <summary>
        /// System device setup class.
        /// </summary>
        System,

        /// <summary>
        /// Software device component device setup class. Embedded Timing Controller's are considered to be a SoftwareComponent Device Type.
        /// </summary>
        SoftwareComponent,

        /// <summary>
        /// USB Device type.
        /// </summary>
        USBDevice,
    }
}
