namespace Installer.Core.Models.Enums
{
    /// <summary>
    /// State of the platform.
    /// </summary>
    public enum DeviceOperationType
    {
        /// <summary>
        /// User did set activation to start operation - meaning he does not have graphics drivers set on any device.
        /// </summary>
        StartOver,

        /// <summary>
        /// User ordered update of driver.
        /// </summary>
        Update,

        /// <summary>
        /// User ordered repairation of the already installed driver.
        ///!EXCEPTIONALLY - UserStart Command can be set to RUN, while DRIVER Type is REPAIR!
        /// </summary>
        Repair,

        /// <summary>
        /// Driver - or generally what should have been installed, and user requested remove - is to be removed.
        /// </summary>
        Uninstallation,
    }
}
