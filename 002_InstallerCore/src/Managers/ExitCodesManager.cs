/*
 * Turns the installer's Windows-style exit codes into the integer the process should return. It
 * switches to a second code set when a marker file named by Constants.MupFileName sits beside the
 * installer executable or in its drivers subfolder. The check reads the file system on every call,
 * so creating or removing the file changes the result between calls.
 */
using Installer.Core.Helpers;
using Installer.Core.Models.Enums;
using Installer.Core.Utilities.Logging;
using System.IO;

namespace Installer.Core.Managers
{
    public static class ExitCodesManager
    {
        public static bool IsMupModeEnabled
        {
            get
            {
                var installerExePath = GeneralHelpers.GetInstallerExeLocation(false);
                // When the executable location is null, the empty string makes both paths relative
                // to the current working directory.
                var fileInExeDirectory = Path.Combine(installerExePath ?? string.Empty, Constants.MupFileName);

                var driversFolderPath = Path.Combine(installerExePath ?? string.Empty, Constants.DriverFolderSubPath);
                var fileInDriversDirectory = Path.Combine(driversFolderPath, Constants.MupFileName);


                return File.Exists(fileInExeDirectory) || File.Exists(fileInDriversDirectory);
            }
        }

        public static int GetExitCode(WinExitCodes exitCode)
        {
            if (IsMupModeEnabled)
            {
                return (int)ParseWinToMupExitCode(exitCode);
            }

            return (int)exitCode;
        }

        /// <summary>
        /// Several Windows codes collapse into one MUP code, so the mapping cannot be reversed;
        /// CLOSED_BY_USER counts as SUCCESS.
        /// </summary>
        private static MupExitCodes ParseWinToMupExitCode(WinExitCodes exitCode)
        {
            switch (exitCode)
            {
                case WinExitCodes.SUCCESS:
                    return MupExitCodes.SUCCESS;

                case WinExitCodes.ERROR:
                    return MupExitCodes.SYSTEM_ERROR;

                case WinExitCodes.REBOOT_REQUIRED:
                    return MupExitCodes.REBOOT_REQUIRED;

                case WinExitCodes.REBOOT_REQUIRED_BEFORE_SETUP:
                    return MupExitCodes.REBOOT_REQUIRED;

                case WinExitCodes.REBOOTING_SYSTEM:
                    return MupExitCodes.REBOOTING_SYSTEM;

                case WinExitCodes.PLATFORM_UNSUPPORTED:
                    return MupExitCodes.PLATFORM_UNSUPPORTED;

                case WinExitCodes.CLOSED_BY_USER:
                    return MupExitCodes.SUCCESS;

                case WinExitCodes.ERROR_BAD_COMMAND:
                    return MupExitCodes.UNKNOWN_OPTION;

                case WinExitCodes.INSUFFICIENT_DISK_SPACE:
                    return MupExitCodes.DEP_HARD_ERROR;

                case WinExitCodes.DRIVER_FILE_NOT_FOUND:
                    return MupExitCodes.DEP_HARD_ERROR;

                case WinExitCodes.DRIVER_DIGITAL_SIGNATURE_MISSING:
                    return MupExitCodes.DEP_HARD_ERROR;

                case WinExitCodes.EXTRAS_DIGITAL_SIGNATURE_MISSING:
                    return MupExitCodes.DEP_HARD_ERROR;

                // Any code without a case is logged as an error and reported as DEP_HARD_ERROR
                // rather than throwing.
                default:
                    Logger.Error($"Problem with parsing win exit code to mup exit code. \"{exitCode}\" is not supported by parser.");
                    return MupExitCodes.DEP_HARD_ERROR;
            }
        }
    }
}
