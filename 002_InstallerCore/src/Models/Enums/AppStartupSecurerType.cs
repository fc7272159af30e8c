namespace Installer.Core.Models.Enums
{
    /// <summary>
    /// Applications startup checking functionality.
    /// </summary>
    public enum AppStartupSecurerType
    {
        /// <summary>
        /// BitLocker drive encryption service running, aka whether the computer has an installed drive protected by bitlocker.
        /// </summary>
        Bitlocker,

        /// <summary>
        /// TPM Trusted platform module available on the device.
        /// </summary>
        TrustedPlatformModule,

        /// <summary>
        /// Check whether there is an application instance (AKA process) running aside from the current one.
        /// </summary>
        AppInstance,

        /// <summary>
        /// Verification of application location and attempt to move the application to the /Temp/Intel/ directory - to fix various problems with application startup and further operation.
        /// </summary>
        AppLocation,
    }
}
