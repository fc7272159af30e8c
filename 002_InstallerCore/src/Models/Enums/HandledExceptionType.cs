namespace Installer.Core.Models.Enums
{
    /// <summary>
    /// All the errors (exceptions) and there order in the list MUST be in Sync with the MainCoreManager HandleException.
    /// </summary>
    public enum HandledExceptionType
    {
        /// <summary>
        /// Members take implicit values from 0 upward. Inserting or reordering one shifts every
        /// later value and breaks the order-based mapping.
        /// </summary>
        WrongPlatform,
        WrongOperatingSystem,
        FreshInstallationFailed,
        InstallationFailed,
        RepairFailed,
        ExtrasComponentInstallationFailed,
        UninstallationFailed,
        NoDriverToInstallFound,
        NoDriverToUninstallFound,
        DriverDigitalSignatureError,
        ExtrasDigitalSignatureError,
        InsufficientDiskSpace,

        AutoRebootRequired,

        RebootRequired,

        DriverTypeDowngradeError,

        DriverLegacy4IdToDchError,

        DriverLegacy4IdToDchWarning,
    }
}
