/*
 * Decides before installation whether the driver currently installed on any device is corrupted,
 * and if so records an exit code and a page for the caller to show. It first narrows the device
 * bundles to those whose installed INF and matching installer INF are both known and whose
 * installed INF passes the manufacturer check. The whole check is skipped in passive or
 * auto-install mode, or when any remaining installed driver is a legacy display INF. Otherwise
 * each device is run through the validators in turn. Silent and UI modes share this one path, and
 * both failure properties stay null when nothing is found.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Installer.Core.Models;
using Installer.Core.Models.Enums;
using Installer.Core.Models.InfReader.InfFiles.InfFileTypes;
using Installer.Core.Resources.Languages;
using Installer.Core.Utilities.Logging;
using Installer.Utilities.CommandLineArgsParser;
using Installer.Utilities.PreInstallViewManager.ErrorProtection.DeviceCorruptionChecker.Validators;
using Installer.ViewModels;
using Installer.ViewModels.InstallerStages;

namespace Installer.Utilities.PreInstallViewManager.ErrorProtection.DeviceCorruptionChecker
{
    /// <summary>
    /// The device corruption checker.
    /// </summary>
    public class DeviceCorruptionChecker : IPreInstallUiModeChecker, IPreInstallSilentModeChecker
    {
        private readonly ICollection<DeviceDataBundle> _devicesToCheck;

        /// <summary>
        /// Factories, so each device gets fresh validator instances. The list order is the run
        /// order: registry keys are checked before files, and the first validator that reports
        /// corruption stops the rest for that device. A new kind of check is added by appending a
        /// factory here.
        /// </summary>
        private static readonly ICollection<Func<DriverDataBundle, IDeviceValidator>> DeviceCorruptionValidators
            = new List<Func<DriverDataBundle, IDeviceValidator>>
            {
                (dev) => new DeviceRegistryKeysValidator(dev),
                (dev) => new DeviceFilesValidator(dev),
            };

        /// <summary>
        /// Initializes an instance of the <see cref="DeviceCorruptionChecker"/> checker.
        /// </summary>
        public DeviceCorruptionChecker(ICollection<DeviceDataBundle> devicesToCheck)
        {
            _devicesToCheck = devicesToCheck ?? throw new ArgumentNullException(nameof(devicesToCheck));
        }

        /// <summary>
        /// The status bar message that will be displayed to a user.
        /// </summary>
        public string UiStatusBarMessage => Lang.CheckingDriverStep_CheckingCurrentDriverMsg;

        /// <summary>
        /// The ViewModel that will be shown in the case of error happened.
        /// </summary>
        public BaseViewModel? ViewModelOnFailure { get; private set; }

        /// <summary>
        /// Exit code to use to create an application exit result in a case of any error.
        /// </summary>
        public WinExitCodes? ExitCodeOnFailure { get; private set; }

        /// <summary>
        /// Checks for device corruption error in a silent mode.
        /// </summary>
        public Task StartCheckingInSilentAsync() => StartCheckingWithUIAsync();

        /// <summary>
        /// Checks for device corruption error in a UI mode.
        /// </summary>
        public async Task StartCheckingWithUIAsync()
        {
            try
            {
                // ToList runs the lazy filter once, so the skip check and the loop below see the
                // same devices instead of enumerating the iterator twice.
                var devicesWithInstalledDriver = SelectDevicesWithInstalledIntelDriver(_devicesToCheck).ToList();

                // With an empty list and neither mode set, nothing is skipped, the loop runs zero
                // times, and the failure properties stay null, which means success.
                if (SkipDriverCorruptionCheck(devicesWithInstalledDriver))
                {
                    return;
                }

                foreach (var driverData in devicesWithInstalledDriver)
                {
                    // Devices are checked one after another, not in parallel. Only the first
                    // corrupted device is reported, because the method returns as soon as one is
                    // found.
                    bool isIntelDeviceCorrupted = await IsDeviceCorruptedAsync(driverData).ConfigureAwait(false);
                    if (isIntelDeviceCorrupted)
                    {
                        LogErrorsDetectedInDriver();
                        ExitCodeOnFailure = WinExitCodes.ERROR;
                        ViewModelOnFailure = new StartOverInstallationStageViewModel(true, false);
                        return;
                    }
                }
            }
            catch (Exception e)
            {
                // An exception is a failure in UI mode too, so it gets the general error page.
                ExitCodeOnFailure = WinExitCodes.ERROR;
                ViewModelOnFailure = new ErrorStageViewModel(HandledExceptionType.InstallationFailed);
                Logger.Exception(e, "Something went wrong while checking device corruption.");
            }
        }

        /// <summary>
        /// Returns true at the first validator that reports corruption. An exception from building
        /// or running a validator is logged here, and the device counts as not corrupted, so the
        /// caller goes on to the next device instead of taking the error page.
        /// </summary>
        private static async Task<bool> IsDeviceCorruptedAsync(DriverDataBundle deviceToCheck)
        {
            try
            {
                foreach (var validator in DeviceCorruptionValidators)
                {
                    if (await validator(deviceToCheck).IsDeviceCorruptedAsync().ConfigureAwait(false))
                    {
                        return true;
                    }
                }

                return false;
            }
            catch (Exception e)
            {
                Logger.Exception(e, "Something went wrong while checking if device single device is corrupted.");
            }

            return false;
        }

        /// <summary>
        /// The reasons are tested in a fixed order, passive, then auto-install, then legacy, and
        /// only the first one that matches is logged.
        /// </summary>
        private static bool SkipDriverCorruptionCheck(ICollection<DriverDataBundle> devicesWithInstalledDriver)
        {
            if (IsPassiveModeEnabled())
            {
                LogDriverCorruptionCheckSkippingDueToEnabledPassiveMode();
                return true;
            }

            if (IsAutoInstallModeEnabled())
            {
                LogDriverCorruptionCheckSkippingDueToEnabledAutoInstallMode();
                return true;
            }

            if (IsAnyDriverLegacy(devicesWithInstalledDriver))
            {
                LogDriverCorruptionCheckSkippingDueToLegacyDriver();
                return true;
            }

            return false;
        }

        private static IEnumerable<DriverDataBundle> SelectDevicesWithInstalledIntelDriver(IEnumerable<DeviceDataBundle> devicesToCheck)
        {
            foreach (var deviceToCheck in devicesToCheck)
            {
                // MatchingInstallerInf only decides whether the device is kept. The bundle built
                // below carries just the device and the INF it currently uses.
                if (deviceToCheck.InfUsedByDevice is not null && 
                    deviceToCheck.MatchingInstallerInf is not null &&
                    deviceToCheck.InfUsedByDevice.IsIntelManufacturer)
                {
                    yield return new DriverDataBundle(deviceToCheck.Device, deviceToCheck.InfUsedByDevice);
                }
            }
        }

        private static void LogErrorsDetectedInDriver()
        {
            Logger.Error("Errors detected in installed driver.");
        }

        private static void LogDriverCorruptionCheckSkippingDueToLegacyDriver()
        {
            Logger.Message("The driver corruption check was skipped because of the installed legacy driver.");
        }

        private static void LogDriverCorruptionCheckSkippingDueToEnabledAutoInstallMode()
        {
            Logger.Message("The driver corruption check was skipped because of enabled \"AutoInstall\" mode.");
        }

        private static void LogDriverCorruptionCheckSkippingDueToEnabledPassiveMode()
        {
            Logger.Message("The driver corruption check was skipped because of enabled \"Passive\" mode.");
        }

        private static bool IsAnyDriverLegacy(IEnumerable<DriverDataBundle> driverBundle)
        {
            // Only a DisplayInfFile can count as legacy, so other INF types never cause a skip. A
            // single legacy driver skips the check for every device.
            return driverBundle.Any(d => d.InfFile is DisplayInfFile dispInf && dispInf.IsLegacyInfFile());
        }

        private static bool IsAutoInstallModeEnabled()
        {
            // Auto-install counts as enabled whenever the switch was parsed into any value,
            // whatever that value is.
            return ArgsParserUtility.Instance.ParsedSwitches.AutoInstallMode is not null;
        }

        private static bool IsPassiveModeEnabled()
        {
            return ArgsParserUtility.Instance.ParsedSwitches.PassiveMode;
        }
    }
}
