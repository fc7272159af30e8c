/*
 * Fails the platform check when a device currently runs a DCH display driver and the installer's
 * matching display INF is legacy. Devices whose installed or matching INF is not a DisplayInfFile
 * are passed over. The check stops at the first offending device and returns false, and the caller
 * then uses ExitCodeOnError and ViewModelOnFailure. An exception is logged and also returns false,
 * so a check that cannot finish blocks installation just as a mismatch does.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Installer.Core.Models;
using Installer.Core.Models.Enums;
using Installer.Core.Models.InfReader.InfFiles.InfFileTypes;
using Installer.Core.Utilities.Logging;
using Installer.ViewModels;
using Installer.ViewModels.InstallerStages;

namespace Installer.Utilities.PreInstallViewManager.ErrorProtection.PlatformPreparationChecker.Validators
{
    /// <summary>
    /// Validates that the INF file type is correct for platform.
    /// </summary>
    public class DriverTypeValidator : IPlatformValidator
    {
        private readonly ICollection<DeviceDataBundle> _devicesData;

        /// <summary>
        /// Constructs a new instance of the <see cref="DriverTypeValidator"/> validator.
        /// </summary>
        public DriverTypeValidator(ICollection<DeviceDataBundle> devicesData)
        {
            _devicesData = devicesData ?? throw new ArgumentNullException(nameof(devicesData));
        }

        /// <summary>
        /// The exit code of the installer.
        /// </summary>
        public WinExitCodes ExitCodeOnError => WinExitCodes.ERROR;

        /// <summary>
        /// The ViewModel indicating an error to the user.
        /// </summary>
        public ErrorStageViewModel ViewModelOnFailure => new ErrorStageViewModel(HandledExceptionType.DriverTypeDowngradeError);

        /// <summary>
        /// Checks if the graphics driver is compatible with the current installed platform.
        /// </summary>
        public async Task<bool> IsPlatformPreparedAsync()
        {
            try
            {
                LogCheckStartingMsg();
                foreach (var device in _devicesData)
                {
                    // The type patterns also reject a null device or a null INF, and they bind
                    // both INFs as DisplayInfFile for the check below.
                    if (device?.InfUsedByDevice is not DisplayInfFile usedDriver ||
                        device?.MatchingInstallerInf is not DisplayInfFile matchingDriver)
                    {
                        continue;
                    }

                    // Devices are checked in collection order, and only the first incorrect one is
                    // logged before returning.
                    bool isIncorrect = await IsIncorrectDriverTypeAsync(usedDriver, matchingDriver).ConfigureAwait(false);
                    if (isIncorrect)
                    {
                        LogAttemptToInstallDchOnLegacyDriver(device.Device);
                        return false;
                    }
                }

                LogSuccessfulEndingMsg();
                return true;
            }
            catch (Exception e)
            {
                Logger.Exception(e, "Something went wrong while checking types of the driver for devices.");
            }

            // Reached only after an exception, so failing to run the check counts as not prepared.
            return false;
        }

        private static Task<bool> IsIncorrectDriverTypeAsync(DisplayInfFile usedDriver, DisplayInfFile matchingDriver)
        {
            return Task.Run(() =>
            {
                bool isDchInstalled = usedDriver.GraphicsInfFileType == GraphicsInfFileType.Dch;
                bool installerDriverIsLegacy = matchingDriver.IsLegacyInfFile();

                // Installed DCH with a legacy installer INF gives true. Any installed type other
                // than Dch gives false, whatever the installer INF is.
                return isDchInstalled && installerDriverIsLegacy;
            });
        }

        private static void LogCheckStartingMsg()
        {
            Logger.Message("Checking types of the driver for device.");
        }

        private static void LogSuccessfulEndingMsg()
        {
            Logger.Message("Checking types of the driver has been successfully completed.");
        }

        private static void LogAttemptToInstallDchOnLegacyDriver(Core.Models.DeviceReader.Devices.IDevice device)
        {
            string deviceDisplayNameToUse = device?.DisplayName ?? "NULL";
            Logger.Message("Cannot install legacy/DC driver on DCH driver. Device = \"" + deviceDisplayNameToUse + "\".");
        }
    }
}
