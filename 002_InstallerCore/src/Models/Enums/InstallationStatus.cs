namespace Installer.Core.Models.Enums
{
    /// <summary>
    /// The informer INSTALLATION statuses. Any class can trigger status change on the informer. Only one status can be presented.
    /// </summary>
    public enum InstallationStatus
    {
        /// <summary>
        /// After Device removal from System - informator shows Uninstalling Graphics Driver.
        /// Considered a default status.
        /// </summary>
        UninstallingGraphicsDriver,

        /// <summary>
        /// After Device removal from System - informator shows Uninstalling Audio Driver.
        /// </summary>
        UninstallingAudioDriver,

        /// <summary>
        /// After Device INF installation status - informator shows Installing New Graphics Driver.
        /// </summary>
        InstallingNewGraphicsDriver,

        /// <summary>
        /// After Device INF installation status - informator shows Installing New Audio Driver.
        /// </summary>
        InstallingNewAudioDriver,

        /// <summary>
        /// Assign - informator shows Preparing Driver Resources.
        /// </summary>
        PreparingDriverResources,

        /// <summary>
        /// Informator shows Initializing Installation.
        /// </summary>
        InitializingInstallation,

        /// <summary>
        /// Informer shows Collecting Info About Drivers.
        /// </summary>
        CollectingInfoAboutDrivers,

        /// <summary>
        /// Informer shows On Driver Setup Error the driver operations are reverted..
        /// </summary>
        RevertingDriverOperations,

        /// <summary>
        /// Informer shows that the the application - or user in term a sense (most of the time) it finalizing its operations.
        /// </summary>
        FinalizingOperations,

        /// <summary>
        /// Informer shows that the connected extras component is installing and not connected yet.
        /// </summary>
        InstallingExtras,
    }
}
