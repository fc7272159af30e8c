namespace Installer.Core.Models.Enums
{
    /// <summary>
    /// MUP ExitCodes.
    /// </summary>
    public enum MupExitCodes
    {
        /// <summary>
        /// Success / Ok.
        /// </summary>
        SUCCESS = 0,

        /// <summary>
        /// Unknown option => unknown operational argument / parameter to MUP.
        /// </summary>
        UNKNOWN_OPTION = 1,

        /// <summary>
        /// Password needed to run the Driver.
        /// </summary>
        PASSWORD_REQUIRED = 2,

        /// <summary>
        /// Platform Unsupported => Not Intel platform or first UI not showed up => unsupported platform in result.
        /// </summary>
        PLATFORM_UNSUPPORTED = 3,

        /// <summary>
        /// Windows command issue or crash of the MUP.
        /// </summary>
        SYSTEM_ERROR = 4,

        /// <summary>
        /// DEP hard error representing serious issue.
        /// </summary>
        DEP_HARD_ERROR = 5,

        /// <summary>
        /// DEP - Same issue as DEP_HARD_ERROR, but not that serious.
        /// </summary>
        DEP_SOFT_ERROR = 7,

        /// <summary>
        /// Explicit request to trigger system reboot for driver to be installed is expected.
        /// </summary>
        REBOOT_REQUIRED = 14,

        /// <summary>
        /// Operation completed successfully - only rebooting requires to be processed afterwards.
        /// </summary>
        REBOOTING_SYSTEM = 15,
    }
}
