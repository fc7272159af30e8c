using System;

namespace Installer.Core.Models.Enums
{
    /// <summary>
    /// Windows ExitCode list.
    /// </summary>
    [Flags]
    public enum WinExitCodes
    {
        /// <summary>
        /// Success - from window explorer perspective.
        /// </summary>
        SUCCESS = 0x000000000,

        /// <summary>
        /// Error => sort of exception thrown.
        /// </summary>
        ERROR = 0x00000001,
        /// <summary>
        /// Rebooting system.
        /// </summary>
        REBOOTING_SYSTEM = 0x000000002,

        /// <summary>
        /// Compare codes with ==. Under [Flags], 5 shares bit 1 with ERROR, so HasFlag(ERROR) is
        /// also true here.
        /// </summary>
        PLATFORM_UNSUPPORTED = 0x00000005,

        /// <summary>
        /// Main window was closed.By the user.
        /// </summary>
        CLOSED_BY_USER = 0x00000006,

        /// <summary>
        /// 7 sets bits 1, 2 and 4, so it overlaps ERROR and REBOOTING_SYSTEM; a new code must not
        /// reuse an existing value.
        /// </summary>
        ERROR_BAD_COMMAND = 0x00000007,

        /// <summary>
        /// Driver file not found.
        /// </summary>
        DRIVER_FILE_NOT_FOUND = 0x00000008,

        /// <summary>
        /// Driver digital signature is missing.
        /// </summary>
        DRIVER_DIGITAL_SIGNATURE_MISSING = 0x00000009,

        /// <summary>
        /// Extras component digital signature is missing.
        /// </summary>
        EXTRAS_DIGITAL_SIGNATURE_MISSING = 0x0000000A,
        /// <summary>
        /// Insufficient Disk Space for the operation to run.
        /// </summary>
        INSUFFICIENT_DISK_SPACE = 0x0000000B,

        /// <summary>
        /// The requested operation is already running; callers treat it as success.
        /// </summary>
        OPERATION_ALREADY_RUNNING = 0x0000000C,

        /// <summary>
        /// Reboot has to occur to run the process.
        /// </summary>
        REBOOT_REQUIRED_BEFORE_SETUP = 0x0000000D,

        /// <summary>
        /// Reboot is required to be done by user after the process happen.
        /// </summary>
        REBOOT_REQUIRED = 0x0000000E,

    }
}
