namespace Installer.Core.Models.Enums
{
    /// <summary>
    /// Type of the driver (operation) / corruption, which is to be performed / to be fixed.
    /// </summary>
    public enum DriverOperationType
    {
        /// <summary>
        /// (driver) initial InstallOverview.
        /// </summary>
        Installation,

        /// <summary>
        /// (driver) removal.
        /// </summary>
        Uninstallation,

        /// <summary>
        /// Driver Rollback => stepping into previous driver version.
        /// </summary>
        Rollback,
    }
}
