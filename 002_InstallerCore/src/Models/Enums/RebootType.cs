namespace Installer.Core.Models.Enums
{
    /// <summary>
    /// Reboot enum.
    /// </summary>
    public enum RebootType
    {
        /// <summary>
        /// :No Reboot.
        /// </summary>
        NoReboot,

        /// <summary>
        /// Reboot after the operations are finished.
        /// </summary>
        FinalReboot,

        /// <summary>
        /// Reboot before the operations continue.
        /// </summary>
        BeforeContinuationReboot,
    }
}
