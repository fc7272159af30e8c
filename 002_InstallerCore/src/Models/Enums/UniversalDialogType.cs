namespace Installer.Core.Models.Enums
{
    /// <summary>
    /// Types of the dialog.
    /// </summary>
    public enum UniversalDialogType
    {
        /// <summary>
        /// Force the install of driver which is not digitally signed.
        /// </summary>
        ForceInstallationWithoutDigitalSignature,

        ///<summary>
        /// Force the install of older driver.
        /// </summary>
        ForceInstallationWithOlderDriver,

        ///<summary>
        /// Force the install of same driver.
        /// </summary>
        ForceInstallationWithTheSameDriver,

        /// <summary>
        /// Installation is cancelled.
        /// </summary>
        CancelInstallation,
    }
}
