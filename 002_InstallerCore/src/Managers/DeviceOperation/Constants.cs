using Installer.Core.Helpers;
using System;
using System.IO;

namespace Installer.Core.Managers.DeviceOperation
{
    /// <summary>
    /// Shared names, flags and versions used by device operations.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// A new array is built on every access, so callers cannot change a shared copy.
        /// </summary>
        public static string[] AudioDriverInfFileNames => new[] { "IntcDAud.inf", "MSHdaDac.inf" };

        /// <summary>
        /// Falls back to "Installer.exe" when the location is unknown.
        /// </summary>
        public static readonly string InstallerExeName = Path.GetFileName(GeneralHelpers.GetInstallerExeLocation(true) ?? "Installer.exe");

        public static readonly Version WindowsVista = new Version(6, 0);
        public static readonly Version Windows81 = new Version(6, 3);
        public static readonly Version Windows10 = new Version(10, 0);

        /// <summary>English locale ID.</summary>
        public const int EnglishLanguageId = 1033;

        /// <summary>Flag used to not automatically install driver after its import to Driver Store and generating enumeration device (device node).</summary>
        public const string NoDrv = "nodrv";

        /// <summary>Flag used for audio drivers (relates to topology class devices).</summary>
        public const string Notc = "notc";

        /// <summary>Flag used for GFX driver from WU.</summary>
        public const string NoGfxDrv = "nogfxdrv";

        /// <summary>UWD flag.</summary>
        public const string Uwd = "UWD";

        /// <summary>UWD cleanup. UWD flag</summary>
        public const string NoUwDcleanup = "noUWDcleanup";

        /// <summary>A relative path to folder with test data of the Installer. It should be deleted immediately after the installation.</summary>
        public const string ReverseOperationsBackupTempSubfolder = @"SmartInstallerTestData\InstallationRevertBackup";

        /// <summary>A successful message shown after successful operation.</summary>
        public const string SuccessfulOperationMsg = "Operation was successful.";
    }
}
